/*
 * Shows the start times the server offers for a recurring booking on the chosen weekday, and
 * passes the chosen time on together with everything the earlier steps collected. InitializeAsync
 * copies the incoming navigation parameters into fields and highlights the current step in the
 * step bar. It then asks ChiediFasce for the list; ChiediFasce wraps ChiediFasce2 in a retry
 * policy, and an empty or missing list raises an alert. Chips fills the current step with the
 * tapped time, advances the static App.NStepPrenotazione and opens the confirmation with the same
 * parameters plus the chosen slot. GoBack clears the current step and moves the counter back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The recurring booking's time: the starts of the chosen weekday, which the server computes from
    /// the shop's hours and the services' minutes. The chosen one goes on to the confirmation.
    /// </summary>
    public class PrenotazionePeriodicaOraViewModel : BindableBase, IInitializeAsync
    {
        private INavigationService _navigationService;
        private bool _iswaiting;
        private int _ID_ClienteCheStaPrenotando;
        private string _Nome_ClienteCheStaPrenotando;
        private string _giorno;
        /// <summary>
        /// Frequency, start, end and MaxData are only carried through: they are read from the
        /// incoming parameters and handed on unchanged to the confirmation page.
        /// </summary>
        private int _frequenza;
        private DateTime _inizio;
        private DateTime _fine;
        private DateTime _maxData;
        private Postazione _postazione;
        /// <summary>
        /// Starts as an empty collection so that ChiediFasce2 can read Count even when no
        /// "Prestazioni" parameter arrived. With no services, neither service key is sent.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        private ObservableCollection<FasciaConNPostazioni> _listaDaVisualizzare;

        private DelegateCommand<FasciaConNPostazioni> _chipsCommand;
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => _chipsCommand ?? (_chipsCommand = new DelegateCommand<FasciaConNPostazioni>(Chips));
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set => SetProperty(ref _listaStepsDaVisualizzare, value);
        }

        public ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzare
        {
            get => _listaDaVisualizzare;
            set => SetProperty(ref _listaDaVisualizzare, value);
        }

        public PrenotazionePeriodicaOraViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// App.NStepPrenotazione indexes the current step in ListaStepsDaVisualizzare, so the
        /// chosen slot's description is written there at full opacity before the index moves on.
        /// For example, with 4 steps and index 3, the index becomes 4, which equals Count, so a
        /// blank half-opacity step is appended at index 4 for the confirmation to use.
        /// </summary>
        public async void Chips(FasciaConNPostazioni paramData)
        {
            Analytics.TrackEvent("PrenotazionePeriodicaOra | Chips");

            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
            App.NStepPrenotazione++;
            // The confirmation marks the step after this one: it is added when there is none.
            if (ListaStepsDaVisualizzare.Count == App.NStepPrenotazione)
                ListaStepsDaVisualizzare.Add(new Step { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = 0.5f });

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            // The key is added only when a station was chosen, so the next page sees no
            // "Postazione" entry rather than a null one.
            if (_postazione != null)
                parameters.Add("Postazione", _postazione);
            parameters.Add("Giorno", _giorno);
            parameters.Add("Frequenza", _frequenza);
            parameters.Add("inizio", _inizio);
            parameters.Add("fine", _fine);
            parameters.Add("MaxData", _maxData);
            parameters.Add("Fascia", paramData);
            await _navigationService.NavigateAsync("PrenotazionePeriodicaConferma", parameters);
        }

        /// <summary>
        /// Undoes what InitializeAsync and Chips set on the current step: it clears the text and
        /// restores white at half opacity. It then lowers the index so that the previous page finds
        /// its own step at App.NStepPrenotazione again.
        /// </summary>
        public void GoBack()
        {
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione--;
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// The step list must be in place, either passed here or already held, because the lines
        /// right after this check index it with App.NStepPrenotazione.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("step"))
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            // Primary colour at half opacity marks the step as current but not yet filled; Chips
            // raises it to full opacity once a time is chosen.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            if (parameters.ContainsKey("Prestazioni"))
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            if (parameters.ContainsKey("Postazione"))
                _postazione = (Postazione)parameters["Postazione"];
            if (parameters.ContainsKey("Giorno"))
                _giorno = parameters["Giorno"].ToString();
            if (parameters.ContainsKey("Frequenza"))
                _frequenza = (int)parameters["Frequenza"];
            if (parameters.ContainsKey("inizio"))
                _inizio = (DateTime)parameters["inizio"];
            if (parameters.ContainsKey("fine"))
                _fine = (DateTime)parameters["fine"];
            if (parameters.ContainsKey("MaxData"))
                _maxData = (DateTime)parameters["MaxData"];

            // The request runs only after all fields are set, because ChiediFasce2 reads _giorno,
            // _postazione and ElencoPrestazioni.
            ListaDaVisualizzare = await ChiediFasce();
            // Null means the request failed and an empty list means the server had no times; both
            // cases get the same alert.
            if (ListaDaVisualizzare == null || ListaDaVisualizzare.Count == 0)
                await Application.Current.MainPage.DisplayAlert(AppResources.ACheOra, AppResources.NessunOrarioDisponibile, AppResources.AlertOK);
        }

        private async Task<ObservableCollection<FasciaConNPostazioni>> ChiediFasce()
        {
            Analytics.TrackEvent("PrenotazionePeriodicaOra | ChiediFasce");

            // The wait before retry n is 2^n seconds, so the five retries wait 2, 4, 8, 16 and 32
            // seconds. ChiediFasce2 catches its own exceptions and returns null, so the caller
            // receives either the list or null.
            return await Policy
                            .Handle<System.Net.WebException>()
                            .Or<HttpRequestException>()
                            .Or<TimeoutException>()
                            .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                            .ExecuteAsync(async () =>
                            {
                                return await ChiediFasce2();
                            });
        }

        /// <summary>
        /// The starts of the weekday for the chosen services (and station); null on any error.
        /// </summary>
        private async Task<ObservableCollection<FasciaConNPostazioni>> ChiediFasce2()
        {
            // The busy flag is cleared further down on both success and failure, because the catch
            // block does not rethrow.
            IsWaiting = true;
            string url = "https://booking-functions.example/api/ChiediFascePeriodiche";
            ObservableCollection<FasciaConNPostazioni> risultato = null;
            try
            {
                using (var client = new HttpClient())
                {
                    // The function key header is looked up for this exact URL by RecuperaKey
                    // before the post.
                    client.DefaultRequestHeaders.Add("x-functions-key", await Helpers.LeggiInformazioniMancanti.RecuperaKey(url));
                    Dictionary<string, string> pv = new Dictionary<string, string>();
                    pv.Add("id_barbiere", App.ID_Barbiere.ToString());
                    // A single service goes as "id_prestazione"; several are joined with "|" under
                    // "prestazioni", so IDs 3 and 8 become "3|8".
                    if (ElencoPrestazioni.Count == 1)
                        pv.Add("id_prestazione", ElencoPrestazioni[0].ID.ToString());
                    else if (ElencoPrestazioni.Count > 1)
                        pv.Add("prestazioni", string.Join("|", ElencoPrestazioni.Select(s => s.ID.ToString())));
                    pv.Add("giorno", _giorno);
                    if (_postazione != null)
                        pv.Add("id_postazione", _postazione.ID.ToString());
                    // The body is a JSON object whose values are all strings, built from the
                    // dictionary above.
                    var contentJson = new StringContent(JsonConvert.SerializeObject(pv), Encoding.UTF8, "application/json");
                    var content = await (await client.PostAsync(url, contentJson)).Content.ReadAsStringAsync();
                    // The whole reply body is parsed as an array; a body that is not one throws
                    // and lands in the catch, which leaves risultato null.
                    risultato = JsonConvert.DeserializeObject<ObservableCollection<FasciaConNPostazioni>>(content);
                }
            }
            catch (Exception)
            {
                Analytics.TrackEvent("PrenotazionePeriodicaOra | ChiediFasce2 | KO");
            }
            IsWaiting = false;
            return risultato;
        }
    }
}
