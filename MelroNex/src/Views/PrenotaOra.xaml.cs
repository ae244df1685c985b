/*
 * Hands the hardware back button to the bound PrenotaOraViewModel's GoBack and returns true, so
 * the platform's own back navigation does not also run.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaOra : ContentPage
    {
        public PrenotaOra()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaOraViewModel).GoBack();
            return true;
        }
    }
}
