using System;

namespace MelroNex.Models
{
    /// <summary>
    /// A message of the shop to the client.
    /// </summary>
    public class Messaggio
    {
        public int ID { get; set; }
        public bool Letto { get; set; }
        public DateTimeOffset DataOra { get; set; }
        public string Titolo { get; set; }
        public string Testo { get; set; }
    }
}
