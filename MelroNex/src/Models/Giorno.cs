namespace MelroNex.Models
{
    /// <summary>
    /// A day of the week for a recurring booking: its code as the server takes it (LUN...DOM) and its name.
    /// </summary>
    public class Giorno
    {
        public string Codice { get; set; }

        public string Descrizione { get; set; }
    }
}
