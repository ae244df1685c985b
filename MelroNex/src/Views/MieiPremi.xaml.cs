/*
 * Page code-behind that passes the hardware back button to its view model's GoBack.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;



namespace MelroNex.Views
{
    public partial class MieiPremi : ContentPage
    {
        public MieiPremi()
        {
            InitializeComponent();
        }


        /// <summary>
        /// BindingContext must be a MieiPremiViewModel; with any other context the cast yields null
        /// and this throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as MieiPremiViewModel).GoBack();
            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // itself.
            return true;
        }
    }
}
