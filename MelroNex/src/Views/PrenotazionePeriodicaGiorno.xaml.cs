/*
 * Page that hands the hardware back button to its bound view model's GoBack.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotazionePeriodicaGiorno : ContentPage
    {
        public PrenotazionePeriodicaGiorno()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotazionePeriodicaGiornoViewModel).GoBack();
            // True marks the press handled, so the platform skips its own back navigation.
            return true;
        }
    }
}
