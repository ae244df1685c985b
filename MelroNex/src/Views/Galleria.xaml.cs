/*
 * Xamarin.Forms page that hands the hardware back button to its GalleriaViewModel binding context.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Galleria : ContentPage
    {
        public Galleria()
        {
            InitializeComponent ();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as GalleriaViewModel).GoBack();

            // Returning true marks the press handled, so the default back navigation is skipped.
            return true;
        }
    }
}
