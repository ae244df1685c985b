using System;
using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// A reward of the shop's catalogue; its dot is coloured when the client has the points for it.
    /// </summary>
    public class Premio
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public int NPunti { get; set; }
        public bool Raggiunto { get; set; }
        public Color Colore { get; set; }
    }

    /// <summary>
    /// A reward the client got: when, for how many points, and whether the shop has handed it over.
    /// </summary>
    public class PremioCliente
    {
        public int ID { get; set; }
        public DateTime Data { get; set; }
        public string DescrizionePremio { get; set; }
        public int NPunti { get; set; }
        public bool Consegnato { get; set; }
    }
}
