using Newtonsoft.Json;

namespace MelroNex.Models
{
    /// <summary>
    /// A shop's service, as the server's ListaPrestazioni sends it. The price list names the same
    /// values Nome, MinutiRichiesti and PrezzoFixed.
    /// </summary>
    public class Prestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
        public string DescrizioneLunga { get; set; }
        public int NMinuti { get; set; }
        public decimal Prezzo { get; set; }
        public string Immagine { get; set; }
        public int ID_Immagine { get; set; }
        public CategoriaPrestazione Categoria { get; set; }
        public decimal Caparra { get; set; }

        /// <summary>A service booked every week: the day lists include the internal-use days.</summary>
        public bool Settimanale { get; set; }

        /// <summary>"B" or "T": a package's two services that may swap order.</summary>
        public string TipoBTA { get; set; }

        /// <summary>In a package: the station its row is done at (0 for a plain service).</summary>
        public int ID_PostazionePerRiga { get; set; }

        public int ID_PrestazionePacchetto { get; set; }

        // The booking's list of services (Prenota): the photo shown, whether it is picked.
        public string FotoUrl { get; set; }
        public bool FotoPresente { get; set; }
        public int ImmagineWidth { get; set; }
        public bool NessunRisultatoPresente { get; set; }
        public bool Selezionata { get; set; }

        [JsonIgnore]
        public string Nome => Descrizione;
        [JsonIgnore]
        public int MinutiRichiesti => NMinuti;
        [JsonIgnore]
        public decimal PrezzoFixed => Prezzo;
    }

    /// <summary>
    /// The group a service is listed under in the price list.
    /// </summary>
    public class CategoriaPrestazione
    {
        public int ID { get; set; }
        public string Descrizione { get; set; }
    }
}
