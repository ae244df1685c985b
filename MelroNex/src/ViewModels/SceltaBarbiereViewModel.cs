/*
 * Lets the user pick a barber shop from a server list that can be filtered by search text and by
 * shops the client already belongs to, and sorted by distance or by name. OnNavigatedTo runs
 * CaricaBarbieri the first time and on "refresh". CaricaBarbieri reads the phone's position when
 * allowed, posts it with the neutral client ID, and keeps the full reply in _elencoCompleto.
 * Filtra rebuilds ListaDaVisualizzare from that list when the filter command runs and after a
 * change of sort order or of the registered-only toggle. Tapping a shop opens its price list or
 * its card for a user who is not logged in; for a logged-in client it joins the shop on the server
 * if needed, stores the shop and client locally and restarts at MainPage.
 */
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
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
    /// One choice of the shop list's order (the cell is SceltaBarbiere's CellaOrdinamento).
    /// </summary>
    public class OrdinamentoBarbieri : BindableBase
    {
        private Color _colorePeriodo;
        private Color _coloreSfera;
        private double _opacity;

        public string Periodo { get; set; }
        /// <summary>
        /// True selects sorting by Distanza in Filtra, which is honoured only while the phone's
        /// position is known.
        /// </summary>
        public bool PerDistanza { get; set; }
        /// <summary>
        /// These raise change notifications so the highlight updates when
        /// SceltaOrdinamentoEffettuata recolours the entries; Periodo and PerDistanza are set once.
        /// </summary>
        public Color ColorePeriodo { get => _colorePeriodo; set => SetProperty(ref _colorePeriodo, value); }
        public Color ColoreSfera { get => _coloreSfera; set => SetProperty(ref _coloreSfera, value); }
        public double Opacity { get => _opacity; set => SetProperty(ref _opacity, value); }
    }

    /// <summary>
    /// Throughout this class, App.ID_ClienteNeutro decides the flow: non-zero means a logged-in
    /// user, zero means someone browsing without an account.
    /// </summary>
    public class SceltaBarbiereViewModel : BindableBase, INavigatedAware
    {
        #region Commands

        public DelegateCommand LogOutCommand => new DelegateCommand(LogOut);
        public DelegateCommand ProfiloCommand => new DelegateCommand(GoProfilo);
        public DelegateCommand ScanCommand => new DelegateCommand(GoScan);
        public DelegateCommand FiltroCommand => new DelegateCommand(Filtra);
        public DelegateCommand AttiviCommand => new DelegateCommand(CambiaAttivi);
        public DelegateCommand RefreshCommand => new DelegateCommand(async () => await CaricaBarbieri());
        public DelegateCommand DetailChiudiCommand => new DelegateCommand(() => IsVisibleDetail = false);

        public DelegateCommand<BarbiereInRicercaDaCliente> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<BarbiereInRicercaDaCliente>(SceltaEffettuata));
        private DelegateCommand<BarbiereInRicercaDaCliente> _selItemCommand;

        public DelegateCommand<OrdinamentoBarbieri> SelectOrdinamentoCommand => _selOrdinamentoCommand ?? (_selOrdinamentoCommand = new DelegateCommand<OrdinamentoBarbieri>(SceltaOrdinamentoEffettuata));
        private DelegateCommand<OrdinamentoBarbieri> _selOrdinamentoCommand;

        #endregion Commands

        #region Services

        private INavigationService _navigationService;

        #endregion Services

        #region Campi

        /// <summary>
        /// The full reply is kept so that filtering and sorting never need a new request. It stays
        /// null until a load succeeds, which OnNavigatedTo and Filtra both test.
        /// </summary>
        private List<BarbiereInRicercaDaCliente> _elencoCompleto;
        private OrdinamentoBarbieri _ordinamento;
        /// <summary>
        /// Guards against overlapping loads from a refresh and a navigation arriving together.
        /// </summary>
        private bool _caricamentoInCorso;
        private bool _iswaiting;
        private bool _isBusy;
        private bool _isVisibleDetail;
        private bool _isVisibleDetailRegister;
        /// <summary>
        /// Starts true, so every shop shows until the toggle is used.
        /// </summary>
        private bool _attiviIsVisible = true;
        private bool _conoscoPosizioneCliente;
        private string _testoRicerca;
        private string _detailNome;
        private string _detailImmagine;
        private ObservableCollection<BarbiereInRicercaDaCliente> _listaDaVisualizzare = new ObservableCollection<BarbiereInRicercaDaCliente>();

        #endregion Campi

        #region Properties

        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        /// <summary>While the list loads the first time, placeholder rows show instead of it.</summary>
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        /// <summary>
        /// The profile button shows only for a logged-in user.
        /// </summary>
        public bool IsVisibleProfilo => App.ID_ClienteNeutro > 0;
        public bool IsVisibleSearchBarForiOS => Device.RuntimePlatform == Device.iOS;
        public bool IsVisibleDetail { get => _isVisibleDetail; set => SetProperty(ref _isVisibleDetail, value); }
        public bool IsVisibleDetailRegister { get => _isVisibleDetailRegister; set => SetProperty(ref _isVisibleDetailRegister, value); }
        public string DetailNome { get => _detailNome; set => SetProperty(ref _detailNome, value); }
        public string DetailImmagine { get => _detailImmagine; set => SetProperty(ref _detailImmagine, value); }
        public double DetailLarghezza => 300;

        /// <summary>True while every shop shows (the button offers the client's own); false while only those show.</summary>
        public bool AttiviIsVisible { get => _attiviIsVisible; set => SetProperty(ref _attiviIsVisible, value); }

        /// <summary>The order by distance makes sense only when the phone knows where it is.</summary>
        public bool ConoscoPosizioneCliente { get => _conoscoPosizioneCliente; set => SetProperty(ref _conoscoPosizioneCliente, value); }

        public string TestoRicerca { get => _testoRicerca; set => SetProperty(ref _testoRicerca, value); }

        public ObservableCollection<OrdinamentoBarbieri> ListaOrdinamentoDisponibile { get; }
        /// <summary>
        /// Five empty items serve as placeholder rows while IsBusy is true.
        /// </summary>
        public ObservableCollection<BarbiereInRicercaDaCliente> ListaDaVisualizzareFake { get; }
        public ObservableCollection<BarbiereInRicercaDaCliente> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }

        #endregion Properties

        public SceltaBarbiereViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ListaOrdinamentoDisponibile = new ObservableCollection<OrdinamentoBarbieri>
            {
                new OrdinamentoBarbieri { Periodo = AppResources.OrdinaPerDistanza, PerDistanza = true },
                new OrdinamentoBarbieri { Periodo = AppResources.OrdinaPerNome }
            };
            ListaDaVisualizzareFake = new ObservableCollection<BarbiereInRicercaDaCliente>(Enumerable.Range(0, 5).Select(i => new BarbiereInRicercaDaCliente()));
            // Selecting the first entry here sets _ordinamento, so Filtra never meets it as null,
            // and makes distance the default order. Filtra returns early at this point because no
            // list has been loaded yet.
            SceltaOrdinamentoEffettuata(ListaOrdinamentoDisponibile[0]);
        }

        #region Methods

        public async void LogOut()
        {
            Analytics.TrackEvent("SceltaBarbiere | LogOut");

            // Reached from FirstPage without logging in: there is no one to log out, back to it.
            if (App.ID_ClienteNeutro == 0)
                await _navigationService.GoBackAsync();
            else
                await Utility.ClienteLogOut();
        }

        private async void GoProfilo()
        {
            Analytics.TrackEvent("SceltaBarbiere | GoProfilo");
            await _navigationService.NavigateAsync("Profilo");
        }

        private async void GoScan()
        {
            Analytics.TrackEvent("SceltaBarbiere | GoScan");

            // Scanning requires an account; a user with a neutral ID of 0 gets an alert instead.
            if (App.ID_ClienteNeutro == 0)
                await App.Current.MainPage.DisplayAlert(AppResources.Attenzione, AppResources.AccediPerUnirti, AppResources.AlertOK);
            else
                await _navigationService.NavigateAsync("ScannerPage");
        }

        private void CambiaAttivi()
        {
            // Flipping true to false leaves only the shops with Registrato set; flipping back
            // shows all of them again.
            AttiviIsVisible = !AttiviIsVisible;
            Filtra();
        }

        private void SceltaOrdinamentoEffettuata(OrdinamentoBarbieri paramData)
        {
            _ordinamento = paramData;
            foreach (var voce in ListaOrdinamentoDisponibile)
            {
                // Reference comparison: the tapped entry is one of the instances held in
                // ListaOrdinamentoDisponibile.
                bool scelta = voce == paramData;
                voce.ColoreSfera = scelta ? (Color)Application.Current.Resources["PrimaryColor"] : Color.Transparent;
                voce.ColorePeriodo = scelta ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["ColoreTesto"];
                voce.Opacity = scelta ? 1.0 : 0.5;
            }
            Filtra();
        }

        /// <summary>
        /// The shops whose name or address holds the text searched (the client's own only, when
        /// chosen), in the order chosen.
        /// </summary>
        private void Filtra()
        {
            if (_elencoCompleto == null)
                return;

            // The search text is trimmed, and null or empty text applies no text filter.
            string testo = TestoRicerca?.Trim() ?? "";
            // A shop passes when its name or address contains the text, ignoring case in the
            // current culture, so "via" matches "Via Roma 3". A missing name or address is treated
            // as empty.
            var elenco = _elencoCompleto.Where(b => AttiviIsVisible || b.Registrato)
                .Where(b => testo.Length == 0
                    || (b.Descrizione ?? "").IndexOf(testo, StringComparison.CurrentCultureIgnoreCase) >= 0
                    || (b.Indirizzo ?? "").IndexOf(testo, StringComparison.CurrentCultureIgnoreCase) >= 0);

            // Sorting by distance needs both a known position and the distance entry; otherwise
            // the list sorts by name, so choosing distance without a position still gives name
            // order.
            elenco = ConoscoPosizioneCliente && _ordinamento.PerDistanza
                ? elenco.OrderBy(b => b.Distanza)
                : elenco.OrderBy(b => b.Descrizione, StringComparer.CurrentCultureIgnoreCase);

            // A new collection replaces the bound one on each run, rather than being edited in
            // place.
            ListaDaVisualizzare = new ObservableCollection<BarbiereInRicercaDaCliente>(elenco);
        }

        private async Task CaricaBarbieri()
        {
            // A second call while a load is running returns at once; it does not wait for the
            // first call.
            if (_caricamentoInCorso)
                return;
            _caricamentoInCorso = true;
            Analytics.TrackEvent("SceltaBarbiere | CaricaBarbieri");

            try
            {
                var posizione = await LeggiPosizione();
                // Whether a position was found decides whether Filtra may sort by distance.
                ConoscoPosizioneCliente = posizione != null;
                string risultato = await LeggiBarbieri(posizione);
                // A reply that parses to null becomes an empty list, so Filtra still runs. Parse
                // errors or failed retries go to the catch, which leaves the previous list in
                // place.
                _elencoCompleto = JsonConvert.DeserializeObject<List<BarbiereInRicercaDaCliente>>(risultato) ?? new List<BarbiereInRicercaDaCliente>();
                Filtra();
            }
            catch (Exception)
            {
                Analytics.TrackEvent("SceltaBarbiere | CaricaBarbieri | KO");
                await App.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
            }

            // These flags are reset after both success and failure; clearing IsBusy removes the
            // placeholder rows.
            IsBusy = false;
            IsWaiting = false;
            _caricamentoInCorso = false;
        }

        /// <summary>
        /// Asks for permission on each load, then prefers the last known location and falls back to
        /// a fresh medium-accuracy fix within 10 seconds. Returns null when permission is denied.
        /// </summary>
        private async Task<Location> LeggiPosizione()
        {
            try
            {
                if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                    return null;
                return await Geolocation.GetLastKnownLocationAsync()
                    ?? await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
            }
            catch (Exception)
            {
                // No position (switched off, no fix): the list comes without distances.
                return null;
            }
        }

        private async Task<string> LeggiBarbieri(Location posizione)
        {
            // Waits 2, 4, 8, 16 and 32 seconds between the five retries.
            return await Policy.Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () =>
                {
                    using (HttpClient client = new HttpClient())
                    {
                        var url = @"https://functions.salone.example/api/ElencoBarbieri";
                        client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                        // Coordinates are written in the invariant culture so the decimal
                        // separator is "." whatever the phone's language, for example 45.46.
                        // Without a position, both values are sent as empty strings.
                        var valori = new Dictionary<string, string>
                        {
                            { "id_clienteneutro", App.ID_ClienteNeutro.ToString() },
                            { "latitudine", posizione?.Latitude.ToString(CultureInfo.InvariantCulture) ?? "" },
                            { "longitudine", posizione?.Longitude.ToString(CultureInfo.InvariantCulture) ?? "" },
                        };

                        var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                        var response = await client.PostAsync(url, content);
                        return await response.Content.ReadAsStringAsync();
                    }
                });
        }

        /// <summary>
        /// A client joins the shop tapped (or, registered there already, makes it the current one)
        /// and goes to its home page. Without a client, the shop's price list opens, as FirstPage
        /// opens it for the app of one shop; a shop without one shows its card.
        /// </summary>
        private async void SceltaEffettuata(BarbiereInRicercaDaCliente barbiere)
        {
            // Taps are ignored while a join request or the first load is running.
            if (barbiere == null || IsBusy)
                return;
            Analytics.TrackEvent("SceltaBarbiere | SceltaEffettuata");

            if (App.ID_ClienteNeutro == 0)
            {
                if (barbiere.Listino)
                {
                    var navigationParameters = new NavigationParameters
                    {
                        { "id_barbiere", barbiere.ID_Barbiere },
                        { "_sonoInFirstPage", true },
                    };
                    await _navigationService.NavigateAsync("ListinoPrestazioni", navigationParameters);
                }
                else
                {
                    DetailNome = barbiere.Descrizione;
                    DetailImmagine = barbiere.IsVisibleLogo ? "nuser.png" : barbiere.Logo;
                    IsVisibleDetailRegister = true;
                    IsVisibleDetail = true;
                }
                return;
            }

            int id_Cliente = barbiere.ID_Cliente;
            // Joining is needed when the client is not registered at the shop or no client ID came
            // with it.
            if (!barbiere.Registrato || id_Cliente == 0)
            {
                IsBusy = true;
                string risultato = await AssociaBarbiereCliente(barbiere.ID_Barbiere);
                IsBusy = false;

                // Any reply that does not start with "OK" counts as failure.
                if (!risultato.StartsWith("OK"))
                {
                    // An empty reply has had its alert already; any other is the server's message.
                    if (risultato.Length > 0)
                        await App.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, risultato, AppResources.AlertOK);
                    return;
                }
                // "OK|57" gives 57.
                int.TryParse(risultato.Substring(3), out id_Cliente);
            }

            // The shop ID, the shop GUID and the client ID are stored locally, and the shop's name
            // and address are set, before MainPage opens.
            await ScriviLeggiDatiLocali.ScriviID_Barbiere(barbiere.ID_Barbiere);
            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(barbiere.GUID_Barbiere);
            await ScriviLeggiDatiLocali.ScriviID_Cliente(id_Cliente);
            Settings.NomeBarbiere = barbiere.Descrizione;
            App.BarbiereIndirizzo = barbiere.Indirizzo;
            // The analytics user ID is "C" plus the client ID, so client 57 becomes "C57".
            AppCenter.SetUserId("C" + id_Cliente.ToString());
            // The absolute path resets Prism's navigation stack, so going back does not return to
            // this list.
            await _navigationService.NavigateAsync("/MainPage");
        }

        private async Task<string> AssociaBarbiereCliente(int id_barbiere)
        {
            Analytics.TrackEvent("SceltaBarbiere | AssociaBarbiereCliente");
            try
            {
                // Retries on network and timeout errors. After the last retry fails, or on any
                // other exception, the catch shows an alert and returns "", which SceltaEffettuata
                // takes as already reported.
                return await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (var client = new HttpClient())
                        {
                            string urlAssocia = "https://functions.salone.example/api/AssociaBarbiereCliente";
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(urlAssocia));
                            var values = new Dictionary<string, string>
                            {
                                { "id_clienteneutro", App.ID_ClienteNeutro.ToString() },
                                { "id_barbiere", id_barbiere.ToString() },
                            };

                            var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");
                            var response = await client.PostAsync(urlAssocia, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
            }
            catch (Exception)
            {
                Analytics.TrackEvent("SceltaBarbiere | AssociaBarbiereCliente | KO");
                await App.Current.MainPage.DisplayAlert(AppResources.AssociaCliente, AppResources.AssociaClienteMsg, AppResources.AlertOK);
                return "";
            }
        }

        #endregion Methods

        #region Navigation

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The list loads the first time, and again when the page asking for it says "refresh".
            if (_elencoCompleto == null || parameters.ContainsKey("refresh"))
            {
                // Placeholder rows show only on the first load; a refresh keeps the current list
                // visible while the new one loads.
                IsBusy = _elencoCompleto == null;
                await CaricaBarbieri();
            }
        }

        #endregion Navigation
    }
}
