namespace MelroNex.Models
{
    /// <summary>
    /// A line of an order; Sconto is a percentage.
    /// </summary>
    public class RigaDocumento
    {
        public int Quantita { get; set; }
        public string Descrizione { get; set; }
        public decimal Prezzo { get; set; }
        public decimal Sconto { get; set; }
        public decimal Importo { get; set; }
    }
}
