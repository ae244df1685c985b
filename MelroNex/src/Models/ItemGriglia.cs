namespace MelroNex.Models
{
    /// <summary>
    /// A change in the shop's day grid, sent to the day's channel: TipologiaItem "NP" a new booking,
    /// "CP" a cancelled one.
    /// </summary>
    public class ItemGriglia
    {
        public string TipologiaItem { get; set; }
    }
}
