/*
 * Shows the day's busy slots passed in by the calling page and sends a waiting-list request for
 * the slots the client selects. Initialize stores the incoming parameters, the slot list, the
 * client id and the services. Conferma calls CreaRichiesta, which wraps the HTTP post of
 * CreaRichiesta2 in a retry policy, and then reads the reply text. A reply containing OK shows a
 * confirmation and goes back; any other reply, including the empty string CreaRichiesta2 returns
 * on any exception, shows the not-sent message and stays on the page. Both ways back pass the copy
 * of the incoming parameters that Ritorno builds.
 */
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The busy slots of the day (param "elenco", the last one "Tutte"): the client picks those to
    /// be told of if they free up, and ConfermaCommand sends the waiting-list request for the
    /// services booked ("Prestazioni", or the first of them as "Prestazione").
    /// </summary>
    public class PopUpSeSiLiberaViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Client the request is made for; read in Initialize and sent as id_cliente.
        /// </summary>
        private int _ID_ClienteCheStaPrenotando;
        /// <summary>
        /// Kept whole so Ritorno can hand the same parameters back to the calling page.
        /// </summary>
        private INavigationParameters _parametri = new NavigationParameters();
        /// <summary>
        /// Services sent as pipe-joined IDs; the list stays empty when neither Prestazioni nor
        /// Prestazione was passed.
        /// </summary>
        private List<Prestazione> _elencoPrestazioni = new List<Prestazione>();

        public DelegateCommand ConfermaCommand => new DelegateCommand(Conferma);
        public DelegateCommand NavigateBackCommand => new DelegateCommand(OnNavigateBackCommandExecuted);
        /// <summary>
        /// Only records the tap for analytics; it does not change Selected.
        /// </summary>
        public DelegateCommand<FasciaConNPostazioni> ChipsCommand => new DelegateCommand<FasciaConNPostazioni>(f => Analytics.TrackEvent("PopUpSeSiLibera | Chips"));

        private ObservableCollection<FasciaConNPostazioni> _listaDaVisualizzare = new ObservableCollection<FasciaConNPostazioni>();
        public ObservableCollection<FasciaConNPostazioni> ListaDaVisualizzare
        {
            get { return _listaDaVisualizzare; }
            set { SetProperty(ref _listaDaVisualizzare, value); }
        }

        /// <summary>
        /// Slots the client picked; Conferma does nothing while this is empty.
        /// </summary>
        private ObservableCollection<FasciaConNPostazioni> _selected = new ObservableCollection<FasciaConNPostazioni>();
        public ObservableCollection<FasciaConNPostazioni> Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        private bool _isWaiting;
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }

        public PopUpSeSiLiberaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void Initialize(INavigationParameters parameters)
        {
            _parametri = parameters;
            // A missing or null elenco gives an empty list rather than a null collection.
            ListaDaVisualizzare = new ObservableCollection<FasciaConNPostazioni>(parameters.GetValue<IEnumerable<FasciaConNPostazioni>>("elenco") ?? new List<FasciaConNPostazioni>());
            _ID_ClienteCheStaPrenotando = parameters.GetValue<int>("ID_ClienteCheStaPrenotando");
            // A list of services wins over a single one when both keys are present.
            if (parameters.ContainsKey("Prestazioni"))
                _elencoPrestazioni = parameters.GetValue<IEnumerable<Prestazione>>("Prestazioni").ToList();
            else if (parameters.ContainsKey("Prestazione"))
                _elencoPrestazioni = new List<Prestazione> { parameters.GetValue<Prestazione>("Prestazione") };
        }

        private async void Conferma()
        {
            Analytics.TrackEvent("PopUpSeSiLibera | Conferma");
            if (Selected.Count == 0)
                return;

            string risultato = await CreaRichiesta();
            // Success is judged only by the reply text containing OK; a failed call yields the
            // empty string, which counts as not sent.
            if (risultato.Contains("OK"))
            {
                await App.Current.MainPage.DisplayAlert(AppResources.SeSiLibera, AppResources.RichiestaInviata, AppResources.AlertOK);
                await _navigationService.GoBackAsync(Ritorno());
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.SeSiLibera, AppResources.RichiestaNonInviata, AppResources.AlertOK);
            }
        }

        private async Task<string> CreaRichiesta()
        {
            // A WebException, HttpRequestException or TimeoutException thrown by the call is
            // retried up to five times, waiting 2, 4, 8, 16 and then 32 seconds (2 raised to the
            // attempt number).
            return await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () => await CreaRichiesta2());
        }

        private async Task<string> CreaRichiesta2()
        {
            Analytics.TrackEvent("PopUpSeSiLibera | CreaRichiesta2");
            // The busy indicator covers the whole call and is cleared below on both success and
            // failure, because the catch does not rethrow.
            IsWaiting = true;
            string risultato = "";
            try
            {
                using (var client = new HttpClient())
                {
                    var url = "https://booking-functions.example/api/CreaRichiesta";
                    // The function key is fetched for this URL by RecuperaKey before the post.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    // Both lists are pipe-joined: services with IDs 4 and 9 give "4|9". Slots can
                    // share availability IDs, so those are flattened and deduplicated: slots
                    // holding [3, 5] and [5, 7] send "3|5|7".
                    var values = new Dictionary<string, string>
                    {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                        { "prestazioni", string.Join("|", _elencoPrestazioni.Select(p => p.ID)) },
                        { "id_disponibilita", string.Join("|", Selected.SelectMany(f => f.ID_Disponibilita).Distinct()) }
                    };

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(url, content);
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
                Analytics.TrackEvent("PopUpSeSiLibera | CreaRichiesta2 | KO");
                // Any failure, network or otherwise, comes back as the empty string instead of an
                // exception.
                risultato = "";
            }
            IsWaiting = false;
            return risultato;
        }

        public async void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpSeSiLibera | Annulla");
            await _navigationService.GoBackAsync(Ritorno());
        }

        /// <summary>
        /// What the calling page sent, but the list: PrenotaOra reads its services and client again
        /// when it shows up (and goes back without them).
        /// </summary>
        private NavigationParameters Ritorno()
        {
            var parameters = new NavigationParameters();
            // Every key except elenco goes back, so the calling page gets its own parameters
            // without the slot list.
            foreach (var parametro in _parametri.Where(p => p.Key != "elenco"))
                parameters.Add(parametro.Key, parametro.Value);
            return parameters;
        }
    }
}
