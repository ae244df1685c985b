using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.Net.Http;
using System.Threading.Tasks;
using MelroNex.Resources;
using MelroNex.Helpers;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using MelroNex.Models;
using System.Linq;
using Xamarin.Forms;
using Polly;
using DebounceMonitoring;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using Microsoft.AppCenter.Analytics;

namespace MelroNex.ViewModels
{
    public class ListaPrenotazioniAssociateGiftCardViewModel : BindableBase, INavigatedAware
    {
        private DelegateCommand<string> _filtroCommand;
        private INavigationService _navigationService;
        private string _listaPrenotazioni;
        private string _associate;
        private string _testoricerca;
        private ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> ListaDaVisualizzareCompleta = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>();
        bool _iswaiting, _isRefreshing, _listaIsEmpty;
        int id;

        //Delegate Commands

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        /// <summary>
        /// Only this command is created once and reused. BackCommand and RefreshCommand build a new
        /// DelegateCommand on every read.
        /// </summary>
        public DelegateCommand<string> FiltroCommand => _filtroCommand ?? (_filtroCommand = new DelegateCommand<string>(Filtra));

        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);

        //Binding Properties

        private ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> _listaDaVisualizzare;
        public ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> ListaDaVisualizzare
        {
            get { return _listaDaVisualizzare; }
            set
            {
                SetProperty(ref _listaDaVisualizzare, value);
            }
        }

