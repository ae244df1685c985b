using System;

namespace MelroNex.Models
{
    /// <summary>
    /// A booking paid with a gift card or made with a subscription.
    /// </summary>
    public class PrenotazioniAssociateAbbonamentoGiftCard
    {
        public string Descrizione { get; set; }
        public DateTime DataOra { get; set; }
        public decimal Importo { get; set; }
        public string ImportoStringa { get; set; }
    }
}
