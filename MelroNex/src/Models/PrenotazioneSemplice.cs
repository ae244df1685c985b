using System;

namespace MelroNex.Models
{
    /// <summary>
    /// A booking the server made: its id and its day and time.
    /// </summary>
    public class PrenotazioneSemplice
    {
        public int ID { get; set; }

        public DateTime DataOra { get; set; }
    }
}
