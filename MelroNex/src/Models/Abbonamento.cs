using System;

namespace MelroNex.Models
{
    /// <summary>
    /// A subscription of the client: sessions of one service, and how many of them are used.
    /// </summary>
    public class Abbonamento
    {
        public int ID { get; set; }
        public string DescrizionePrestazione { get; set; }
        public DateTime DataOra { get; set; }
        public int Quantita { get; set; }
        public int QuantitaConsumata { get; set; }
    }
}
