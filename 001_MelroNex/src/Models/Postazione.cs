namespace MelroNex.Models
{
    /// <summary>
    /// A station (chair or barber) of the shop.
    /// </summary>
    public class Postazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string Colore { get; set; }
    }
}
