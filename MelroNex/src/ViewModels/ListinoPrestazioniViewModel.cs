/*
 * Shows the price list of one shop, taken from the navigation parameters or else the current shop,
 * sorted in one of three orders. Initialize resolves the shop and its name; CreateList then reads
 * the services through LeggiListino, and Ordina turns them into the shown list. A new sort choice
 * and a refresh both go through Ordina again. The active sort lives only in the IsActive flags of
 * ListaOrdinamenti, which Evidenzia sets and Ordina reads, so one entry must always be active.
 * Tapping a service passes it whole to the detail page.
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
    /// A shop's price list: its services by category, name or price, with minutes and price; a tap
    /// opens the service's description and photos.
    /// </summary>
    public class ListinoPrestazioniViewModel : BindableBase, IInitialize
    {
        #region Commands

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(async () => await Refresh());
        public DelegateCommand<Ordinamento> SelectOrdinamentoCommand => _selOrdinamentoCommand ?? (_selOrdinamentoCommand = new DelegateCommand<Ordinamento>(SceltaOrdinamentoEffettuata));
        public DelegateCommand<Prestazione> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Prestazione>(SceltaEffettuata));
        private DelegateCommand<Ordinamento> _selOrdinamentoCommand;
        private DelegateCommand<Prestazione> _selItemCommand;

        #endregion Commands

        private readonly INavigationService _navigationService;
        private int _id_barbiere;
        /// <summary>
        /// True only when the page was opened with _sonoInFirstPage set; it decides which path
        /// GoBack takes.
        /// </summary>
        private bool _sonoInFirstPage;
        /// <summary>
        /// Starts empty so that Ordina has a list before the first load ends.
        /// </summary>
        private List<Prestazione> _prestazioni = new List<Prestazione>();

        #region Properties

        private string _nomeBarbiere;
        private bool _iswaiting;
        private bool _isRefreshing;
        private ObservableCollection<Prestazione> _listaDaVisualizzare;
        private ObservableCollection<Ordinamento> _listaOrdinamenti;

        public string NomeBarbiere { get => _nomeBarbiere; set => SetProperty(ref _nomeBarbiere, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public ObservableCollection<Prestazione> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public ObservableCollection<Ordinamento> ListaOrdinamenti { get => _listaOrdinamenti; set => SetProperty(ref _listaOrdinamenti, value); }

        /// <summary>
        /// A shop's own app does not repeat its name under the title.
        /// </summary>
        public bool ApplicazionePersonalizzaIsTrue => App.ID_BarbiereAppPersonalizzata > 0;

        #endregion Properties

        public ListinoPrestazioniViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ListaDaVisualizzare = new ObservableCollection<Prestazione>();
            ListaOrdinamenti = new ObservableCollection<Ordinamento>
            {
                new Ordinamento { ID = 1, NProg = 1, Descrizione = AppResources.OrdinaPerCategoria },
                new Ordinamento { ID = 2, NProg = 2, Descrizione = AppResources.OrdinaPerNome },
                new Ordinamento { ID = 3, NProg = 3, Descrizione = AppResources.OrdinaPerPrezzo },
            };
            // Makes category the starting order and sets the single active entry that Ordina's
            // First needs; without it Ordina would throw.
            Evidenzia(ListaOrdinamenti[0]);
        }

        #region Methods

        /// <summary>
        /// Opened from the login page (or its list of shops) for the shop in id_barbiere; from the
        /// home page for the current shop.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            // A missing id_barbiere means the current shop.
            _id_barbiere = parameters.ContainsKey("id_barbiere") ? parameters.GetValue<int>("id_barbiere") : App.ID_Barbiere;
            _sonoInFirstPage = parameters.ContainsKey("_sonoInFirstPage") && parameters.GetValue<bool>("_sonoInFirstPage");
            Analytics.TrackEvent("ListinoPrestazioni");

            IsWaiting = true;
            // The stored name is reused only for the current shop. Any other shop, or a current
            // shop whose name is not stored, costs a server read.
            if (_id_barbiere == App.ID_Barbiere && !string.IsNullOrEmpty(Settings.NomeBarbiere))
            {
                NomeBarbiere = Settings.NomeBarbiere;
            }
            else
            {
                var barbiere = await LeggiInformazioniMancanti.LeggiNomeEGUIDBarbiere(_id_barbiere);
                NomeBarbiere = barbiere.Nome;
                // Before the login there is no current shop: its photos are named by this one's GUID.
                if (App.ID_Barbiere == 0)
                    App.GUID_Barbiere = barbiere.GUID;
            }
            await CreateList();
            IsWaiting = false;
        }

        private async Task Refresh()
        {
            await CreateList();
            // Cleared after the reload so the refresh spinner stops, whether the read succeeded or
            // not.
            IsRefreshing = false;
        }

        private async Task CreateList()
        {
            // A failed read yields null and becomes an empty list, so the screen empties rather
            // than keeping the old rows.
            _prestazioni = await LeggiListino() ?? new List<Prestazione>();
            Ordina();
        }

        private void SceltaOrdinamentoEffettuata(Ordinamento ordinamento)
        {
            // A null choice is ignored and the active order stays as it was.
            if (ordinamento == null)
                return;
            Analytics.TrackEvent("ListinoPrestazioni | Ordinamento | " + ordinamento.ID);
            Evidenzia(ordinamento);
            Ordina();
        }

        /// <summary>
        /// The chosen sort shows its dot and colour; the row is made again so that the view shows it.
        /// </summary>
        private void Evidenzia(Ordinamento scelto)
        {
            foreach (var o in ListaOrdinamenti)
            {
                // Matching is by ID, so exactly one entry ends up active when the chosen ID is in
                // the list.
                o.IsActive = o.ID == scelto.ID;
                o.ColorePeriodo = o.IsActive ? (Color)Application.Current.Resources["PrimaryColor"] : Color.White;
                o.ColoreSfera = o.IsActive ? (Color)Application.Current.Resources["PrimaryColor"] : Color.Transparent;
                o.Opacity = o.IsActive ? 1.0 : 0.5;
            }
            ListaOrdinamenti = new ObservableCollection<Ordinamento>(ListaOrdinamenti);
        }

        private void Ordina()
        {
            // ID 1, and any ID other than 2 or 3, falls to the category order.
            int scelto = ListaOrdinamenti.First(o => o.IsActive).ID;
            // Example: the services (B, 10), (A, 10) and (C, 5) sorted by price give C, A, B,
            // because equal prices fall back to the name. In the category order a service with no
            // category has a null key, which sorts before every named category.
            IEnumerable<Prestazione> ordinate = scelto == 2 ? _prestazioni.OrderBy(p => p.Nome)
                : scelto == 3 ? _prestazioni.OrderBy(p => p.PrezzoFixed).ThenBy(p => p.Nome)
                : _prestazioni.OrderBy(p => p.Categoria?.Descrizione).ThenBy(p => p.Nome);
            ListaDaVisualizzare = new ObservableCollection<Prestazione>(ordinate);
        }

        private async void SceltaEffettuata(Prestazione prestazione)
        {
            if (prestazione == null)
                return;
            Analytics.TrackEvent("ListinoPrestazioni | SceltaEffettuata");
            await _navigationService.NavigateAsync("DettaglioPrestazione", new NavigationParameters { { "Scheda", prestazione } });
        }

        /// <summary>
        /// The services of the shop's price list, from the server's ListaPrestazioni; null when the
        /// call fails.
        /// </summary>
        private async Task<List<Prestazione>> LeggiListino()
        {
            try
            {
                // Only network, HTTP and timeout errors are retried. After the first attempt there
                // are up to five more, with waits of 2, 4, 8, 16 and 32 seconds, a little over a
                // minute in all. Any other error, or the last failure, goes to the catch.
                var risultato = await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        // Each attempt builds its own client and fetches the key again.
                        using (HttpClient client = new HttpClient())
                        {
                            var url = @"https://functions.example/api/ListaPrestazioni";
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                            var valori = new Dictionary<string, string>();
                            valori.Add("id_barbiere", _id_barbiere.ToString());
                            valori.Add("listino", "1");

                            var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            // The body is returned whatever the status code. A body that is not
                            // JSON throws when it is deserialized, and the catch turns that into
                            // null as well.
                            var response = await client.PostAsync(url, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
                return JsonConvert.DeserializeObject<List<Prestazione>>(risultato);
            }
            catch (Exception)
            {
                Analytics.TrackEvent("ListinoPrestazioni | LeggiListino | KO");
                return null;
            }
        }

        /// <summary>
        /// Back to the login page when the list was opened from there, else to the page before.
        /// </summary>
        public void GoBack()
        {
            // The leading slash makes the path absolute, so the whole stack is replaced and there
            // is no page left to go back to. The other path hands IsWaiting false to the page it
            // returns to.
            if (_sonoInFirstPage)
                _navigationService.NavigateAsync("/NavigationPage/FirstPage");
            else
                _navigationService.GoBackAsync(new NavigationParameters { { "IsWaiting", false } });
        }

        #endregion Methods
    }
}
