/*
 * Drives the last step of a booking, from the summary screen to the written reservation.
 * InitializeAsync reads the chosen services, date, time slot, client and optional station from the
 * navigation parameters, fills the summary, loads the writable device calendars, and may require a
 * phone number or a real name before starting an optional countdown. The user either confirms
 * directly or, when a PayPal business account is configured, pays first: ConfermaEPaga loads an
 * auto-submitting form into a web view, and OnNavigating calls DoConferma once the success return
 * address appears. DoConferma writes the booking through HTTP function endpoints wrapped in Polly
 * retries, then clears cached booking lists, schedules a local notification and adds a calendar
 * event. _confermaEffettuato, _fascia, ElencoPrestazioni and _id_Prenotazione carry state between
 * these steps.
 */
using Acr.UserDialogs;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using ImageCircle.Forms.Plugin.Abstractions;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Plugin.Calendars;
using Plugin.Calendars.Abstractions;
using Plugin.LocalNotification;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelroNex.ViewModels
{
    public partial class PrenotaConfermaViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        #region Commands

        /// <summary>
        /// Each read of these expression-bodied properties wraps the method in a new
        /// DelegateCommand with no CanExecute predicate, so the commands can always run;
        /// IsEnabledConferma and IsEnabledAnnulla are separate properties that these commands do
        /// not consult.
        /// </summary>
        public DelegateCommand CalendarioCommand => new DelegateCommand(GoCalendario);
        public DelegateCommand ConfermaEPagaCommand => new DelegateCommand(ConfermaEPaga);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand ConfermaCommand => new DelegateCommand(DoConferma);
        public DelegateCommand AnnullaCommand => new DelegateCommand(Annulla);
        /// <summary>
        /// Built once in the constructor. It receives a URL string and passes it to OnNavigating,
        /// which compares it with the two return addresses written into the payment form.
        /// </summary>
        public DelegateCommand<string> NavigatingCommand { get; }

        #endregion Commands

        #region ObservableProperties 

        /// <summary>
        /// Set in the constructor from App.ID_BarbiereAppPersonalizzata: true when that id is above
        /// zero, false for zero or a negative value.
        /// </summary>
        private bool _isPersonalizzata;
        public bool IsPersonalizzata
        {
            get { return _isPersonalizzata; }
            set { SetProperty(ref _isPersonalizzata, value); }
        }

        /// <summary>
        /// Holds the HTML built by ConfermaEPaga. The constructor creates it with empty Html, and
        /// ConfermaEPaga replaces only its Html text, so the same source object stays bound
        /// throughout.
        /// </summary>
        private HtmlWebViewSource _testoHtmlWebViewSource;
        public HtmlWebViewSource TestoHtmlWebViewSource
        {
            get { return _testoHtmlWebViewSource; }
            set { SetProperty(ref _testoHtmlWebViewSource, value); }
        }

        /// <summary>
        /// Turned on once ConfermaEPaga has written the payment form, and off again when
        /// OnNavigating sees either the success or the cancel return address.
        /// </summary>
        private bool isVisibleWebView;
        public bool IsVisibleWebView
        {
            get { return isVisibleWebView; }
            set { SetProperty(ref isVisibleWebView, value); }
        }

        /// <summary>
        /// Set in InitializeAsync: shown only when a PayPal business account exists and the
        /// combined deposit and price total of the services is above zero.
        /// </summary>
        private bool isVisibleConfermaEPaga;
        public bool IsVisibleConfermaEPaga
        {
            get { return isVisibleConfermaEPaga; }
            set { SetProperty(ref isVisibleConfermaEPaga, value); }
        }

        /// <summary>
        /// Hidden in InitializeAsync when a PayPal business account exists and any service has a
        /// deposit, so in that case paying is the only way to confirm.
        /// </summary>
        private bool isVisibleConferma;
        public bool IsVisibleConferma
        {
            get { return isVisibleConferma; }
            set { SetProperty(ref isVisibleConferma, value); }
        }

        /// <summary>
        /// True while the countdown has more than five seconds left; StartTimer switches it off
        /// once Time drops below 6, together with the red background and white text.
        /// </summary>
        private bool _isVisibleClockBlack;
        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set { SetProperty(ref _isVisibleClockBlack, value); }
        }

        /// <summary>
        /// True when LeggiBarbiereTimerPrenotazione returns a non-zero number of seconds. Every
        /// Stopwatch.Stop call and the two-step rollback in GoBack depend on it, because Stopwatch
        /// exists only in timer mode.
        /// </summary>
        private bool _timerIsActive;
        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set { SetProperty(ref _timerIsActive, value); }
        }

        /// <summary>
        /// Created in InitializeAsync only when the timer is active, so the code that touches it
        /// checks TimerIsActive first; StartTimer reads Elapsed to compute the remaining seconds.
        /// </summary>
        private Stopwatch _stopwatch;
        public Stopwatch Stopwatch
        {
            get { return _stopwatch; }
            set { SetProperty(ref _stopwatch, value); }
        }

        /// <summary>
        /// Background colour of the countdown: transparent before it starts, white once StartTimer
        /// runs, red in the last five seconds.
        /// </summary>
        private Color _timerTextColor;
        public Color TimerTextColor
        {
            get { return _timerTextColor; }
            set { SetProperty(ref _timerTextColor, value); }
        }

        /// <summary>
        /// Text colour of the countdown: black until the last five seconds, when StartTimer
        /// switches it to white on the red background.
        /// </summary>
        private Color _coloreTestoTimer;
        public Color ColoreTestoTimer
        {
            get { return _coloreTestoTimer; }
            set { SetProperty(ref _coloreTestoTimer, value); }
        }

        /// <summary>
        /// Seconds left in the countdown, recomputed on every 100 ms tick as _nSeconds minus the
        /// whole seconds elapsed on Stopwatch.
        /// </summary>
        private int _time;
        public int Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        /// <summary>
        /// Taken from the navigation parameters and sent back unchanged through GoBack.
        /// </summary>
        private bool _sceltaPostazioneConFoto;
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }

        /// <summary>
        /// Filled only when more than one service is booked, with one description per line; with a
        /// single service it stays unset.
        /// </summary>
        private string _prestazioneSceltaCompleta;
        public string PrestazioneSceltaCompleta
        {
            get { return _prestazioneSceltaCompleta; }
            set { SetProperty(ref _prestazioneSceltaCompleta, value); }
        }

        /// <summary>
        /// Shared with the earlier pages through the "step" parameter. App.NStepPrenotazione
        /// indexes the entry for this page, and InitializeAsync and GoBack edit the entries in
        /// place instead of copying the list.
        /// </summary>
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }

        /// <summary>
        /// Cleared at the start of each booking or package request and set back to true when a
        /// request ends or its retries run out.
        /// </summary>
        private bool _isEnabledAnnulla;
        public bool IsEnabledAnnulla
        {
            get { return _isEnabledAnnulla; }
            set { SetProperty(ref _isEnabledAnnulla, value); }
        }

        /// <summary>
        /// Set to true only when the server reply contains GiaPresente, after the alert asking the
        /// user to choose another time slot.
        /// </summary>
        private bool _isVisibleSceltiAltroOrario;
        public bool IsVisibleSceltiAltroOrario
        {
            get { return _isVisibleSceltiAltroOrario; }
            set { SetProperty(ref _isVisibleSceltiAltroOrario, value); }
        }

        /// <summary>
        /// Colour string of the chosen station. It defaults to white here and is replaced in
        /// InitializeAsync when a station arrives with the parameters.
        /// </summary>
        private string _colorePostazione;
        public string ColorePostazione
        {
            get { return _colorePostazione; }
            set { SetProperty(ref _colorePostazione, value); }
        }

        /// <summary>
        /// Together with Postazione, set only when a non-null Postazione navigation parameter
        /// arrives.
        /// </summary>
        private bool _isVisiblePostazione;
        public bool IsVisiblePostazione
        {
            get { return _isVisiblePostazione; }
            set { SetProperty(ref _isVisiblePostazione, value); }
        }
        private string _postazione;
        public string Postazione
        {
            get { return _postazione; }
            set { SetProperty(ref _postazione, value); }
        }

        /// <summary>
        /// Free text sent as "note" with the booking. Null is turned into an empty string before
        /// sending, and App.PrenotazioneInCorsoNote is appended after " | Aggiunta: " when it is
        /// not empty.
        /// </summary>
        private string _note;
        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }


        /// <summary>
        /// Minutes before the appointment for the second calendar reminder. Preloaded from
        /// Helpers.Settings, and saved back there only when that reminder is actually added.
        /// </summary>
        private int _nMinutiSecondaNotificaCalendario;
        public int NMinutiSecondaNotificaCalendario
        {
            get { return _nMinutiSecondaNotificaCalendario; }
            set { SetProperty(ref _nMinutiSecondaNotificaCalendario, value); }
        }


        /// <summary>
        /// The Attiva... switches are all set to true in InitializeAsync; a reminder or a
        /// notification is produced only when its switch is on and its minutes are above zero.
        /// </summary>
        private bool _attivaSecondaNotificaCalendario;
        public bool AttivaSecondaNotificaCalendario
        {
            get { return _attivaSecondaNotificaCalendario; }
            set { SetProperty(ref _attivaSecondaNotificaCalendario, value); }
        }

        /// <summary>
        /// Minutes before the appointment for the first calendar reminder. It follows the same
        /// load-and-save rule as the second one.
        /// </summary>
        private int _nMinutiPrimaNotificaCalendario;
        public int NMinutiPrimaNotificaCalendario
        {
            get { return _nMinutiPrimaNotificaCalendario; }
            set { SetProperty(ref _nMinutiPrimaNotificaCalendario, value); }
        }


        private bool _attivaPrimaNotificaCalendario;
        public bool AttivaPrimaNotificaCalendario
        {
            get { return _attivaPrimaNotificaCalendario; }
            set { SetProperty(ref _attivaPrimaNotificaCalendario, value); }
        }

        /// <summary>
        /// Together with a non-empty NomeCalendarioScelto, decides whether DoConferma writes a
        /// calendar event.
        /// </summary>
        private bool _attivaCalendario;
        public bool AttivaCalendario
        {
            get { return _attivaCalendario; }
            set { SetProperty(ref _attivaCalendario, value); }
        }

        /// <summary>
        /// Minutes between the local notification and the start of the slot. Preloaded from
        /// Helpers.Settings.NMinutiAvviso and written back there whenever a notification is
        /// scheduled.
        /// </summary>
        private int _nMinutiNotifica;
        public int NMinutiNotifica
        {
            get { return _nMinutiNotifica; }
            set { SetProperty(ref _nMinutiNotifica, value); }
        }

        private bool _attivaNotifica;
        public bool AttivaNotifica
        {
            get { return _attivaNotifica; }
            set { SetProperty(ref _attivaNotifica, value); }
        }

        private bool _isVisibleNotifica;
        public bool IsVisibleNotifica
        {
            get { return _isVisibleNotifica; }
            set { SetProperty(ref _isVisibleNotifica, value); }
        }

        private bool _isVisibleCalendario;
        public bool IsVisibleCalendario
        {
            get { return _isVisibleCalendario; }
            set { SetProperty(ref _isVisibleCalendario, value); }
        }

        /// <summary>
        /// Name of the target calendar; an empty value means no event is written. LeggiCalendari
        /// picks it, and a "Calendario" navigation parameter overrides that choice because
        /// InitializeAsync reads the parameter afterwards.
        /// </summary>
        private string _nomeCalendarioScelto;
        public string NomeCalendarioScelto
        {
            get { return _nomeCalendarioScelto; }
            set { SetProperty(ref _nomeCalendarioScelto, value); }
        }

        /// <summary>
        /// Names of the calendars in _elencoCalendari, in the same order. GoCalendario opens the
        /// picker only when the list has entries, and its backing field is declared further down.
        /// </summary>
        public List<string> ElencoNomiCalendari
        {
            get { return _elencoNomiCalendari; }
            set { SetProperty(ref _elencoNomiCalendari, value); }
        }

        /// <summary>
        /// Image of the single booked service, or the embedded many.svg resource when several
        /// services are booked.
        /// </summary>
        private ImageSource _imageSourceImmagine;
        public ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set { SetProperty(ref _imageSourceImmagine, value); }
        }

        private bool _isPlaying;
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { SetProperty(ref _isPlaying, value); }
        }

        private bool _isVisibleCliente;
        public bool IsVisibleCliente
        {
            get { return _isVisibleCliente; }
            set { SetProperty(ref _isVisibleCliente, value); }
        }

        /// <summary>
        /// Busy flag raised around network calls and navigation. Several helpers set it to false
        /// when they finish, including while DoConferma is still running.
        /// </summary>
        private bool _iswaiting;
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        /// <summary>
        /// Turned off by each booking write. It comes back on in InitializeAsync, and in DoConferma
        /// only after a failed reply that doesn't contain GiaPresente.
        /// </summary>
        private bool _isEnabledConferma;
        public bool IsEnabledConferma
        {
            get { return _isEnabledConferma; }
            set { SetProperty(ref _isEnabledConferma, value); }
        }

        /// <summary>
        /// Day of the appointment. Only its date part is combined with _fascia.Inizio hours and
        /// minutes to get the appointment time used by the notification and the calendar event.
        /// </summary>
        private DateTime _data;
        public DateTime Data
        {
            get { return _data; }
            set { SetProperty(ref _data, value); }
        }

        /// <summary>
        /// Short label: the Oggi, Domani or Dopodomani resource text for today and the next two
        /// days, otherwise the abbreviated weekday followed by dd/MM.
        /// </summary>
        private String _dataVisualizzata;
        public string DataVisualizzata
        {
            get { return _dataVisualizzata; }
            set { SetProperty(ref _dataVisualizzata, value); }
        }

        /// <summary>
        /// Long label with the full weekday, day, month name and year. For today and the next two
        /// days it is prefixed with the same word used by DataVisualizzata.
        /// </summary>
        private String _dataVisualizzataCorpo;
        public string DataVisualizzataCorpo
        {
            get { return _dataVisualizzataCorpo; }
            set { SetProperty(ref _dataVisualizzataCorpo, value); }
        }

        /// <summary>
        /// Description of the single service, or the Varie resource text when several are booked.
        /// It is reused in the notification text and in the calendar event name.
        /// </summary>
        private string _prestazioneScelta;
        public string PrestazioneScelta
        {
            get { return _prestazioneScelta; }
            set { SetProperty(ref _prestazioneScelta, value); }
        }

        /// <summary>
        /// Description of the chosen time slot, copied from _fascia in InitializeAsync.
        /// </summary>
        private string _ora;
        public string Ora
        {
            get { return _ora; }
            set { SetProperty(ref _ora, value); }
        }
        #endregion Properties    


        /// <summary>
        /// Countdown length in seconds, read from the server; zero switches the timer off.
        /// </summary>
        private int _timerValue;
        /// <summary>
        /// Copy of _timerValue that StartTimer counts down from.
        /// </summary>
        private int _nSeconds;
        /// <summary>
        /// Only calendars that can edit events, filled by LeggiCalendari; ScriviEventoNelCalendario
        /// looks up the chosen name in this list.
        /// </summary>
        private List<Plugin.Calendars.Abstractions.Calendar> _elencoCalendari = new List<Plugin.Calendars.Abstractions.Calendar>();
        /// <summary>
        /// Client the booking is written for. When it differs from App.ID_Cliente, confirmation
        /// skips cache clearing, the notification, the calendar event, the payment record and the
        /// rating prompt.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Booking id parsed from the confirmation reply, 0 until a reply is parsed. It serves as
        /// the notification id, the Preferences key for the calendar link and the id in the
        /// paid-booking request.
        /// </summary>
        private int _id_Prenotazione;
        private string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// Chosen slot. It supplies the start time, the availability ids and the half-slot flags,
        /// and its package arrays are indexed in step with ElencoPrestazioni.
        /// </summary>
        private FasciaConNPostazioni _fascia;
        /// <summary>
        /// Never empty once InitializeAsync has passed the "Prestazioni" check, because an empty
        /// list sends the user back; DoConferma relies on this when it reads element 0 and strips a
        /// trailing bar.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private INavigationService _navigationService;
        /// <summary>
        /// Stops a second confirmation. It is set before the first await, so another tap while the
        /// requests run does nothing, and it is reset only on a failure other than GiaPresente.
        /// </summary>
        private bool _confermaEffettuato = false;
        /// <summary>
        /// Business account for the payment form, read in InitializeAsync; an empty value hides the
        /// pay button.
        /// </summary>
        private string PayPalBusiness;
        public List<string> _elencoNomiCalendari;
        /// <summary>
        /// Optional station. GoCalendario and GoBack pass it on only when it is not null.
        /// </summary>
        private Postazione postazioneScelta;
        private ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        /// <summary>
        /// These services are resolved from Xamarin DependencyService on every read; nothing is
        /// cached.
        /// </summary>
        private static ILocalNotificationService NotificationCenter => Xamarin.Forms.DependencyService.Get<ILocalNotificationService>();
        private static IRatingService RatingService => Xamarin.Forms.DependencyService.Get<IRatingService>();
        private static IPassKitWallet PassKitWallet => Xamarin.Forms.DependencyService.Get<IPassKitWallet>();
        /// <summary>
        /// True when any service has a deposit above zero. It decides both the button visibility
        /// and whether the payment covers deposits or full prices.
        /// </summary>
        private bool esisteCaparra;
        /// <summary>
        /// Set only when OnNavigating sees the success return address; DoConferma then records the
        /// payment.
        /// </summary>
        private bool _pagatoPayPal;
        /// <summary>
        /// Amount computed by ConfermaEPaga and sent later by ScriviPrenotazionePagata2; it stays
        /// zero unless a payment was started.
        /// </summary>
        private decimal importoDaPagare = decimal.Zero;

        /// <summary>
        /// Sets display defaults only; everything about the booking itself arrives later through
        /// InitializeAsync.
        /// </summary>
        public PrenotaConfermaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                IsPersonalizzata = true;
            }
            else
            {
                IsPersonalizzata = false;
            }

            TimerTextColor = Color.Transparent;
            ColoreTestoTimer = Color.Black;
            NomeCalendarioScelto = "";
            IsWaiting = false;
            ColorePostazione = "#FFFFFF";
            IsVisibleSceltiAltroOrario = false;
            IsVisibleConferma = true;
            IsVisibleConfermaEPaga = false;
            IsVisibleWebView = false;

            NavigatingCommand = new DelegateCommand<string>(OnNavigating);
            TestoHtmlWebViewSource = new HtmlWebViewSource();
            TestoHtmlWebViewSource.Html = "";
            _pagatoPayPal = false;
        }

        #region Navigazione
        /// <summary>
        /// Opens PopUpCalendari with the keys InitializeAsync reads, plus the editable calendar
        /// list and a "VaiA" value naming this page. It does nothing when no editable calendar was
        /// found, and the navigation is not awaited.
        /// </summary>
        public void GoCalendario()
        {
            if (ElencoNomiCalendari.Count > 0)
            {
                NavigationParameters parameters = new NavigationParameters
                {
                     { "Prestazioni", ElencoPrestazioni },
                     { "Data", Data },
                     { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                     { "Fascia", _fascia },
                     { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                     { "elenco", _elencoCalendari },
                     { "VaiA", "PrenotaConferma" },
                     { "step", ListaStepsDaVisualizzare },
                     { "elencoPP", elencoPP }
                };

                if (postazioneScelta != null)
                    parameters.Add("Postazione", postazioneScelta);

                _navigationService.NavigateAsync("PopUpCalendari", parameters);
            }
        }
        /// <summary>
        /// Returns to the slot-choice page and undoes the progress marker. It is also called by the
        /// timer callback when the countdown reaches zero.
        /// </summary>
        public async void GoBack()
        {
            // Stopping Stopwatch makes the StartTimer callback return false on its next tick,
            // which ends the countdown.
            if(TimerIsActive)
            {
                Stopwatch.Stop();
            }

            if (TimerIsActive)
            {
                // In timer mode two step entries are blanked. For example, with
                // App.NStepPrenotazione at 4, entries 4 and 3 are cleared and the counter ends at
                // 2; without the timer only entry 4 is cleared and the counter ends at 3.
                for (int i = 0; i < 2; i++)
                {
                    ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Descrizione = "";
                    ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Colore = Color.White;
                    ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Opacity = 0.5f;
                    App.NStepPrenotazione--;
                }
            }
            else
            {
                ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Descrizione = "";
                ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Colore = Color.White;
                ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Opacity = 0.5f;
                App.NStepPrenotazione--;
            }

            // Sends the booking state back, including the step list as edited above, and adds the
            // station only when one was chosen.
            var parameters = new NavigationParameters
                {
                     { "Prestazioni", ElencoPrestazioni },
                     { "Data", _data },
                     { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                     { "Fascia", _fascia },
                     { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                     { "step", ListaStepsDaVisualizzare },
                     { "elencoPP", elencoPP },
                     { "SceltaPostazioneConFoto", SceltaPostazioneConFoto}
                };

            if (postazioneScelta != null)
                parameters.Add("Postazione", postazioneScelta);

            // Raises the busy flag and waits 200 ms before navigating.
            IsWaiting = true;
            await Task.Delay(200);

            // "COQU" and "COQU2" both lead to PrenotaQuando5; any other value of
            // App.OrdinePrenotazione leads to PrenotaData.
            if (App.OrdinePrenotazione == "COQU")
            {
                await _navigationService.NavigateAsync("PrenotaQuando5", parameters);
            }
            else if (App.OrdinePrenotazione == "COQU2")
            {
                await _navigationService.NavigateAsync("PrenotaQuando5", parameters);
            }
            else
            {
                await _navigationService.NavigateAsync("PrenotaData", parameters);
            }
        }

        /// <summary>
        /// Abandons the booking without writing anything: it logs the event, stops the countdown
        /// and goes to MainPage.
        /// </summary>
        public void Annulla()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Annulla");

            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }

            // On iOS a relative path is pushed; elsewhere the leading slash makes Prism replace
            // the whole navigation stack with MainPage.
            if (Device.RuntimePlatform == Device.iOS)
                _navigationService.NavigateAsync("MainPage");
            else
                _navigationService.NavigateAsync("/MainPage");
        }

        #endregion Navigazione
        #region Action

        /// <summary>
        /// Prepares the payment. It stops the countdown, computes the amount and item label, and
        /// loads a hidden form that submits itself; the booking is written only later, when
        /// OnNavigating sees the success return.
        /// </summary>
        private void ConfermaEPaga()
        {
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }

            // With a deposit on any service only deposits are charged. For example, deposits 0 and
            // 5.00 charge 5.00 as "Caparra"; with no deposits and prices 15.00 and 10.50, 25.50 is
            // charged as "Prenotazione".
            importoDaPagare = decimal.Zero;
            string tipo = "";
            if(esisteCaparra)
            {
                importoDaPagare = ElencoPrestazioni.Sum(x => x.Caparra);
                tipo = "Caparra";
            }
            else
            {
                importoDaPagare = ElencoPrestazioni.Sum(x => x.Prezzo);
                tipo = "Prenotazione";
            }

            StringBuilder sb = new StringBuilder();
            // The form posts to the PayPal web payment endpoint with the _xclick command, the
            // business account read in InitializeAsync, the amount, EUR currency and the two
            // return addresses.
            sb.AppendLine("<form action=\"https://www.paypal.com/cgi-bin/webscr\" method=\"post\" target=\"_top\" id=\"FormPayPal\" hidden>");
            sb.AppendLine("<input type=\"hidden\" name=\"cmd\" value=\"_xclick\">");
            sb.Append("<input type=\"hidden\" name=\"business\" value=\"");
            sb.Append(PayPalBusiness);
            sb.AppendLine("\">");
            sb.AppendLine("<input type=\"hidden\" name=\"lc\" value=\"IT\" >");
            sb.Append("<input type=\"hidden\" name=\"item_name\" value=\"");
            sb.AppendLine(tipo);
            sb.AppendLine("\" > ");
            sb.Append("<input type=\"hidden\" name=\"item_number\" value=\"");
            // Item number taken from the current time with "hhmmddMMyyyy": 12-hour hour, minutes,
            // day, month and four-digit year. At 3:07 pm, for example, it starts with "0307".
            sb.Append(DateTime.Now.ToString("hhmmddMMyyyy"));
            sb.AppendLine("\" > ");
            sb.Append("<input type=\"hidden\" name=\"amount\" value=\"");
            // "###0.00" gives two decimals and no grouping. Under a culture with a comma decimal
            // separator, 25.5 formats as "25,50", and the Replace turns it into "25.50", so the
            // amount always carries a dot.
            sb.Append(importoDaPagare.ToString("###0.00").Replace(",", "."));
            sb.AppendLine("\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"currency_code\" value=\"EUR\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"button_subtype\" value=\"services\"> ");
            sb.AppendLine("<input type=\"hidden\" name=\"no_note\" value=\"1\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"no_shipping\" value=\"1\"> ");
            sb.AppendLine("<input type=\"hidden\" name=\"rm\" value=\"1\" > ");
            // These two return addresses must match the prefixes OnNavigating checks; changing one
            // without the other leaves the web view showing the return page with no confirmation.
            sb.AppendLine("<input type=\"hidden\" name=\"return\" value=\"http://www.payment-return.example/ok.html\" > ");
            sb.AppendLine("<input type=\"hidden\" name=\"cancel_return\" value=\"http://www.payment-return.example/ko.html\">");
            sb.AppendLine("<input type=\"hidden\" name=\"bn\" value= \"PP -BuyNowBF:btn_buynowCC_LG.gif:NonHosted\" > ");
            sb.AppendLine("<input type=\"image\" src=\"https://www.paypalobjects.com/it_IT/IT/i/btn/btn_buynowCC_LG.gif\" border = \"0\" name = \"submit\" alt = \"PayPal è il metodo rapido e sicuro per pagare e farsi pagare online.\" > ");
            sb.AppendLine("<img alt=\"\" border=\"0\" src =\"https://www.paypalobjects.com/it_IT/i/scr/pixel.gif\" width =\"1\" height =\"1\" > ");
            sb.AppendLine("</form>");
            // The script submits the form once the document has loaded, so the web view moves
            // straight to the payment page without the user pressing the image button.
            sb.AppendLine("<script>");
            sb.AppendLine("document.addEventListener(\"DOMContentLoaded\", function() {");
            sb.AppendLine("document.getElementById(\"FormPayPal\").submit();");
            sb.AppendLine("});");
            sb.AppendLine("</script>");

            // Replacing Html on the bound source and showing the web view starts the payment; from
            // here on, control comes back only through OnNavigating.
            TestoHtmlWebViewSource.Html = sb.ToString();
            IsVisibleWebView = true;
        }

        /// <summary>
        /// Compares with StartsWith, so a query string after a return address still matches.
        /// Success hides the web view, marks the payment and confirms; cancel hides it, alerts and
        /// leaves through Annulla without writing the booking; any other address is ignored.
        /// </summary>
        private void OnNavigating(string url)
        {
            if (url.StartsWith("http://www.payment-return.example/ok.html"))
            {
                IsVisibleWebView = false;
                _pagatoPayPal = true;
                DoConferma();
            }
            else if (url.StartsWith("http://www.payment-return.example/ko.html"))
            {
                IsVisibleWebView = false;
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Pagamento Ordine", "C'è stato un errore nel pagamento, oppure è stato annullato.", "OK");
                _pagatoPayPal = false;
                Annulla();
            }

        }


        /// <summary>
        /// Writes the booking and then runs the follow-ups for the client's own bookings. In order:
        /// stop the countdown, guard against repeats, require a codice fiscale when needed, write
        /// the rows, parse the booking id, clear caches, schedule the notification and the calendar
        /// event, and navigate away.
        /// </summary>
        public async void DoConferma()
        {
            IsWaiting = true;

            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }

            // Calls after the first one only raise IsWaiting and stop the timer, then return.
            if (!_confermaEffettuato)
            {
                _confermaEffettuato = true;
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Conferma");

                // When LeggiFEBarbiere returns true, a valid codice fiscale is required before
                // writing. The stored one is checked first, and if it is invalid a prompt that
                // cannot be cancelled repeats until a valid code is entered and stored.
                if (await LeggiInformazioniMancanti.LeggiFEBarbiere(App.ID_Barbiere))
                {
                    bool OKCF = false;
                    string StringaCF = await LeggiInformazioniMancanti.LeggiCodiceFiscale();
                    if (!CheckCodiceFiscale.VerificaCodiceFiscale(StringaCF))
                    {
                        IsWaiting = false;
                        PromptConfig DatiPrompt;
                        PromptResult FormCF;
                        do
                        {
                            DatiPrompt = new PromptConfig();
                            DatiPrompt.InputType = InputType.Default;
                            DatiPrompt.OkText = AppResources.Avanti;
                            DatiPrompt.CancelText = AppResources.Annulla;
                            DatiPrompt.IsCancellable = false;
                            DatiPrompt.Message = AppResources.InserisciCodiceFiscale;
                            DatiPrompt.Title = AppResources.CodiceFiscaleObbligatorioPrenotazione;
                            DatiPrompt.Text = "";
                            FormCF = await UserDialogs.Instance.PromptAsync(DatiPrompt);
                            // A blank entry just shows the prompt again with no message. Input is
                            // upper-cased before CheckCodiceFiscale verifies it, and an invalid
                            // code shows an alert before the next round.
                            if (FormCF.Ok && !string.IsNullOrWhiteSpace(FormCF.Text))
                            {
                                IsWaiting = true;
                                StringaCF = FormCF.Text.ToUpper();
                                if (CheckCodiceFiscale.VerificaCodiceFiscale(StringaCF))
                                {
                                    OKCF = true;
                                    LeggiInformazioniMancanti.ScriviCodiceFiscale(StringaCF);
                                }
                                else
                                {
                                    IsWaiting = false;
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.CodiceFiscaleObbligatorio, AppResources.CodiceFiscaleValido, AppResources.AlertOK);
                                    OKCF = false;
                                }
                            }
                        } while (!OKCF);
                    }
                }

                string risultato = "";
                // The branch is chosen by the first service alone: ID_PostazionePerRiga above zero
                // selects the package path, with one write per row; otherwise a single write
                // carries the whole list.
                if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
                {
                    int id_PrenotazionePacchetto = 0;
                    int ID_PrestazioneDaScrivere = 0;
                    int ID_DisponibilitaDaScrivere = 0;
                    int ID_PostazioneNellaDisponibilita = 0;
                    ObservableCollection<int> elencoPrestazioniGiaUsate = new ObservableCollection<int>();

                    // Rows with ID 0 or below are skipped completely. When row 0 is one of them,
                    // no package booking is created and id_PrenotazionePacchetto stays 0 for the
                    // other rows.
                    for (int i = 0; i < ElencoPrestazioni.Count; i++)
                    {
                        if (ElencoPrestazioni[i].ID > 0)
                        {
                            if (i == 0)
                            {
                                // The package booking is created once, before the first row. For a
                                // reply such as "OK|12", the text after the bar gives 12; without
                                // "OK" or a bar, the rows are written with package id 0.
                                string strID = await ScriviPrenotazionePacchetto(ElencoPrestazioni[i].ID_PrestazionePacchetto);
                                if (strID.Contains("OK"))
                                {
                                    int pos = strID.IndexOf("|");
                                    if (pos > -1)
                                    {
                                        int.TryParse(strID.Substring(pos + 1), out id_PrenotazionePacchetto);
                                    }
                                }
                            }

                            // Without a station-to-service map, each row writes its own service id
                            // with the availability at the same index of
                            // _fascia.ID_DisponibilitaPacchetto.
                            if (App.ElencoPostazionePrestazionePacchetto.Count == 0)
                            {
                                ID_PrestazioneDaScrivere = ElencoPrestazioni[i].ID;
                                ID_DisponibilitaDaScrivere = _fascia.ID_DisponibilitaPacchetto[i];
                            }
                            else
                            {
                                // With a map, the service is chosen from the station that owns
                                // this availability, asked for over HTTP. ID_PrestazioneDaScrivere
                                // is reset to 0 so that an unmatched row is not written.
                                ID_DisponibilitaDaScrivere = _fascia.ID_DisponibilitaPacchetto[i];
                                ID_PrestazioneDaScrivere = 0;
                                ID_PostazioneNellaDisponibilita = await LeggiIDPostazioneDaIDDisponibilita(_fascia.ID_DisponibilitaPacchetto[i]);
                                if (ID_PostazioneNellaDisponibilita > 0)
                                {
                                    var pp = App.ElencoPostazionePrestazionePacchetto.FirstOrDefault(s => s.ID_Postazione == ID_PostazioneNellaDisponibilita);
                                    if (pp != null)
                                    {
                                        // Services already written are skipped, so two rows on the
                                        // same station get different services. For example, if
                                        // station 3 maps to services 20 and 21, the first row on
                                        // it writes 20 and the second writes 21; a third finds
                                        // nothing left and is not written.
                                        if (!elencoPrestazioniGiaUsate.Contains(pp.ID_Prestazione))
                                        {
                                            ID_PrestazioneDaScrivere = pp.ID_Prestazione;
                                        }
                                        else
                                        {
                                            foreach (var item in App.ElencoPostazionePrestazionePacchetto)
                                            {
                                                if (
                                                    item.ID_Postazione == ID_PostazioneNellaDisponibilita &&
                                                    !elencoPrestazioniGiaUsate.Contains(item.ID_Prestazione)
                                                   )
                                                {
                                                    ID_PrestazioneDaScrivere = item.ID_Prestazione;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A row is written only when both ids are positive. Each reply is
                            // followed by a bar, so replies "OK|57" and "OK|58" accumulate as
                            // "OK|57|OK|58|".
                            if (ID_PrestazioneDaScrivere > 0 && ID_DisponibilitaDaScrivere > 0)
                            {
                                risultato += await ScriviConferma("id_prestazione",
                                                                  ID_PrestazioneDaScrivere.ToString(),
                                                                  ID_DisponibilitaDaScrivere.ToString(),
                                                                  _fascia.InizioMezzaFasciaPacchetto[i],
                                                                  id_PrenotazionePacchetto
                                                                  );
                                risultato += "|";
                                elencoPrestazioniGiaUsate.Add(ID_PrestazioneDaScrivere);
                            }
                        }
                    }
                }
                else
                {
                    // Service ids joined with bars: ids 4 and 9 give "4|9" once Remove strips the
                    // trailing bar. ElencoPrestazioni is never empty here, so there is always a
                    // bar to strip.
                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.ToList().Select(s => new { s.ID }).ToList().ForEach(s => 
                    { sb.Append(s.ID.ToString() + "|"); });
                    sb.Remove(sb.Length - 1, 1);

                    // Availability ids are joined the same way, with a flag that skips the
                    // separator before the first one: 10 and 11 give "10|11".
                    bool primaVolta = true;
                    StringBuilder sb2 = new StringBuilder();
                    foreach (int id_disponibilita in _fascia.ID_Disponibilita)
                    {
                        if(primaVolta)
                        {
                            primaVolta = false;
                        }
                        else
                        {
                            sb2.Append("|");
                        }
                        sb2.Append(id_disponibilita);
                    }

                    // All services and availabilities go in one request under the "prestazioni"
                    // key, with package id 0.
                    risultato = await ScriviConferma("prestazioni",
                                                     sb.ToString(),
                                                     sb2.ToString(),
                                                     _fascia.InizioMezzaFascia,
                                                     0);
                    // Because of this bar, risultato is never empty on this path: a failed write
                    // ("") becomes "|", which contains neither "OK" nor "GiaPresente" and so ends
                    // in the retry branch below.
                    risultato += "|";

                }

                // Only the package path can leave risultato empty, when no row was written.
                if (risultato != "")
                {
                    // A single "OK" anywhere in the accumulated replies counts as success for the
                    // whole booking.
                    if (risultato.Contains("OK"))
                    {
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Conferma | OK");

                        // The booking id is the text between the first two bars. For "OK|57|",
                        // pos1 is 2 and pos2 is 5, so Substring(3, 2) gives "57". Text that isn't
                        // a number leaves _id_Prenotazione at 0, which skips all follow-ups.
                        int pos1 = risultato.IndexOf("|");
                        int pos2 = risultato.IndexOf("|", pos1 + 1);
                        if (pos1 > -1 && pos2 > -1)
                        {
                            int.TryParse(risultato.Substring(pos1 + 1, pos2 - pos1 - 1), out _id_Prenotazione);
                        }

                        if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                        {

                            if (_id_Prenotazione > 0)
                            {
                                // Empties the cached next-booking, booking-list and upcoming-count
                                // entries of this client, so the next read under these keys finds
                                // no cached value.
                                string chiaveProssima = "LeggiProssima|" + App.ID_Cliente.ToString();
                                MonkeyCache.FileStore.Barrel.Current.Empty(key: chiaveProssima);
                                string chiave = "ListaPrenotazioni|" + App.ID_Cliente.ToString();
                                MonkeyCache.FileStore.Barrel.Current.Empty(key: chiave);
                                string chiaveContaProssime = "ContaProssimePrenotazioni|" + App.ID_Cliente;
                                MonkeyCache.FileStore.Barrel.Current.Empty(key: chiaveContaProssime);

                                // Records the payment using the booking id just parsed and the
                                // amount computed by ConfermaEPaga.
                                if (_pagatoPayPal)
                                {
                                    PrenotazionePagata();
                                }

                                // The extra text is fetched only when a notification or a calendar
                                // event will actually be written; both use it.
                                string testoAggiunto = "";
                                if ((AttivaNotifica && NMinutiNotifica > 0) || (AttivaCalendario && NomeCalendarioScelto != ""))
                                {
                                    string strTestoAggiuntivo = await LeggiInformazioniMancanti.LeggiTestoAggiuntivoLocalNotification();
                                    testoAggiunto = strTestoAggiuntivo;
                                }

                                // For example, a slot starting at 15:30 with NMinutiNotifica at 30
                                // gives a NotifyTime of 15:00 on the day of Data, with seconds set
                                // to zero. Using the booking id as NotificationId gives each
                                // booking its own notification.
                                if (AttivaNotifica && NMinutiNotifica > 0)
                                {
                                    Helpers.Settings.NMinutiAvviso = NMinutiNotifica;

                                    string Title = $"{AppResources.Prenotazione} {Helpers.Settings.NomeBarbiere}";
                                    string Description = $"{AppResources.Tra} {_nMinutiNotifica.ToString()} min. {Helpers.Settings.NomeBarbiere} {AppResources.TiAspettaPer} {PrestazioneScelta}";
                                    if (!string.IsNullOrEmpty(testoAggiunto))
                                    {
                                        Description += ". " + testoAggiunto;
                                    }

                                    DateTime _tempDataOra = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);

                                    var notification = new NotificationRequest
                                    {
                                        BadgeNumber = 1,
                                        Description = Description,
                                        Title = Title,
                                        NotificationId = _id_Prenotazione,
                                        Schedule = new NotificationRequestSchedule
                                        {
                                            NotifyTime = _tempDataOra.AddMinutes(-_nMinutiNotifica)
                                        }
                                    };
                                    await LocalNotificationCenter.Current.Show(notification);
                                }

                                if (AttivaCalendario && NomeCalendarioScelto != "")
                                {
                                    await ScriviEventoNelCalendario(testoAggiunto);
                                }

                                // Only iOS phones show the rating prompt; other platforms and iOS
                                // tablets only log an event.
                                if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
                                {
                                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | iOS");
                                    RatingService.ShowRatingPrompt();
                                }
                                else
                                {
                                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Conferma | Chiedi Rating | Android");
                                }

                                // When the barber sells products, a suggested article is looked up
                                // from the booked service ids, joined as "4|9" again. A found
                                // article opens ArticoloSuggerito; otherwise, as in every other
                                // branch, the app returns to MainPage.
                                if (await LeggiInformazioniMancanti.LeggiEcommerceBarbiere(App.ID_Barbiere))
                                {
                                    StringBuilder sb = new StringBuilder();
                                    ElencoPrestazioni.ToList().Select(s => new { s.ID }).ToList().ForEach(s => 
                                    { sb.Append(s.ID.ToString() + "|"); });
                                    sb.Remove(sb.Length - 1, 1);

                                    Articolo articolo = new Articolo();
                                    articolo = await LeggiInformazioniMancanti.LeggiArticoloSuggerito(sb.ToString());
                                    if (articolo != null)
                                    {
                                        var parameters = new NavigationParameters();
                                        parameters.Add("Scheda", articolo);
                                        IsWaiting = false;
                                        await _navigationService.NavigateAsync("ArticoloSuggerito", parameters);
                                        // Each branch lowers IsWaiting and returns right after
                                        // navigating.
                                        return;
                                    }
                                    else
                                    {
                                        IsWaiting = false;
                                        if (Device.RuntimePlatform == Device.iOS)
                                            await _navigationService.NavigateAsync("MainPage");
                                        else
                                            await _navigationService.NavigateAsync("/MainPage");
                                        return;
                                    }
                                }
                                else
                                {
                                    IsWaiting = false;
                                    if (Device.RuntimePlatform == Device.iOS)
                                        await _navigationService.NavigateAsync("MainPage");
                                    else
                                        await _navigationService.NavigateAsync("/MainPage");
                                    return;
                                }
                            }
                            else
                            {
                                IsWaiting = false;
                                if (Device.RuntimePlatform == Device.iOS)
                                    await _navigationService.NavigateAsync("MainPage");
                                else
                                    await _navigationService.NavigateAsync("/MainPage");
                                return;
                            }
                        }
                        else
                        {
                            IsWaiting = false;
                            if (Device.RuntimePlatform == Device.iOS)
                                await _navigationService.NavigateAsync("MainPage");
                            else
                                await _navigationService.NavigateAsync("/MainPage");
                            return;
                        }
                    }
                    else
                    {
                        // This event is logged for every reply without "OK", including empty
                        // replies from network failures.
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Conferma | GiaPresente");

                        // The slot is already taken. _confermaEffettuato stays true and Conferma
                        // stays disabled, so the only way on is another time slot.
                        if (risultato.Contains("GiaPresente"))
                        {
                            IsWaiting = false;
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ConfermaPrenotazione, AppResources.ScegliUnAltraFasciaOrariaPerPrenotare, AppResources.AlertOK);
                            IsVisibleSceltiAltroOrario = true;
                        }
                        else
                        {
                            // The booking was not written (no answer, or a refusal): it can be confirmed again.
                            IsWaiting = false;
                            _confermaEffettuato = false;
                            IsEnabledConferma = true;
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.ConfermaPrenotazione, AppResources.RichiestaNonInviata, AppResources.AlertOK);
                        }
                    }
                }
            }
        }

        #endregion Action
        #region FunzioniDiConferma

        /// <summary>
        /// Wraps ScriviConferma2 in a Polly policy. WebException, HttpRequestException or
        /// TimeoutException trigger up to 5 retries after 2, 4, 8, 16 and 32 seconds (2 to the
        /// power of the attempt), so at most six attempts with 62 seconds of waiting;
        /// ExecuteAndCaptureAsync returns the outcome instead of throwing.
        /// </summary>
        private async Task<string> ScriviConferma(string nomeChiave,
                                                  string valoreCampo,
                                                  string elencoDisponibilita,
                                                  bool InizioMezzaFascia,
                                                  int ID_PrenotazionePacchetto)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviConferma");
            var esito =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAndCaptureAsync(async () => await ScriviConferma2(nomeChiave,valoreCampo,elencoDisponibilita, InizioMezzaFascia, ID_PrenotazionePacchetto));
            if (esito.FinalException != null)
            {
                // The last retry failed too: no answer.
                IsEnabledAnnulla = true;
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Conferma | KO");
                return "";
            }
            return esito.Result;
        }

        /// <summary>
        /// Makes one attempt. The exception filter lets the three retryable types escape to the
        /// policy and turns any other exception into an empty reply.
        /// </summary>
        private async Task<string> ScriviConferma2(string nomeChiave,
                                                   string valoreCampo,
                                                   string elencoDisponibilita,
                                                   bool inizioMezzaFascia,
                                                   int ID_PrenotazionePacchetto)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviConferma2");
            // Both buttons are disabled during the request. When a retryable exception escapes,
            // the line re-enabling Annulla below is skipped, so it stays off until a later attempt
            // finishes or ScriviConferma gives up.
            IsEnabledConferma = false;
            IsEnabledAnnulla = false;

            string risultato = "";
            if (Note == null)
                Note = "";

            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var headers = client.DefaultRequestHeaders;
                    // Each endpoint has its own function key, fetched for each call by its address
                    // and sent in the x-functions-key header.
                    string key = await LeggiInformazioniMancanti.RecuperaKey("https://booking-functions.example/api/CreaPrenotazione");
                    headers.Add("x-functions-key", key);

                    string noteDaScrivere = Note;
                    if (!string.IsNullOrEmpty(App.PrenotazioneInCorsoNote))
                    {
                        noteDaScrivere += " | Aggiunta: " + App.PrenotazioneInCorsoNote;
                    }

                    // "tipo" and "creatore" are fixed; nomeChiave is "id_prestazione" for a single
                    // package row or "prestazioni" for a bar-joined list; the half-slot flag is
                    // sent as "1" or "0".
                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "tipo", "S"},
                        { "creatore", "C"},
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString()},
                        { nomeChiave, valoreCampo},
                        { "id_disponibilita", elencoDisponibilita }, 
                        { "note", noteDaScrivere},
                        { "InizioMezzaFascia",  (inizioMezzaFascia) ? "1" : "0" },
                        { "id_prenotazionepacchetto",  ID_PrenotazionePacchetto.ToString() }
                    };

                    // App.Qualunque is sent as the text "True" or "False".
                    if (App.Qualunque)
                    { ArrayDati.Add("qualunque", "True"); }
                    else
                    { ArrayDati.Add("qualunque", "False"); }

                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");
                    string url;
                    url = string.Format($"https://booking-functions.example/api/CreaPrenotazione");
                    // The reply body is returned whatever the HTTP status; DoConferma interprets
                    // it only by searching for "OK" and "GiaPresente".
                    HttpResponseMessage response = await client.PostAsync(url, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
            {
                error = e;
            }
            IsEnabledAnnulla = true;

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | Conferma | KO");
                return "";
            }
            else
            {
                return risultato;
            }
        }
        /// <summary>
        /// Uses the same retry policy as ScriviConferma: up to six attempts, 62 seconds of waiting
        /// at most, and an empty string once they are exhausted.
        /// </summary>
        private async Task<string> ScriviPrenotazionePacchetto(int ID_PrestazionePacchetto)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto");
            var esito =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAndCaptureAsync(async () => await ScriviPrenotazionePacchetto2(ID_PrestazionePacchetto));
            if (esito.FinalException != null)
            {
                // The last retry failed too: no answer.
                IsEnabledAnnulla = true;
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto2 | KO");
                return "";
            }
            return esito.Result;
        }
        /// <summary>
        /// Creates the package booking in one attempt, sending only the package service id. The
        /// retryable exceptions escape to the policy; any other exception gives an empty reply.
        /// </summary>
        private async Task<string> ScriviPrenotazionePacchetto2(int ID_PrestazionePacchetto)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto2");
            IsEnabledConferma = false;
            IsEnabledAnnulla = false;

            string risultato = "";
            if (Note == null)
                Note = "";

            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    var headers = client.DefaultRequestHeaders;
                    string key = await LeggiInformazioniMancanti.RecuperaKey("https://booking-functions.example/api/CreaPrenotazionePacchetto");
                    headers.Add("x-functions-key", key);

                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "id_prestazionepacchetto", ID_PrestazionePacchetto.ToString()}
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");
                    string url;
                    url = string.Format($"https://booking-functions.example/api/CreaPrenotazionePacchetto");
                    HttpResponseMessage response = await client.PostAsync(url, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
            {
                error = e;
            }
            IsEnabledAnnulla = true;

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePacchetto2 | KO");
                return "";
            }
            else
            {
                return risultato;
            }
        }
        /// <summary>
        /// Records the payment for _id_Prenotazione through ScriviPrenotazionePagata.
        /// </summary>
        private async Task PrenotazionePagata()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | PrenotazionePagata");
            string strID = await ScriviPrenotazionePagata();
            if (strID != "")
            {
                if (strID.Contains("OK"))
                {
                }
            }
        }
        /// <summary>
        /// ExecuteAsync would rethrow a retryable exception once the retries run out;
        /// ScriviPrenotazionePagata2 catches every exception itself and returns an empty string
        /// instead.
        /// </summary>
        private async Task<string> ScriviPrenotazionePagata()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePagata");
            string resultString =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () => await ScriviPrenotazionePagata2());
            return resultString;
        }
        private async Task<string> ScriviPrenotazionePagata2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPrenotazionePagata2");

            string risultato = "";

            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url;
                    url = string.Format($"https://booking-functions.example/api/PrenotazionePagata");
                    var headers = client.DefaultRequestHeaders;
                    string key = await LeggiInformazioniMancanti.RecuperaKey(url);
                    headers.Add("x-functions-key", key);

                    // "id" is the booking id parsed in DoConferma, and "importo" is the amount
                    // computed by ConfermaEPaga, formatted with the current culture.
                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "id", _id_Prenotazione.ToString()},
                        { "importo", importoDaPagare.ToString()}
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | PrenotazionePagata | KO");
                return "";
            }
            else
            {
                return risultato;
            }
        }
        /// <summary>
        /// Adds the appointment to the chosen calendar, with up to two reminders, and stores a link
        /// from the booking id to the created event.
        /// </summary>
        private async Task ScriviEventoNelCalendario(string TestoAggiuntivo)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviEventoNelCalendario");
            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;

                // Start time is the same combination of Data and _fascia.Inizio that the local
                // notification uses.
                DateTime _tempDataOra = new DateTime(Data.Year, Data.Month, Data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);

                List<CalendarEventReminder> eventReminders = new List<CalendarEventReminder>();

                // Two separate reminder objects keep their own TimeBefore values. The Reminders
                // list is assigned only when at least one reminder was added.
                CalendarEventReminder reminder = new CalendarEventReminder();

                if (AttivaPrimaNotificaCalendario && NMinutiPrimaNotificaCalendario > 0)
                {
                    reminder.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    eventReminders.Add(reminder);
                    Helpers.Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }
                CalendarEventReminder reminder2 = new CalendarEventReminder();
                if (AttivaSecondaNotificaCalendario && NMinutiSecondaNotificaCalendario > 0)
                {
                    reminder2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    eventReminders.Add(reminder2);
                    Helpers.Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }

                // End is the start plus the total minutes of the services: 20 and 25 minutes
                // starting at 15:30 end at 16:15.
                var calendarEvent = new CalendarEvent
                {
                    Name = PrestazioneScelta + " da " + Helpers.Settings.NomeBarbiere,
                    Start = _tempDataOra,
                    End = _tempDataOra.AddMinutes(ElencoPrestazioni.Sum(x => x.NMinuti)),
                    Location = App.BarbiereIndirizzo,
                    Description = TestoAggiuntivo
                };

                if (eventReminders.Count > 0)
                {
                    calendarEvent.Reminders = eventReminders;
                }

                // Finds the chosen calendar by name; after the break, index points at it. When no
                // calendar has that name, nothing is written and the saved calendar name is left
                // unchanged.
                var AddCalendarioTrovato = false;
                var index = 0;
                foreach (var calendario in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == calendario.Name)
                    {
                        AddCalendarioTrovato = true;
                        break;
                    }
                    index++;
                }

                if (AddCalendarioTrovato)
                {
                    // The chosen name is saved, and LeggiCalendari prefers it when several
                    // calendars exist.
                    Helpers.Settings.NomeCalendario = NomeCalendarioScelto;
                    await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[index], calendarEvent);
                    // When the plugin has set ExternalID, the link is stored in Preferences under
                    // the booking id as "calendar name|external id".
                    if (calendarEvent.ExternalID != null && calendarEvent.ExternalID != "")
                    {
                        var prenotazioneInCalendario = new PrenotazioneInCalendario();
                        prenotazioneInCalendario.NomeCalendario = Helpers.Settings.NomeCalendario;
                        prenotazioneInCalendario.ID_PrenotazioneInCalendario = calendarEvent.ExternalID;
                        prenotazioneInCalendario.ID_Prenotazione = _id_Prenotazione;

                        if (prenotazioneInCalendario != null)
                        {
                            Xamarin.Essentials.Preferences.Set(_id_Prenotazione.ToString(), Helpers.Settings.NomeCalendario + "|" + calendarEvent.ExternalID);
                        }
                    }

                }
                IsWaiting = false;
            }
        }
        /// <summary>
        /// Fills _elencoCalendari and ElencoNomiCalendari and picks NomeCalendarioScelto. Any
        /// failure hides the calendar section instead of throwing.
        /// </summary>
        private async Task LeggiCalendari()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | LeggiCalendari");

            try
            {
                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.CalendarPermission>();

                // Asks for calendar permission only when it isn't already granted.
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Calendar))
                    {
                    }
                    status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.CalendarPermission>();
                }

                // Granted reads the calendars; any other status except Unknown hides the calendar
                // section; Unknown leaves the visibility as it was.
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    try
                    {
                        var calendari = await CrossCalendars.Current.GetCalendarsAsync();
                        _elencoCalendari.Clear();
                        // Only calendars that can edit events are kept, so any chosen name can
                        // receive the appointment.
                        _elencoCalendari = new List<Plugin.Calendars.Abstractions.Calendar>(calendari.Where(item => item.CanEditEvents));
                        ElencoNomiCalendari = new List<string>();
                        foreach (var item in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(item.Name);
                        }
                        // With no calendars the section is hidden; with one, that calendar is
                        // chosen; with several, the name saved in Helpers.Settings wins when
                        // present, otherwise the first one.
                        if (_elencoCalendari.Count == 0)
                        {
                            IsVisibleCalendario = false;
                            return;
                        }
                        else if (_elencoCalendari.Count == 1)
                        {
                            NomeCalendarioScelto = _elencoCalendari[0].Name;
                        }
                        else
                        {
                            var AddCalendarioTrovato = false;
                            var index = 0;
                            if (Helpers.Settings.NomeCalendario != "")
                            {
                                foreach (var calendario in _elencoCalendari)
                                {
                                    if (calendario.Name == Helpers.Settings.NomeCalendario)
                                    {
                                        AddCalendarioTrovato = true;
                                        break;
                                    }
                                    index++;
                                }
                            }
                            if (AddCalendarioTrovato)
                            {
                                NomeCalendarioScelto = _elencoCalendari[index].Name;
                            }
                            else
                            {
                                NomeCalendarioScelto = _elencoCalendari[0].Name;
                            }
                        }
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException fnsEx)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Xamarin.Essentials.FeatureNotEnabledException fneEx)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Xamarin.Essentials.PermissionException pEx)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Exception ex)
                    {
                        IsVisibleCalendario = false;
                    }
                }
                else if (status != Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                {
                    IsVisibleCalendario = false;
                }
            }
            catch (Exception ex)
            {
                IsVisibleCalendario = false;
            }
        }
        /// <summary>
        /// Returns the server reply, or null when the request failed; InitializeAsync prompts for a
        /// phone number only on an empty reply.
        /// </summary>
        private async Task<string> VerificaNCellularePresente()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente1");

            string resultString =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () => await VerificaNCellularePresente2());
            return resultString;
        }
        /// <summary>
        /// Asks the server about the phone number of App.ID_ClienteNeutro. Every exception is
        /// caught here, shows the AssociaCliente alert and gives null, so the retry policy around
        /// it never sees a retryable one.
        /// </summary>
        private async Task<string> VerificaNCellularePresente2()
        {
            IsWaiting = true;

            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    string url;
                    url = string.Format($"https://booking-functions.example/api/VerificaNCellularePresente");
                    var headers = client.DefaultRequestHeaders;
                    string key = await LeggiInformazioniMancanti.RecuperaKey(url);
                    headers.Add("x-functions-key", key);

                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "id", App.ID_ClienteNeutro.ToString()}
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente2 | KO");
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, AppResources.AssociaClienteMsg, AppResources.AlertOK);
                return null;
            }
            else
            {
                return risultato;
            }
        }
        /// <summary>
        /// Saves the phone number; the outcome is discarded.
        /// </summary>
        private async Task ScriviDatiCliente(string ncellulare)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente");
            string resultString =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () => await ScriviDatiCliente2(ncellulare));
        }
        /// <summary>
        /// Sends the number with "noverificacellulare" set to "X" for App.ID_ClienteNeutro. The
        /// reply is read into key and ignored, so "OK" is returned whenever no exception occurred.
        /// </summary>
        private async Task<string> ScriviDatiCliente2(string ncellulare)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2");

            IsWaiting = true;

            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url;
                    url = string.Format($"https://booking-functions.example/api/ModificaClienteNeutro");
                    var headers = client.DefaultRequestHeaders;
                    string key = await LeggiInformazioniMancanti.RecuperaKey(url);
                    headers.Add("x-functions-key", key);

                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "id", App.ID_ClienteNeutro.ToString()},
                        { "ncellulare", ncellulare},
                        { "noverificacellulare", "X"}
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);
                    key = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            IsWaiting = false;

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2 | KO");
                return "";
            }
            else
            {
                return "OK";
            }
        }

        /// <summary>
        /// Saves a new password for App.ID_Cliente; the outcome is discarded.
        /// </summary>
        private async Task ScriviPasswordCliente(string password)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPasswordCliente");
            string resultString =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () => await ScriviPasswordCliente2(password));
        }
        /// <summary>
        /// Returns "OK" whenever the post completes without an exception, whatever the reply body,
        /// and then empties the cached client data so the next read under that key finds no cached
        /// value.
        /// </summary>
        private async Task<string> ScriviPasswordCliente2(string password)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPasswordCliente2");

            IsWaiting = true;

            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url;
                    url = string.Format($"https://booking-functions.example/api/ModificaCliente");
                    var headers = client.DefaultRequestHeaders;
                    string key = await LeggiInformazioniMancanti.RecuperaKey(url);
                    headers.Add("x-functions-key", key);

                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "id", App.ID_Cliente.ToString()},
                        { "password", password}
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);
                    key = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            IsWaiting = false;

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviPasswordCliente2 | KO");

                return "";
            }
            else
            {
                string chiave = "LeggiDatiCliente|" + App.ID_Cliente.ToString();
                MonkeyCache.FileStore.Barrel.Current.Empty(key: chiave);
                return "OK";
            }
        }

        /// <summary>
        /// Returns the station owning an availability, or 0 when the lookup fails or the reply
        /// isn't a number.
        /// </summary>
        private async Task<int> LeggiIDPostazioneDaIDDisponibilita(int ID_Disponibilita)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | LeggiIDPostazioneDaIDDisponibilita");
            int resultString =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () => await LeggiIDPostazioneDaIDDisponibilita2(ID_Disponibilita));
            return resultString;
        }
        /// <summary>
        /// Every exception is caught and gives 0, which DoConferma treats as "no station", leaving
        /// that row unwritten when the map is in use.
        /// </summary>
        private async Task<int> LeggiIDPostazioneDaIDDisponibilita2(int ID_Disponibilita)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | LeggiIDPostazioneDaIDDisponibilita2");

            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url;
                    url = string.Format($"https://booking-functions2.example/api/LeggiIDPostazioneDaIDDisponibilita");
                    var headers = client.DefaultRequestHeaders;
                    string key = await LeggiInformazioniMancanti.RecuperaKey(url);
                    headers.Add("x-functions-key", key);

                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "id", ID_Disponibilita.ToString()}
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(url, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            IsWaiting = false;

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | LeggiIDPostazioneDaIDDisponibilita2 | KO");
                return 0;
            }
            else
            {
                int _ID_Risultato;
                int.TryParse(risultato, out _ID_Risultato);
                return _ID_Risultato;
            }
        }

        #endregion FunzioniDiConferma
        #region Navigation

        /// <summary>
        /// Rebuilds the page from the navigation parameters. "Prestazioni" (non-empty),
        /// "ID_ClienteCheStaPrenotando", "Data" and "Fascia" are required: when any is missing, the
        /// page navigates back and stops, before the calendar, payment, phone and timer steps.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // A non-zero value from the server switches on timer mode, with the countdown set to
            // that many seconds; it starts only at the very end.
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            if (_timerValue != 0)
            {
                TimerIsActive = true;
                IsVisibleNotifica = false;
                IsVisibleCalendario = false;
                IsVisibleClockBlack = true;
                Stopwatch = new Stopwatch();
                _nSeconds = _timerValue;
                Time = _nSeconds;
                TimerTextColor = Color.Transparent;
                ColoreTestoTimer = Color.Black;
            }
            else
            {
                TimerIsActive = false;
                IsVisibleNotifica = true;
                IsVisibleCalendario = true;
            }

            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];

            if (parameters.ContainsKey("elencoPP"))
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];

            if (parameters.ContainsKey("step"))
                ListaStepsDaVisualizzare =
                    (ObservableCollection<Step>)parameters["step"];

            // One service shows its own description and image; several show the Varie text, the
            // many.svg image and the full list line by line.
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                    return;
                }
                else if (ElencoPrestazioni.Count == 1)
                {
                    PrestazioneScelta = ElencoPrestazioni[0].Descrizione;
                    Immagine = ElencoPrestazioni[0].Immagine;
                }
                else
                {
                    PrestazioneScelta = Resources.AppResources.Varie;
                    Immagine = "resource://MelroNex.Resources.many.svg";
                    StringBuilder sb = new StringBuilder();
                    foreach (var item in ElencoPrestazioni)
                    {
                        sb.Append(item.Descrizione + Environment.NewLine);
                    }
                    PrestazioneSceltaCompleta = sb.ToString();
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            // For example, if Data is tomorrow, DataVisualizzata becomes the Domani text and
            // DataVisualizzataCorpo that text followed by the full weekday, day, month and year.
            if (parameters.ContainsKey("Data"))
            {
                Data = (DateTime)parameters["Data"];
                DataVisualizzata = Data.ToString("dd/MM");
                if (Data.Date == DateTime.Today)
                {
                    DataVisualizzata = AppResources.Oggi;
                    DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                }
                else if (Data.Date == DateTime.Today.AddDays(1))
                {
                    DataVisualizzata = AppResources.Domani;
                    DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                }
                else if (Data.Date == DateTime.Today.AddDays(2))
                {
                    DataVisualizzata = AppResources.Dopodomani;
                    DataVisualizzataCorpo = DataVisualizzata + " " + Data.ToString("dddd dd MMMM yyyy");
                }
                else
                {
                    DataVisualizzata = Data.ToString("ddd dd/MM");
                    DataVisualizzataCorpo = Data.ToString("dddd dd MMMM yyyy");
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
                Ora = _fascia.Descrizione;
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = (parameters["Nome_ClienteCheStaPrenotando"]).ToString();
            }

            // A station whose colour is an empty string gets a white fallback.
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
                if (postazioneScelta != null)
                {
                    Postazione = postazioneScelta.Descrizione;
                    IsVisiblePostazione = true;
                    ColorePostazione = postazioneScelta.Colore;
                    if (ColorePostazione == "")
                        ColorePostazione = "FFFFFF";
                }
            }

            // When the step list ends just before this page's index, a blank entry is added so the
            // index is valid: with 3 entries and NStepPrenotazione at 3, a fourth entry is created
            // at index 3. That entry is then coloured with the PrimaryColor resource.
            if (ListaStepsDaVisualizzare.Count == App.NStepPrenotazione)
            {
                ListaStepsDaVisualizzare.Add(new Step { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = 0.5f });
            }
            ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Colore = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Descrizione = "";
            ListaStepsDaVisualizzare[(App.NStepPrenotazione)].Opacity = 0.5f;

            // Both sections are shown here; LeggiCalendari, which runs next, hides the calendar
            // section again when it has no permission, finds no editable calendar or fails.
            IsVisibleCalendario = true;
            IsVisibleNotifica = true;
            await LeggiCalendari();

            //INIZIALIZZA PER NOTIFICHE                
            AttivaNotifica = true;
            // Minutes come from the values saved at the last confirmation; all switches start on.
            NMinutiNotifica = Helpers.Settings.NMinutiAvviso;
            AttivaCalendario = true;
            AttivaPrimaNotificaCalendario = true;
            NMinutiPrimaNotificaCalendario = Helpers.Settings.NMinutiPrimoAvvisoCalendario;
            AttivaSecondaNotificaCalendario = true;
            NMinutiSecondaNotificaCalendario = Helpers.Settings.NMinutiSecondoAvvisoCalendario;

            // With a business account, the pay button appears when deposits plus prices exceed
            // zero, and a deposit on any service hides plain Conferma. For example, prices 15.00
            // and 10.50 with no deposits show both buttons; all totals at zero show only Conferma.
            PayPalBusiness = await LeggiInformazioniMancanti.LeggiPayPalBusinessBarbiere();
            if (!string.IsNullOrEmpty(PayPalBusiness))
            {
                if(ElencoPrestazioni.Sum(x => x.Caparra) + ElencoPrestazioni.Sum(x => x.Prezzo) > decimal.Zero)
                {
                    IsVisibleConfermaEPaga = true;
                }

                esisteCaparra = ElencoPrestazioni.Any(p => p.Caparra > decimal.Zero);
                if (esisteCaparra)
                {
                    IsVisibleConferma = false;
                }
                else
                {
                    IsVisibleConferma = true;
                }
            }
            else
            {
                IsVisibleConferma = true;
                IsVisibleConfermaEPaga = false;
            }

            // The client section is shown only for accounts of type "B".
            IsVisibleCliente = (App.TipoAccount == "B");
            IsEnabledConferma = true;

            // Read after LeggiCalendari, so a calendar chosen in the popup overrides the automatic
            // choice.
            if (parameters.ContainsKey("Calendario"))
            {
                NomeCalendarioScelto = (parameters["Calendario"]).ToString();
            }

            IsWaiting = false;

            IsWaiting = false;
            // An empty reply leads to the prompt below.
            string risultato = await VerificaNCellularePresente();
            // null: the check failed, the number on record is kept.
            if (risultato == "")
            {
                // The prompt cannot be cancelled and repeats until the entry is 12 or 13
                // characters long, starts with "+" and has only digits after it. The prefilled
                // text alone is too short and simply reprompts; wrong characters show an alert
                // first.
                var verificato = false;
                do
                {
                    var Message = AppResources.InserisciNumCellulare;

                    PromptConfig DatiPrompt = new PromptConfig();
                    DatiPrompt.InputType = InputType.Phone;
                    DatiPrompt.OkText = AppResources.Salva;
                    DatiPrompt.Title = AppResources.AlertMsgCellularePresente;
                    DatiPrompt.Message = Message;
                    DatiPrompt.IsCancellable = false;
                    DatiPrompt.MaxLength = 13;
                    DatiPrompt.Placeholder = "+39";
                    DatiPrompt.Text = "+39";
                    PromptResult rispostaPrompt = await UserDialogs.Instance.PromptAsync(DatiPrompt);
                    if (rispostaPrompt.Ok && !string.IsNullOrWhiteSpace(rispostaPrompt.Text) && (rispostaPrompt.Text.Length == 13 || rispostaPrompt.Text.Length == 12))
                    {
                        if (!rispostaPrompt.Text.Substring(1).All(char.IsDigit))
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                        }
                        else if (!rispostaPrompt.Text.Substring(1).All(char.IsDigit))
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                        }
                        else if (rispostaPrompt.Text.Substring(0, 1) != "+")
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                        }
                        else
                        {
                            risultato = rispostaPrompt.Text;
                            verificato = true;
                        }
                    }
                } while (!verificato);

                // Saves the accepted number for App.ID_ClienteNeutro; the reply is not checked.
                await ScriviDatiCliente(risultato);
            }

            // A client name containing UTENTE or APPLE, in any letter case, forces a prompt that
            // repeats until the entered name contains neither word. App.NomeCliente is updated in
            // memory and then sent trimmed by ScriviDatiCliente.
            if (App.NomeCliente.ToUpper().Contains("UTENTE") || App.NomeCliente.ToUpper().Contains("APPLE"))
            {
                var verificato = false;
                do
                {
                    PromptConfig DatiPrompt = new PromptConfig();
                    DatiPrompt.InputType = InputType.Name;
                    DatiPrompt.OkText = AppResources.Salva;
                    DatiPrompt.Title = "Devi inserire il tuo Nome";
                    DatiPrompt.Message = "Nome e Cognome";
                    DatiPrompt.IsCancellable = false;
                    DatiPrompt.MaxLength = 50;
                    DatiPrompt.Placeholder = "Mario Rossi";
                    PromptResult rispostaPrompt = await UserDialogs.Instance.PromptAsync(DatiPrompt);
                    if (rispostaPrompt.Ok && !string.IsNullOrWhiteSpace(rispostaPrompt.Text))
                    {
                        if (!rispostaPrompt.Text.ToUpper().Contains("UTENTE") && !rispostaPrompt.Text.ToUpper().Contains("APPLE"))
                        {
                            App.NomeCliente = rispostaPrompt.Text;
                            verificato = true;
                        }
                    }

                } while (!verificato);

                await ScriviDatiCliente();
            }

            // The countdown starts only after all prompts, so the time spent in the phone and name
            // dialogs isn't counted.
            if (TimerIsActive)
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Both methods forward to the ILoaderInterface registered in DependencyService; Show
        /// ignores its title and passes an empty string.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Show("");
        }
        public void Hide()
        {
            Xamarin.Forms.DependencyService.Get<ILoaderInterface>().Hide();
        }

        #endregion Navigation    
        #region Timer

        /// <summary>
        /// Starts the countdown once; a second call while Stopwatch is running would add nothing.
        /// </summary>
        private void StartTimer()
        {
            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
                TimerTextColor = Color.FromHex("#FFFFFF");

                // The callback runs every 100 ms until it returns false.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    // Whole seconds only: with _nSeconds at 120 and 115.4 seconds elapsed, Time is
                    // 120 minus 115, which is 5, so the red style applies.
                    Time = _nSeconds - (int)Stopwatch.Elapsed.TotalSeconds;

                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = false;
                    }
                    // At zero, Reset stops and clears the Stopwatch, GoBack undoes the steps and
                    // navigates away, and the callback stops repeating.
                    if (Time <= 0)
                    {
                        Stopwatch.Reset();
                        GoBack();
                        return false;
                    }

                    // Confirming, paying, going back or cancelling stop the Stopwatch elsewhere;
                    // the next tick then ends the callback.
                    if (!Stopwatch.IsRunning)
                    {
                        return false;
                    }

                    return true;
                });
            }
        }

        #endregion
        #region ScriviModifiche

        /// <summary>
        /// Saves App.NomeCliente through the retry policy; the outcome is discarded.
        /// </summary>
        private async Task ScriviDatiCliente()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente");
            string resultString =
                 await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () => await ScriviDatiCliente2());
        }
        /// <summary>
        /// Sends the trimmed name for App.ID_Cliente. It returns "OK" whenever no exception
        /// occurred, then empties the cached client data so the next read under that key finds no
        /// cached value.
        /// </summary>
        private async Task<string> ScriviDatiCliente2()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2");

            IsWaiting = true;
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url;
                    url = string.Format($"https://booking-functions.example/api/ModificaCliente");
                    var headers = client.DefaultRequestHeaders;
                    string key = await LeggiInformazioniMancanti.RecuperaKey(url);
                    headers.Add("x-functions-key", key);
                    
                    var ArrayDati = new Dictionary<string, string>
                    {
                        { "id", App.ID_Cliente.ToString()},
                        { "descrizione", App.NomeCliente.Trim()}
                    };
                    var content = new StringContent(JsonConvert.SerializeObject(ArrayDati), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(url, content);
                    key = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            IsWaiting = false;

            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2 | KO");

                return "";
            }
            else
            {
                string chiave = "LeggiDatiCliente|" + App.ID_Cliente.ToString();
                MonkeyCache.FileStore.Barrel.Current.Empty(key: chiave);
                return "OK";
            }
        }

        #endregion ScriviModifiche
    }
}
