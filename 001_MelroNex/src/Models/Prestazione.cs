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