        public bool ListaIsEmpty
        {
            get { return _listaIsEmpty; }
            set
            {
                SetProperty(ref _listaIsEmpty, value);
            }
        }

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                SetProperty(ref _isRefreshing, value);
            }
        }

        public string TestoRicerca
        {
            get { return _testoricerca; }
            set
            {
                SetProperty(ref _testoricerca, value);
            }
        }

        public string ListaPrenotazioni
        {
            get { return _listaPrenotazioni; }
            set
            {
                SetProperty(ref _listaPrenotazioni, value);
            }
        }

        public string Associate
        {
            get { return _associate; }
            set
            {
                SetProperty(ref _associate, value);
            }
        }

        public ListaPrenotazioniAssociateGiftCardViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Split() with no arguments splits on whitespace, so the resource text needs at least
            // three words. The first two become ListaPrenotazioni and the third becomes Associate;
            // fewer words throw IndexOutOfRangeException in the constructor.
            string[] testo = AppResources.ListaPrenotazioniAssociate.Split();
            ListaPrenotazioni = testo[0] + " " + testo[1];
            Associate = testo[2];
        }

        public virtual void GoBack()
        {
            _navigationService.NavigateAsync("ElencoGiftCard");
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// async void, so any exception from CreateList is caught here and shows the empty list,
        /// and the caller cannot await loading. Without an "id" parameter, id keeps its current
        /// value (0 on first load) and is still sent to the function.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {

            if (parameters.ContainsKey("id"))
            {
                id = parameters.GetValue<int>("id");
            }
            //Devo leggere la lista e popolarla
            try
            {
                await CreateList();
            }
            catch (Exception)
            {
                ListaIsEmpty = true;
            }
        }

        /// <summary>
        /// A null result (request error) is kept as an empty list, so a later search finds nothing;
        /// both end with ListaIsEmpty = true, and ListaDaVisualizzare is left unchanged. A
        /// non-empty list always goes through Filtra, so the displayed list and ImportoStringa are
        /// built in one place.
        /// </summary>
        public async Task CreateList()
        {
            Analytics.TrackEvent("ElencoPrenotazioniAssociateGiftCard | CreateList ");
            //Costruisco l'elenco da visualizzare leggendo la lista delle prenotazioni associate alla carta regalo.
            ListaDaVisualizzareCompleta = await LeggiListaPrenotazioniAssociateGiftCard();
            if (ListaDaVisualizzareCompleta != null)
            {
                if (ListaDaVisualizzareCompleta.Count > 0)
                {
                    //Simulo un filtro su niente per avere una uniformità nel codice 
                    Filtra("");
                }
                else
                {
                    ListaIsEmpty = true;
                }
            }
            else
            {
                ListaDaVisualizzareCompleta = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>();
                ListaIsEmpty = true;
            }
        }

        /// <summary>
        /// paramData is not read; the filter text comes only from TestoRicerca. Null or "" shows
        /// the whole list, anything else keeps items whose Descrizione contains it, ignoring case.
        /// ImportoStringa is rewritten on each call, so the displayed items share instances with
        /// ListaDaVisualizzareCompleta.
        /// </summary>
        private async void Filtra(string paramData)
        {
            Analytics.TrackEvent("ElencoAbbonamenti | Filtra ");
            IsWaiting = true;
            if (TestoRicerca != null)
            {
                if (TestoRicerca != "")
                {
                    try
                    {
                        // The match is a case-insensitive substring: "tag" matches "Taglio uomo".
                        // An item with no Descrizione does not match.
                        ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta.Where(item => (item.Descrizione ?? "").ToLower().Contains(TestoRicerca.ToLower())));
                        if (ListaDaVisualizzare.Count == 0)
                        {
                            ListaIsEmpty = true;
                        }
                        else
                        {
                            foreach (var item in ListaDaVisualizzare)
                            {
                                // "##0.00" always gives two decimals and at least one integer
                                // digit: 5 becomes "5.00" and 1234.5 becomes "1234.50". The
                                // decimal separator follows the current culture.
                                item.ImportoStringa = item.Importo.ToString("##0.00");
                            }
                            ListaIsEmpty = false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta);
                    foreach (var item in ListaDaVisualizzare)
                    {
                        item.ImportoStringa = item.Importo.ToString("##0.00");
                    }
                    ListaIsEmpty = false;
                }
            }
            else
            {
                ListaDaVisualizzare = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>(ListaDaVisualizzareCompleta);
                foreach (var item in ListaDaVisualizzare)
                {
                    item.ImportoStringa = item.Importo.ToString("##0.00");
                }
                ListaIsEmpty = false;
            }
            IsWaiting = false;
        }

        private async void Refresh()
        {
            // Repeated pull-to-refresh calls that arrive inside the debounce window return here
            // without touching the cache or the list.
            if (this.DebounceHere())
            {
                return;
            };
            Analytics.TrackEvent("ElencoPrenotazioniAssociateGiftCard | Refresh");
            IsRefreshing = true;
            //Cancello la cache
            var tag = "LeggiListaPrenotazioniAssociateGiftCard|" + App.ID_Barbiere.ToString();
            Barrel.Current.Empty(key: tag);
            //Ricarico l'elenco
            try
            {
                await CreateList();
            }
            catch (Exception)
            {
                ListaIsEmpty = true;
            }
            IsRefreshing = false;
        }

        private async Task<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>> LeggiListaPrenotazioniAssociateGiftCard()
        {
            Analytics.TrackEvent("ListaPrenotazioniAssociateGiftCard | LeggiListaPrenotazioniAssociateGiftCard ");
            var key = "LeggiListaPrenotazioniAssociateGiftCard|" + App.ID_Barbiere.ToString();
            ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard> Lista = new ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>();
            // Up to 5 retries after the first attempt, waiting 2^n seconds: 2, 4, 8, 16, 32, so
            // about 62 s in total before the last try. Only WebException, HttpRequestException and
            // TimeoutException that escape the call trigger a retry. Request errors inside
            // LeggiListaPrenotazioniAssociateGiftCard2, and an answer that is not a success, are
            // caught there and return null, so they do not reach the policy.
            Lista = await Policy.Handle<System.Net.WebException>()
                         .Or<HttpRequestException>()
                         .Or<TimeoutException>()
                         .WaitAndRetryAsync(retryCount: 5, sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                         .ExecuteAsync(async () =>
                         {
                             return await LeggiListaPrenotazioniAssociateGiftCard2();
                         });
            // Only a non-empty list is stored, for one day under the per-barber key. A null or
            // empty result leaves any earlier entry as it is.
            if (Lista != null)
            {
                if (Lista.Count > 0)
                {
                    Barrel.Current.Add(key: key, data: Lista, expireIn: TimeSpan.FromDays(1));
                }
            }
            return Lista;
        }


        /// <summary>
        /// Returns null after showing an alert when the request throws or is not answered with
        /// success. Otherwise it returns whatever the body deserializes to; a body of "null" also
        /// gives null. IsWaiting is reset before the alert is shown, so the spinner does not stay
        /// up behind it.
        /// </summary>
        private async Task<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>> LeggiListaPrenotazioniAssociateGiftCard2()
        {
            Analytics.TrackEvent("ListaPrenotazioniAssociateGiftCard | LeggiListaPrenotazioniAssociateGiftCard2 ");
            //Attivo l'animazione di attesa
            IsWaiting = true;
            System.Exception error = null;
            var risultato = "";
            try
            {
                using (HttpClient _client = new HttpClient())
                {
                    var url = "https://functions.example/api/ListaPrenotazioniGiftCardAbbonamento";
                    // The function key is looked up per URL and sent in the x-functions-key
                    // header. The request depends on both calls succeeding.
                    var key = await LeggiInformazioniMancanti.RecuperaKey(uri: url);
                    _client.DefaultRequestHeaders.Add("x-functions-key", key);
                    // The body is {"id":"<id>"}, with the id sent as a JSON string rather than a
                    // number.
                    Dictionary<string, string> _parameters = new Dictionary<string, string>
                            {
                                { "id", id.ToString() }
                            };
                    var stringPayload = JsonConvert.SerializeObject(_parameters);
                    var content = new StringContent(stringPayload, System.Text.Encoding.UTF8, "application/json");
                    //Eseguo la chiamata alla function
                    var uri = string.Format(url);
                    HttpResponseMessage response = await _client.PostAsync(uri, content);
                    response.EnsureSuccessStatusCode();
                    risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            //Disattivo l'animazione di attesa
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("ListaPrenotazioniAssociateGiftCard | LeggiListaPrenotazioniAssociateGiftCard2 | KO");
                await Application.Current.MainPage.DisplayAlert("Elenco prenotazioni associate per carta regalo", "Ci sono stati dei problemi con la creazione dell'elenco.", "OK");
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<ObservableCollection<PrenotazioniAssociateAbbonamentoGiftCard>>(risultato);
            }
        }
    }
}
