/*
 * Runs a booking screen that lists the free start times for one chosen day and an ordered list of
 * services, and lets the user step the day forward or back, narrow the list by part of the day,
 * and pick a time. On arrival it reads the client, services, day and workstation from the
 * navigation parameters and then loads times by one of two paths. The plain path sends every
 * service in one request and also loads the occupied times for a separate popup. The other path,
 * used when the first service carries a per-row workstation, fetches times per service and chains
 * them into back-to-back packages. A chat channel grouped by barber and day triggers a reload when
 * certain messages arrive, a static one-second timer shows the connection state, and an optional
 * countdown reloads the list on a cycle.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using MelroNex.Models;
using System.Diagnostics;
using Xamarin.Essentials;
using MonkeyCache.FileStore;
using MonkeyCache;
using MelroNex.Helpers;
using TheChat.Messages;
using TheChat.Core.Services;
using TheChat.Core.EventHandlers;
using System.Linq;
using Polly;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Net;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms.PancakeView;
using Prism.Services.Dialogs;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// Prism calls OnNavigatedTo when the page opens, and that call fills most of the state the
    /// commands later read, so no command should run before it completes.
    /// </summary>
    public class PrenotaOraViewModel : ChildBaseViewModel, INavigationAware, INavigatedAware, ILoaderInterface
    {
        /// <summary>
        /// Stored from the constructor and used for every page change: back to the day page,
        /// forward to the confirmation page, the popup, and GoBackAsync when a required parameter
        /// is missing.
        /// </summary>
        INavigationService _navigationService;
        /// <summary>
        /// Each read of these expression-bodied properties builds a new command, unlike
        /// FasciaGiornoCommand and ChipsCommand, which are created once and cached in a field.
        /// </summary>
        public DelegateCommand AvantiCommand => new DelegateCommand(DoAvanti);
        public DelegateCommand IndietroCommand => new DelegateCommand(DoIndietro);
        public DelegateCommand RileggiCommand => new DelegateCommand(DoRileggi);
        private DelegateCommand<FasciaGiorno> _selFasciaGiorno;
        public DelegateCommand<FasciaGiorno> FasciaGiornoCommand => _selFasciaGiorno ?? (_selFasciaGiorno = new DelegateCommand<FasciaGiorno>(DoFasciaGiorno));
        public DelegateCommand SeSiLiberaCommand => new DelegateCommand(GoSeSiLibera);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        private bool _isVisibleClockBlack;
        /// <summary>
        /// Holds the full result of the last load, before any part-of-day filter. Filtra derives
        /// ListaDisponibili from it, and every load replaces it with a new collection rather than
        /// editing it.
        /// </summary>
        ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>();
        private bool _timerIsActive;
        private bool _sceltaPostazioneConFoto;
        private bool _iswaiting;
        private bool _isEmptyList;
        private bool _isVisibleSeSiLibera;
        private bool _isVisibleFasceGiorno;
        private bool _isVisibleRileggi;
        private bool _isVisibleList;
        /// <summary>
        /// _timerValue is the countdown length in seconds read from the barber settings, and 0
        /// turns the countdown off. _nSeconds keeps that length for the tick loop, and _time is the
        /// number of seconds left, shown through Time.
        /// </summary>
        int _timerValue;
        int _time;
        int _nSeconds;
        /// <summary>
        /// Static, so every instance of this page shares one connection-check timer. StartTimer
        /// starts a new tick loop, with a new stopwatch, only when it is stopped, and SignalRExit
        /// stops it, which ends that loop on its next tick.
        /// </summary>
        static Stopwatch _stopwatch = new Stopwatch();
        /// <summary>
        /// Comes only from the navigation parameters, and OnNavigatedTo goes back if it is missing.
        /// Every request and every outgoing navigation sends it.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Parsed in OnNavigatedTo from a "min|max" string. The occupied-times request sends both
        /// values only when both are above zero.
        /// </summary>
        private int orarioMin;
        private int orarioMax;
        private Color _timerTextColor;
        private Color _coloreTestoTimer;
        /// <summary>
        /// Created only when the countdown is on, so each caller that stops it first checks
        /// TimerIsActive.
        /// </summary>
        private Stopwatch _stopwatchRefresh;
        /// <summary>
        /// The day being browsed. The request date fields, the cache keys, the chat group name and
        /// the date step label all come from it.
        /// </summary>
        DateTime Data;
        private string _Nome_ClienteCheStaPrenotando;
        /// <summary>
        /// The ordered services being booked. Index 0 decides the load path through
        /// ID_PostazionePerRiga. The package path swaps two entries in place for a while, and Chips
        /// can replace the whole list.
        /// </summary>
        ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        /// <summary>
        /// _listaOccupate is filled only by ChiediFasceOccupate, on the plain path. GoSeSiLibera
        /// appends one aggregate entry to it and then passes it to the popup.
        /// </summary>
        ObservableCollection<FasciaConNPostazioni> _listaDisponibili;
        ObservableCollection<FasciaConNPostazioni> _listaOccupate;
        private DelegateCommand<FasciaConNPostazioni> _selItemCommand;
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<FasciaConNPostazioni>(Chips));
        /// <summary>
        /// Workstations handed over from the previous page. When none is chosen and this holds
        /// exactly one, the plain request sends that one's ID.
        /// </summary>
        ObservableCollection<Postazione> elencoPP = new ObservableCollection<Postazione>();
        /// <summary>
        /// The workstation picked earlier, if any. It wins over elencoPP in the plain request and
        /// is passed on to the next pages.
        /// </summary>
        Postazione postazioneScelta;
        ObservableCollection<FasciaGiorno> _listaFasceGiorno;
        ObservableCollection<Step> _listaStepsDaVisualizzare;
        /// <summary>
        /// Cache keys written by LeggiFasceDisponibiliPacchetto. Chips empties them so the next
        /// search after a slot is chosen does not reuse availability that is up to five minutes
        /// old.
        /// </summary>
        List<string> _elencoKeyPacchettoDaCancellare = new List<string>();
        private bool isVisibleIndietroDiUnGiorno;

        /// <summary>
        /// DoAvanti, DoIndietro and OnNavigatedTo keep this true only while Data is later than
        /// today, so the back-one-day button disappears on today.
        /// </summary>
        public bool IsVisibleIndietroDiUnGiorno
        {
            get => isVisibleIndietroDiUnGiorno;
            set => SetProperty(ref isVisibleIndietroDiUnGiorno, value);
        }




        /// <summary>
        /// The part-of-day chip currently highlighted. A load of more than 15 times resets it to
        /// the "all" entry, and Filtra swaps the highlight from it to the tapped chip.
        /// </summary>
        FasciaGiorno FasciaSelezionata;
        /// <summary>
        /// Static and shared by every instance. Each constructor replaces it with a new ChatService
        /// and subscribes only that new one to incoming messages.
        /// </summary>
        private static ChatService service;
        private bool isVisibleConnessioneSignalR;
        private Xamarin.Forms.Color connessioneSignalRColor;

        /// <summary>
        /// LeggiStatoConnessione flips this every second, so the connection dot blinks while it
        /// shows the colour of the current state.
        /// </summary>
        public bool IsVisibleConnessioneSignalR
        {
            get { return isVisibleConnessioneSignalR; }
            set { SetProperty(ref isVisibleConnessioneSignalR, value); }
        }
        public Xamarin.Forms.Color ConnessioneSignalRColor
        {
            get { return connessioneSignalRColor; }
            set { SetProperty(ref connessioneSignalRColor, value); }
        }

        public bool SceltaPostazioneConFoto
        {
            get { return _sceltaPostazioneConFoto; }
            set { SetProperty(ref _sceltaPostazioneConFoto, value); }
        }
        public bool TimerIsActive
        {
            get { return _timerIsActive; }
            set { SetProperty(ref _timerIsActive, value); }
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
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }
        public bool IsVisibleClockBlack
        {
            get { return _isVisibleClockBlack; }
            set { SetProperty(ref _isVisibleClockBlack, value); }
        }





        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get { return _listaStepsDaVisualizzare; }
            set { SetProperty(ref _listaStepsDaVisualizzare, value); }
        }
        public bool IsVisibleList
        {
            get { return _isVisibleList; }
            set { SetProperty(ref _isVisibleList, value); }
        }
        public bool IsVisibleRileggi
        {
            get { return _isVisibleRileggi; }
            set { SetProperty(ref _isVisibleRileggi, value); }
        }
        public bool IsVisibleFasceGiorno
        {
            get { return _isVisibleFasceGiorno; }
            set { SetProperty(ref _isVisibleFasceGiorno, value); }
        }


        public ObservableCollection<FasciaGiorno> ListaFasceGiorno
        {
            get { return _listaFasceGiorno; }
            set { SetProperty(ref _listaFasceGiorno, value); }
        }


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

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }




        public ObservableCollection<FasciaConNPostazioni> ListaDisponibili
        {
            get { return _listaDisponibili; }
            set { SetProperty(ref _listaDisponibili, value); }
        }


        /// <summary>
        /// Sets the timer colours, creates the chat service and hooks its message event, then
        /// starts the connection check. Joining the day's group happens later, in OnNavigatedTo,
        /// after the first load.
        /// </summary>
        public PrenotaOraViewModel(INavigationService navigationService) 
        {
            _navigationService = navigationService;
            TimerTextColor = Color.Transparent;
            ColoreTestoTimer = Color.Black;
            IsVisibleFasceGiorno = false;
            ListaFasceGiorno = new ObservableCollection<FasciaGiorno>();
            service = new ChatService();
            service.OnReceivedMessage += Service_OnReceivedMessage;
            StartTimer();
        }
 
        private void StartTimer()
        {
            if (!_stopwatch.IsRunning)
            {
                var stopwatch = _stopwatch = Stopwatch.StartNew();
                // The callback runs every second and keeps going while its own stopwatch runs, so
                // a loop stopped by SignalRExit ends even when the next day starts another one.
                // LeggiStatoConnessione is started without being awaited, so slow checks can
                // overlap.
                Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                {
                    LeggiStatoConnessione();
                    return (stopwatch.IsRunning);
                });
            }
        }
        /// <summary>
        /// Asks the service for its state and maps the code to a colour: "CO" green, "DI" red, "CN"
        /// yellow, "RC" orange. Any other code leaves the colour as it was. Visibility follows the
        /// parity of whole elapsed seconds: 4.1 s gives 4, which is even, so the dot shows; 5.3 s
        /// gives 5, which is odd, so it hides.
        /// </summary>
        private async Task LeggiStatoConnessione()
        {
            var c = await service.CheckConnection();
            IsVisibleConnessioneSignalR = ((int)_stopwatch.Elapsed.TotalSeconds % 2) == 0;
            switch (c.ToString())
            {
                case "CO":
                    ConnessioneSignalRColor = Color.Green;
                    break;
                case "DI":
                    ConnessioneSignalRColor = Color.Red;
                    // On "DI" it initialises the service again and rejoins the group named after
                    // the barber GUID, a "|", and Data as year, month and day in eight digits.
                    // Because Data is read here, after a day change the group joined is the new
                    // day's.
                    await service.InitAsync(App.GUID_ClienteNeutro);
                    var gruppo = App.GUID_Barbiere + "|" + Data.ToString("yyyyMMdd");
                    var message = new UserConnectedMessage(App.GUID_ClienteNeutro, gruppo);
                    await service.JoinChannelAsync(message);
                    break;
                case "CN":
                    ConnessioneSignalRColor = Color.Yellow;
                    break;
                case "RC":
                    ConnessioneSignalRColor = Color.Orange;
                    break;
            }
        }
        /// <summary>
        /// Stopping the shared stopwatch ends the running one-second loop on its next tick, because
        /// that loop returns the stopwatch's IsRunning. The disconnect is started but not awaited.
        /// Callers that stay on the page call StartTimer right after, and the "DI" branch of the
        /// check then joins the group for the new day.
        /// </summary>
        private async Task SignalRExit()
        {
            _stopwatch.Stop();

            service.DisconnectAsync();



        }
        /// <summary>
        /// Reacts only to messages from other senders of type SimpleTextMessage. The text is parsed
        /// as an ItemGriglia in JSON, and a TipologiaItem of "NP" or "CP" reloads the current day.
        /// Every other message is ignored.
        /// </summary>
        private void Service_OnReceivedMessage(object sender, MessageEventArgs e)
        {
            if (e.Message.Sender == App.GUID_ClienteNeutro)
                return;

            if (e.Message.TypeInfo.Name == "SimpleTextMessage")
            {
                var result = e.Message as SimpleTextMessage;
                var message = $"{result.Sender}: {result.Text}";

                ItemGriglia targ = JsonConvert.DeserializeObject<ItemGriglia>(result.Text);

                if (targ.TipologiaItem == "NP" || targ.TipologiaItem == "CP")
                {
                    DoRileggi();
                }
            }
        }
        /// <summary>
        /// Moves one day forward, updates the back button, restarts the connection check and writes
        /// the day as dd/MM into the date step. It then reloads by the same branch as DoRileggi.
        /// </summary>
        private async void DoAvanti()
        {
            SignalRExit();
            
            Data = Data.AddDays(1);
            if (Data.Date > DateTime.Today)
            {
                if (!IsVisibleIndietroDiUnGiorno)
                {
                    IsVisibleIndietroDiUnGiorno = true;
                }
            }
            else
            {
                if (IsVisibleIndietroDiUnGiorno)
                {
                    IsVisibleIndietroDiUnGiorno = false;
                }

            }
            StartTimer();
            ListaStepsDaVisualizzare[App.iStepPrenotazioneData].Descrizione = Data.ToString("dd/MM");

            // The first service decides the path. Only the plain path loads occupied times, and
            // that call is not awaited, so it finishes after this method resumes.
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili(false);

                ChiediFasceOccupate();
            }
        }
        /// <summary>
        /// Moves back only while Data is after today, so the day never goes earlier than today. For
        /// example, tomorrow becomes today, and the button then hides because Data is no longer
        /// after today.
        /// </summary>
        private async void DoIndietro()
        {
            if (Data.Date > DateTime.Today)
            {
                SignalRExit();
                
                Data = Data.AddDays(-1);

                if (Data.Date > DateTime.Today)
                {
                    if (!IsVisibleIndietroDiUnGiorno)
                    {
                        IsVisibleIndietroDiUnGiorno = true;
                    }
                }
                else
                {
                    if (IsVisibleIndietroDiUnGiorno)
                    {
                        IsVisibleIndietroDiUnGiorno = false;
                    }

                }
                StartTimer();
                ListaStepsDaVisualizzare[App.iStepPrenotazioneData].Descrizione = Data.ToString("dd/MM");

                if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
                {
                    await ChiediFasceDisponibiliPacchetto();
                }
                else
                {
                    await ChiediFasceDisponibili(false);

                    ChiediFasceOccupate();
                }
            }
            else
            {
                // Already on today or earlier: nothing reloads, and the button just hides.
                IsVisibleIndietroDiUnGiorno = false;
            }
        }
        /// <summary>
        /// Reloads the current day with no date change. Incoming chat messages and the countdown
        /// reaching zero both call it.
        /// </summary>
        private async void DoRileggi()
        {
            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili(false);

                ChiediFasceOccupate();
            }
        }
        /// <summary>
        /// Hands the filter task to the Await extension, because a DelegateCommand action cannot
        /// itself be awaited.
        /// </summary>
        private void DoFasciaGiorno(FasciaGiorno paramData)
        {
            Filtra(paramData).Await();
        }
        /// <summary>
        /// Needs FasciaSelezionata already set. The chips are shown only after a load of more than
        /// 15 times, and that load sets it. The filter keeps times whose start hour lies in the
        /// band's range, ends included: for the 13-16 band, a 16:30 start (hour 16) stays and a
        /// 17:00 start goes. The "all" band, 0 to 24, keeps every time.
        /// </summary>
        async Task Filtra(FasciaGiorno paramData)
        {
            FasciaSelezionata.ColorePeriodo = Color.White;
            FasciaSelezionata.ColoreSfera = Color.Transparent;
            FasciaSelezionata.IsActive = false;
            FasciaSelezionata = paramData;
            paramData.ColoreSfera = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
            paramData.ColorePeriodo = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
            paramData.IsActive = true;

            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta.Where(p => p.Inizio.Hours >= paramData.inizio && p.Inizio.Hours <= paramData.fine));
        }
        /// <summary>
        /// Stops both timers, then builds an "all" entry whose ID list joins every occupied entry's
        /// IDs in order, keeping duplicates. For example, entries with [1,2] and [3] give [1,2,3].
        /// The entry is appended to _listaOccupate itself before the list goes to the popup. The
        /// navigation is not awaited.
        /// </summary>
        public void GoSeSiLibera()
        {
            if (TimerIsActive)
            {
                _stopwatchRefresh.Stop();
            }
            SignalRExit();
            
            var itm = new FasciaConNPostazioni();
            itm.Descrizione = AppResources.Tutte;
            List<int> tempUnion = new List<int>();
            foreach (var itemx in _listaOccupate)
            {
                foreach( int x in itemx.ID_Disponibilita)
                {
                    tempUnion.Add(x);
                }
            }
            itm.ID_Disponibilita = tempUnion;
            _listaOccupate.Add(itm);

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("elenco", _listaOccupate);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Prestazioni", ElencoPrestazioni);


            _navigationService.NavigateAsync("PopUpSeSiLibera", parameters);
        }
        /// <summary>
        /// Undoes this step before going back. The current step is cleared to white at half
        /// opacity, and the shared step index drops by one, so the day page finds its own step
        /// current. The flag and the workstation list go back with it, so that page can restore its
        /// state.
        /// </summary>
        public async void GoBack()
        {
            if (TimerIsActive)
            {
                _stopwatchRefresh.Stop();
            }
            SignalRExit();
            
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione--;

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("Data", Data);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("elencoPP", elencoPP);
            parameters.Add("SceltaPostazioneConFoto", SceltaPostazioneConFoto);
            if (postazioneScelta != null)
            {
                parameters.Add("Postazione", postazioneScelta);
            }
            // IsWaiting is raised and held for 200 ms before the navigation starts. The day page
            // is opened without animation, because the last argument of NavigateAsync is false.
            IsWaiting = true;
            await Task.Delay(200);
            await _navigationService.NavigateAsync("PrenotaData", parameters, null, false);
        }
        /// <summary>
        /// Confirms a chosen time. It stops both timers and empties every package cache key this
        /// page wrote. It then marks the current step with the time's description at full opacity
        /// and moves the shared step index forward before opening the confirmation page.
        /// </summary>
        public async void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PrenotaOra | Chips");
            if (TimerIsActive)
            {
                _stopwatchRefresh.Stop();
            }
            SignalRExit();
            
            foreach (string elem in _elencoKeyPacchettoDaCancellare)
            {
                Barrel.Current.Empty(elem);
            }
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;


            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
            App.NStepPrenotazione++;

            // Only times from the package path's reversed pass carry their own service list, so a
            // time found in swapped order sends that order on instead of the default one.
            if(paramData.ElencoPrestazioni != null) 
            {
                ElencoPrestazioni = new ObservableCollection<Prestazione>(paramData.ElencoPrestazioni);
            }
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("Data", Data);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Fascia", paramData);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            if (postazioneScelta != null)
            {
                parameters.Add("Postazione", postazioneScelta);
            }
            IsWaiting = true;
            await Task.Delay(200);
            await _navigationService.NavigateAsync("PrenotaConferma", parameters);
        }
        /// <summary>
        /// Plain path display rules. A null result (a failure) shows the reload button. An empty
        /// list also shows the reload button but not the empty message. A single entry with the
        /// no-times description shows the empty message. More than 15 times adds the part-of-day
        /// chips, and 15 or fewer shows the list alone.
        /// </summary>
        public async Task ChiediFasceDisponibili(bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili");
            ListaDaVisualizzareCompleta = await LeggiFasceDisponibili(false);
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == "NESSUN ORARIO DISPONIBILE")
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        IsVisibleFasceGiorno = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        if (ListaDaVisualizzareCompleta.Count > 15)
                        {
                            IsVisibleFasceGiorno = true;
                            // The chip list is rebuilt from scratch on each large load, with "all"
                            // first and selected, so a chip tapped earlier does not stay
                            // highlighted.
                            ListaFasceGiorno.Clear();
                            ListaFasceGiorno.Add(new FasciaGiorno { descrizione = AppResources.Tutte, inizio = 0, fine = 24, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });
                            FasciaSelezionata = ListaFasceGiorno[0];
                            FasciaSelezionata.ColoreSfera = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.ColorePeriodo = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.IsActive = true;

                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                            var elencofasce = new ObservableCollection<FasciaGiorno>();
                            // Bands are compared on whole start hours with both ends included, so
                            // 12:30 (hour 12) falls in the first band and 16:45 in the second.
                            // Each band gets a chip only if it holds at least one time. For
                            // example, 20 times that all start before noon give just "all" and the
                            // first band.
                            elencofasce.Add(new FasciaGiorno { descrizione = AppResources.FinoAlle12, inizio = 0, fine = 12 });
                            elencofasce.Add(new FasciaGiorno { descrizione = "13-16", inizio = 13, fine = 16 });
                            elencofasce.Add(new FasciaGiorno { descrizione = AppResources.Dalle17InPoi, inizio = 17, fine = 23 });
                            foreach (var item in elencofasce)
                            {
                                if (ListaDaVisualizzareCompleta.Count(p => p.Inizio.Hours >= item.inizio && p.Inizio.Hours <= item.fine) > 0)
                                {
                                    ListaFasceGiorno.Add(new FasciaGiorno { descrizione = item.descrizione, inizio = item.inizio, fine = item.fine, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });
                                }
                            }
                        }
                        else
                        {
                            // With 15 or fewer times the chips hide and FasciaSelezionata keeps
                            // its old value.
                            IsVisibleFasceGiorno = false;
                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                        }
                    }
                }
                else
                {
                    IsEmptyList = false;
                    IsVisibleList = false;
                    IsVisibleRileggi = true;
                    IsVisibleFasceGiorno = false;
                }
            }
            else
            {
                IsVisibleList = false;
                IsEmptyList = false;
                IsVisibleFasceGiorno = false;
                IsVisibleRileggi = true;
            }


        }
        /// <summary>
        /// Retries on WebException, HttpRequestException and TimeoutException up to 5 times,
        /// waiting 2^attempt seconds: 2, 4, 8, 16 and 32 s, so up to 62 s of waiting.
        /// ExecuteAndCaptureAsync returns the last exception instead of throwing it, and that case
        /// becomes null.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili(bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili");

            var retryCachePolicy = Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            var esito = await retryCachePolicy.ExecuteAndCaptureAsync(async () => await LeggiFasceDisponibili2(mostratutto));
            if (esito.FinalException != null)
            {
                // The last retry failed too.
                IsWaiting = false;
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                IsVisibleRileggi = true;
                return null;
            }
            return esito.Result;
        }
        /// <summary>
        /// Sends one request for all services. Network-type exceptions escape to the retry policy,
        /// and any other exception becomes null. A body holding the server's problem phrase also
        /// gives null and shows the reload button. Anything else is parsed as JSON.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibili2(bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibili2");

            IsWaiting = true;

            string risultato = "";
            Exception error = null;
            try
            {

                using (HttpClient client = new HttpClient())
                {

                    string url = "https://booking-api.example/api/ChiediFascieDisponibili";
                    // The function key is fetched for this URL on every request and goes in a
                    // header.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));  //secret


                    Dictionary<string, string> toSerialize = new Dictionary<string, string>();
                    toSerialize.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    StringBuilder sb = new StringBuilder();
                    // Joins the service IDs with "|". For example, services 4 and 7 give "4|7"
                    // once the trailing separator is removed below. An empty list would leave
                    // nothing for Remove to take off.
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s =>
                    {

                        sb.Append(s.ID.ToString() + "|");
                    });
                    sb.Remove(sb.Length - 1, 1);
                    toSerialize.Add("prestazioni", sb.ToString());
                    toSerialize.Add("giornoscelto", Data.Day.ToString());
                    toSerialize.Add("mesescelto", Data.Month.ToString());
                    toSerialize.Add("annoscelto", Data.Year.ToString());
                    // The client's current date and time go along with the chosen day, so the
                    // server can work against the device clock.
                    toSerialize.Add("giornoattuale", DateTime.Now.Day.ToString());
                    toSerialize.Add("meseattuale", DateTime.Now.Month.ToString());
                    toSerialize.Add("annoattuale", DateTime.Now.Year.ToString());
                    toSerialize.Add("oreattuale", DateTime.Now.Hour.ToString());
                    toSerialize.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    // A workstation chosen earlier takes priority. Otherwise a single available
                    // workstation is sent. With several and none chosen, no workstation field is
                    // sent.
                    if (postazioneScelta != null)
                    {
                        toSerialize.Add("id_postazione", postazioneScelta.ID.ToString());
                    }
                    else if (elencoPP.Count == 1)
                    {
                        toSerialize.Add("id_postazione", elencoPP[0].ID.ToString());
                    }
                    if (mostratutto)
                    {
                        toSerialize.Add("mostratutto", "True");
                    }
                    var seriaObjectToSend = JsonConvert.SerializeObject(toSerialize);
                    HttpContent SendContent = new StringContent(seriaObjectToSend, Encoding.UTF8, "application/json");
                    HttpResponseMessage messageResult = await client.PostAsync(String.Format(url), SendContent);
                    risultato = await messageResult.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
            {
                error = e;
            }
            // Reached only when no exception escaped. On the retried exceptions,
            // LeggiFasceDisponibili clears IsWaiting once the last attempt has failed.
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                IsVisibleRileggi = true;
                return null;
            }
            else if (risultato.Contains("Ci sono stati dei problemi"))
            {
                IsVisibleRileggi = true;
                return null;
            }
            else
            {
                IsVisibleRileggi = false;
                ObservableCollection<FasciaConNPostazioni> all = JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                return all;

            }
        }
        /// <summary>
        /// Builds back-to-back packages. For each start time of the first service, it looks for the
        /// next service starting exactly where the previous one ends, and so on down the list. A
        /// time with any missing link is dropped. When both a "B" and a "T" service are present, it
        /// runs twice, with their positions swapped the second time, then merges the two results
        /// and sorts them by start.
        /// </summary>
        public async Task ChiediFasceDisponibiliPacchetto()
        {
            Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibiliPacchetto");


            

            // FirstOrDefault takes only the first "B" and the first "T", so any further entries of
            // either type keep their positions in both passes.
            Prestazione _tempB = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "B");
            Prestazione _tempT = ElencoPrestazioni.FirstOrDefault(s => s.TipoBTA == "T");





            if (_tempB != null && _tempT != null)
            {

                int indiceB = ElencoPrestazioni.IndexOf(_tempB);
                int indiceT = ElencoPrestazioni.IndexOf(_tempT);


                ObservableCollection<FasciaConNPostazioni> _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>();
                ObservableCollection<FasciaConNPostazioni> _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>();



                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdinePredefinito);
                // First pass: start times for the first service in the default order, without the
                // show-all flag.
                _listaPrimoTentativo = await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, false);


                // Each time starts active, with empty package lists. The chain below fills those
                // lists with one group of IDs and one half-slot flag per service.
                foreach (FasciaConNPostazioni itemF in _listaPrimoTentativo)
                {
                    itemF.Attiva = true;
                    itemF.ID_DisponibilitaPacchetto = new List<int>();
                    itemF.InizioMezzaFasciaPacchetto = new List<bool>();
                }
                TimeSpan fineFasciaPrecedente = new TimeSpan();


                foreach (FasciaConNPostazioni itemF in _listaPrimoTentativo)
                {
                    // The four-argument TimeSpan is days, hours, minutes, seconds, so this adds
                    // NMinuti minutes. For example, a 10:00 start with 30 minutes gives 10:30, the
                    // start the next service must match exactly.
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));

                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);


                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {

                            // The true flag asks for every slot, even ones normally hidden, since
                            // the follow-on service may need a start time that the plain list
                            // leaves out. Responses are cached per day, service and workstation,
                            // so the many calls in this loop mostly hit the cache.
                            FasciaConNPostazioni itemPP = (await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (itemPP == null)
                            {
                                // No slot for the next service starts at the exact end time, so
                                // this start cannot hold the package and is dropped when the list
                                // is filtered on Attiva.
                                itemF.Attiva = false;
                                break;
                            }
                            // The three-argument TimeSpan is hours, minutes, seconds. This moves
                            // the end to the matched slot's start plus its minutes: 10:30 plus 20
                            // gives 10:50.
                            fineFasciaPrecedente = itemPP.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));

                            itemF.ID_DisponibilitaPacchetto.AddRange(itemPP.ID_Disponibilita);
                            itemF.InizioMezzaFasciaPacchetto.Add(itemPP.InizioMezzaFascia);
                        }
                        else
                        {
                            // An entry with an ID not above zero is treated as a gap whose length
                            // is the negated ID in minutes, recorded as ID 0 and flag false. For
                            // example, ID -15 moves 10:30 to 10:45, and the next real service must
                            // then start at 10:45.
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> _tempListaint = new List<int>();
                            _tempListaint.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(_tempListaint);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }

                    }

                }





                // Keeps only starts whose whole chain matched.
                _listaPrimoTentativo = new ObservableCollection<FasciaConNPostazioni>(
     _listaPrimoTentativo.Where(p => p.Attiva));




                Toast(AppResources.StoCercandoLeOreLibereSecondoOrdineInverso);



                // Swaps the "B" and "T" services in place, so the second pass tries the reverse
                // order. The restore after the second pass puts them back. An exception in between would leave
                // ElencoPrestazioni swapped.
                ElencoPrestazioni[indiceB] = _tempT;
                ElencoPrestazioni[indiceT] = _tempB;



                // Second pass over the swapped list. Each result keeps a copy of this order, so
                // Chips can pass on the order its time was built with.
                _listaSecondoTentativo = await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[0].ID, ElencoPrestazioni[0].ID_PostazionePerRiga, false);
                foreach (FasciaConNPostazioni itemF in _listaSecondoTentativo)
                {
                    itemF.Attiva = true;
                    itemF.ID_DisponibilitaPacchetto = new List<int>();
                    itemF.InizioMezzaFasciaPacchetto = new List<bool>();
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

                            FasciaConNPostazioni itemPP = (await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (itemPP == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            fineFasciaPrecedente = itemPP.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));

                            itemF.ID_DisponibilitaPacchetto.AddRange(itemPP.ID_Disponibilita);
                            itemF.InizioMezzaFasciaPacchetto.Add(itemPP.InizioMezzaFascia);
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> _tempListaint = new List<int>();
                            _tempListaint.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(_tempListaint);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }
                _listaSecondoTentativo = new ObservableCollection<FasciaConNPostazioni>(
                 _listaSecondoTentativo.Where(p => p.Attiva));
                ElencoPrestazioni[indiceB] = _tempB;
                ElencoPrestazioni[indiceT] = _tempT;
                // The merge favours the default order. A second-pass time is added only when no
                // first-pass time has the same description, so a 10:00 found by both passes keeps
                // its first-pass chain. The result is then sorted by start.
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(_listaPrimoTentativo);
                foreach (FasciaConNPostazioni item in _listaSecondoTentativo)
                {
                    if (ListaDaVisualizzareCompleta.FirstOrDefault(x => x.Descrizione == item.Descrizione) == null)
                        ListaDaVisualizzareCompleta.Add(item);
                }
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(
                    ListaDaVisualizzareCompleta.OrderBy(x => x.Inizio));
            }
            else
            {
                // Without a B/T pair there is a single pass.
                int idPrestazioneIniziale = 0;
                TimeSpan fineFasciaPrecedente = new TimeSpan();
                if (ElencoPrestazioni[0].ID > 0)
                {
                    idPrestazioneIniziale = ElencoPrestazioni[0].ID;
                }
                else
                {
                    // ID 0 asks LeggiPrestazioni2 for the full bookable list with rows, rather
                    // than a single service.
                    ObservableCollection<Prestazione> temp = await LeggiPrestazioni(0, false);
                    Prestazione stessaDurata = temp?.FirstOrDefault(s => s.NMinuti == ElencoPrestazioni[0].NMinuti);
                    if (stessaDurata != null)
                    {
                        idPrestazioneIniziale = stessaDurata.ID;
                    }
                }

                ListaDaVisualizzareCompleta = await LeggiFasceDisponibiliPacchetto(idPrestazioneIniziale, ElencoPrestazioni[0].ID_PostazionePerRiga, false);


                foreach (FasciaConNPostazioni itemF in ListaDaVisualizzareCompleta)
                {
                    itemF.Attiva = true;
                    itemF.ID_DisponibilitaPacchetto = new List<int>();
                    itemF.InizioMezzaFasciaPacchetto = new List<bool>();
                }
                foreach (FasciaConNPostazioni itemF in ListaDaVisualizzareCompleta)
                {
                    fineFasciaPrecedente = itemF.Inizio.Add(new TimeSpan(0, 0, ElencoPrestazioni[0].NMinuti, 0));

                    itemF.ID_DisponibilitaPacchetto.AddRange(itemF.ID_Disponibilita);
                    itemF.InizioMezzaFasciaPacchetto.Add(itemF.InizioMezzaFascia);
                    for (int iPrestazione = 1; iPrestazione < ElencoPrestazioni.Count; iPrestazione++)
                    {
                        if (ElencoPrestazioni[iPrestazione].ID > 0)
                        {

                            FasciaConNPostazioni itemPP = (await LeggiFasceDisponibiliPacchetto(ElencoPrestazioni[iPrestazione].ID, ElencoPrestazioni[iPrestazione].ID_PostazionePerRiga, true)).FirstOrDefault(s => s.Inizio == fineFasciaPrecedente);
                            if (itemPP == null)
                            {
                                itemF.Attiva = false;
                                break;
                            }
                            fineFasciaPrecedente = itemPP.Inizio.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].NMinuti, 0));

                            itemF.ID_DisponibilitaPacchetto.AddRange(itemPP.ID_Disponibilita);
                            itemF.InizioMezzaFasciaPacchetto.Add(itemPP.InizioMezzaFascia);
                        }
                        else
                        {
                            fineFasciaPrecedente = fineFasciaPrecedente.Add(new TimeSpan(0, ElencoPrestazioni[iPrestazione].ID * -1, 0));
                            List<int> _tempListaint = new List<int>();
                            _tempListaint.Add(0);
                            itemF.ID_DisponibilitaPacchetto.AddRange(_tempListaint);
                            itemF.InizioMezzaFasciaPacchetto.Add(false);
                        }
                    }
                }
                ListaDaVisualizzareCompleta = new ObservableCollection<FasciaConNPostazioni>(
     ListaDaVisualizzareCompleta.Where(p => p.Attiva));
            }




            // Same display rules as the plain path with one difference: an empty result here shows
            // the empty message as well as the reload button.
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    // This check compares against the resource text, while the plain path compares
                    // against a literal string.
                    if (ListaDaVisualizzareCompleta.Count == 1 && ListaDaVisualizzareCompleta[0].Descrizione == AppResources.NessunOrarioDisponibileMaiuscolo)
                    {
                        IsEmptyList = true;
                        IsVisibleList = false;
                        IsVisibleFasceGiorno = false;
                        ListaDisponibili = null;
                    }
                    else
                    {
                        IsEmptyList = false;
                        IsVisibleList = true;
                        if (ListaDaVisualizzareCompleta.Count > 15)
                        {
                            IsVisibleFasceGiorno = true;
                            ListaFasceGiorno.Clear();
                            ListaFasceGiorno.Add(new FasciaGiorno { descrizione = AppResources.Tutte, inizio = 0, fine = 24, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });
                            FasciaSelezionata = ListaFasceGiorno[0];
                            FasciaSelezionata.ColoreSfera = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.ColorePeriodo = (Color)Xamarin.Forms.Application.Current.Resources["ColoreVM"];
                            FasciaSelezionata.IsActive = true;

                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);

                            var elencofasce = new ObservableCollection<FasciaGiorno>();

                            elencofasce.Add(new FasciaGiorno { descrizione = AppResources.FinoAlle12, inizio = 0, fine = 12 });
                            elencofasce.Add(new FasciaGiorno { descrizione = "13-16", inizio = 13, fine = 16 });
                            elencofasce.Add(new FasciaGiorno { descrizione = AppResources.Dalle17InPoi, inizio = 17, fine = 23 });
                            foreach (var item in elencofasce)
                            {
                                if (ListaDaVisualizzareCompleta.Count(p => p.Inizio.Hours >= item.inizio && p.Inizio.Hours <= item.fine) > 0)
                                {
                                    ListaFasceGiorno.Add(new FasciaGiorno { descrizione = item.descrizione, inizio = item.inizio, fine = item.fine, ColoreSfera = Color.Transparent, ColorePeriodo = Color.White, IsActive = false, Opacity = 0.5f });
                                }
                            }
                        }
                        else
                        {
                            IsVisibleFasceGiorno = false;
                            ListaDisponibili = new ObservableCollection<FasciaConNPostazioni>(ListaDaVisualizzareCompleta);
                        }
                    }
                }
                else
                {
                    IsEmptyList = true;
                    IsVisibleList = false;
                    IsVisibleRileggi = true;
                    IsVisibleFasceGiorno = false;
                }
            }
            else
            {
                IsEmptyList = true;
                IsVisibleList = false;
                IsVisibleRileggi = true;
                IsVisibleFasceGiorno = false;
            }








        }
        /// <summary>
        /// Results are cached in MonkeyCache for 5 minutes per day, service, workstation and
        /// show-all flag. The flag is appended with no separator, so service 12, workstation 3 and
        /// show-all give a key ending "|12|3True". Offline, any stored entry is returned even if
        /// expired. Otherwise, an unexpired entry is used and a miss triggers a fetch.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto(int id_prestazione, int id_postazione, bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto1");

            string key = "LeggiFasceDisponibiliPacchetto|" + Data.ToString("yyyyMMdd") + "|" + id_prestazione.ToString() + "|" + id_postazione.ToString() + mostratutto.ToString();
            ObservableCollection<FasciaConNPostazioni> lista = new ObservableCollection<FasciaConNPostazioni>();

            if (Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                if (Barrel.Current.Exists(key))
                {
                    return Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);

                }
            }
            if (!Barrel.Current.IsExpired(key) && Barrel.Current.Exists(key))
            {
                return Barrel.Current.Get<ObservableCollection<FasciaConNPostazioni>>(key);

            }
            else
            {
                var retryCachePolicy = Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
                // The inner method catches every exception and returns null, so a failed request
                // arrives here as null rather than as a thrown exception.
                lista = await retryCachePolicy.ExecuteAsync(async () => await LeggiFasceDisponibiliPacchetto2(id_prestazione, id_postazione, mostratutto));



                // Only non-empty lists are stored, so an empty answer is asked for again on the
                // next call.
                if (lista != null)
                {
                    if (lista.Count > 0)
                    {
                        Barrel.Current.Add(key, lista, TimeSpan.FromMinutes(5));
                    }
                }
                // The key is recorded even when nothing was stored, and the Contains check keeps
                // the list free of repeats for the many chained calls.
                if (!_elencoKeyPacchettoDaCancellare.Contains(key))
                {
                    _elencoKeyPacchettoDaCancellare.Add(key);
                }
                // A failed search (null) has no slot: the chain below then finds none.
                return lista ?? new ObservableCollection<FasciaConNPostazioni>();

            }

        }
        /// <summary>
        /// Asks for one service's times. Unlike the plain request, it always sends both the service
        /// ID and the workstation ID. Any exception, or a body holding the problem phrase, gives
        /// null and shows the reload button.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceDisponibiliPacchetto2(int id_prestazione, int id_postazione, bool mostratutto)
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceDisponibiliPacchetto2");

            string risultato = "";
            Exception error = null;
            try
            {

                using (HttpClient client = new HttpClient())
                {

                    string url = "https://booking-api.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));  //secret


                    Dictionary<string, string> toSerialize = new Dictionary<string, string>();
                    toSerialize.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                    toSerialize.Add("id_prestazione", id_prestazione.ToString());

                    toSerialize.Add("giornoscelto", Data.Day.ToString());
                    toSerialize.Add("mesescelto", Data.Month.ToString());
                    toSerialize.Add("annoscelto", Data.Year.ToString());
                    toSerialize.Add("giornoattuale", DateTime.Now.Day.ToString());
                    toSerialize.Add("meseattuale", DateTime.Now.Month.ToString());
                    toSerialize.Add("annoattuale", DateTime.Now.Year.ToString());
                    toSerialize.Add("oreattuale", DateTime.Now.Hour.ToString());
                    toSerialize.Add("minutiattuale", DateTime.Now.Minute.ToString());

                    toSerialize.Add("id_postazione", id_postazione.ToString());


                    if (mostratutto)
                    {
                        toSerialize.Add("mostratutto", "True");
                    }
                    var seriaObjectToSend = JsonConvert.SerializeObject(toSerialize);
                    HttpContent SendContent = new StringContent(seriaObjectToSend, Encoding.UTF8, "application/json");
                    HttpResponseMessage messageResult = await client.PostAsync(String.Format(url), SendContent);
                    risultato = await messageResult.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | ChiediFasceDisponibili | KO");
                IsVisibleRileggi = true;
                return null;
            }
            else if (risultato.Contains("Ci sono stati dei problemi"))
            {
                IsVisibleRileggi = true;
                return null;
            }
            else
            {
                IsVisibleRileggi = false;
                ObservableCollection<FasciaConNPostazioni> all = JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);
                return all;

            }
        }
        /// <summary>
        /// Wraps the service list request in the same retry policy. LeggiPrestazioni2 catches every
        /// exception itself and returns null, so callers must expect null.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Analytics.TrackEvent("Prenota | LeggiPrestazioni");

            var retryCachePolicy = Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            return await retryCachePolicy.ExecuteAsync(async () => await LeggiPrestazioni2(id_PrestazioneSingola, ancheUsoInterno));
        }
        /// <summary>
        /// ID 0 asks for the client's bookable services with their rows, adding internal-use ones
        /// only on request. Any other ID asks for that one service for the current barber,
        /// internal-use included. Both forms add the requester field. An exception gives null.
        /// </summary>
        public async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2(int id_PrestazioneSingola, bool ancheUsoInterno)
        {
            Exception error = null;
            string risultato = "";
            try
            {

                using (HttpClient client = new HttpClient())
                {

                    string url = "https://booking-api.example/api/ListaPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));  //secret



                    Dictionary<string, string> toSerialize = new Dictionary<string, string>();
                    if (id_PrestazioneSingola == 0)
                    {
                        toSerialize.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());
                        toSerialize.Add("soloprenotabili", "1");
                        toSerialize.Add("conrighe", "1");
                        if (ancheUsoInterno)
                        {
                            toSerialize.Add("ancheusointerno", "1");
                        }
                    }
                    else
                    {
                        toSerialize.Add("id", id_PrestazioneSingola.ToString());
                        toSerialize.Add("id_barbiere", App.ID_Barbiere.ToString());
                        toSerialize.Add("ancheusointerno", "1");
                    }

                    toSerialize.Add("richiestoda", "B");
                    var seriaObjectToSend = JsonConvert.SerializeObject(toSerialize);
                    HttpContent SendContent = new StringContent(seriaObjectToSend, Encoding.UTF8, "application/json");
                    HttpResponseMessage messageResult = await client.PostAsync(String.Format(url), SendContent);
                    risultato = await messageResult.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            if (error != null)
            {
                Analytics.TrackEvent("Prenota | CreateList | KO");
                return null;
            }
            else
            {
                ObservableCollection<Prestazione> all = JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(risultato);

                return all;

            }
        }
        /// <summary>
        /// Keeps the occupied times that are not on show as free. The comparison is by description
        /// against ListaDisponibili, and no-times entries are skipped. For example, occupied 10:00
        /// and 10:30 with 10:30 free leaves only 10:00. If no free list is showing, every occupied
        /// time is kept. The popup button shows only when something is left. A null result leaves
        /// _listaOccupate empty and the button unchanged.
        /// </summary>
        private async Task ChiediFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaQuando5 | ChiediFasceOccupate");


            var Task2 = LeggiFasceOccupate();
            ObservableCollection<FasciaConNPostazioni> secondaLista = await Task2;
            _listaOccupate = new ObservableCollection<FasciaConNPostazioni>();

            if (secondaLista != null)
            {
                if (ListaDisponibili != null)
                {


                    foreach (FasciaConNPostazioni item in secondaLista)
                    {
                        if (item.Descrizione != "NESSUN ORARIO DISPONIBILE")
                        {
                            if (!ListaDisponibili.Any(cus => cus.Descrizione == item.Descrizione))
                            {
                                _listaOccupate.Add(item);

                            }
                        }
                    }
                }
                else
                {
                    foreach (FasciaConNPostazioni item in secondaLista)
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
        /// <summary>
        /// Retry wrapper for the occupied-times request. The inner method catches every exception
        /// and returns null, so a failure ends here as null.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate");


            var retryCachePolicy = Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
            return await retryCachePolicy.ExecuteAsync(async () => await LeggiFasceOccupate2());


        }
        /// <summary>
        /// Same request as the plain free-times request plus the occupied marker. The hour limits
        /// go only when both are set, and only a workstation chosen earlier is sent, with no
        /// single-workstation fallback.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> LeggiFasceOccupate2()
        {
            Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2");

            IsWaiting = true;

            string risultato = "";
            Exception error = null;
            try
            {

                using (HttpClient client = new HttpClient())
                {

                    string url = "https://booking-api.example/api/ChiediFascieDisponibili";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));  //secret


                    Dictionary<string, string> toSerialize = new Dictionary<string, string>();
                    toSerialize.Add("id_cliente", _ID_ClienteCheStaPrenotando.ToString());

                    StringBuilder sb = new StringBuilder();
                    ElencoPrestazioni.Select(s => new { s.ID }).ToList().ForEach(s =>
                    {

                        sb.Append(s.ID.ToString() + "|");
                    });
                    sb.Remove(sb.Length - 1, 1);
                    toSerialize.Add("prestazioni", sb.ToString());

                    toSerialize.Add("giornoscelto", Data.Day.ToString());
                    toSerialize.Add("mesescelto", Data.Month.ToString());
                    toSerialize.Add("annoscelto", Data.Year.ToString());
                    toSerialize.Add("giornoattuale", DateTime.Now.Day.ToString());
                    toSerialize.Add("meseattuale", DateTime.Now.Month.ToString());
                    toSerialize.Add("annoattuale", DateTime.Now.Year.ToString());
                    toSerialize.Add("oreattuale", DateTime.Now.Hour.ToString());
                    toSerialize.Add("minutiattuale", DateTime.Now.Minute.ToString());
                    toSerialize.Add("occupate", "X");
                    if (postazioneScelta != null)
                    {
                        toSerialize.Add("id_postazione", postazioneScelta.ID.ToString());
                    }
                    if (orarioMin > 0 && orarioMax > 0)
                    {
                        toSerialize.Add("orariomin", orarioMin.ToString());
                        toSerialize.Add("orariomax", orarioMax.ToString());
                    }

                    var seriaObjectToSend = JsonConvert.SerializeObject(toSerialize);
                    HttpContent SendContent = new StringContent(seriaObjectToSend, Encoding.UTF8, "application/json");
                    HttpResponseMessage messageResult = await client.PostAsync(String.Format(url), SendContent);
                    risultato = await messageResult.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            IsWaiting = false;
            if (error != null)
            {
                Analytics.TrackEvent("PrenotaOra | LeggiFasceOccupate2 | KO");
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(risultato);

            }
        }
        /// <summary>
        /// Shows a one-second toast with black text on the app's PrimaryColor. It is static,
        /// because it reads only application resources.
        /// </summary>
        static void Toast(string Testo)
        {
            ToastConfig Messaggio = new ToastConfig(Testo);
            Messaggio.SetDuration(1000);
            Messaggio.MessageTextColor = System.Drawing.Color.Black;
            Messaggio.SetBackgroundColor(((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]));
            UserDialogs.Instance.Toast(Messaggio);
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }
        /// <summary>
        /// The order matters. The countdown setting is read first, then the parameters. A missing
        /// client, or a missing or empty service list, returns to the previous page before anything
        /// loads. Next the step is marked, the hour limits are read and the first load runs. Only
        /// after that does the page join the day's chat group and start the countdown.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _timerValue = await LeggiInformazioniMancanti.LeggiBarbiereTimerPrenotazione();
            // A nonzero value turns the countdown on. It starts in its black "full time" look, and
            // Time shows the whole length until the first tick.
            if (_timerValue != 0)
            {
                TimerIsActive = true;
                _stopwatchRefresh = new Stopwatch();
                _nSeconds = _timerValue;
                Time = _nSeconds;
                TimerTextColor = Color.Transparent;
                ColoreTestoTimer = Color.Black;
                IsVisibleClockBlack = true;
            }
            else
            {
                TimerIsActive = false;
            }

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
            if (parameters.ContainsKey("Prestazioni"))
            {
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
                // An empty or missing service list sends the user back.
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
            if (parameters.ContainsKey("Data"))
            {

                Data = (DateTime)parameters["Data"];

            }
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            }
            if (parameters.ContainsKey("Postazione"))
            {
                postazioneScelta = (Postazione)parameters["Postazione"];
            }

            // The step at the shared index becomes the current one, in PrimaryColor, blank and at
            // half opacity, until Chips fills it with the chosen time.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;

            // Parses "min|max" into whole hours. For example, "8|20" gives 8 and 20. Text with no
            // "|" leaves both values as they were, and a part that is not a number gives 0 through
            // TryParse, which keeps the limits out of the request.
            string orario = await LeggiInformazioniMancanti.LeggiOrariMinMax();
            string[] risultato;
            int temp;
            if (orario.Contains("|"))
            {
                risultato = orario.Split('|');
                if (risultato.Length > 0)
                {
                    int.TryParse(risultato[0], out temp);
                    orarioMin = temp;
                }
                if (risultato.Length > 1)
                {

                    int.TryParse(risultato[1], out temp);
                    orarioMax = temp;
                }
            }


            if (ElencoPrestazioni[0].ID_PostazionePerRiga > 0)
            {
                await ChiediFasceDisponibiliPacchetto();
            }
            else
            {
                await ChiediFasceDisponibili(false);

                ChiediFasceOccupate();
            }



            // The page joins the group for the barber and this day only after the first load.
            await service.InitAsync(App.GUID_ClienteNeutro);
            var gruppo = App.GUID_Barbiere + "|" + Data.ToString("yyyyMMdd");
            var message = new UserConnectedMessage(App.GUID_ClienteNeutro, gruppo);
            await service.JoinChannelAsync(message);

            IsWaiting = false;
            if (TimerIsActive)
            {
                StartTimerRefresh();
            }
            if (Data.Date > DateTime.Today)
            {
                if (!IsVisibleIndietroDiUnGiorno)
                {
                    IsVisibleIndietroDiUnGiorno = true;
                }
            }
            else
            {
                if (IsVisibleIndietroDiUnGiorno)
                {
                    IsVisibleIndietroDiUnGiorno = false;
                }

            }
        }
        /// <summary>
        /// Time is the length minus the whole seconds elapsed. For example, 60 s with 55.3 s
        /// elapsed gives 5, which turns the display red. At 60 s it reaches 0, the stopwatch
        /// restarts and the list reloads, and returning true keeps the loop going. A stopwatch
        /// stopped elsewhere makes the next tick return false and end the loop.
        /// </summary>
        private void StartTimerRefresh()
        {
            if (_stopwatchRefresh.IsRunning != true)
            {
                _stopwatchRefresh.Start();
                TimerTextColor = Color.FromHex("#FFFFFF");
                // Ticks every 100 ms. Under 6 seconds the display turns red, and at 0 (or past it,
                // after a late tick) the stopwatch restarts and the slots reload.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    Time = _nSeconds - (int)_stopwatchRefresh.Elapsed.TotalSeconds;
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
                        _stopwatchRefresh.Restart();
                        DoRileggi();
                        return true;
                    }

                    return (_stopwatchRefresh.IsRunning);
                });
            }
        }
        /// <summary>
        /// Forwards to the platform loader registered in DependencyService, always with empty text.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }
        /// <summary>
        /// Hides the platform loader through the same DependencyService lookup as Show.
        /// </summary>
        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
