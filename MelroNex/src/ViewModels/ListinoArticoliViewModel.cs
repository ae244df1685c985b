/*
 * Loads the current shop's articles once from the server, keeps them in a full list and shows a
 * filtered copy of it. Filtra is the only place where the shown list is rebuilt. It applies the
 * on-sale toggle and the search text together, and the load, the toggle and the search command all
 * end by calling it. Choosing an article hands it to CarrelloViewModel and then reads the cart's
 * line count again for the badge. The badge is also refreshed on every arrival at the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroNex.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The current shop's articles: search, the on-sale filter, a tap puts one more in the cart,
    /// whose lines the badge counts.
    /// </summary>
    public class ListinoArticoliViewModel : BindableBase, INavigatedAware
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand CarrelloCommand => new DelegateCommand(async () => await _navigationService.NavigateAsync("Carrello"));
        public DelegateCommand FiltroCommand => new DelegateCommand(Filtra);
        public DelegateCommand OnSaleCommand => new DelegateCommand(OnSale);
        public DelegateCommand RefreshCommand => new DelegateCommand(Refresh);
        public DelegateCommand<Articolo> SelectItemCommand => _selectItemCommand ?? (_selectItemCommand = new DelegateCommand<Articolo>(SceltaEffettuata));
        private DelegateCommand<Articolo> _selectItemCommand;

        private readonly INavigationService _navigationService;
        /// <summary>
        /// The full list as read from the server. It stays null only until the first load ends,
        /// which is how OnNavigatedTo knows to load.
        /// </summary>
        private List<Articolo> _elenco;
        private bool _soloInOfferta;
        private bool _isWaiting;
        private bool _isRefreshing;
        private bool _isEmptyList;
        private bool _onSaleIsVisible = true;
        private bool _isVisibleNRighe;
        private int _nRigheCarrello;
        private string _testoRicerca;
        private ObservableCollection<Articolo> _listaDaVisualizzare;

        public bool IsWaiting { get => _isWaiting; set => SetProperty(ref _isWaiting, value); }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public bool IsEmptyList { get => _isEmptyList; set => SetProperty(ref _isEmptyList, value); }
        public bool IsVisibleCarrello => true;
        public bool IsVisibleSearchBarForiOS => Device.RuntimePlatform == Device.iOS;
        /// <summary>
        /// True while every article shows (white icon); false while only those on sale do (yellow).
        /// </summary>
        public bool OnSaleIsVisible { get => _onSaleIsVisible; set => SetProperty(ref _onSaleIsVisible, value); }
        public bool IsVisibleNRighe { get => _isVisibleNRighe; set => SetProperty(ref _isVisibleNRighe, value); }
        public int NRigheCarrello { get => _nRigheCarrello; set => SetProperty(ref _nRigheCarrello, value); }
        public string TestoRicerca { get => _testoRicerca; set => SetProperty(ref _testoRicerca, value); }
        public ObservableCollection<Articolo> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }

        public ListinoArticoliViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private async Task CreateList()
        {
            IsWaiting = true;
            var risultato = await CarrelloViewModel.Chiama("ElencoArticoli", new Dictionary<string, string> { { "id_barbiere", App.ID_Barbiere.ToString() } });
            try
            {
                // A body that is the JSON literal null gives an empty list rather than null, so
                // Filtra still runs and the empty state shows.
                _elenco = JsonConvert.DeserializeObject<List<Articolo>>(risultato) ?? new List<Articolo>();
            }
            catch (JsonException)
            {
                Analytics.TrackEvent("ListinoArticoli | CreateList | KO");
                _elenco = new List<Articolo>();
            }
            Filtra();
            IsWaiting = false;
        }

        private void Filtra()
        {
            // Before the first load there is nothing to filter, and the search command can be run
            // that early.
            if (_elenco == null)
                return;
            // Both conditions must hold. With the toggle on and the text "gel", only articles on
            // sale whose description contains "gel" in any letter case remain. Empty text keeps
            // every article that passes the toggle. The text takes effect only when this runs, not
            // as it is typed.
            ListaDaVisualizzare = new ObservableCollection<Articolo>(_elenco.Where(a =>
                (!_soloInOfferta || a.InOfferta)
                && (string.IsNullOrEmpty(TestoRicerca) || a.Descrizione.IndexOf(TestoRicerca, StringComparison.CurrentCultureIgnoreCase) >= 0)));
            IsEmptyList = ListaDaVisualizzare.Count == 0;
        }

        private void OnSale()
        {
            // OnSaleIsVisible is always the inverse of the toggle. The first tap shows only
            // articles on sale and sets it false; the second tap shows all of them again.
            _soloInOfferta = !_soloInOfferta;
            OnSaleIsVisible = !_soloInOfferta;
            Filtra();
        }

        private async void Refresh()
        {
            IsRefreshing = true;
            // IsRefreshing goes false only once the reload and its filtering are done.
            await CreateList();
            IsRefreshing = false;
        }

        private void SceltaEffettuata(Articolo articolo)
        {
            Analytics.TrackEvent("ListinoArticoli | Carrello | " + articolo.ID);
            CarrelloViewModel.Aggiungi(articolo);
            AggiornaCarrello();
        }

        private void AggiornaCarrello()
        {
            // The count is of cart lines as Righe holds them. It is read after Aggiungi, so a line
            // just added is included.
            NRigheCarrello = CarrelloViewModel.Righe.Count;
            IsVisibleNRighe = NRigheCarrello > 0;
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The badge is refreshed on every arrival, since the cart can change on other pages.
            // The list loads only while _elenco is null, so after a failed load (which leaves an
            // empty list) only Refresh reloads it.
            AggiornaCarrello();
            if (_elenco == null)
                await CreateList();
        }
    }
}
