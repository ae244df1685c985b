using Xamarin.Forms;

namespace MelroNex.Models
{
    /// <summary>
    /// One row of the home page's side menu: its icon, its text and the page it opens.
    /// </summary>
    public class MenuDrawer
    {
        public string Icona { get; set; }

        /// <summary>
        /// True in a shop's own app: the icon is drawn solid white instead of in the theme's tint.
        /// </summary>
        public bool IsPersonalizzata { get; set; }

        public string Descrizione { get; set; }

        /// <summary>
        /// The colour of the line under the row.
        /// </summary>
        public Color LineaColorata { get; set; }

        /// <summary>
        /// The page the row opens, by the name it is registered under; null for the log out.
        /// </summary>
        public string Pagina { get; set; }
    }
}
