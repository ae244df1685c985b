namespace MelroNex.Models
{
    /// <summary>
    /// One of the people who make the app (About).
    /// </summary>
    public class Persona
    {
        public string Image { get; set; }
        public string Nome { get; set; }
        public string Lavoro { get; set; }
    }

    /// <summary>
    /// A credit on the About page: who or what, and for what.
    /// </summary>
    public class Credits
    {
        public string Name { get; set; }
        public string Object { get; set; }
    }
}
