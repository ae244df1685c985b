/*
 * Routes the back button press to the bound view model's GoBack and suppresses the default back
 * navigation.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettaglioPrestazione : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            ((DettaglioPrestazioneViewModel)BindingContext).GoBack();

            // Returning true marks the press as handled, so Xamarin.Forms does not also pop the
            // page.
            return true;
        }
    }
}
