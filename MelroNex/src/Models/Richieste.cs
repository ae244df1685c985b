using System;

namespace MelroNex.Models
{
    /// <summary>
    /// A waiting-list request of the client: the day and time it waits for.
    /// </summary>
    public class Richieste
    {
        public DateTimeOffset DataOra { get; set; }
        public string Data { get; set; }
        public string Ora { get; set; }
        public bool IsPersonalizzata { get; set; }
    }
}
