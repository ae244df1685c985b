/*
 * Hands the hardware back button to the page's view model so that it can navigate back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    public partial class ListinoPrestazioni : ContentPage
    {
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ViewModels.ListinoPrestazioniViewModel).GoBack();

            // Returning true marks the press as handled, so the default back navigation is
            // skipped.
            return true;
        }
    }
}
