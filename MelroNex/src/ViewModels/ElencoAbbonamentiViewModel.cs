/*
 * Lists the client's subscriptions. CreaLista posts the client's ID to the server, keeps the whole
 * answer in _listaCompleta, then calls Filtra to build the shown list with the current search
 * text. Inizializza and pull-to-refresh both go through CreaLista. A tap navigates to the
 * subscription's bookings with its ID. Reads are not serialised, so when two overlap, whichever
 * finishes last leaves its list.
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

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The client's subscriptions at the shop, each with its sessions and the sessions used; a tap
    /// on one opens the bookings made with it. The page reads the list each time it shows
    /// (Inizializza).
    /// </summary>
    public class ElencoAbbonamentiViewModel : BindableBase
    {
        /// <summary>
        /// Stays null when the parameterless constructor was used.
        /// </summary>
        private INavigationService _navigationService;
        /// <summary>
        /// Starts empty so Filtra has a list to copy before the first read.
        /// </summary>
        private ObservableCollection<Abbonamento> _listaCompleta = new ObservableCollection<Abbonamento>();
        private ObservableCollection<Abbonamento> _listaDaVisualizzare;
        private string _testoRicerca;
        private bool _iswaiting, _isRefreshing, _listaIsEmpty, _lockIsVisible;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);

        /// <summary>
        /// The lock icon switches between its two looks.
        /// </summary>
        public DelegateCommand LockCommand => new DelegateCommand(() => LockIsVisible = !LockIsVisible);

        private DelegateCommand<string> _filtroCommand;
        /// <summary>
        /// Built once and cached, so the binding always sees one instance. Its string argument is
        /// ignored, because Filtra reads TestoRicerca.
        /// </summary>
        public DelegateCommand<string> FiltroCommand => _filtroCommand ?? (_filtroCommand = new DelegateCommand<string>(Filtra));

        private DelegateCommand<Abbonamento> _selAbbonamentoDaModificareCommand;
        public DelegateCommand<Abbonamento> SelezionaAbbonamentoDaModificareCommand => _selAbbonamentoDaModificareCommand ?? (_selAbbonamentoDaModificareCommand = new DelegateCommand<Abbonamento>(SceltaEffettuata));

        public ObservableCollection<Abbonamento> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public string TestoRicerca { get => _testoRicerca; set => SetProperty(ref _testoRicerca, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public bool ListaIsEmpty { get => _listaIsEmpty; set => SetProperty(ref _listaIsEmpty, value); }
        public bool LockIsVisible { get => _lockIsVisible; set => SetProperty(ref _lockIsVisible, value); }
        /// <summary>
        /// The text the view shows for an empty list, taken from the localized resources.
        /// </summary>
        public string TestoListaVuota => AppResources.NessunAbbonamento;
        public bool IsPersonalizzata => App.ID_BarbiereAppPersonalizzata > 0;

        /// <summary>
        /// Without navigation, as ElencoAbbonamenti.ElencoAbbonamentiDaCodice makes it.
        /// </summary>
        public ElencoAbbonamentiViewModel()
        {
        }

        public ElencoAbbonamentiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// async void so the page can call it without awaiting; control returns to the caller at
        /// the first await inside CreaLista.
        /// </summary>
        public async void Inizializza()
        {
            await CreaLista();
        }

        private void SceltaEffettuata(Abbonamento abbonamento)
        {
            Analytics.TrackEvent("ElencoAbbonamenti | SceltaEffettuata");
            // Only the subscription's ID goes to the next page, under the key "id".
            _navigationService.NavigateAsync("ListaPrenotazioniAssociateAbbonamento", new NavigationParameters { { "id", abbonamento.ID } });
        }

        private async void Refresh()
        {
            // Raised for the whole read and dropped after it, so the pull spinner stops once the
            // list is rebuilt.
            IsRefreshing = true;
            await CreaLista();
            IsRefreshing = false;
        }

        /// <summary>
        /// The subscriptions whose service holds TestoRicerca, ignoring case; all of them without one.
        /// </summary>
        private void Filtra(string paramData)
        {
            // A new collection is made even without search text, so the shown list is never the
            // same object as _listaCompleta. For example, "Taglio" keeps an entry whose service is
            // "taglio barba" and drops one whose service is null, which is read as "".
            ListaDaVisualizzare = new ObservableCollection<Abbonamento>(string.IsNullOrEmpty(TestoRicerca) ? _listaCompleta
                : _listaCompleta.Where(item => (item.DescrizionePrestazione ?? "").ToLower().Contains(TestoRicerca.ToLower())));
            // True both when the server had none and when the search matched none; both cases show
            // TestoListaVuota.
            ListaIsEmpty = ListaDaVisualizzare.Count == 0;
        }

        /// <summary>
        /// The subscriptions from the server's ElencoAbbonamenti; a failed call leaves an empty list.
        /// </summary>
        private async Task CreaLista()
        {
            Analytics.TrackEvent("ElencoAbbonamenti | CreaLista");
            // Separate from IsRefreshing, so a pull-to-refresh raises both.
            IsWaiting = true;
            try
            {
                // Up to five more tries on network exceptions only, 2, 4, 8, 16 and 32 s apart. An
                // error status is not an exception, so its body is returned as it is.
                var risultato = await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            var url = @"https://functions.example/api/ElencoAbbonamenti";
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                            var valori = new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } };
                            var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            var response = await client.PostAsync(url, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
                // A body of "null" gives an empty list; a body that is not a JSON array throws
                // into the catch.
                _listaCompleta = JsonConvert.DeserializeObject<ObservableCollection<Abbonamento>>(risultato) ?? new ObservableCollection<Abbonamento>();
            }
            catch (Exception)
            {
                Analytics.TrackEvent("ElencoAbbonamenti | CreaLista | KO");
                _listaCompleta = new ObservableCollection<Abbonamento>();
            }
            // Reapplies the current search to the fresh list, so a refresh keeps the filter typed
            // before it.
            Filtra(TestoRicerca);
            IsWaiting = false;
        }
    }
}
