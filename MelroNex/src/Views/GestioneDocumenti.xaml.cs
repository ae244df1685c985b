/*
 * Compiled-XAML page whose hardware back button calls its GestioneDocumentiViewModel's GoBack
 * instead of the default navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestioneDocumenti : ContentPage
    {
        public GestioneDocumenti()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.GestioneDocumentiViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms skips its own back
            // navigation.
            return true;
        }
    }
}
