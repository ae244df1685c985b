namespace MelroNex.Models
{
    /// <summary>
    /// A booking written in the device calendar: the calendar's name and the event's id there.
    /// </summary>
    public class PrenotazioneInCalendario
    {
        public int ID_Prenotazione { get; set; }
        public string NomeCalendario { get; set; }
        public string ID_PrenotazioneInCalendario { get; set; }
    }
}
