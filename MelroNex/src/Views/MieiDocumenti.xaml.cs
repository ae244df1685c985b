/*
 * Code-behind for a Xamarin.Forms page defined entirely by compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MieiDocumenti : ContentPage
    {
        public MieiDocumenti()
        {
            // Loads the XAML-declared content; without it the page stays empty.
            InitializeComponent();
        }
    }
}
