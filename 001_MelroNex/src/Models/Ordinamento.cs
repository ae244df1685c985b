using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// One choice in a row of sort or view choices; the active one shows its dot and colour.
    /// </summary>
    public class Ordinamento
    {
        public int ID { get; set; }
        public int NProg { get; set; }
        public string Descrizione { get; set; }
        public bool IsActive { get; set; }
        public Color ColorePeriodo { get; set; }
        public Color ColoreSfera { get; set; }
        public double Opacity { get; set; }
    }
}
