/*
 * A Xamarin.Forms page that hands the hardware back button to its view model's GoBack instead of
 * the default navigation pop.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfiloMessaggi : ContentPage
    {
        public ProfiloMessaggi()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Expects BindingContext to already be a ProfiloMessaggiViewModel when back is pressed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {          
            (BindingContext as ProfiloMessaggiViewModel).GoBack();
            // Returning true marks the press as handled, so the platform does not also pop the
            // page.
            return true;
        }
    }
}
