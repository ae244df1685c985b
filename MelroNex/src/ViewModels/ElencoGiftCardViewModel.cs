/*
 * Lists the client's gift cards. Each time the page is navigated to, CreaLista posts the client's
 * ID to ElencoGiftCard, keeps the full answer in _listaCompleta and lets Filtra build the shown
 * list with the current search text. Pull-to-refresh runs the same read with IsRefreshing raised
 * around it. A tap opens the card's bookings, passing its ID. Reads are not serialised, so the
 * last one to finish leaves its list.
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
    /// The client's gift cards at the shop, each with its amount and the amount used; a tap on a
    /// card opens the bookings paid with it.
    /// </summary>
    public class ElencoGiftCardViewModel : BindableBase, INavigatedAware
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Starts empty so Filtra works before the first read completes.
        /// </summary>
        private ObservableCollection<GiftCard> _listaCompleta = new ObservableCollection<GiftCard>();
        private ObservableCollection<GiftCard> _listaDaVisualizzare;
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
        /// Cached on first use so the binding keeps one instance; the string argument is ignored in
        /// favour of TestoRicerca.
        /// </summary>
        public DelegateCommand<string> FiltroCommand => _filtroCommand ?? (_filtroCommand = new DelegateCommand<string>(Filtra));

        private DelegateCommand<GiftCard> _selGiftCardCommand;
        public DelegateCommand<GiftCard> SelezionaGiftCardCommand => _selGiftCardCommand ?? (_selGiftCardCommand = new DelegateCommand<GiftCard>(SceltaEffettuata));

        public ObservableCollection<GiftCard> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public string TestoRicerca { get => _testoRicerca; set => SetProperty(ref _testoRicerca, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public bool ListaIsEmpty { get => _listaIsEmpty; set => SetProperty(ref _listaIsEmpty, value); }
        public bool LockIsVisible { get => _lockIsVisible; set => SetProperty(ref _lockIsVisible, value); }
        /// <summary>
        /// Localized text shown when the list is empty.
        /// </summary>
        public string TestoListaVuota => AppResources.NessunaGiftCard;
        public bool IsPersonalizzata => App.ID_BarbiereAppPersonalizzata > 0;

        public ElencoGiftCardViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs on every arrival, including coming back from a card's bookings, so the amounts used
        /// are read again each time.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await CreaLista();
        }

        private void SceltaEffettuata(GiftCard giftCard)
        {
            Analytics.TrackEvent("ElencoGiftCard | SceltaEffettuata");
            // Only the card's ID goes on, under "id".
            _navigationService.NavigateAsync("ListaPrenotazioniAssociateGiftCard", new NavigationParameters { { "id", giftCard.ID } });
        }

        private async void Refresh()
        {
            // The spinner flag brackets the whole read, including any retry waits.
            IsRefreshing = true;
            await CreaLista();
            IsRefreshing = false;
        }

        /// <summary>
        /// The cards whose description holds TestoRicerca, ignoring case; all of them without one.
        /// </summary>
        private void Filtra(string paramData)
        {
            // The search ignores case: "NATALE" keeps a card described "Buono natale". A null
            // description is read as "", which only an empty search would match, and an empty
            // search skips filtering altogether.
            ListaDaVisualizzare = new ObservableCollection<GiftCard>(string.IsNullOrEmpty(TestoRicerca) ? _listaCompleta
                : _listaCompleta.Where(item => (item.Descrizione ?? "").ToLower().Contains(TestoRicerca.ToLower())));
            // Also true when cards exist but none match the search.
            ListaIsEmpty = ListaDaVisualizzare.Count == 0;
        }

        /// <summary>
        /// The cards from the server's ElencoGiftCard; a failed call leaves an empty list.
        /// </summary>
        private async Task CreaLista()
        {
            Analytics.TrackEvent("ElencoGiftCard | CreaLista");
            IsWaiting = true;
            try
            {
                // Retries only network exceptions, five more times with 2, 4, 8, 16 and 32 s
                // waits. A 4xx or 5xx body is returned without an exception.
                var risultato = await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            var url = @"https://functions.example/api/ElencoGiftCard";
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                            var valori = new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } };
                            var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            var response = await client.PostAsync(url, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
                // JSON null becomes an empty list; non-array text throws into the catch, which
                // also leaves an empty list.
                _listaCompleta = JsonConvert.DeserializeObject<ObservableCollection<GiftCard>>(risultato) ?? new ObservableCollection<GiftCard>();
            }
            catch (Exception)
            {
                Analytics.TrackEvent("ElencoGiftCard | CreaLista | KO");
                _listaCompleta = new ObservableCollection<GiftCard>();
            }
            // Keeps any search already typed when the list is reloaded.
            Filtra(TestoRicerca);
            IsWaiting = false;
        }
    }
}
