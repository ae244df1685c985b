/*
 * Keeps the cart in static members, so every page that adds an article and every new cart view
 * model see the same lines while the app runs. Aggiungi fills Righe from outside. Each time the
 * cart page is navigated to, Aggiorna copies Righe into a fresh display list and recomputes the
 * total and the empty flag. Lines are removed one unit at a time, and ordering moves on only when
 * the cart has lines. Chiama is a shared helper that posts JSON to a server function, with
 * retries.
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
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The cart of the online shop: its lines and total; a tap on a line takes one off; the order
    /// goes on through the delivery recipient.
    /// </summary>
    public class CarrelloViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// The cart's lines, kept while the app runs.
        /// </summary>
        public static readonly List<RigaCarrello> Righe = new List<RigaCarrello>();

        /// <summary>
        /// How the goods are to be paid when chosen before ordering (ArticoloSuggerito); 0 when not.
        /// </summary>
        public static int Pagamento;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand OrdinaCommand => new DelegateCommand(Ordina);
        public DelegateCommand<RigaCarrello> SelectItemCommand => _selectItemCommand ?? (_selectItemCommand = new DelegateCommand<RigaCarrello>(SceltaEffettuata));
        private DelegateCommand<RigaCarrello> _selectItemCommand;

        private readonly INavigationService _navigationService;
        private ObservableCollection<RigaCarrello> _listaDaVisualizzare;
        private decimal _totale;
        private bool _listaVuota;

        public ObservableCollection<RigaCarrello> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public decimal Totale { get => _totale; set => SetProperty(ref _totale, value); }
        public bool ListaVuota { get => _listaVuota; set => SetProperty(ref _listaVuota, value); }

        public CarrelloViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// One more of the article: a new line, or the quantity of its line.
        /// </summary>
        public static void Aggiungi(Articolo articolo)
        {
            // Lines are matched by article ID, so adding the same article twice gives one line
            // with Quantita 2, at the price taken on the first add.
            var riga = Righe.FirstOrDefault(r => r.ID == articolo.ID);
            if (riga == null)
                Righe.Add(new RigaCarrello { ID = articolo.ID, Descrizione = articolo.Descrizione, Immagine = articolo.Immagine, Prezzo = articolo.InOfferta ? articolo.PrezzoVenditaInOfferta : articolo.PrezzoVendita, Quantita = 1 });
            else
                riga.Quantita++;
        }

        private void Aggiorna()
        {
            // A new collection is built each time because Righe raises no change notifications;
            // the view rebinds to the copy.
            ListaDaVisualizzare = new ObservableCollection<RigaCarrello>(Righe);
            // Sums price times quantity over the lines, e.g. 2 × 10 and 1 × 5 give 25.
            Totale = Righe.Sum(r => r.Importo);
            ListaVuota = Righe.Count == 0;
        }

        private void SceltaEffettuata(RigaCarrello riga)
        {
            Analytics.TrackEvent("Carrello | Togli");
            // Takes one unit off, and a line that reaches 0 leaves the cart, e.g. Quantita 1
            // becomes 0 and the line is removed.
            if (--riga.Quantita <= 0)
                Righe.Remove(riga);
            Aggiorna();
        }

        private async void Ordina()
        {
            // An empty cart does nothing; otherwise the recipient page opens with Conferma set to
            // true.
            if (Righe.Count > 0)
                await _navigationService.NavigateAsync("ProfiloDestinatario", new NavigationParameters { { "Conferma", true } });
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Calls a function of the shop's server with the values as JSON; "" when the call fails.
        /// </summary>
        internal static async Task<string> Chiama(string funzione, Dictionary<string, string> valori)
        {
            try
            {
                // Retries up to 5 times on web, HTTP-request and timeout errors, waiting 2^attempt
                // seconds between tries: 2, 4, 8, 16 and 32, about a minute in all. Any other
                // error, or the last failure, goes to the catch.
                return await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            var url = @"https://functions.salone.example/api/" + funzione;
                            // The key is fetched again on each attempt, for the function's full
                            // URL.
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                            var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            var response = await client.PostAsync(url, content);
                            // The body is returned whatever the status code.
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
            }
            catch (Exception)
            {
                Analytics.TrackEvent(funzione + " | KO");
                return "";
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Refreshing on every arrival shows lines added while another page was open.
            Aggiorna();
        }
    }
}
