namespace MelroNex.Models
{
    /// <summary>
    /// An article the shop sells online, as the server's ElencoArticoli and LeggiArticoloSuggerito give it.
    /// </summary>
    public class Articolo
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Immagine { get; set; }
        public string Tipo { get; set; }
        public decimal PrezzoVendita { get; set; }
        public bool InOfferta { get; set; }
        public decimal PrezzoVenditaInOfferta { get; set; }
        public bool IsVisibleActivityIndicator { get; set; }
    }
}
