/*
 * Page code-behind that loads its compiled XAML and sends back-button presses to the bound view
 * model's GoBack.
 */
using MelroNex.ViewModels;



using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrenotaSceltaPostazione : ContentPage
    {
        public PrenotaSceltaPostazione()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PrenotaSceltaPostazioneViewModel).GoBack();


            // Returning true marks the press as handled, so the default back navigation does not
            // run.
            return true;
        }
    }
}
