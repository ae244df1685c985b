/*
 * Hands the hardware back button to the bound PrenotaDataViewModel's GoBack and returns true, so
 * the platform's own back navigation does not also run.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaData : ContentPage
    {
        public PrenotaData()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaDataViewModel).GoBack();
            return true;
        }
    }
}
