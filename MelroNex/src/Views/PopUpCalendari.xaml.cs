/*
 * A Xamarin.Forms page that sends the hardware back button to its view model's back-navigation
 * handler instead of the default pop.
 */
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCalendari : ContentPage
    {
        public PopUpCalendari()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must be a PopUpCalendariViewModel, or the cast yields null and the call
        /// throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as PopUpCalendariViewModel).OnNavigateBackCommandExecuted();
            // Returning true marks the press as handled, so Xamarin.Forms doesn't pop the page
            // itself.
            return true;
        }
    }
}
