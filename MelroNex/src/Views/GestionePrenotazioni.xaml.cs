/*
 * Page for managing bookings that turns its new-booking button on when built and each time it
 * appears, turns it off when tapped, hands the back button to the bound view model and forces a
 * garbage collection on leaving.
 */
using System;
using Xamarin.Forms;
using MelroNex.ViewModels;
using FFImageLoading.Svg.Forms;

namespace MelroNex.Views
{
    public partial class GestionePrenotazioni : ContentPage
    {
        public GestionePrenotazioni()
        {
            InitializeComponent();
            InitializeComponentDaCodice();
            NuovaPrenotazioneDaGestionePrenotazioni.IsEnabled = true;

        }

        void NuovaPrenotazioneDaGestionePrenotazioni_Tapped(System.Object sender, System.EventArgs e)
        {
            // Off until the page shows again, so that a second tap does not start a second booking.
            NuovaPrenotazioneDaGestionePrenotazioni.IsEnabled = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The tap handler turns the button off, so this turns it back on.
            NuovaPrenotazioneDaGestionePrenotazioni.IsEnabled = true;
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as GestionePrenotazioniViewModel).GoBack();
            // Returning true stops the default back navigation, so GoBack alone decides what
            // happens.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            GC.Collect();
        }
    }
}
