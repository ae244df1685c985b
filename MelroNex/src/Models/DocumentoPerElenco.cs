using System;

namespace MelroNex.Models
{
    /// <summary>
    /// An order in the client's list of orders.
    /// </summary>
    public class DocumentoPerElenco
    {
        public int ID { get; set; }
        public DateTime Data { get; set; }
        public decimal TotaleDocumento { get; set; }
    }
}
