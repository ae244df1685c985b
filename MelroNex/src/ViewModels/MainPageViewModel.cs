/*
 * Drives the home page of the current shop. Every tile and menu entry ends in one of three paths:
 * Apri for a plain page, IniziaPrenotazione for a one-off or recurring booking, or the logout.
 * SceltaVoceMenu picks among them by the entry's Pagina. The shop's name comes from Settings on
 * each arrival. When the name is missing, LeggiContatti reads it from the server together with the
 * address, phone and email that the contacts popup needs. The popups and the side menu are plain
 * visibility flags that the commands flip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.LocalNotification;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The home page of the current shop: its name, the new booking, the four command tiles, the
    /// side menu with every area of the app, and the contacts and prize popups.
    /// </summary>
    public class MainPageViewModel : BindableBase, INavigatedAware
    {
        #region Commands

        /// <summary>
        /// The tile always starts a one-off booking; in this view model the recurring kind is
        /// reached only through its menu entry.
        /// </summary>
        public DelegateCommand NuovaPrenotazioneCommand => new DelegateCommand(() => IniziaPrenotazione(false));
        public DelegateCommand Command1 => new DelegateCommand(() => Apri("GestionePrenotazioni"));
        public DelegateCommand Command2 => new DelegateCommand(() => Apri("ListinoPrestazioni"));
        public DelegateCommand Command3 => new DelegateCommand(() => Apri("Premi"));
        public DelegateCommand Command4 => new DelegateCommand(async () => await ApriPopupSocial());
        /// <summary>
        /// Toggles, so the same button both opens and closes the side menu.
        /// </summary>
        public DelegateCommand ApriMenuCommand => new DelegateCommand(() => IsMenuVisibile = !IsMenuVisibile);
        public DelegateCommand ChiudiMenuCommand => new DelegateCommand(() => IsMenuVisibile = false);
        public DelegateCommand ChiudiPopupSocialCommand => new DelegateCommand(() => PopupSocialIsVisible = false);
        public DelegateCommand ChiudiPopupPremioNonConsegnatoCommand => new DelegateCommand(() => PopupPremioNonConsegnatoIsVisible = false);

        public DelegateCommand<MenuDrawer> SelectVoceMenuCommand => _selVoceMenuCommand ?? (_selVoceMenuCommand = new DelegateCommand<MenuDrawer>(SceltaVoceMenu));
        private DelegateCommand<MenuDrawer> _selVoceMenuCommand;

        #endregion Commands

        private readonly INavigationService _navigationService;

        #region Properties

        private string _nomeBarbiere;
        private string _indirizzoBarbiere;
        private string _telefonoBarbiere;
        private string _emailBarbiere;
        private bool _isMenuVisibile;
        private bool _popupSocialIsVisible;
        private bool _popupPremioNonConsegnatoIsVisible;
        private bool _iswaiting;

        public string NomeBarbiere { get => _nomeBarbiere; set => SetProperty(ref _nomeBarbiere, value); }
        public string IndirizzoBarbiere { get => _indirizzoBarbiere; set => SetProperty(ref _indirizzoBarbiere, value); }
        public string TelefonoBarbiere { get => _telefonoBarbiere; set => SetProperty(ref _telefonoBarbiere, value); }
        public string EmailBarbiere { get => _emailBarbiere; set => SetProperty(ref _emailBarbiere, value); }
        public bool IsMenuVisibile { get => _isMenuVisibile; set => SetProperty(ref _isMenuVisibile, value); }
        public bool PopupSocialIsVisible { get => _popupSocialIsVisible; set => SetProperty(ref _popupSocialIsVisible, value); }
        public bool PopupPremioNonConsegnatoIsVisible { get => _popupPremioNonConsegnatoIsVisible; set => SetProperty(ref _popupPremioNonConsegnatoIsVisible, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        /// <summary>
        /// A shop's own app shows the custom tiles and white icons, the app of every shop the generic ones.
        /// </summary>
        public bool IsAppPersonalizzata => App.ID_BarbiereAppPersonalizzata > 0;

        public string Icona1 => "resource://MelroNex.Resources.calendar.svg";
        public string Icona2 => "resource://MelroNex.Resources.listino.svg";
        public string Icona3 => "resource://MelroNex.Resources.premi.svg";
        public string Icona4 => "resource://MelroNex.Resources.social.svg";
        public string Testo1 => AppResources.MenuLeMiePrenotazioni;
        public string Testo2 => AppResources.MenuListino;
        public string Testo3 => AppResources.MenuPremi;
        public string Testo4 => AppResources.HomeContatti;

        public ObservableCollection<MenuDrawer> VociMenu { get; }

        #endregion Properties

        public MainPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The name known when the page is built; OnNavigatedTo reads it again on every
            // arrival.
            NomeBarbiere = Settings.NomeBarbiere;

            // The order here is the menu's order. Each entry names the page that Apri opens, with
            // three exceptions. Prenota and PrenotazionePeriodica are routed by SceltaVoceMenu to
            // IniziaPrenotazione. The last entry's null page means logout.
            VociMenu = new ObservableCollection<MenuDrawer>
            {
                Voce("plus", AppResources.MenuNuovaPrenotazione, "Prenota"),
                Voce("calendar", AppResources.MenuLeMiePrenotazioni, "GestionePrenotazioni"),
                Voce("doc", AppResources.MenuDocumenti, "MieiDocumenti"),
                Voce("ordini", AppResources.MenuOrdini, "GestioneDocumenti"),
                Voce("giftcard", AppResources.MenuGiftCard, "ElencoGiftCard"),
                Voce("abbonamenti", AppResources.MenuAbbonamenti, "ElencoAbbonamenti"),
                Voce("premi", AppResources.MenuPremi, "Premi"),
                Voce("galleria", AppResources.MenuGalleria, "Galleria"),
                Voce("listino", AppResources.MenuListino, "ListinoPrestazioni"),
                Voce("negozio", AppResources.MenuNegozio, "ListinoArticoli"),
                Voce("bacheca", AppResources.MenuBacheca, "Bacheca"),
                Voce("chat", AppResources.MenuChat, "ChatBot"),
                Voce("messaggi", AppResources.MenuMessaggi, "ProfiloMessaggi"),
                Voce("profilo", AppResources.MenuProfiloDestinatario, "ProfiloDestinatario"),
                Voce("feedback", AppResources.MenuFeedback, "FeedBack"),
                Voce("info", AppResources.MenuInformazioni, "About"),
                Voce("plus", AppResources.MenuPrenotazionePeriodica, "PrenotazionePeriodica"),
                Voce("logout", AppResources.Esci, null),
            };
        }

        /// <summary>
        /// IsPersonalizzata and the separator colour are copied when the entry is built, so entries
        /// keep the values of that moment. The icon path comes from the short name; for example,
        /// "chat" gives the embedded chat.svg.
        /// </summary>
        private MenuDrawer Voce(string icona, string descrizione, string pagina) => new MenuDrawer
        {
            Icona = $"resource://MelroNex.Resources.{icona}.svg",
            IsPersonalizzata = IsAppPersonalizzata,
            Descrizione = descrizione,
            LineaColorata = (Color)Application.Current.Resources["ColoreBarraSeparazione"],
            Pagina = pagina,
        };

        #region Methods

        private async void SceltaVoceMenu(MenuDrawer voce)
        {
            // The menu closes first, so even a null choice leaves it shut.
            IsMenuVisibile = false;
            if (voce == null)
                return;

            // The logout entry has no page, so its event is tracked as LogOut.
            Analytics.TrackEvent("MainPage | Menu | " + (voce.Pagina ?? "LogOut"));
            if (voce.Pagina == null)
                await Utility.ClienteLogOut();
            else if (voce.Pagina == "Prenota" || voce.Pagina == "PrenotazionePeriodica")
                IniziaPrenotazione(voce.Pagina == "PrenotazionePeriodica");
            else
                Apri(voce.Pagina);
        }

        /// <summary>
        /// A new booking (or a recurring one), started as my bookings' "+" starts it; the shop may
        /// refuse this client.
        /// </summary>
        private async void IniziaPrenotazione(bool periodica)
        {
            // The alert shows only when Inizia returns false, that is, when the booking cannot
            // start.
            if (!await NuovaPrenotazione.Inizia(_navigationService, periodica))
                await Application.Current.MainPage.DisplayAlert(AppResources.NuovaPrenotazione, AppResources.NuovaPrenotazioneMsg, AppResources.AlertOK);
        }

        /// <summary>
        /// Opens an area's page; one that is not there (not registered) does not open. My bookings
        /// shows its "+" of a new booking.
        /// </summary>
        private async void Apri(string pagina)
        {
            var parametri = new NavigationParameters();
            // Only the bookings page gets IsVisiblePrenota, which makes it show its "+"; every
            // other page gets empty parameters.
            if (pagina == "GestionePrenotazioni")
                parametri.Add("IsVisiblePrenota", true);
            var risultato = await _navigationService.NavigateAsync(pagina, parametri);
            // A failed navigation is only tracked; the user sees no message and stays on the home
            // page.
            if (!risultato.Success)
            {
                Analytics.TrackEvent("MainPage | Apri | " + pagina + " | KO");
            }
        }

        private async Task ApriPopupSocial()
        {
            Analytics.TrackEvent("MainPage | Contatti");
            // Contacts are read only while the address is empty. Once read they are reused, but a
            // shop the server returns with no address is read again on each opening.
            if (string.IsNullOrEmpty(IndirizzoBarbiere))
                await LeggiContatti();
            // Shown even when the read failed, in which case the fields that were not read stay
            // empty.
            PopupSocialIsVisible = true;
        }

        /// <summary>
        /// The shop's address, phone and email, from the server's LeggiBarbiere.
        /// </summary>
        private async Task LeggiContatti()
        {
            // With the retries the read can take over a minute, and IsWaiting covers all of it.
            IsWaiting = true;
            try
            {
                // The same retry rule as the price list: network, HTTP and timeout errors, five
                // retries with waits doubling from 2 to 32 seconds.
                var risultato = await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            var url = @"https://functions.salone.example/api/LeggiBarbiere";
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                            var valori = new Dictionary<string, string>();
                            valori.Add("id_barbiere", App.ID_Barbiere.ToString());
                            valori.Add("id_clienteneutro", App.ID_ClienteNeutro.ToString());

                            var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            var response = await client.PostAsync(url, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });

                // A body of JSON null gives null and leaves every field as it was. A body that is
                // not a JSON object throws and lands in the catch.
                var barbiere = JsonConvert.DeserializeObject<JObject>(risultato);
                if (barbiere != null)
                {
                    IndirizzoBarbiere = (string)barbiere["Indirizzo"];
                    TelefonoBarbiere = (string)barbiere["Telefono"];
                    EmailBarbiere = (string)barbiere["Email"];
                    // The name is taken only when missing, and it is also written to Settings so
                    // that later arrivals find it without a server call.
                    if (string.IsNullOrEmpty(NomeBarbiere))
                        NomeBarbiere = Settings.NomeBarbiere = (string)barbiere["Descrizione"];
                }
            }
            catch (Exception)
            {
                // Failures are only tracked; IsWaiting is still cleared below.
                Analytics.TrackEvent("MainPage | LeggiContatti | KO");
            }
            IsWaiting = false;
        }

        #endregion Methods

        #region Navigation

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs on each arrival, including when coming back from another page. While notifications
        /// are off and the preference is unset, the prompt opens again each time.
        /// PopUpAttivaNotificheViewModel sets that preference on either of its answers.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Another shop may have been joined since the page was made; a name not stored is read
            // from the server.
            NomeBarbiere = Settings.NomeBarbiere;
            // With no current shop (ID 0) nothing is read and the name stays empty.
            if (string.IsNullOrEmpty(NomeBarbiere) && App.ID_Barbiere > 0)
                await LeggiContatti();

            // With the device's notifications off, the prompt to turn them on, once.
            if (!Preferences.Get(PopUpAttivaNotificheViewModel.ChiaveMostrato, false)
                && !await LocalNotificationCenter.Current.AreNotificationsEnabled())
                await _navigationService.NavigateAsync("PopUpAttivaNotifiche");
        }

        #endregion Navigation
    }
}
