using System;

namespace MelroNex.Models
{
    /// <summary>
    /// A gift card of the client: its amount and how much of it the bookings paid with it used.
    /// </summary>
    public class GiftCard
    {
        public int ID { get; set; }
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        public decimal ImportoTotale { get; set; }
        public decimal ImportoConsumato { get; set; }
        public DateTime Scadenza { get; set; }
        public string ImportoTotaleStringa => ImportoTotale.ToString("##0.00");
        public string ImportoConsumatoStringa => ImportoConsumato.ToString("##0.00");
    }
}
