/*
 * Runs the last step of a recurring booking, from preview to confirmation. InitializeAsync reads
 * the navigation parameters left by the earlier steps: services, customer, weekday, time slot,
 * date range, frequency and an optional station. When the person booking is the signed-in
 * customer, it also sets up reminder and calendar options, checks the neutral customer's phone
 * number and asks the server how many bookings the series would produce. Conferma posts the same
 * series to create them, and ScriviDati reports the result, schedules local notifications and
 * calendar events, then returns to the main page. Each server call is wrapped in a Polly policy
 * that retries network errors and timeouts, while the inner method turns other exceptions into a
 * null or empty result; IsWaiting is shared by all of them as the busy flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using MelroNex.Helpers;
using System.Text;
using MelroNex.Models;
using MelroNex.Resources;
using System.Net.Http;
using Polly;
using Plugin.Calendars.Abstractions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Plugin.Calendars;
using Plugin.Permissions;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Drawing;
using Plugin.LocalNotification;
using Microsoft.AppCenter.Analytics;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// InitializeAsync fills the private fields below from the navigation parameters. The commands
    /// and server calls read them afterwards, and GoBack and GoCalendario pass most of them on
    /// again.
    /// </summary>
    public class PrenotazionePeriodicaConfermaViewModel : BindableBase, IInitializeAsync
    {
        private INavigationService _navigationService;
        private ImageSource _imageSourceImmagine;
        private bool _isPersonalizzata;
        private bool _iswaiting;
        private bool _isVisibleConferma;
        private bool _isVisibleCliente;
        private bool _isPlaying;
        private bool _isVisibleCalendario;
        private bool _isVisibleNotifica;
        private bool _attivaNotifica;
        private bool _attivaCalendario;
        private bool _attivaPrimaNotificaCalendario;
        private bool _attivaSecondaNotificaCalendario;
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Count returned by the preview call, shown next to the number actually created in
        /// ScriviDati's message.
        /// </summary>
        private int _NPrenotazioniDaCreare;
        private int _nMinutiNotifica;
        private int _nMinutiPrimaNotificaCalendario;
        private int _nMinutiSecondaNotificaCalendario;
        /// <summary>
        /// Weekly spacing of the series, read from the "Frequenza" parameter; stays 0 if the
        /// parameter is missing and is sent as text to both server calls.
        /// </summary>
        private int frequenza;
        private string _prestazioneScelta;
        private string _Nome_ClienteCheStaPrenotando;
        private string _giorno;
        private string _ora;
        private string _periodoLungo;
        private string _periodo;
        private string _giornolungo;
        private string _nomeCalendarioScelto;
        private string _nomeClientePerBarbiere;
        private string _note;
        /// <summary>
        /// Chosen time slot. Its Inizio hours and minutes give the start time used in the server
        /// payloads, the local notification and the calendar event, and its Descrizione fills Ora.
        /// </summary>
        private FasciaConNPostazioni _fascia;
        /// <summary>
        /// _inizio and _fine keep default(DateTime), year 1, when their parameters are absent,
        /// which InitializeAsync checks before building Periodo.
        /// </summary>
        private DateTime _inizio;
        private DateTime _fine;
        /// <summary>
        /// Only carried forward to other pages as "MaxData"; nothing on this page reads it
        /// otherwise.
        /// </summary>
        private DateTime _UltimaDataDisponibilita;
        /// <summary>
        /// Overwritten for each created booking in ScriviDati's loop and read by
        /// ScriviEventoNelCalendario for the event's date, so it must be set just before that call.
        /// </summary>
        private DateTime _data;
        /// <summary>
        /// Only calendars that accept edits, filled by LeggiCalendari; positions match
        /// ElencoNomiCalendari, and the event writer finds a calendar here by name.
        /// </summary>
        private List<Calendar> _elencoCalendari = new List<Calendar>();
        public List<string> _elencoNomiCalendari;
        /// <summary>
        /// Optional; when null, "id_postazione" is left out of both payloads and "Postazione" is
        /// not passed on during navigation.
        /// </summary>
        private Postazione _postazione;

        /// <summary>
        /// Replaced by the list from the "Prestazioni" parameter. The count decides whether
        /// payloads carry one ID or a joined list, and the first item's NMinuti sets the calendar
        /// event length.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private ObservableCollection<Step> _listaStepsDaVisualizzare;

        private static ILocalNotificationService NotificationCenter => Xamarin.Forms.DependencyService.Get<ILocalNotificationService>(DependencyFetchTarget.GlobalInstance);
        /// <summary>
        /// Each of these getters builds a new DelegateCommand on every read, and none of them
        /// passes a CanExecute delegate.
        /// </summary>
        public DelegateCommand CalendarioCommand => new DelegateCommand(GoCalendario);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand ConfermaCommand => new DelegateCommand(Conferma);
        public DelegateCommand AnnullaCommand => new DelegateCommand(Annulla);
        /// <summary>
        /// Set once in the constructor from App.ID_BarbiereAppPersonalizzata being above zero.
        /// </summary>
        public bool IsPersonalizzata
        {
            get { return _isPersonalizzata; }
            set { SetProperty(ref _isPersonalizzata, value); }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }
        public string NomeClientePerBarbiere
        {
            get { return _nomeClientePerBarbiere; }
            set { SetProperty(ref _nomeClientePerBarbiere, value); }
        }
        public int NMinutiSecondaNotificaCalendario
        {
            get { return _nMinutiSecondaNotificaCalendario; }
            set { SetProperty(ref _nMinutiSecondaNotificaCalendario, value); }
        }
        public bool AttivaSecondaNotificaCalendario
        {
            get { return _attivaSecondaNotificaCalendario; }
            set { SetProperty(ref _attivaSecondaNotificaCalendario, value); }
        }
        public int NMinutiPrimaNotificaCalendario
        {
            get { return _nMinutiPrimaNotificaCalendario; }
            set { SetProperty(ref _nMinutiPrimaNotificaCalendario, value); }
        }
        public bool AttivaPrimaNotificaCalendario
        {
            get { return _attivaPrimaNotificaCalendario; }
            set { SetProperty(ref _attivaPrimaNotificaCalendario, value); }
        }
        public bool AttivaCalendario
        {
            get { return _attivaCalendario; }
            set { SetProperty(ref _attivaCalendario, value); }
        }
        public int NMinutiNotifica
        {
            get { return _nMinutiNotifica; }
            set { SetProperty(ref _nMinutiNotifica, value); }
        }
        public bool AttivaNotifica
        {
            get { return _attivaNotifica; }
            set { SetProperty(ref _attivaNotifica, value); }
        }
        public bool IsVisibleNotifica
        {
            get { return _isVisibleNotifica; }
            set { SetProperty(ref _isVisibleNotifica, value); }
        }
        public bool IsVisibleCalendario
        {
            get { return _isVisibleCalendario; }
            set { SetProperty(ref _isVisibleCalendario, value); }
        }
        /// <summary>
        /// Left empty when no calendar applies; ScriviDati and ScriviEventoNelCalendario skip the
        /// event write when it is empty. LeggiCalendari or the "Calendario" parameter sets it.
        /// </summary>
        public string NomeCalendarioScelto
        {
            get => _nomeCalendarioScelto;
            set { SetProperty(ref _nomeCalendarioScelto, value); }
        }
        public List<string> ElencoNomiCalendari
        {
            get => _elencoNomiCalendari;
            set { SetProperty(ref _elencoNomiCalendari, value); }
        }
        public ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set { SetProperty(ref _imageSourceImmagine, value); }
        }
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { SetProperty(ref _isPlaying, value); }
        }
        public bool IsVisibleCliente
        {
            get { return _isVisibleCliente; }
            set { SetProperty(ref _isVisibleCliente, value); }
        }
        public bool IsVisibleConferma
        {
            get { return _isVisibleConferma; }
            set { SetProperty(ref _isVisibleConferma, value); }
        }
        public string Giorno
        {
            get => _giorno;
            set
            {
                SetProperty(ref _giorno, value);
            }
        }
        public string GiornoLungo
        {
            get => _giornolungo;
            set { SetProperty(ref _giornolungo, value); }
        }
        /// <summary>
        /// Once this is above zero, ContaPossibiliPrenotazioni makes the confirm button visible;
        /// nothing here sets it back to hidden.
        /// </summary>
        public int NPrenotazioniDaCreare
        {
            get => _NPrenotazioniDaCreare;
            set { SetProperty(ref _NPrenotazioniDaCreare, value); }
        }
        public string PeriodoLungo
        {
            get => _periodoLungo;
            set { SetProperty(ref _periodoLungo, value); }
        }
        public string Periodo
        {
            get => _periodo;
            set
            {
                SetProperty(ref _periodo, value);
            }
        }
        public string Ora
        {
            get => _ora;
            set
            {
                SetProperty(ref _ora, value);
            }
        }
        /// <summary>
        /// Each server method sets this true on entry and false on exit. The retry wrappers also
        /// clear it when the last attempt fails.
        /// </summary>
        public bool IsWaiting { get => _iswaiting; set { SetProperty(ref _iswaiting, value); } }
        public string PrestazioneScelta
        {
            get => _prestazioneScelta;
            set { SetProperty(ref _prestazioneScelta, value); }
        }
        /// <summary>
        /// Holds only the navigation service and initial flags; all booking data arrives later
        /// through InitializeAsync.
        /// </summary>
        public PrenotazionePeriodicaConfermaViewModel(INavigationService navigationService)
        {
            IsVisibleConferma = false;
            _navigationService = navigationService;
            if (App.ID_BarbiereAppPersonalizzata > 0)
                IsPersonalizzata = true;
            else
                IsPersonalizzata = false;
        }
        /// <summary>
        /// Opens the calendar popup only when at least one writable calendar name exists. It hands
        /// over the whole booking state, with "VaiA" naming this page, so InitializeAsync can
        /// rebuild the page when it is opened again.
        /// </summary>
        public void GoCalendario()
        {
            

            if (ElencoNomiCalendari.Count > 0)
            {
                var parameters = new NavigationParameters();
                parameters.Add("Prestazioni", ElencoPrestazioni);
                parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
                parameters.Add("Fascia", _fascia);
                parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
                parameters.Add("elenco", _elencoCalendari);
                parameters.Add("VaiA", "PrenotazionePeriodicaConferma");
                parameters.Add("step", ListaStepsDaVisualizzare);
                parameters.Add("Giorno", Giorno);
                parameters.Add("inizio", _inizio);
                parameters.Add("fine", _fine);
                parameters.Add("MaxData", _UltimaDataDisponibilita);
                parameters.Add("Frequenza", frequenza);
                if (_postazione != null)
                    parameters.Add("Postazione", _postazione);
                _navigationService.NavigateAsync("PopUpCalendari", parameters);
            }
        }
        /// <summary>
        /// The absolute "/MainPage" URI makes Prism reset the navigation stack, so every booking
        /// step is discarded.
        /// </summary>
        public void Annulla()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | Annulla");
            _navigationService.NavigateAsync("/MainPage");
        }
        /// <summary>
        /// Returns the collected state to the previous step, tagged with Azione
        /// "PrenotazionePeriodica". App.NStepPrenotazione is lowered so the step indicator matches
        /// the page being returned to.
        /// </summary>
        public void GoBack()
        {
            var parameters = new NavigationParameters();
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("Giorno", Giorno);
            parameters.Add("Fascia", _fascia);
            parameters.Add("inizio", _inizio);
            parameters.Add("fine", _fine);
            parameters.Add("Azione", "PrenotazionePeriodica");
            parameters.Add("MaxData", _UltimaDataDisponibilita);
            parameters.Add("Frequenza", frequenza);
            parameters.Add("step", ListaStepsDaVisualizzare);

            if (_postazione != null)
                parameters.Add("Postazione", _postazione);
            App.NStepPrenotazione -= 1;
            _navigationService.GoBackAsync(parameters);
        }
        /// <summary>
        /// Starts the creation flow; all results and navigation are handled inside ScriviDati.
        /// </summary>
        public void Conferma()
        {
            ScriviDati();
        }
        /// <summary>
        /// Creates the bookings on the server, then, only when the person booking is the signed-in
        /// customer, schedules a local reminder and writes a calendar event for each booking
        /// returned. A failed call (null) is told to the user, who stays on the page.
        /// </summary>
        private async Task ScriviDati()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ScriviDati");

            // Null means the call failed, which is told. An empty list means the server created
            // nothing. Neither case navigates away.
            var _prenotazioniCreate = await CreaPrenotazioni();

            if(_prenotazioniCreate != null)
            {
                int n = 0;
                // n is the number the server actually created, as opposed to the number it
                // forecast in the preview.
                n = _prenotazioniCreate.Count;

                if (n > 0)
                { 
                    string testoutente = "";
                    // The extra thanks line, pointing to the bookings section, is added only when
                    // customers book for themselves; a booking made for someone else gets just the
                    // counts.
                    if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                    {
                        testoutente = AppResources.Grazie + " " + Environment.NewLine + " " + AppResources.LePuoiVerificareNellaSezionePrenotazioni;
                    }

                    // For example, 4 created out of 5 previewed puts 4 and then 5 into the message
                    // between the Confermate, Su and Prenotazioni texts.
                    await Application.Current.MainPage.DisplayAlert(AppResources.PrenotazionePeriodica, AppResources.Confermate + " " + n.ToString() + AppResources.Su + " " + NPrenotazioniDaCreare.ToString() + " " + AppResources.Prenotazioni + "!" + testoutente, AppResources.AlertOK);

                    // Reminders and calendar events are created only when the booking is for the
                    // signed-in customer, so they land on that customer's device.
                    if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
                    {
                        foreach (PrenotazioneSemplice p in _prenotazioniCreate)
                        {
                            // Seconds are dropped so the date and time match whole minutes.
                            _data = new DateTime(p.DataOra.Year, p.DataOra.Month, p.DataOra.Day, p.DataOra.Hour, p.DataOra.Minute, 0);

                            if (AttivaNotifica && NMinutiNotifica > 0)
                            {
                                // Saving the lead time makes it the default that InitializeAsync
                                // loads into NMinutiNotifica next time.
                                Helpers.Settings.NMinutiAvviso = NMinutiNotifica;
                                string title = AppResources.Prenotazione + " " + Helpers.Settings.NomeBarbiere;
                                string description = AppResources.Tra + " " + _nMinutiNotifica.ToString() + " min. " + Helpers.Settings.NomeBarbiere + " " + AppResources.TiAspettaPer + " " + PrestazioneScelta;
                                // The hour comes from the slot, not from p.DataOra. For example, a
                                // booking day with a slot starting 09:30 and a 60-minute lead time
                                // gives a notification at 08:30 that day.
                                var DataInizio = new DateTime(_data.Year, _data.Month, _data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);
                                var request = new NotificationRequest
                                {
                                    BadgeNumber = 1,
                                    Description = description,
                                    Title = title,
                                    NotificationId = p.ID,
                                    Schedule = new NotificationRequestSchedule
                                    {
                                        NotifyTime = DataInizio.AddMinutes(-_nMinutiNotifica)
                                    }
                                };
                                await LocalNotificationCenter.Current.Show(request);
                            }

                            // Each created booking gets its own event, built from the _data value
                            // set just above.
                            if (AttivaCalendario && NomeCalendarioScelto != "")
                            {
                                ScriviEventoNelCalendario().Await();
                            }
                        }
                    }

                    // On iOS a relative navigation is used; on other platforms the absolute form
                    // resets the stack.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await _navigationService.NavigateAsync("MainPage");
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("/MainPage");
                    }
                }
            }
            else
            {
                // Reached only when CreaPrenotazioni returned null; the user stays here and can
                // press confirm again.
                await Application.Current.MainPage.DisplayAlert(AppResources.PrenotazionePeriodica, AppResources.RichiestaNonInviata, AppResources.AlertOK);
            }
        }

        private async Task<List<PrenotazioneSemplice>> CreaPrenotazioni()
        {

            Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni");
            // Retries five times after the first attempt, waiting 2^attempt seconds: 2, 4, 8, 16
            // and 32, about 62 seconds in all before giving up. ExecuteAndCaptureAsync returns the
            // outcome instead of throwing.
            var esito = await Policy
                            .Handle<System.Net.WebException>()
                            .Or<System.Net.Http.HttpRequestException>()
                            .Or<TimeoutException>()
                            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                            .ExecuteAndCaptureAsync(async () =>
                            {
                                return await CreaPrenotazioni2();

                            });
            // FinalException is also set when CreaPrenotazioni2 throws an exception the policy
            // does not handle, such as a failure parsing the response; that is not retried, and
            // both cases return null.
            if (esito.FinalException != null)
            {
                // The last retry failed too.
                IsWaiting = false;
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2 | KO");
                return null;
            }
            return esito.Result;
        }
        /// <summary>
        /// Posts the whole series to the server and returns the bookings it created, or null on an
        /// error; a network error or a timeout is left to the retry policy in CreaPrenotazioni.
        /// IsWaiting drives the busy indicator for the length of the call.
        /// </summary>
        private async Task<List<PrenotazioneSemplice>> CreaPrenotazioni2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2");

            // Raised before building the request and lowered after it, whether the call succeeded
            // or failed.
            IsWaiting = true;
            string url = "https://booking-functions.example/api/CreaPrenotazionePeriodica";
            Exception error = null;
            string risultato = "";
            // An absent note is stored as empty so the "note" key always carries a string.
            if (Note == null)
                Note = "";

            try
            {
                using (var client = new HttpClient())
                {
                    // The header value is fetched for this exact URL on each call, before the body
                    // is built.
                    client.DefaultRequestHeaders.Add("x-functions-key", await Helpers.LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> pv = new Dictionary<string, string>();
                    // The dictionary serializes to a flat JSON object whose values are all
                    // strings, so numbers travel as text.
                    pv.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    pv.Add("id_barbiere", App.ID_Barbiere.ToString());
                    // A single service is sent as "id_prestazione". Several are joined with "|",
                    // for example IDs 3, 7 and 12 become "3|7|12" after the trailing pipe is
                    // removed. An empty list sends neither key.
                    if (ElencoPrestazioni.Count == 1)
                        pv.Add("id_prestazione", ElencoPrestazioni[0].ID.ToString());
                    else if (ElencoPrestazioni.Count > 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        ElencoPrestazioni.Select(s => new { ID = s.ID }).ToList().ForEach(s => {
                            sb.Append(s.ID.ToString() + "|");
                        });
                        sb.Remove(sb.Length - 1, 1);
                        pv.Add("prestazioni", sb.ToString());
                    }

                    // Giorno is the three-letter weekday code received from the previous step,
                    // sent unchanged.
                    pv.Add("giorno", Giorno);
                    // Dates are split into separate day, month and year fields with no zero
                    // padding; a start on day 5 of month 3 sends "5" and "3".
                    pv.Add("iniziogiorno", _inizio.Day.ToString());
                    pv.Add("iniziomese", _inizio.Month.ToString());
                    pv.Add("inizioanno", _inizio.Year.ToString());
                    pv.Add("finegiorno", _fine.Day.ToString());
                    pv.Add("finemese", _fine.Month.ToString());
                    pv.Add("fineanno", _fine.Year.ToString());
                    // The slot start is sent as two fields; 09:30 becomes ora "9" and minuti "30".
                    pv.Add("ora", _fascia.Inizio.Hours.ToString());
                    pv.Add("minuti", _fascia.Inizio.Minutes.ToString());
                    pv.Add("frequenza",frequenza.ToString());
                    pv.Add("creatoda", "C");
                    pv.Add("note", Note);
                    if (_postazione != null)
                        pv.Add("id_postazione", _postazione.ID.ToString());
                    var myJson = JsonConvert.SerializeObject(pv);
                    var contentJson = new StringContent(myJson, Encoding.UTF8, "application/json");
                    risultato = await (await client.PostAsync(string.Format(url), contentJson)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is System.Net.Http.HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | CreaPrenotazioni2 | KO");
                return null;
            }

            // The body is read as a JSON array of created bookings; ScriviDati uses each item's ID
            // and DataOra.
            return JsonConvert.DeserializeObject<List<PrenotazioneSemplice>>(risultato);
        }
        /// <summary>
        /// Sets the preview count, which decides whether the confirm button is shown. An empty or
        /// non-numeric response counts as zero, so the button stays hidden.
        /// </summary>
        public async Task ContaPossibiliPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ContaPossibiliPrenotazioni");
            int n_prenotazioni = 0;
            var risposta = await LeggiPossibiliPrenotazioni();
            if (risposta != "")
            {
                // TryParse leaves n_prenotazioni at 0 when the text is not a whole number.
                int.TryParse(risposta, out n_prenotazioni);
            }
            NPrenotazioniDaCreare = n_prenotazioni;
            if (NPrenotazioniDaCreare > 0)
                IsVisibleConferma = true;
        }

        /// <summary>
        /// Same retry schedule as CreaPrenotazioni, but a final failure becomes an empty string,
        /// which ContaPossibiliPrenotazioni treats as zero.
        /// </summary>
        private async Task<string> LeggiPossibiliPrenotazioni()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni");
            var esito = await Policy
                            .Handle<System.Net.WebException>()
                            .Or<System.Net.Http.HttpRequestException>()
                            .Or<TimeoutException>()
                            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                            .ExecuteAndCaptureAsync(async () =>
                            {
                                return await LeggiPossibiliPrenotazioni2();

                            });
            if (esito.FinalException != null)
            {
                // The last retry failed too.
                IsWaiting = false;
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni2 | KO");
                return "";
            }
            return esito.Result;
        }
        /// <summary>
        /// Sends the same parameters as the creation call, minus client, creator and note. The
        /// count then matches what creation would attempt. On error, returns an empty string; a
        /// network error or a timeout is left to the retry policy in LeggiPossibiliPrenotazioni.
        /// </summary>
        private async Task<string> LeggiPossibiliPrenotazioni2()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni2");

            IsWaiting = true;
            string url = "https://booking-functions.example/api/ContaPossibiliPrenotazioni";
            Exception error = null;
            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("x-functions-key", await Helpers.LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> pv = new Dictionary<string, string>();
                    pv.Add("id_barbiere", App.ID_Barbiere.ToString());
                    if (ElencoPrestazioni.Count == 1)
                        pv.Add("id_prestazione", ElencoPrestazioni[0].ID.ToString());
                    else if (ElencoPrestazioni.Count > 1)
                    {
                        StringBuilder sb = new StringBuilder();
                        ElencoPrestazioni.Select(s => new { ID = s.ID }).ToList().ForEach(s => {
                            sb.Append(s.ID.ToString() + "|");
                        });
                        sb.Remove(sb.Length - 1, 1);
                        pv.Add("prestazioni", sb.ToString());
                    }

                    pv.Add("giorno", Giorno);
                    pv.Add("iniziogiorno", _inizio.Day.ToString());
                    pv.Add("iniziomese", _inizio.Month.ToString());
                    pv.Add("inizioanno", _inizio.Year.ToString());
                    pv.Add("finegiorno", _fine.Day.ToString());
                    pv.Add("finemese", _fine.Month.ToString());
                    pv.Add("fineanno", _fine.Year.ToString());
                    pv.Add("ora", _fascia.Inizio.Hours.ToString());
                    pv.Add("minuti", _fascia.Inizio.Minutes.ToString());
                    pv.Add("frequenza", frequenza.ToString());
                    if (_postazione != null)
                        pv.Add("id_postazione", _postazione.ID.ToString());
                    var myJson = JsonConvert.SerializeObject(pv);
                    var contentJson = new StringContent(myJson, Encoding.UTF8, "application/json");
                    risultato = await (await client.PostAsync(string.Format(url), contentJson)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is System.Net.Http.HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiPossibiliPrenotazioni2 | KO");
                return "";
            }

            // The raw response text is returned unparsed; ContaPossibiliPrenotazioni parses it as
            // an integer.
            return risultato;
        }

        /// <summary>
        /// Writes one event for the booking whose date is in _data, with up to two reminders, into
        /// the calendar named NomeCalendarioScelto. If no writable calendar has that name, nothing
        /// is written.
        /// </summary>
        private async Task ScriviEventoNelCalendario()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | ScriviEventoNelCalendario");

            if (NomeCalendarioScelto != "")
            {
                IsWaiting = true;

                // Date from the current booking, time from the slot start, seconds set to zero.
                DateTime data = new DateTime(_data.Year, _data.Month, _data.Day, _fascia.Inizio.Hours, _fascia.Inizio.Minutes, 0);

                // Each reminder is added only when enabled with a positive number of minutes. For
                // example, 60 and 15 give two reminders, and a zero second value gives one. Chosen
                // values are saved as defaults.
                List<CalendarEventReminder> re = new List<CalendarEventReminder>();
                CalendarEventReminder calendarEventReminder = new CalendarEventReminder() { };
                if (AttivaPrimaNotificaCalendario && NMinutiPrimaNotificaCalendario > 0)
                {
                    calendarEventReminder.TimeBefore = new TimeSpan(0, NMinutiPrimaNotificaCalendario, 0);
                    re.Add(calendarEventReminder);
                    Helpers.Settings.NMinutiPrimoAvvisoCalendario = NMinutiPrimaNotificaCalendario;
                }
                CalendarEventReminder calendarEventReminder2 = new CalendarEventReminder() { };
                if (AttivaSecondaNotificaCalendario && NMinutiSecondaNotificaCalendario > 0)
                {
                    calendarEventReminder2.TimeBefore = new TimeSpan(0, NMinutiSecondaNotificaCalendario, 0);
                    re.Add(calendarEventReminder2);
                    Helpers.Settings.NMinutiSecondoAvvisoCalendario = NMinutiSecondaNotificaCalendario;
                }


                // The event lasts as long as the first service's NMinuti even when several
                // services are booked; a 30-minute service starting at 09:30 ends at 10:00.
                CalendarEvent e = new CalendarEvent()
                {
                    Name = PrestazioneScelta + " da " + Helpers.Settings.NomeBarbiere,
                    Start = data,
                    End = data.AddMinutes(ElencoPrestazioni[0].NMinuti),
                    Location = App.BarbiereIndirizzo,
                };
                // Reminders are attached only when at least one was chosen.
                if (re.Count > 0)
                {
                    e.Reminders = re;
                }
                // Searches by name and stops at the first match, so g is that calendar's index in
                // _elencoCalendari.
                bool trovato = false;
                int g = 0;
                foreach (Calendar c in _elencoCalendari)
                {
                    if (NomeCalendarioScelto == c.Name)
                    {
                        trovato = true;
                        break;
                    }
                    g++;
                }

                if (trovato)
                {
                    // The name is saved so LeggiCalendari picks the same calendar by default next
                    // time.
                    Helpers.Settings.NomeCalendario = NomeCalendarioScelto;
                    try
                    {
                        // Any error from the calendar write is caught and dropped; the server
                        // booking already exists at this point.
                        await CrossCalendars.Current.AddOrUpdateEventAsync(_elencoCalendari[g], e);
                    }
                    catch (Exception)
                    {

                    }

                }

                IsWaiting = false;
            }
        }

        /// <summary>
        /// Loads the writable calendars, asking for permission if needed, and picks a default. Any
        /// failure, or a refused permission, hides the calendar option.
        /// </summary>
        private async Task LeggiCalendari()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaConferma | LeggiCalendari");

            try
            {
                // Permission is asked for only when it is not already granted.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();

                if (status != PermissionStatus.Granted)
                {
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);

                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }
                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        var elencoTotaleCalendari = await CrossCalendars.Current.GetCalendarsAsync();

                        _elencoCalendari.Clear();

                        // Calendars that cannot take new events are left out, so every listed name
                        // is usable for writing.
                        _elencoCalendari = new List<Calendar>(elencoTotaleCalendari.Where(item => item.CanEditEvents == true));

                        ElencoNomiCalendari = new List<string>();

                        foreach (Calendar c in _elencoCalendari)
                        {
                            ElencoNomiCalendari.Add(c.Name);
                        }

                        // No calendars hides the option; exactly one is chosen directly. With
                        // several, the name saved in settings is used if it is still present,
                        // otherwise the first one.
                        if (_elencoCalendari.Count == 0)
                        {
                            IsVisibleCalendario = false;
                        }
                        else if (_elencoCalendari.Count == 1)
                        {
                            NomeCalendarioScelto = _elencoCalendari[0].Name;
                        }
                        else
                        {
                            bool trovato = false;
                            int i = 0;
                            if (Helpers.Settings.NomeCalendario != "")
                            {
                                foreach (Calendar c in _elencoCalendari)
                                {
                                    if (c.Name == Helpers.Settings.NomeCalendario)
                                    {
                                        trovato = true;
                                        break;
                                    }
                                    i++;
                                }
                            }
                            if (trovato)
                            {
                                NomeCalendarioScelto = _elencoCalendari[i].Name;
                            }
                            else
                            {
                                NomeCalendarioScelto = _elencoCalendari[0].Name;
                            }
                        }
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Xamarin.Essentials.FeatureNotEnabledException)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Xamarin.Essentials.PermissionException)
                    {
                        IsVisibleCalendario = false;
                    }
                    catch (Exception)
                    {
                        IsVisibleCalendario = false;
                    }

                }
                else if (status != PermissionStatus.Unknown)
                {
                    IsVisibleCalendario = false;
                }
            }
            catch (Exception)
            {
                // Errors from the permission plugin itself are handled the same way as a refusal.
                IsVisibleCalendario = false;
            }
        }

        #region ControllaNcellulare
        /// <summary>
        /// Returns the neutral customer's phone number as text, or an empty string. After the final
        /// retry fails it shows the association alert. InitializeAsync treats the empty string as a
        /// missing number, so a failed check also leads to the prompt.
        /// </summary>
        private async Task<string> VerificaNCellularePresente()
        {
            Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente1");

            var esito = await Policy
                            .Handle<System.Net.WebException>()
                            .Or<System.Net.Http.HttpRequestException>()
                            .Or<TimeoutException>()
                            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                            .ExecuteAndCaptureAsync(async () =>
                            {
                                return await VerificaNCellularePresente2();

                            });
            if (esito.FinalException != null)
            {
                // The last retry failed too.
                IsWaiting = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, AppResources.AssociaClienteMsg, AppResources.AlertOK);
                return "";
            }
            return esito.Result;
        }

        /// <summary>
        /// Sends only App.ID_ClienteNeutro and returns the raw response text; non-network errors
        /// show the same association alert and return an empty string.
        /// </summary>
        private async Task<string> VerificaNCellularePresente2()
        {
            IsWaiting = true;
            string url = "https://booking-functions.example/api/VerificaNCellularePresente"; 
            Exception error = null;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("x-functions-key", await Helpers.LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> pv = new Dictionary<string, string>();
                    pv.Add("id", App.ID_ClienteNeutro.ToString());
                    var myJson = JsonConvert.SerializeObject(pv);
                    var contentJson = new StringContent(myJson, Encoding.UTF8, "application/json");
                    risultato = await (await client.PostAsync(string.Format(url), contentJson)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is System.Net.WebException || ex is System.Net.Http.HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | VerificaNCellularePresente2 | KO");

                await Application.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, AppResources.AssociaClienteMsg, AppResources.AlertOK);
                return "";
            }
            return risultato;
        }

        /// <summary>
        /// Saves the typed phone number on the neutral customer record, using the same five-retry
        /// schedule as the other calls.
        /// </summary>
        private async Task ScriviDatiCliente(string ncellulare)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente");

            await Policy
                            .Handle<System.Net.WebException>()
                            .Or<System.Net.Http.HttpRequestException>()
                            .Or<TimeoutException>()
                            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                            .ExecuteAsync(async () =>
                            {
                                return await ScriviDatiCliente2(ncellulare);

                            });
        }

        /// <summary>
        /// Returns "OK" or an empty string. Unlike the other request methods, it catches every
        /// exception type itself.
        /// </summary>
        private async Task<string> ScriviDatiCliente2(string ncellulare)
        {
            Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2");

            IsWaiting = true;
            string url = "https://booking-functions.example/api/ModificaClienteNeutro";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("x-functions-key", await Helpers.LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> pv = new Dictionary<string, string>();
                    pv.Add("id", App.ID_ClienteNeutro.ToString());
                    pv.Add("ncellulare", ncellulare);
                    pv.Add("noverificacellulare", "X");
                    var myJson = JsonConvert.SerializeObject(pv);
                    var contentJson = new StringContent(myJson, Encoding.UTF8, "application/json");
                    await (await client.PostAsync(string.Format(url), contentJson)).Content.ReadAsStringAsync();
                }
            }

            catch (Exception ex)
            {
                error = ex;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaConferma | ScriviDatiCliente2 | KO");

                return "";
            }
            return "OK";
        }
        #endregion
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// The order matters: the step list must be set before it is indexed, the services must be
        /// present or the page goes back, and the customer ID must be known before the reminder and
        /// calendar options are chosen.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }
            if (parameters.ContainsKey("Postazione"))
                _postazione = (Postazione)parameters["Postazione"];
            if (parameters.ContainsKey("Postazione"))
                _postazione = (Postazione)parameters["Postazione"];
            // App.NStepPrenotazione selects the current step in the list from the "step"
            // parameter, which is highlighted in the primary colour at half opacity.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Xamarin.Forms.Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            // An empty service list, or no "Prestazioni" parameter, sends the user back and skips
            // the rest of the setup.
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                if (ElencoPrestazioni.Count == 0)
                {
                    _navigationService.GoBackAsync().Await();
                    return;
                }
                else if (ElencoPrestazioni.Count == 1)
                {
                    PrestazioneScelta = ElencoPrestazioni[0].Descrizione;
                }
                else
                {
                    // "Varie" is the label used in notifications and event titles when more than
                    // one service is booked.
                    PrestazioneScelta = "Varie";
                }
            }
            else
            {
                _navigationService.GoBackAsync();
                return;
            }
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            // Maps the three-letter weekday code to its localized full name; an unrecognised code
            // leaves GiornoLungo unchanged.
            if (parameters.ContainsKey("Giorno"))
            {
                Giorno = parameters["Giorno"].ToString();

                string giorno = Giorno;
                switch (giorno)
                {
                    case "LUN":
                        GiornoLungo = AppResources.Lunedi;
                        break;
                    case "MAR":
                        GiornoLungo = AppResources.Martedi;
                        break;
                    case "MER":
                        GiornoLungo = AppResources.Mercoledi;
                        break;
                    case "GIO":
                        GiornoLungo = AppResources.Giovedi;
                        break;
                    case "VEN":
                        GiornoLungo = AppResources.Venerdi;
                        break;
                    case "SAB":
                        GiornoLungo = AppResources.Sabato;
                        break;
                    case "DOM":
                        GiornoLungo = AppResources.Domenica;
                        break;
                }
            }
            if (parameters.ContainsKey("Fascia"))
            {
                _fascia = (FasciaConNPostazioni)parameters["Fascia"];
                Ora = _fascia.Descrizione;

            }
            if (parameters.ContainsKey("MaxData"))
            {
                _UltimaDataDisponibilita = (DateTime)parameters["MaxData"];
            }
            if (parameters.ContainsKey("inizio"))
            {
                _inizio = (DateTime)parameters["inizio"];
            }
            if (parameters.ContainsKey("fine"))
            {
                _fine = (DateTime)parameters["fine"];
            }
            // Year 1 means the date was never supplied. A range from 3 February to 28 April gives
            // Periodo "3/2-28/4" and a PeriodoLungo with culture-formatted long dates.
            if (_inizio.Year > 1 && _fine.Year > 1)
            {
                Periodo = _inizio.Day.ToString() + "/" + _inizio.Month.ToString() + "-" + _fine.Day.ToString() + "/" + _fine.Month.ToString();
                PeriodoLungo = "da " + _inizio.ToString("dddd dd MMMM yyyy") + " a " + _fine.ToString("dddd dd MMMM yyyy");
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
                // The customer's name is shown only on a "B" account, as IsVisibleCliente below
                // also follows that account type.
                if (App.TipoAccount == "B")
                    NomeClientePerBarbiere = _Nome_ClienteCheStaPrenotando;
            }
            // Customers booking for themselves get notification and calendar options enabled, with
            // lead times loaded from saved settings; otherwise both options are hidden.
            if (App.ID_Cliente == _ID_ClienteCheStaPrenotando)
            {
                IsVisibleCalendario = true;
                IsVisibleNotifica = true;
                // Awaited so that NomeCalendarioScelto holds LeggiCalendari's default before the
                // "Calendario" parameter below can replace it.
                await LeggiCalendari();
                AttivaNotifica = true;
                NMinutiNotifica = Helpers.Settings.NMinutiAvviso;
                AttivaCalendario = true;
                AttivaPrimaNotificaCalendario = true;
                NMinutiPrimaNotificaCalendario = Helpers.Settings.NMinutiPrimoAvvisoCalendario;
                AttivaSecondaNotificaCalendario = true;
                NMinutiSecondaNotificaCalendario = Helpers.Settings.NMinutiSecondoAvvisoCalendario;
            }
            else
            {
                IsVisibleCalendario = false;
                IsVisibleNotifica = false;
            }
            // The calendar chosen in the calendar popup, which opens this page again with it.
            if (parameters.ContainsKey("Calendario"))
                NomeCalendarioScelto = parameters["Calendario"].ToString();
            if (parameters.ContainsKey("Frequenza"))
            {
                frequenza = (int)parameters["Frequenza"];
            }

            // The customer section is visible only for account type "B".
            IsVisibleCliente = App.TipoAccount == "B" ? true : false;

            //Verifica se il cliente neutro ha il numero di cellulare

            string ncell = await VerificaNCellularePresente();
            // An empty result from the phone check starts a prompt that cannot be cancelled and
            // repeats until an answer of 12 or 13 characters is given.
            if (string.IsNullOrEmpty(ncell))
            {
                //Se non ha il numero di cellulare, chiedilo
                bool valido = false;
                do
                {
                    var ps = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync(new PromptConfig()
                    {
                        InputType = InputType.Phone,
                        OkText = AppResources.Salva,
                        Title = AppResources.AlertMsgCellularePresente,
                        Message = AppResources.InserisciNumCellulare,
                        IsCancellable = false,
                        MaxLength = 13
                    });

                    if (ps.Ok && !string.IsNullOrWhiteSpace(ps.Text))
                    {
                        // Only the length is checked; a shorter or longer entry makes the prompt
                        // appear again.
                        if (ps.Text.Length == 13 || ps.Text.Length == 12)
                        {
                            ncell = ps.Text;
                            valido = true;
                        }
                    }
                } while (!valido);

                // The save is started and its task discarded, so the page goes on to the preview
                // count without waiting for it.
                _ = ScriviDatiCliente(ncell);
            }

            // Fetches the preview count, which sets NPrenotazioniDaCreare and shows the confirm
            // button when it is above zero.
            ContaPossibiliPrenotazioni();
        }
    }
}
