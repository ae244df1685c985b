/*
 * Code-behind for a compiled XAML page that passes hardware back presses to its
 * ElencoGiftCardViewModel and forces a garbage collection when the page disappears.
 */
using System;
using MelroNex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using MelroNex.Models;
using Prism.Navigation;
using Xamarin.Essentials;
#pragma warning disable AvoidAwaitingFromTryContinueWithAndCatch
#pragma warning disable AvoidAwaitingTaskResultInAValueGetter

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElencoGiftCard : ContentPage
    {
        public ElencoGiftCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BindingContext must be an ElencoGiftCardViewModel, or the cast gives null and the call
        /// throws.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ElencoGiftCardViewModel).GoBack();

            // True marks the press as handled, so the platform does not pop the page itself.
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs after the base handler, so a collection is forced each time the page
            // disappears.
            GC.Collect();
        }
    }
}
