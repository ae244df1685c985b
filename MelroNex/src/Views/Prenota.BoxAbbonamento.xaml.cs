/*
 * Sets up the booking page's subscription box and controls what happens when the page is left.
 * PrenotaDaCodice calls InitializeComponent and turns on the iOS safe area, so it must run before
 * OnAppearing uses the named labels and grid. On appearing, the page works out the first bookable
 * day from the skin configuration. If subscriptions are enabled, it then shows either the user's
 * code and expiry or the "add subscription" label. PopState decides whether leaving the page also
 * navigates back, and ClearState resets it.
 */
using System;
using MelroNex.Extensions;
using MelroNex.Helpers;
using MelroNex.Interfaces;
using MelroNex.Models;
using MelroNex.ViewModels;
using Prism.Ioc;
using Prism.Navigation;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace MelroNex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Prenota : ContentPage
    {
        /// <summary>
        /// Resolved from the Prism container on every access; it yields null when the current
        /// application is not a PrismApplicationBase.
        /// </summary>
        INavigationService NavigationService => (Application.Current as Prism.PrismApplicationBase)?.Container?.Resolve<INavigationService>();
        ISetStatusBar StatusBar() => DependencyService.Get<ISetStatusBar>();
        Capa_Datos.clsAccesoBD objAccesoBD = new Capa_Datos.clsAccesoBD();
        Capa_Nuevo_Entidades.clsAbonamento objAbonamento = new Capa_Nuevo_Entidades.clsAbonamento();

        DateTime selectedDay;
        string percorsoAppEspressa = $"{AppSetting.ApplicationStoragePath}";
        decimal totaleCostoServizi = 0, totaleMinutiServizi = 0;


        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // Turns the primary colour into a fully opaque ARGB string, e.g. "#336699"
                    // becomes "ff336699".
                    StatusBar()?.StatusBarColor(GBConstant.PrimaryColor.Replace("#", "ff"), false);
                }
                if (MainViewModel.GetInstance().LocalConfigSkinApp != null)
                {
                    // Today plus NumeroGiorniPrenotazione days, e.g. 2 days on the 10th gives the
                    // 12th; if the configuration is null, selectedDay keeps its default value.
                    selectedDay = DateTime.Now.Date.AddDays(MainViewModel.GetInstance().LocalConfigSkinApp.OpzioniGeneraliAppCliente.NumeroGiorniPrenotazione);
                }
                if (MainViewModel.GetInstance().LocalConfigSkinApp?.OpzioniGeneraliAppCliente.FunzionalitaAbonamenti == true)
                {
                    // The subscription counts as valid only if it expires on or after the first
                    // bookable day, not today, so one ending before that day shows the add label.
                    if (DateTime.Compare(MainViewModel.GetInstance().UtentePrenotazione.DataScadenzaAbonamento,selectedDay.Date) >=0)
                    {
                        lblAggiungiAbonamento.IsVisible = false;

                        lblCodiceAbonamento.Text = MainViewModel.GetInstance().UtentePrenotazione.CodiceAbbuonamento.ToString();
                        lblDataAbonamento.Text = "Valido fino al: " + Convert.ToDateTime(MainViewModel.GetInstance().UtentePrenotazione.DataScadenzaAbonamento).ToShortDateString();
                        lblServiziInAbbonamento.Text = "Servizi disponibili nel tuo abbonamento";

                        // Always true here, because the enclosing check already required
                        // FunzionalitaAbonamenti.
                        gAbonamenti.IsVisible = MainViewModel.GetInstance().LocalConfigSkinApp.OpzioniGeneraliAppCliente.FunzionalitaAbonamenti;
                    }
                    else
                    {
                        lblAggiungiAbonamento.IsVisible = true;
                        gAbonamenti.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the method returns while it is still shown.
                DisplayAlert("Errore", ex.Message, "OK");
            }
        }

        protected async override void OnDisappearing()
        {
            // By default, leaving the page also pops the navigation stack; base.OnDisappearing
            // runs only after GoBackAsync completes.
            if (!PopState)
            {
                await NavigationService.GoBackAsync();
            }

            base.OnDisappearing();
        }

        public void PrenotaDaCodice()
        {
            try
            {
                InitializeComponent();

                On<iOS>().SetUseSafeArea(true);
            }
            catch (Exception ex)
            {

                DisplayAlert("Errore", ex.Message, "OK");
            }
        }
        public bool PopState { get; set; } = false;

        void ClearState()
        {
            try
            {
                // Restores the default, so the next disappearance navigates back again.
                PopState = false;
            }
            catch (Exception ex)
            {
                DisplayAlert("Errore", ex.Message, "OK");
            }
        }
    }
}
