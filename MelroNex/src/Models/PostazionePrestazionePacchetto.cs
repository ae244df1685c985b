namespace MelroNex.Models
{
    /// <summary>
    /// In a package: the station that does one of its services.
    /// </summary>
    public class PostazionePrestazionePacchetto
    {
        public int ID_Postazione { get; set; }
        public int ID_Prestazione { get; set; }
    }
}
