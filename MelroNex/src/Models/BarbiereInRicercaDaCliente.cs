namespace MelroNex.Models
{
    /// <summary>
    /// A shop of the list the client chooses from (ElencoBarbieri), with the client's registration there.
    /// </summary>
    public class BarbiereInRicercaDaCliente
    {
        public int ID_Barbiere { get; set; }
        public string GUID_Barbiere { get; set; }
        public int ID_Cliente { get; set; }
        public string Descrizione { get; set; }
        public string Indirizzo { get; set; }
        public double Latitudine { get; set; }
        public double Longitudine { get; set; }

        /// <summary>Km from the phone, as the server computed it; 0 when the position is unknown.</summary>
        public double Distanza { get; set; }

        public string Logo { get; set; }
        public string Colore { get; set; }
        public bool Registrato { get; set; }
        public bool InAttesa { get; set; }
        public bool Listino { get; set; }
        public bool AppPersonalizzata { get; set; }

        /// <summary>
        /// True when the shop has no logo of its own, so its tinted placeholder icon is the one to see;
        /// the row shows the logo picture over it only while this is false.
        /// </summary>
        public bool IsVisibleLogo => string.IsNullOrEmpty(Logo);
    }
}
