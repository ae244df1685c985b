namespace MelroNex.Helpers
{
    /// <summary>
    /// The days of a week, Monday first.
    /// </summary>
    public enum WeekDays
    {
        Lunedi,
        Martedi,
        Mercoledi,
        Giovedi,
        Venerdi,
        Sabato,
        Domenica
    }
}
