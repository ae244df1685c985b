using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelroNex.Models;
using MelroNex.ViewModels;
using MelroNex.Views;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelroNex
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The shop whose own app this is; 0 in the app that serves every shop.
        /// </summary>
        public static int ID_BarbiereAppPersonalizzata = 0;

        public static int ID_ClienteNeutro;
        public static int ID_Cliente;
        public static int ID_Barbiere;
        public static string GUID_ClienteNeutro;
        public static string GUID_Barbiere;
        public static string Nome;
        public static string Cognome;
        public static string NCellulare;
        public static string PrefissoNCellulare;
        public static string Email;
        public static string BarbiereIndirizzo;
        public static string LinguaUtilizzata = "it";
        public static int ValoreSec;
        public static string NomeCliente = "";

        /// <summary>
        /// The shop's order of the booking steps, read once (LeggiOrdinePrenotazione), and its stations.
        /// </summary>
        public static string OrdinePrenotazione;
        public static System.Collections.ObjectModel.ObservableCollection<Models.Postazione> ElencoPostazioni;

        // Booking (Prenota..., PrenotaOra, PrenotaConferma)
        /// <summary>The step of the step bar the booking is at.</summary>
        public static int NStepPrenotazione;
        public static int iStepPrenotazioneData;
        /// <summary>The station chosen is "any" (ID 0).</summary>
        public static bool Qualunque;
        /// <summary>"B" when the shop's staff uses the app to book for its clients.</summary>
        public static string TipoAccount;
        public static string PrenotazioneInCorsoNote;

        /// <summary>
        /// Which service of a package each station does; empty when the package's services are
        /// booked as listed.
        /// </summary>
        public static System.Collections.Generic.List<Models.PostazionePrestazionePacchetto> ElencoPostazionePrestazionePacchetto = new System.Collections.Generic.List<Models.PostazionePrestazionePacchetto>();

        /// <summary>
        /// The SAS address of the storage container last handed by the server (ChiediSAS).
        /// </summary>
        public static string StorageConnection;

        /// <summary>
        /// How many photos a service (DettaglioPrestazione) and the shop's gallery may have.
        /// </summary>
        public static int NMaxFotoPrestazione = 5;
        public static int NMaxFotoGalleria = 10;

        /// <summary>
        /// The client's documents are under "{shop's GUID}/{client's GUID}/" in the storage.
        /// </summary>
        public static string GUIDBarbierePerPdf => GUID_Barbiere;
        public static string GUIDClienteNeutroPerPdf => GUID_ClienteNeutro;

        /// <summary>
        /// The push-notification token of this device; none until a push service hands one.
        /// </summary>
        public static string TokenFCM;

        public App() : this(null)
        {
        }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Keeps the push token handed for the logged-in client; the push service that would take it
        /// is not part of this build.
        /// </summary>
        public static void AddDeviceUser(string token)
        {
            TokenFCM = token;
        }

        protected override async void OnInitialized()
        {
            InitializeComponent();
            // The cache (MonkeyCache) keeps its files under the app's id.
            MonkeyCache.FileStore.Barrel.ApplicationId = "MelroNex";

            // A client still logged in starts on the home page of the shop stored last.
            ID_ClienteNeutro = Preferences.Get("ID_ClienteNeutro", 0);
            ID_Cliente = Preferences.Get("ID_Cliente", 0);
            ID_Barbiere = Preferences.Get("ID_Barbiere", 0);
            GUID_Barbiere = Preferences.Get("GUID_Barbiere", null);
            GUID_ClienteNeutro = Preferences.Get("GUID_ClienteNeutro", null);

            if (ID_ClienteNeutro > 0 && ID_Barbiere > 0)
                await NavigationService.NavigateAsync("NavigationPage/MainPage");
            else
                await NavigationService.NavigateAsync("NavigationPage/FirstPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<FirstPage, FirstPageViewModel>();
            containerRegistry.RegisterForNavigation<ScansionaSubito, ScansionaSubitoViewModel>();
            containerRegistry.RegisterForNavigation<ScannerPage, ScannerPageViewModel>();
            containerRegistry.RegisterForNavigation<SceltaBarbiere, SceltaBarbiereViewModel>();
            containerRegistry.RegisterForNavigation<MainPage, MainPageViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<UserControls.TabbedNavigationBar, TabbedNavigationBarViewModel>();
            containerRegistry.RegisterForNavigation<CondizioniGenerali, CondizioniGeneraliViewModel>();
            containerRegistry.RegisterForNavigation<Privacy, PrivacyViewModel>();
            containerRegistry.RegisterDialog<DialogPrefissi, DialogPrefissiViewModel>();
            // My bookings (GestionePrenotazioniViewModel)
            containerRegistry.RegisterForNavigation<GestionePrenotazioni, GestionePrenotazioniViewModel>();

            // Booking (Prenota..., PrenotaOra, PrenotaConferma)
            containerRegistry.RegisterForNavigation<Prenota, PrenotaViewModel>();
            containerRegistry.RegisterForNavigation<PrenotaSceltaPostazione, PrenotaSceltaPostazioneViewModel>();
            containerRegistry.RegisterForNavigation<PrenotaSceltaPostazioneConFoto, PrenotaSceltaPostazioneViewModel>();
            containerRegistry.RegisterForNavigation<PrenotaData, PrenotaDataViewModel>();
            containerRegistry.RegisterForNavigation<PrenotaOra, PrenotaOraViewModel>();
            containerRegistry.RegisterForNavigation<PrenotaQuando5, PrenotaQuando5ViewModel>();
            Prism.Mvvm.ViewModelLocationProvider.Register<PrenotaQuando, PrenotaQuando5ViewModel>();
            containerRegistry.RegisterForNavigation<PrenotaConferma, PrenotaConfermaViewModel>();

            // Around the booking (reminder, calendar, payment, waiting list, packages)
            containerRegistry.RegisterForNavigation<PopUpCalendari, PopUpCalendariViewModel>();
            containerRegistry.RegisterForNavigation<PopUpSeSiLibera, PopUpSeSiLiberaViewModel>();

            // Recurring booking (PrenotazionePeriodica...)
            containerRegistry.RegisterForNavigation<PrenotazionePeriodicaGiorno, PrenotazionePeriodicaGiornoViewModel>();
            containerRegistry.RegisterForNavigation<DateRange, DateRangeViewModel>();
            containerRegistry.RegisterForNavigation<PrenotazionePeriodicaOra, PrenotazionePeriodicaOraViewModel>();
            containerRegistry.RegisterForNavigation<PrenotazionePeriodicaConferma, PrenotazionePeriodicaConfermaViewModel>();

            // Documents, orders, gift cards, subscriptions
            containerRegistry.RegisterForNavigation<MieiDocumenti, MieiDocumentiViewModel>();
            containerRegistry.RegisterForNavigation<GestioneDocumenti, GestioneDocumentiViewModel>();
            containerRegistry.RegisterForNavigation<DettaglioDocumento, DettaglioDocumentoViewModel>();
            containerRegistry.RegisterForNavigation<ElencoGiftCard, ElencoGiftCardViewModel>();
            containerRegistry.RegisterForNavigation<ListaPrenotazioniAssociateGiftCard, ListaPrenotazioniAssociateGiftCardViewModel>();
            containerRegistry.RegisterForNavigation<ElencoAbbonamenti, ElencoAbbonamentiViewModel>();
            containerRegistry.RegisterForNavigation<ListaPrenotazioniAssociateAbbonamento, ListaPrenotazioniAssociateAbbonamentoViewModel>();

            // Other pages (price list, rewards, gallery, notices, chat, messages, feedback, about)
            containerRegistry.RegisterForNavigation<ListinoPrestazioni, ListinoPrestazioniViewModel>();
            containerRegistry.RegisterForNavigation<DettaglioPrestazione, DettaglioPrestazioneViewModel>();
            containerRegistry.RegisterForNavigation<Premi>();
            containerRegistry.RegisterForNavigation<Galleria, GalleriaViewModel>();
            containerRegistry.RegisterForNavigation<Bacheca, BachecaViewModel>();
            containerRegistry.RegisterForNavigation<ChatBot, ChatBotViewModel>();
            containerRegistry.RegisterForNavigation<ProfiloMessaggi, ProfiloMessaggiViewModel>();
            containerRegistry.RegisterForNavigation<FeedBack, FeedBackViewModel>();
            containerRegistry.RegisterForNavigation<About, AboutViewModel>();
            containerRegistry.RegisterForNavigation<PopUpAttivaNotifiche, PopUpAttivaNotificheViewModel>();

            // Online shop (articles, cart, recipient, order)
            containerRegistry.RegisterForNavigation<ListinoArticoli, ListinoArticoliViewModel>();
            containerRegistry.RegisterForNavigation<Carrello, CarrelloViewModel>();
            containerRegistry.RegisterForNavigation<ProfiloDestinatario, ProfiloDestinatarioViewModel>();
            containerRegistry.RegisterForNavigation<FineOrdine, FineOrdineViewModel>();
            containerRegistry.RegisterForNavigation<ArticoloSuggerito, ArticoloSuggeritoViewModel>();

        }
    }
}
