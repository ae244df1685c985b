/*
 * Code-behind for a Xamarin.Forms tabbed page built from its companion XAML.
 */
namespace MelroNex.Views {
    public partial class Premi : Xamarin.Forms.TabbedPage {
        
        public Premi() {
            // Loads the XAML-declared content, which must happen before the page is used.
            this.InitializeComponent();
        }
    }
}
