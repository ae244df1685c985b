/*
 * Lists the shop's bookable services for the client, lets the client pick several, and with Avanti
 * sends them to the next step of the order in App.OrdinePrenotazione. InitializeAsync reads the
 * optional parameters, then builds or reuses the four-step header and fixes the shared step index
 * App.NStepPrenotazione. It then loads the services through CreateList and reselects any that were
 * passed back. CreateList fetches with LeggiPrestazioni, whose retry policy wraps the HTTP post in
 * LeggiPrestazioni2, reapplies the current sort and refreshes the Avanti text. DoAvanti and GoBack
 * move the shared index and pass on the client, the steps and the station list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using MelroNex.Helpers;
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
    /// The booking's services step (CO): the shop's bookable services, picked one or more with a
    /// tap; Avanti goes on to the next step of the shop's order (App.OrdinePrenotazione).
    /// </summary>
    public class PrenotaViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private ObservableCollection<Prestazione> _listaDaVisualizzare;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        private ObservableCollection<Ordinamento> _listaOrdinamenti;
        /// <summary>
        /// Station list carried between steps; DoAvanti loads it only when no page passed it.
        /// </summary>
        private ObservableCollection<Postazione> elencoPP;
        /// <summary>
        /// Station chosen on an earlier page; it is only forwarded, and in the CHCOQUOR order it is
        /// shown as step one.
        /// </summary>
        private Postazione postazioneScelta;
        private int _ID_ClienteCheStaPrenotando;
        private string _Nome_ClienteCheStaPrenotando;
        private bool _periodica;
        private bool _sceltaPostazioneConFoto;
        private bool _isWaiting;
        private bool _isRefreshing;
        private bool _isVisibleAvanti;
        private bool _isVisibleOrdinamento;
        private string _testoAvanti;
        private string _testoAvantiDettaglio;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand AvantiCommand => new DelegateCommand(DoAvanti);
        /// <summary>
        /// Reloads from the server and then clears the pull-to-refresh spinner.
        /// </summary>
        public DelegateCommand RefreshCommand => new DelegateCommand(async () => { await CreateList(); IsRefreshing = false; });
        public DelegateCommand<Prestazione> TappedOnPrestazioneCommand => new DelegateCommand<Prestazione>(TappedOnPrestazione);
        public DelegateCommand<Ordinamento> CambiaOrdinamentoCommand => new DelegateCommand<Ordinamento>(CambiaOrdinamento);

        public ObservableCollection<Prestazione> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public ObservableCollection<Step> ListaStepsDaVisualizzare { get => _listaStepsDaVisualizzare; set => SetProperty(ref _listaStepsDaVisualizzare, value); }
        public ObservableCollection<Ordinamento> ListaOrdinamenti { get => _listaOrdinamenti; set => SetProperty(ref _listaOrdinamenti, value); }
        public bool IsWaiting { get => _isWaiting; set => SetProperty(ref _isWaiting, value); }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public bool IsVisibleAvanti { get => _isVisibleAvanti; set => SetProperty(ref _isVisibleAvanti, value); }
        public bool IsVisibleOrdinamento { get => _isVisibleOrdinamento; set => SetProperty(ref _isVisibleOrdinamento, value); }
        public string TestoAvanti { get => _testoAvanti; set => SetProperty(ref _testoAvanti, value); }
        public string TestoAvantiDettaglio { get => _testoAvantiDettaglio; set => SetProperty(ref _testoAvantiDettaglio, value); }

        public PrenotaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // The order of the three entries matters: CambiaOrdinamento takes index 1 as duration,
            // index 2 as price and anything else as name. Name starts selected, with the larger
            // font 18.
            ListaOrdinamenti = new ObservableCollection<Ordinamento>
            {
                new Ordinamento { NomeOrdinamento = AppResources.OrdinaPerNome, NumeroFont = 18, BooleanoSelezionato = true },
                new Ordinamento { NomeOrdinamento = AppResources.OrdinaPerDurata, NumeroFont = 14 },
                new Ordinamento { NomeOrdinamento = AppResources.OrdinaPerPrezzo, NumeroFont = 14 },
            };
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            Analytics.TrackEvent("Prenota");
            IsWaiting = true;

            // Each value is read only when its key is present, so a page that omits one leaves the
            // field's current value.
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"]?.ToString();
            if (parameters.ContainsKey("Periodica"))
                _periodica = (bool)parameters["Periodica"];
            if (parameters.ContainsKey("SceltaPostazioneConFoto"))
                _sceltaPostazioneConFoto = (bool)parameters["SceltaPostazioneConFoto"];
            if (parameters.ContainsKey("elencoPP"))
                elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            if (parameters.ContainsKey("Postazione"))
                postazioneScelta = (Postazione)parameters["Postazione"];

            // A passed step list is reused so that descriptions set on earlier pages stay.
            if (parameters.ContainsKey("step") && parameters["step"] != null)
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
                // In the CHCOQUOR order the station's step came with a single step: the others follow it.
                while (ListaStepsDaVisualizzare.Count < 4)
                    ListaStepsDaVisualizzare.Add(new Step { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = 0.5f });
            }
            else
            {
                // No step list means a fresh booking: the shared index restarts at 0 and the first
                // of four steps is highlighted.
                App.NStepPrenotazione = 0;
                ListaStepsDaVisualizzare = new ObservableCollection<Step>
                {
                    new Step { Descrizione = "", IsActive = true, Colore = (Color)Application.Current.Resources["PrimaryColor"], Opacity = 1 },
                    new Step { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = 0.5f },
                    new Step { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = 0.5f },
                    new Step { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = 0.5f },
                };
            }
            // In the CHCOQUOR order the station was chosen first: it is the first step.
            if (App.OrdinePrenotazione == "CHCOQUOR" && postazioneScelta != null && App.NStepPrenotazione == 0)
            {
                ListaStepsDaVisualizzare[0].Descrizione = postazioneScelta.Descrizione;
                ListaStepsDaVisualizzare[0].Opacity = 1;
                App.NStepPrenotazione = 1;
            }
            // Highlights the step at the shared index, which is 1 after the station case above and
            // otherwise whatever the previous page left.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;

            // Loading must come before reselection, because reselection marks items of the freshly
            // loaded list.
            await CreateList();

            // Back from a later step, the services chosen before are chosen again.
            if (parameters.ContainsKey("Prestazioni") && ListaDaVisualizzare != null)
            {
                // Matched by ID, because the loaded items are new objects and not the ones passed
                // back.
                var scelte = ((ObservableCollection<Prestazione>)parameters["Prestazioni"]).Select(p => p.ID).ToList();
                foreach (var p in ListaDaVisualizzare.Where(p => scelte.Contains(p.ID)))
                    p.Selezionata = true;
                AggiornaAvanti();
            }
            IsWaiting = false;
        }

        private async Task CreateList()
        {
            var elenco = await LeggiPrestazioni();
            // Null, which is the failed-request result, and an empty list both show a single
            // placeholder flagged NessunRisultatoPresente, which TappedOnPrestazione ignores;
            // sorting and Avanti are hidden.
            if (elenco == null || elenco.Count == 0)
            {
                ListaDaVisualizzare = new ObservableCollection<Prestazione> { new Prestazione { NessunRisultatoPresente = true } };
                IsVisibleOrdinamento = false;
                IsVisibleAvanti = false;
                return;
            }
            foreach (var p in elenco)
            {
                // A photo is shown only when Immagine holds a non-empty value; the width is fixed
                // at 150.
                p.FotoUrl = p.Immagine;
                p.FotoPresente = !string.IsNullOrEmpty(p.Immagine);
                p.ImmagineWidth = 150;
            }
            ListaDaVisualizzare = elenco;
            // Sorting is offered only when there are two or more services.
            IsVisibleOrdinamento = elenco.Count > 1;
            // Reapplies whichever sort is selected, so a refresh keeps the user's chosen sort.
            CambiaOrdinamento(ListaOrdinamenti.First(o => o.BooleanoSelezionato));
            AggiornaAvanti();
        }

        private void TappedOnPrestazione(Prestazione prestazione)
        {
            if (prestazione == null || prestazione.NessunRisultatoPresente)
                return;
            Analytics.TrackEvent("Prenota | TappedOnPrestazione");
            // Each tap toggles the service, so tapping it twice unselects it.
            prestazione.Selezionata = !prestazione.Selezionata;
            AggiornaAvanti();
        }

        /// <summary>Avanti shows what is picked: the services, their minutes and their price.</summary>
        private void AggiornaAvanti()
        {
            var scelte = ListaDaVisualizzare.Where(p => p.Selezionata).ToList();
            IsVisibleAvanti = scelte.Count > 0;
            TestoAvanti = AppResources.Avanti;
            // Example: two services A and B of 30 and 15 minutes, costing 15 and 8, give "A, B ·
            // 45 min · € 23,00", with the price in Italian format and a comma for decimals.
            TestoAvantiDettaglio = scelte.Count == 0 ? "" :
                $"{string.Join(", ", scelte.Select(p => p.Descrizione))} · {scelte.Sum(p => p.NMinuti)} min · € {scelte.Sum(p => p.Prezzo).ToString("N2", new System.Globalization.CultureInfo("it-IT"))}";
        }

        private void CambiaOrdinamento(Ordinamento ordinamento)
        {
            if (ordinamento == null || ListaDaVisualizzare == null)
                return;
            foreach (var o in ListaOrdinamenti)
            {
                // Entries are compared by reference, so the argument must be one of
                // ListaOrdinamenti's own entries.
                o.BooleanoSelezionato = o == ordinamento;
                o.NumeroFont = o == ordinamento ? 18 : 14;
            }
            IEnumerable<Prestazione> ordinate;
            if (ordinamento == ListaOrdinamenti[1])
                ordinate = ListaDaVisualizzare.OrderBy(p => p.NMinuti);
            else if (ordinamento == ListaOrdinamenti[2])
                ordinate = ListaDaVisualizzare.OrderBy(p => p.Prezzo);
            else
                ordinate = ListaDaVisualizzare.OrderBy(p => p.Descrizione);
            // A new collection replaces the old one so the list property raises its change
            // notification; the items are the same objects, so their Selezionata flags stay.
            ListaDaVisualizzare = new ObservableCollection<Prestazione>(ordinate.ToList());
        }

        private async void DoAvanti()
        {
            Analytics.TrackEvent("Prenota | Avanti");
            var scelte = new ObservableCollection<Prestazione>(ListaDaVisualizzare.Where(p => p.Selezionata));
            if (scelte.Count == 0)
                return;
            IsWaiting = true;

            // Stations are loaded once: a cached App.ElencoPostazioni is reused, and a failed load
            // still yields an empty list rather than null.
            if (elencoPP == null)
            {
                if (App.ElencoPostazioni == null || App.ElencoPostazioni.Count == 0)
                    App.ElencoPostazioni = await LeggiInformazioniMancanti.CreaListaPostazioni();
                elencoPP = new ObservableCollection<Postazione>(App.ElencoPostazioni ?? new ObservableCollection<Postazione>());
            }

            // A single service names the step; two or more show the Varie text.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = scelte.Count == 1 ? scelte[0].Descrizione : AppResources.Varie;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            // Moves the shared index on before navigation so the next page highlights its own
            // step.
            App.NStepPrenotazione++;

            var param = new NavigationParameters
            {
                { "Prestazioni", scelte },
                { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                { "step", ListaStepsDaVisualizzare },
                { "elencoPP", elencoPP },
                { "SceltaPostazioneConFoto", _sceltaPostazioneConFoto },
                { "Periodica", _periodica },
            };
            // The station is forwarded only when one was chosen earlier.
            if (postazioneScelta != null)
                param.Add("Postazione", postazioneScelta);

            // "" and COCHQUOR go to the station picker, COQUCHOR and CHCOQUOR go to the day page,
            // and COQU and COQU2 go to PrenotaQuando5.
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
            {
                param.Add("SceltaPostazione", true);
                await _navigationService.NavigateAsync("PrenotaSceltaPostazione", param);
            }
            else if (App.OrdinePrenotazione == "COQUCHOR" || App.OrdinePrenotazione == "CHCOQUOR")
                await _navigationService.NavigateAsync("PrenotaData", param);
            else if (App.OrdinePrenotazione == "COQU" || App.OrdinePrenotazione == "COQU2")
                await _navigationService.NavigateAsync("PrenotaQuando5", param);
            IsWaiting = false;
        }

        /// <summary>
        /// Back: in the CHCOQUOR order to the station's step, else out of the booking.
        /// </summary>
        public async void GoBack()
        {
            Analytics.TrackEvent("Prenota | GoBack");
            if (App.OrdinePrenotazione == "CHCOQUOR")
            {
                // Clears this page's step and sets the index back to 0, the station step in this
                // order.
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
                App.NStepPrenotazione = 0;
                var param = new NavigationParameters
                {
                    { "ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando },
                    { "Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando },
                    { "elencoPP", elencoPP },
                    { "Periodica", _periodica },
                };
                // The photo flag picks which station page opens, and only that page is sent the
                // flag.
                if (_sceltaPostazioneConFoto)
                {
                    param.Add("SceltaPostazioneConFoto", true);
                    await _navigationService.NavigateAsync("PrenotaSceltaPostazioneConFoto", param);
                }
                else
                {
                    param.Add("SceltaPostazione", true);
                    await _navigationService.NavigateAsync("PrenotaSceltaPostazione", param);
                }
            }
            else
                await _navigationService.GoBackAsync();
        }

        private async Task<ObservableCollection<Prestazione>> LeggiPrestazioni()
        {
            // For the three listed exceptions, the call is retried up to five times, after 2, 4,
            // 8, 16 and then 32 seconds.
            return await Policy
                .Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () => await LeggiPrestazioni2());
        }

        private async Task<ObservableCollection<Prestazione>> LeggiPrestazioni2()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = "https://booking-api.example/api/ListaPrestazioni";
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    // Asks for the client's bookable services only (soloprenotabili 1), with
                    // richiestoda set to C.
                    var toSerialize = new Dictionary<string, string>
                    {
                        { "id_cliente", _ID_ClienteCheStaPrenotando.ToString() },
                        { "soloprenotabili", "1" },
                        { "richiestoda", "C" },
                    };
                    HttpContent SendContent = new StringContent(JsonConvert.SerializeObject(toSerialize), Encoding.UTF8, "application/json");
                    HttpResponseMessage messageResult = await client.PostAsync(url, SendContent);
                    // The whole reply body is deserialized as the list; CreateList then sets the
                    // photo fields and the sort.
                    return JsonConvert.DeserializeObject<ObservableCollection<Prestazione>>(await messageResult.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                // Any exception, including a reply that does not parse, gives null, which
                // CreateList shows as no results.
                Analytics.TrackEvent("Prenota | CreateList | KO");
                return null;
            }
        }
    }
}
