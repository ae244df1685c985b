/*
 * Drives one step of a booking flow: the user picks a station and a day, the view model asks a
 * remote function for the free time slots of the chosen services, and tapping a slot moves on to
 * the confirmation page. InitializeAsync takes the services, the client and the step list from
 * navigation, loads stations and days, and selects the first station and, when there is one, the
 * first day. Every selection then reloads the slots in one of two ways: a single request followed
 * by a request for taken slots, or, when the first service has ID_PostazionePerRiga above zero, a
 * chained search that fits each service right after the previous one. ElencoPrestazioni, the
 * selected station and day, the slot lists and the step list are state shared by all the request
 * methods, so a day must be selected before any search runs. An optional countdown reloads the
 * slots each time it reaches zero, and every navigation away stops it.
 */
using Acr.UserDialogs;
using MelroNex.Behaviors;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// Bound view model for the page. IInitializeAsync lets Prism hand the navigation parameters to
    /// InitializeAsync, and ILoaderInterface is implemented by forwarding Show and Hide to the
    /// platform loader.
    /// </summary>
    public class PrenotaQuando5ViewModel : ChildBaseViewModel, IInitializeAsync, ILoaderInterface
    {
        /// <summary>
        /// Used for every move away from the page: back to Prenota, on to PrenotaConferma, or to
        /// the PopUpSeSiLibera popup.
        /// </summary>
        INavigationService _navigationService;

        /// <summary>
        /// Full slot list from the last search, kept before it is copied into ListaDisponibili; the
        /// package search also builds its merged and sorted result here.
        /// </summary>
        ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();
        /// <summary>
        /// Services being booked, in booking order. InitializeAsync sets this from navigation and
        /// it is never empty afterwards. The first entry decides which search runs, and the package
        /// search swaps two entries in place for a while.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        /// <summary>
        /// Progress steps shared with the other booking pages and indexed by App.NStepPrenotazione;
        /// this page writes its own entries and passes the same collection on.
        /// </summary>
        ObservableCollection<Step> _listaStepsDaVisualizzare = new ObservableCollection<Step>();
        /// <summary>
        /// Received from navigation and handed unchanged to whichever page comes next.
        /// </summary>
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        /// <summary>
        /// Every cache key written by LeggiFasceDisponibiliPacchetto. Chips empties those entries
        /// before moving on, so a later search asks the server again.
        /// </summary>
        List<string> _elencoKeyPacchettoDaCancellare = new List<string>();

        /// <summary>
        /// Carried through navigation only: read from the parameters and passed on to the next
        /// page.
        /// </summary>
        bool _sceltaPostazioneConFoto = false;
        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }

        /// <summary>
        /// Expression-bodied, so each read of SeSiLiberaCommand or BackCommand builds a new
        /// DelegateCommand; ChipsCommand and the two selection commands are built once and kept.
        /// </summary>
        public DelegateCommand SeSiLiberaCommand => new DelegateCommand(GoSeSiLibera);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand { get => _selItemCommand ?? (_selItemCommand = new DelegateCommand<FasciaConNPostazioni>(Chips)); }

        bool _iswaiting;
        bool _isEmptyList;
        bool _isVisibleSeSiLibera;
        bool _isVisibleList;
        bool _timerIsActive;
        bool _isVisibleClockBlack;
        /// <summary>
        /// Set at the start of ChiediFasceDisponibiliPacchetto and cleared near its end, before the
        /// display properties are updated.
        /// </summary>
        bool ChiediFasceDisponibiliPacchettoInCorso = false;

        /// <summary>
        /// Client id received from navigation; InitializeAsync goes back when it is missing. Every
        /// request sends it as id_cliente.
        /// </summary>
        int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// _time holds the seconds left, as shown. _timerValue is the countdown length read from
        /// the server, and _nSeconds is the copy the tick subtracts elapsed seconds from.
        /// </summary>
        int _time;
        int _timerValue;
        int _nSeconds;
        string _Nome_ClienteCheStaPrenotando;

        /// <summary>
        /// Taken slots that are not also free. ChiediFasceOccupate builds this list and
        /// GoSeSiLibera passes it to the popup.
        /// </summary>
        ObservableCollection<FasciaConNPostazioni> _listaDisponibili;
        ObservableCollection<FasciaConNPostazioni> _listaOccupate;
        DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        ObservableCollection<Postazione> _postazioniDaVisualizzare;
        ObservableCollection<Postazione> _dateDaVisualizzare;
        /// <summary>
        /// Selected station and day. The day objects are Postazione instances too and carry the
        /// date in Giorno.
        /// </summary>
        public Postazione PostazioneSelezionata = null;
        public Postazione DataSelezionata = null;
        DelegateCommand<Postazione> _selPostazioneCommand;
        DelegateCommand<Postazione> _selDataCommand;

        Postazione _postazioneDaRendereVisibile;
        Postazione _dataDaRendereVisibile;
        /// <summary>
        /// Measures the countdown. It is created in InitializeAsync only when a timer length is
        /// configured, and GoBack, Chips and GoSeSiLibera stop it.
        /// </summary>
        public Stopwatch _stopwatch;
        /// <summary>
        /// TimerTextColor goes from transparent to white when the countdown starts and to red when
        /// fewer than six seconds remain; ColoreTestoTimer switches between black and white at the
        /// same points.
        /// </summary>
        public Color _timerTextColor;
        public Color _coloreTestoTimer;
        public DelegateCommand<Postazione> SelectPostazioneCommand { get => _selPostazioneCommand ?? (_selPostazioneCommand = new DelegateCommand<Postazione>(SceltaPostazioneEffettuata)); }
        public DelegateCommand<Postazione> SelectDataCommand { get => _selDataCommand ?? (_selDataCommand = new DelegateCommand<Postazione>(SceltaDataEffettuata)); }

        /// <summary>
        /// True only when the server returned a non-zero countdown. The navigation methods check it
        /// before stopping the stopwatch, which is null otherwise.
        /// </summary>
        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set { SetProperty(ref _timerIsActive, value); }
        }
        public Stopwatch Stopwatch
        {
            get { return _stopwatch; }
            set { SetProperty(ref _stopwatch, value); }
        }
        public Color TimerTextColor
        {
            get { return _timerTextColor; }
            set { SetProperty(ref _timerTextColor, value); }
        }
        public Color ColoreTestoTimer
        {
            get { return _coloreTestoTimer; }
            set { SetProperty(ref _coloreTestoTimer, value); }
        }
        public int Time
        {
            get
            {
                return _time;
            }
            set
            {
                SetProperty(ref _time, value);
            }
        }
        /// <summary>
        /// Shown from the start and after each reset, hidden while fewer than six seconds remain.
        /// </summary>
        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set { SetProperty(ref _isVisibleClockBlack, value); }
        }

        public Postazione PostazioneDaRendereVisibile
        {
            get { return _postazioneDaRendereVisibile; }
            set
            {
                SetProperty(ref _postazioneDaRendereVisibile, value);
            }
        }
        public Postazione DataDaRendereVisibile
        {
            get { return _dataDaRendereVisibile; }
            set
            {
                SetProperty(ref _dataDaRendereVisibile, value);
            }
        }
        /// <summary>
        /// Stations offered for selection. DateDaVisualizzare holds the selectable days, also as
        /// Postazione objects.
        /// </summary>
        public ObservableCollection<Postazione> PostazioniDaVisualizzare
        {
            get { return _postazioniDaVisualizzare; }
            set
            {
                SetProperty(ref _postazioniDaVisualizzare, value);
            }
        }
        public ObservableCollection<Postazione> DateDaVisualizzare
        {
            get { return _dateDaVisualizzare; }
            set
            {
                SetProperty(ref _dateDaVisualizzare, value);
            }
        }
        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set
            {
                SetProperty(ref _listaStepsDaVisualizzare, value);
            }
        }
        /// <summary>
        /// The search methods always set IsVisibleList and IsEmptyList together, as opposites.
        /// </summary>
        public bool IsVisibleList
        {
            get { return _isVisibleList; }
            set { SetProperty(ref _isVisibleList, value); }
        }
        /// <summary>
        /// True when ChiediFasceOccupate found at least one taken slot that is not free.
        /// </summary>
        public bool IsVisibleSeSiLibera
        {
            get { return _isVisibleSeSiLibera; }
            set { SetProperty(ref _isVisibleSeSiLibera, value); }
        }
        public bool IsEmptyList
        {
            get { return _isEmptyList; }
            set { SetProperty(ref _isEmptyList, value); }
        }
        /// <summary>
        /// Raised by the single and taken-slot requests while they run and by the navigation
        /// methods; InitializeAsync clears it at the end.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }
        /// <summary>
        /// Null after a search whose only result is the no-time-available entry; otherwise a copy
        /// of ListaDaVisualizzareCompleta. An empty or failed search leaves it unchanged.
        /// </summary>
        public ObservableCollection<FasciaConNPostazioni> ListaDisponibili
        {
            get { return _listaDisponibili; }
            set
            {
                SetProperty(ref _listaDisponibili, value);
            }
        }

        /// <summary>
        /// PostazioniDaVisualizzare is non-null from construction on; InitializeAsync replaces it.
        /// </summary>
        public PrenotaQuando5ViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            PostazioniDaVisualizzare = new ObservableCollection<Postazione>();
        }

        /// <summary>
        /// Highlights the chosen station with the app's PrimaryColor, dims the previous one, then
        /// reloads the slots. Picking the station that is already selected dims and then
        /// re-highlights the same object, so it stays selected and only the reload happens;
        /// StartTimer relies on this to refresh the list.
        /// </summary>
        private async void SceltaPostazioneEffettuata(Postazione paramData)
        {
            // Both branches end the same way. The first one also resets the previous selection to
            // the unselected look: white text, transparent sphere, half opacity.
            if (PostazioneSelezionata != null)
            {
                PostazioneSelezionata.IsActive = false;

                PostazioneSelezionata.ColoreSfera = Color.Transparent;
                PostazioneSelezionata.ColoreDescrizione = Color.White;
                PostazioneSelezionata.Opacity = 0.5f;

                paramData.IsActive = true;

                if (paramData.IsActive)
                {
                    paramData.ColoreDescrizione = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }

                PostazioneSelezionata = paramData;
            }
            else
            {
                paramData.IsActive = true;

                if (paramData.IsActive)
                {
                    paramData.ColoreDescrizione = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }

                PostazioneSelezionata = paramData;
            }

            // The first service's ID_PostazionePerRiga chooses the path. Above zero, the chained
            // package search runs, and it needs only a day. Otherwise the single search runs and
            // then the taken-slot search, and both need a station and a day. Either way
            // ElencoPrestazioni must not be empty.
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                // ChiediFasceOccupate starts after the free slots have arrived, because it filters
                // against ListaDisponibili; its task is not awaited here.
                await ChiediFasceDisponibili();
                ChiediFasceOccupate();
            }
        }
        /// <summary>
        /// Same as SceltaPostazioneEffettuata, applied to the day list and DataSelezionata.
        /// </summary>
        private async void SceltaDataEffettuata(Postazione paramData)
        {
            if (DataSelezionata != null)
            {
                DataSelezionata.IsActive = false;

                DataSelezionata.ColoreSfera = Color.Transparent;
                DataSelezionata.ColoreDescrizione = Color.White;
                DataSelezionata.Opacity = 0.5f;

                paramData.IsActive = true;

                if (paramData.IsActive)
                {
                    paramData.ColoreDescrizione = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }

                DataSelezionata = paramData;
            }
            else
            {
                paramData.IsActive = true;

                if (paramData.IsActive)
                {
                    paramData.ColoreDescrizione = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                    paramData.Opacity = 1;
                }

                DataSelezionata = paramData;
            }

            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili();
                ChiediFasceOccupate();
            }
        }

        /// <summary>
        /// Opens the PopUpSeSiLibera popup with the taken slots, the first service and the client
        /// id, after stopping the countdown.
        /// </summary>
        public void GoSeSiLibera()
        {
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }

            // Adds a 'Tutte' entry holding the IDs of all taken slots, concatenated in list order.
            // For example, slots with IDs [3, 4] and [7] give [3, 4, 7]. The entry is appended to
            // _listaOccupate itself, and the list is replaced on the next reload by
            // ChiediFasceOccupate.
            FasciaConNPostazioni t = new FasciaConNPostazioni();
            t.Descrizione = AppResources.Tutte;
            List<int> elencoint = new List<int>();
            foreach (FasciaConNPostazioni f in _listaOccupate)
            {
                foreach (int a in f.ID_Disponibilita)
                {
                    elencoint.Add(a);
                }
            }
            t.ID_Disponibilita = elencoint;
            _listaOccupate.Add(t);

            _ = _navigationService.NavigateAsync("PopUpSeSiLibera", new NavigationParameters
            {
                { "elenco", _listaOccupate},
                { "Prestazione",ElencoPrestazioni[0]}
                ,{"ID_ClienteCheStaPrenotando",_ID_ClienteCheStaPrenotando}
            });
        }
        /// <summary>
        /// Returns to the Prenota page. It clears this page's step entry back to the unselected
        /// look, moves App.NStepPrenotazione back by one and passes the booking state back.
        /// </summary>
        public async void GoBack()
        {
            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }

            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;

            // The decrement comes after the reset, so the reset hits this page's own step and not
            // the previous one.
            App.NStepPrenotazione -= 1;
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("elencoPP", elencoPP);
            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);

            // IsWaiting is raised and 200 ms pass before NavigateAsync starts.
            IsWaiting = true;
            await Task.Delay(200);
            await _navigationService.NavigateAsync("Prenota", parameters);
        }

        /// <summary>
        /// Runs when a slot is tapped. It stops the countdown, drops the cached package results,
        /// writes the date and the slot into steps 1 and 2, and goes to PrenotaConferma with the
        /// step index at 3.
        /// </summary>
        public async void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PrenotaQuando5 | Chips", null);

            if (TimerIsActive)
            {
                Stopwatch.Stop();
            }

            // Empties every cache entry written by this page, so the next search reads fresh data
            // from the server.
            foreach (string k in _elencoKeyPacchettoDaCancellare)
            {
                MonkeyCache.FileStore.Barrel.Current.Empty(k);
            }

            // Step indexes are set absolutely here, not by offset. The day goes into step 1 as
            // dd/MM, so day 7 of month 3 gives '07/03', and the slot description goes into step 2.
            // DataSelezionata must be set.
            App.NStepPrenotazione = 1;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = (DataSelezionata.Giorno).ToString("dd/MM");
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            App.NStepPrenotazione += 1;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            // Leaves App.NStepPrenotazione at 3 for the confirmation page.
            App.NStepPrenotazione += 1;
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("Data", DataSelezionata.Giorno);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Fascia", paramData);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("Postazione", PostazioneSelezionata);
            parameters.Add("elencoPP", elencoPP);
            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);

            IsWaiting = true;
            await Task.Delay(200);
            await _navigationService.NavigateAsync("PrenotaConferma", parameters);
        }

        /// <summary>
        /// Single search, used when the first service has no ID_PostazionePerRiga above zero. It
        /// asks for the free slots of all services together at the chosen station on the chosen
        /// day, then sets the list and empty-state properties. It does nothing until both a station
        /// and a day are selected.
        /// </summary>
        public async Task ChiediFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaQuando5 | ChiediFasceDisponibili", null);

            if (PostazioneSelezionata != null && DataSelezionata != null)
            {
                ListaDaVisualizzareCompleta = await LeggiFasceDisponibili();

                if (ListaDaVisualizzareCompleta != null)
                {
                    if (ListaDaVisualizzareCompleta.Count > 0)
                    {
                        // A single entry reading 'NESSUN ORARIO DISPONIBILE' is shown like an
                        // empty list. ListaDisponibili is set to null, so ChiediFasceOccupate then
                        // keeps every taken slot.
                        if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE")
                        {
                            IsEmptyList = true;
                            IsVisibleList = false;
                            ListaDisponibili = null;
                        }
                        else
                        {
                            IsEmptyList = false;
                            IsVisibleList = true;

                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                        }
                    }
                    else
                    {
                        // An empty reply leaves ListaDisponibili as it was.
                        IsEmptyList = true;
                        IsVisibleList = false;
                    }
                }
                else
                {
                    IsVisibleList = false;
                    IsEmptyList = true;
                }
            }
        }
        /// <summary>
        /// Wraps LeggiFasceDisponibili2 in a Polly policy. The policy retries up to five times,
        /// waiting 2, 4, 8, 16 and 32 seconds, and only when a WebException, HttpRequestException
        /// or TimeoutException escapes the inner call.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili()
        {
            Analytics.TrackEvent("PrenotaQuando5 | LeggiFasceDisponibili", null);

            ObservableCollection<FasciaConNPostazioni> risultato = new ObservableCollection<FasciaConNPostazioni>();

            risultato = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () =>
                {
                    return await LeggiFasceDisponibili2();
                });

            return risultato;
        }
        /// <summary>
        /// Posts the chosen day, the device's current date and time, the client, the station when
        /// its ID is positive, and the service IDs as JSON to the ChiediFascieDisponibili function,
        /// then deserializes the reply. Any caught exception gives null, and so does a reply
        /// containing 'Ci sono stati dei problemi'.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2()
        {
            Analytics.TrackEvent("PrenotaQuando5 | LeggiFasceDisponibili2", null);

            // IsWaiting stays raised for the whole request and is cleared whether the request
            // failed or not.
            IsWaiting = true;
            string risultato = "";
            Exception error = null;

            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functions.example/api/ChiediFascieDisponibili";
                    // The function key for this URL comes from
                    // LeggiInformazioniMancanti.RecuperaKey and is sent as the x-functions-key
                    // header.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    // Date parts are sent as separate unpadded numbers, so day 7 becomes '7'. The
                    // current time comes from the device clock.
                    Dictionary<string, string> parameters = new Dictionary<string, string>
                    {
                        { "id_cliente",_ID_ClienteCheStaPrenotando.ToString()}
                        ,{"giornoscelto",DataSelezionata.Giorno.Day.ToString() }
                        ,{"mesescelto", DataSelezionata.Giorno.Month.ToString() }
                        ,{"annoscelto", DataSelezionata.Giorno.Year.ToString() }
                        ,{"giornoattuale",DateTime.Now.Day.ToString() }
                        ,{"meseattuale", DateTime.Now.Month.ToString() }
                        ,{"annoattuale", DateTime.Now.Year.ToString() }
                        ,{"oreattuale", DateTime.Now.Hour.ToString() }
                        ,{"minutiattuale", DateTime.Now.Minute.ToString() }
                    };
                    // A station ID of zero or below is not sent at all.
                    if (PostazioneSelezionata.ID > 0)
                    {
                        parameters.Add("id_postazione", PostazioneSelezionata.ID.ToString());
                    }

                    // Service IDs are joined with '|', so 12, 5 and -15 give '12|5|-15'. Removing
                    // the trailing '|' needs at least one service, which InitializeAsync ensures.
                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s =>
                    {
                        sb.Append(s.ID.ToString() + "|");
                    });
                    sb.Remove(sb.Length - 1, 1);

                    parameters.Add("prestazioni", sb.ToString());

                    StringContent formContent = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(url, formContent)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaQuando5 | ChiediFasceDisponibili | KO", null);

                return null;
            }
            else if (risultato.Contains("Ci sono stati dei problemi"))
            {
                return null;
            }

            // Deserialization runs outside the try, so JSON that cannot be read as a slot list
            // throws out of this method.
            return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
        }

        /// <summary>
        /// Asks for the taken slots of the chosen day and keeps those that are not free, matching
        /// by Descrizione against ListaDisponibili. For example, taken slots '09:00' and '09:30'
        /// with '09:30' free keep only '09:00'. The 'NESSUN ORARIO DISPONIBILE' entry is always
        /// dropped.
        /// </summary>
        private async Task ChiediFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaQuando5 | ChiediFasceOccupate", null);

            if (PostazioneSelezionata != null && DataSelezionata != null)
            {
                ObservableCollection<FasciaConNPostazioni> occupateLette = await LeggiFasceOccupate();

                // The list is replaced on every run, before the reply is checked. When the reply
                // is null the list stays empty and IsVisibleSeSiLibera keeps its old value.
                _listaOccupate = new ObservableCollection<FasciaConNPostazioni>();

                if (occupateLette != null)
                {
                    if (ListaDisponibili != null)
                    {
                        foreach (FasciaConNPostazioni item in occupateLette)
                        {
                            if (item.Descrizione != "NESSUN ORARIO DISPONIBILE" && !ListaDisponibili.Any(cus => cus.Descrizione == item.Descrizione))
                            {
                                _listaOccupate.Add(item);
                            }
                        }
                    }
                    else
                    {
                        foreach (FasciaConNPostazioni item in occupateLette)
                        {
                            if (item.Descrizione != "NESSUN ORARIO DISPONIBILE")
                            {
                                _listaOccupate.Add(item);
                            }
                        }
                    }

                    if (_listaOccupate.Count > 0)
                    {
                        IsVisibleSeSiLibera = true;
                    }
                    else
                    {
                        IsVisibleSeSiLibera = false;
                    }
                }
            }
        }
        /// <summary>
        /// Same retry policy as LeggiFasceDisponibili, wrapped around LeggiFasceOccupate2.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaQuando5 | LeggiFasceOccupate", null);

            ObservableCollection<FasciaConNPostazioni> risultato = new ObservableCollection<FasciaConNPostazioni>();

            risultato = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () =>
                {
                    return await LeggiFasceOccupate2();
                });

            return risultato;
        }
        /// <summary>
        /// Sends the same request as LeggiFasceDisponibili2, with 'occupate' set to 'X' and without
        /// a station id. An exception gives null, and the reply text is deserialized without the
        /// problem-text check.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2()
        {
            Analytics.TrackEvent("PrenotaQuando5 | LeggiFasceOccupate2", null);

            IsWaiting = true;
            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functions.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    Dictionary<string, string> parameters = new Dictionary<string, string>
                    {
                        { "id_cliente",_ID_ClienteCheStaPrenotando.ToString()}
                        ,{"giornoscelto",DataSelezionata.Giorno.Day.ToString() }
                        ,{"mesescelto", DataSelezionata.Giorno.Month.ToString() }
                        ,{"annoscelto", DataSelezionata.Giorno.Year.ToString() }
                        ,{"giornoattuale",DateTime.Now.Day.ToString() }
                        ,{"meseattuale", DateTime.Now.Month.ToString() }
                        ,{"annoattuale", DateTime.Now.Year.ToString() }
                        ,{"oreattuale", DateTime.Now.Hour.ToString() }
                        ,{"minutiattuale", DateTime.Now.Minute.ToString() }
                        ,{"occupate", "X" }
                    };

                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s =>
                    {
                        sb.Append(s.ID.ToString() + "|");
                    });
                    sb.Remove(sb.Length - 1, 1);

                    parameters.Add("prestazioni", sb.ToString());

                    StringContent formContent = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(url, formContent)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaQuando5 | LeggiFasceOccupate2 | KO", null);

                return null;
            }

            return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
        }

        /// <summary>
        /// The flag keeps a call from the timer or from a selection from running while another
        /// one swaps B and T in the shared list. Nothing is asked before a day is chosen.
        /// </summary>
        public async Task ChiediFasceDisponibiliPacchetto()
        {
            // Chained search. Each start slot of the first service is checked forward: the next
            // service must have a slot starting exactly when the previous one ends. For example, a
            // first service at 09:00 lasting 30 minutes needs the second to start at 09:30. If
            // that one lasts 20 minutes and the next entry has ID -10, the third must start at
            // 10:00.
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibiliPacchetto", null);

            if (ChiediFasceDisponibiliPacchettoInCorso || DataSelezionata == null)
            {
                return;
            }
            ChiediFasceDisponibiliPacchettoInCorso = true;

            // When the services include both a 'B' entry and a 'T' entry, two orders are tried:
            // the given one, and one with those two swapped. Otherwise only the given order is
            // tried.
            Prestazione _tempB = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "B");
            Prestazione _tempT = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "T");

            int indiceB;
            int indiceT;

            if (_tempB != null && _tempT != null)
            {
                indiceB = ElencoPrestazioni.IndexOf(_tempB);
                indiceT = ElencoPrestazioni.IndexOf(_tempT);

                ObservableCollection<FasciaConNPostazioni> _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>();
                ObservableCollection<FasciaConNPostazioni> _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>();

                // The toasts tell the user which order is being searched.
                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdinePredefinito);

                // The first service's slots are read without mostratutto; every later service is
                // read with mostratutto set.
                _listaPrimoTentativo = await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, false);
                // Each start slot begins active with empty package lists, and a break in its chain
                // marks it inactive.
                foreach (FasciaConNPostazioni itemFPrimo in _listaPrimoTentativo)
                {
                    itemFPrimo.Attiva = true;
                    itemFPrimo.ID_DisponibilitaPacchetto = new System.Collections.Generic.List<int>();
                    itemFPrimo.InizioMezzaFasciaPacchetto = new System.Collections.Generic.List<bool>();
                }

                TimeSpan fineFasciaPrecedente = new TimeSpan();

                foreach (FasciaConNPostazioni itemF in _listaPrimoTentativo)
                {
                    // fineFasciaPrecedente is the time the next service must begin at: the first
                    // service's start plus its NMinuti.
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                    // Services with a positive ID are looked up and must match exactly. The same
                    // request repeats for every start slot, but after the first fetch a non-empty
                    // answer comes from the five-minute cache.
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            // FirstOrDefault on an exact TimeSpan match, so a slot one minute off
                            // counts as no slot and the start slot is dropped.
                            FasciaConNPostazioni _temp = (await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (_temp == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            else
                            {
                                fineFasciaPrecedente = _temp.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                // ID_DisponibilitaPacchetto collects the IDs of every service in
                                // order and can hold several IDs per service.
                                // InizioMezzaFasciaPacchetto gets exactly one flag per service
                                // reached.
                                itemF.ID_DisponibilitaPacchetto.AddRange(_temp.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(_temp.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            // An entry with ID zero or below is not looked up. Its negated ID is
                            // added as minutes, so -10 moves the end by 10 minutes, and a 0 ID and
                            // a false flag are recorded for it in the package lists.
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> _tempL = new List<int>();
                            _tempL.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(_tempL);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }

                // Keeps only start slots whose whole chain fitted.
                _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo.Where(p => p.Attiva == true));

                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdineInverso);

                // Swaps B and T in place in ElencoPrestazioni, so the second pass sees the swapped
                // order until it is put back below. If B or T is first in the list, the second
                // pass also starts from the other one.
                ElencoPrestazioni[indiceB] = _tempT;
                ElencoPrestazioni[indiceT] = _tempB;

                _listaSecondoTentativo = await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, false);
                foreach (FasciaConNPostazioni itemF in _listaSecondoTentativo)
                {
                    itemF.Attiva = true;
                    itemF.ID_DisponibilitaPacchetto = new System.Collections.Generic.List<int>();
                    itemF.InizioMezzaFasciaPacchetto = new System.Collections.Generic.List<bool>();
                    // Only second-pass slots get a copy of the service list, taken while it is in
                    // swapped order.
                    itemF.ElencoPrestazioni = new ObservableCollection<Prestazione>(ElencoPrestazioni);
                }

                fineFasciaPrecedente = new TimeSpan();

                foreach (FasciaConNPostazioni itemF in _listaSecondoTentativo)
                {
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            FasciaConNPostazioni _temp = (await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (_temp == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            else
                            {
                                fineFasciaPrecedente = _temp.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(_temp.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(_temp.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> _tempL = new List<int>();
                            _tempL.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(_tempL);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }

                _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>(_listaSecondoTentativo.Where(p => p.Attiva == true));

                // Restores the original order before the two passes are merged.
                ElencoPrestazioni[indiceB] = _tempB;
                ElencoPrestazioni[indiceT] = _tempT;

                // Merges the passes by Descrizione. A first-pass slot wins over a second-pass slot
                // with the same description, the other second-pass slots are appended, and the
                // result is sorted by start time.
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo);

                foreach (FasciaConNPostazioni item in _listaSecondoTentativo)
                {
                    FasciaConNPostazioni _temp = ListaDaVisualizzareCompleta.FirstOrDefault(x => x.Descrizione == item.Descrizione);
                    if (_temp == null)
                    {
                        ListaDaVisualizzareCompleta.Add(item);
                    }
                }

                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.OrderBy(x => x.Inizio));
            }
            else
            {
                // Without both B and T, the search starts from the first service's ID. When that
                // ID is not positive, it starts from the first bookable service with the same
                // NMinuti; if none is found, or the list request fails, the ID stays 0.
                int idPrestazioneIniziale = 0;
                if (ElencoPrestazioni[0].ID > 0)
                {
                    idPrestazioneIniziale = ElencoPrestazioni[0].ID;
                }
                else
                {
                    Prestazione stessaDurata = (await LeggiPrestazioni(0, false))?.FirstOrDefault(s => s.NMinuti == ElencoPrestazioni[0].NMinuti);
                    if (stessaDurata != null)
                    {
                        idPrestazioneIniziale = stessaDurata.ID;
                    }
                }
                // From here the chain works as in each pass above, but runs directly on
                // ListaDaVisualizzareCompleta.
                ListaDaVisualizzareCompleta = await LeggiFasceDisponibiliPacchetto(idPrestazioneIniziale, ElencoPrestazioni[0].ID_PostazionePerRiga, false);

                foreach (FasciaConNPostazioni itemFPrimo in ListaDaVisualizzareCompleta)
                {
                    itemFPrimo.Attiva = true;
                    itemFPrimo.ID_DisponibilitaPacchetto = new System.Collections.Generic.List<int>();
                    itemFPrimo.InizioMezzaFasciaPacchetto = new System.Collections.Generic.List<bool>();
                }

                TimeSpan fineFasciaPrecedente = new TimeSpan();

                foreach (FasciaConNPostazioni itemF in ListaDaVisualizzareCompleta)
                {
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));
                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {
                            FasciaConNPostazioni _temp = (await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (_temp == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            else
                            {
                                fineFasciaPrecedente = _temp.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));
                                itemF.ID_DisponibilitaPacchetto.AddRange(_temp.ID_Disponibilita);
                                itemF.InizioMezzaFasciaPacchetto.Add(_temp.InizioMezzaFascia);
                            }
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> _tempL = new List<int>();
                            _tempL.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(_tempL);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }

                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Attiva == true));
            }
            // Cleared before the display properties are set. The rest of the method works like the
            // end of ChiediFasceDisponibili, but compares against
            // AppResources.NessunOrarioDisponibileMaiuscolo instead of a fixed text.
            ChiediFasceDisponibiliPacchettoInCorso = false;

            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == AppResources.NessunOrarioDisponibileMaiuscolo)
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;

                        ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                    }
                }
                else
                {
                    IsEmptyList = true;
                    IsVisibleList = false;
                }
            }
            else
            {
                IsEmptyList = true;
                IsVisibleList = false;
            }
        }
        /// <summary>
        /// Reads the slots of one service at one station for the chosen day through a MonkeyCache
        /// file cache. Offline, any cached entry is returned even if expired. Online, an unexpired
        /// entry is returned. Otherwise the server is asked, using the retry policy.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto(int id_prestazione, int id_postazione, bool mostratutto = false)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto1", null);

            // The key joins the day as yyyyMMdd, the service ID and the station ID, with the bool
            // text appended straight to the station ID; station 3 with mostratutto gives '3True'.
            string key = "LeggiFasceDisponibiliPacchetto|" + DataSelezionata.Giorno.ToString("yyyyMMdd") + "|" + id_prestazione.ToString() + "|" + id_postazione.ToString() + mostratutto.ToString();

            ObservableCollection<FasciaConNPostazioni> risultato = new ObservableCollection<FasciaConNPostazioni>();

            if (Connectivity.NetworkAccess != NetworkAccess.Internet && MonkeyCache.FileStore.Barrel.Current.Exists(key))
            {
                return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);
            }
            else if (!MonkeyCache.FileStore.Barrel.Current.IsExpired(key) && MonkeyCache.FileStore.Barrel.Current.Exists(key))
            {
                return MonkeyCache.FileStore.Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);
            }
            else
            {
                risultato = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () =>
                {
                    return await LeggiFasceDisponibiliPacchetto2(id_prestazione, id_postazione, mostratutto);
                });

                // Only non-empty results are cached, for five minutes, so a failed or empty read
                // is asked again next time.
                if (risultato != null)
                {
                    if (risultato.Count > 0)
                    {
                        MonkeyCache.FileStore.Barrel.Current.Add(key, risultato, TimeSpan.FromMinutes(5));
                    }
                }

                // The key is recorded whether or not anything was stored, and only on this path,
                // not when a cached value is returned.
                if (!_elencoKeyPacchettoDaCancellare.Contains(key))
                {
                    _elencoKeyPacchettoDaCancellare.Add(key);
                }

                // A failed search (null) has no slot: the chain then finds none.
                return risultato ?? new ObservableCollection<FasciaConNPostazioni>();
            }
        }
        /// <summary>
        /// Posts the service, the station and the day to the same function; mostratutto is sent
        /// only when true. This method leaves IsWaiting untouched. Exceptions give null, and so
        /// does a reply containing 'Ci sono stati dei problemi'.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto2(int id_prestazione, int id_postazione, bool mostratutto = false)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto2", null);

            string risultato = "";
            Exception error = null;
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functions.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    Dictionary<string, string> parameters = new Dictionary<string, string>
                    {
                        { "id_cliente",_ID_ClienteCheStaPrenotando.ToString()}
                        ,{ "id_prestazione",id_prestazione.ToString()}
                        ,{"giornoscelto",DataSelezionata.Giorno.Day.ToString() }
                        ,{"mesescelto", DataSelezionata.Giorno.Month.ToString() }
                        ,{"annoscelto", DataSelezionata.Giorno.Year.ToString() }
                        ,{"giornoattuale",DateTime.Now.Day.ToString() }
                        ,{"meseattuale", DateTime.Now.Month.ToString() }
                        ,{"annoattuale", DateTime.Now.Year.ToString() }
                        ,{"oreattuale", DateTime.Now.Hour.ToString() }
                        ,{"minutiattuale", DateTime.Now.Minute.ToString() }
                        ,{"id_postazione", id_postazione.ToString()}
                    };
                    if (mostratutto)
                    {
                        parameters.Add("mostratutto", "True");
                    }

                    StringContent formContent = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(url, formContent)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO", null);

                return null;
            }
            else if (risultato.Contains("Ci sono stati dei problemi"))
            {
                return null;
            }

            return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
        }

        /// <summary>
        /// Same retry policy, wrapped around LeggiPrestazioni2. The package search calls it with 0
        /// to find a bookable service of matching length.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Analytics.TrackEvent("Prenota | LeggiPrestazioni", null);

            ObservableCollection<Prestazione> risultato = new ObservableCollection<Prestazione>();

            risultato = await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () =>
                {
                    return await LeggiPrestazioni2(id_PrestazioneSingola, ancheUsoInterno);
                });

            return risultato;
        }
        /// <summary>
        /// With id 0, asks the ListaPrestazioni function for the client's bookable services with
        /// their rows, adding ancheusointerno when asked. With a non-zero id, asks for that one
        /// service for App.ID_Barbiere, always including ancheusointerno. 'richiestoda' is 'B' in
        /// both cases. Any exception gives null.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Exception error = null;

            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functions.example/api/ListaPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    Dictionary<string, string> parameters = new Dictionary<string, string>();

                    if (id_PrestazioneSingola == 0)
                    {
                        parameters.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                        parameters.Add("soloprenotabili", "1");
                        parameters.Add("conrighe", "1");
                        if (ancheUsoInterno)
                        {
                            parameters.Add("ancheusointerno", "1");
                        }
                    }
                    else
                    {
                        parameters.Add("id", id_PrestazioneSingola.ToString());
                        parameters.Add("id_barbiere", App.ID_Barbiere.ToString());
                        parameters.Add("ancheusointerno", "1");
                    }

                    parameters.Add("richiestoda", "B");

                    StringContent formContent = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");

                    risultato = await (await client.PostAsync(url, formContent)).Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                Analytics.TrackEvent("Prenota | CreateList | KO", null);

                return null;
            }

            return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);
        }

        /// <summary>
        /// Shows a one-second toast with black text on the app's PrimaryColor.
        /// </summary>
        private static void Toast(string Testo)
        {
            var config = new ToastConfig(Testo);
            config.SetDuration(1000);
            config.MessageTextColor = Color.Black;
            config.SetBackgroundColor((Color)Application.Current.Resources["PrimaryColor"]);
            UserDialogs.Instance.Toast(config);
        }
        /// <summary>
        /// Starts the countdown only if the stopwatch is not already running, then ticks once a
        /// second. With fewer than six seconds left the text turns red. At zero or below the
        /// colours reset, the stopwatch restarts and the station selection reruns on the current
        /// station, which reloads the slots. With 60 seconds, red shows at 55 s elapsed and the
        /// reload happens at 60 s.
        /// </summary>
        private void StartTimer()
        {
            if (!Stopwatch.IsRunning)
            {
                Stopwatch.Start();
                TimerTextColor = Color.FromHex("#FFFFFF");

                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    // Elapsed time is measured by the stopwatch and not by counting ticks, so late
                    // ticks do not drift. Because of that, a tick can skip 0 and go negative,
                    // which counts as 0.
                    Time = _nSeconds - (int)Stopwatch.Elapsed.TotalSeconds;

                    if (Time < 6)
                    {
                        TimerTextColor = Color.Red;
                        ColoreTestoTimer = Color.White;
                        IsVisibleClockBlack = false;
                    }

                    if (Time <= 0)
                    {
                        TimerTextColor = Color.FromHex("#FFFFFF");
                        ColoreTestoTimer = Color.Black;
                        IsVisibleClockBlack = true;

                        Stopwatch.Restart();

                        SceltaPostazioneEffettuata(PostazioneSelezionata);

                        return true;
                    }
                    else
                    {
                        // Once a navigation has stopped the stopwatch, the next tick that is not
                        // at zero returns false, which ends Device.StartTimer.
                        if (Stopwatch.IsRunning)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Reads the navigation parameters, resets the station and day lists, selects the first of
        /// each, marks this page's step as current, and starts the countdown when the server
        /// configures one. A missing client id also sends the user back.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
            {
                SceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            }

            if (parameters.ContainsKey("elencoPP"))
            {
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            }

            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            }

            // A missing or empty service list sends the user back.
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                    return;
                }
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }
            else
            {
                await _navigationService.GoBackAsync();
                return;
            }

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }

            if (parameters.ContainsKey("Data"))
            {
                _ = (DateTime)parameters["Data"];
            }

            PostazioniDaVisualizzare = new ObservableCollection<Postazione>();

            // The stations added are the same objects as in App.ElencoPostazioni, so the
            // unselected look set below also changes them there.
            foreach (Postazione item in App.ElencoPostazioni)
            {
                PostazioniDaVisualizzare.Add(item);
            }

            if (PostazioniDaVisualizzare != null)
            {
                foreach (Postazione itemCopiato in PostazioniDaVisualizzare)
                {
                    itemCopiato.ColoreDescrizione = Color.White;
                    itemCopiato.ColoreSfera = Color.Transparent;
                    itemCopiato.Opacity = 0.5f;
                    itemCopiato.IsActive = false;
                    itemCopiato.IsVisibleGiorno = true;
                }
            }

            DateDaVisualizzare = new ObservableCollection<Postazione>();
            bool _LeggiAncheUsoInterno = false;
            // The day list is read with the internal-use flag set when any chosen service has
            // Settimanale true.
            Prestazione _Settimanale = ElencoPrestazioni.FirstOrDefault(s => s.Settimanale == true);
            if (_Settimanale != null)
            {
                _LeggiAncheUsoInterno = true;
            }
            DateDaVisualizzare = await LeggiInformazioniMancanti.ElencoGiorniDisponibiliPerBarbiere(_LeggiAncheUsoInterno);

            if (DateDaVisualizzare != null)
            {
                // Days get the same unselected look as the stations.
                foreach (Postazione itemCopiato in DateDaVisualizzare)
                {
                    itemCopiato.ColoreDescrizione = Color.White;
                    itemCopiato.ColoreSfera = Color.Transparent;
                    itemCopiato.Opacity = 0.5f;
                    itemCopiato.IsActive = false;
                    itemCopiato.IsVisibleGiorno = true;
                }
            }

            // Selects the first station and day without awaiting; the slots load once both are
            // chosen. The first station must exist.
            SceltaPostazioneEffettuata(PostazioniDaVisualizzare[0]);

            if (DateDaVisualizzare.Count > 0)
            {
                // With no day, no slot search runs, because every search needs DataSelezionata.
                SceltaDataEffettuata(DateDaVisualizzare[0]);
            }

            // Marks the step at App.NStepPrenotazione as current, with PrimaryColor and an empty
            // description.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            // The countdown length in seconds comes from LeggiBarbiereTimerPrenotazione; 0 turns
            // the countdown off, and 90 counts down from 90.
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            if (_timerValue != 0)
            {
                TimerIsActive = true;

                Stopwatch = new Stopwatch();

                _nSeconds = _timerValue;

                Time = _nSeconds;
                // The timer text stays transparent until StartTimer sets it to white.
                TimerTextColor = Color.Transparent;
                ColoreTestoTimer = Color.Black;
                IsVisibleClockBlack = true;
            }
            else
            {
                TimerIsActive = false;
            }

            if (TimerIsActive)
            {
                StartTimer();
            }

            IsWaiting = false;
        }
        /// <summary>
        /// Show and Hide forward to the ILoaderInterface registered with DependencyService.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }
        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
