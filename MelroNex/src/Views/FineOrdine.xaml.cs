/*
 * Xamarin.Forms page that routes the hardware back button to its view model's close routine
 * instead of default navigation.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;

namespace MelroNex.Views
{
    public partial class FineOrdine : ContentPage
    {
        public FineOrdine()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as FineOrdineViewModel).DoClose();
            // Returning true marks the press as handled, so Xamarin.Forms skips its own back
            // navigation.
            return true;
        }
    }
}
