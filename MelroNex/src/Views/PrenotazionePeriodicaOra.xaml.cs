/*
 * Xamarin.Forms page that sends the back button to its view model's GoBack instead of the default
 * navigation.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class PrenotazionePeriodicaOra : ContentPage
    {
        public PrenotazionePeriodicaOra()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotazionePeriodicaOraViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not pop the page
            // itself.
            return true;
        }
    }
}
