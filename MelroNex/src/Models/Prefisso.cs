namespace MelroNex.Models
{
    /// <summary>
    /// A country's phone prefix, as the prefix dialog lists it.
    /// </summary>
    public class Prefisso
    {
        public string FlagImg { get; set; }
        public string Nazione { get; set; }
        public string Valore { get; set; }
    }
}
