/*
 * Lists the client's orders. Each arrival on the page and each pull-to-refresh run CreaLista,
 * which posts the client's ID to ElencoDocumenti and binds the answer straight to the shown list.
 * The _inLettura flag lets only one read run at a time. A tap passes the whole DocumentoPerElenco
 * to the detail page. AddCommand opens ListinoArticoli.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    /// The client's orders at the shop: the list (read again each time the page is shown), the lines
    /// of one order, and "+" for the shop.
    /// </summary>
    public class GestioneDocumentiViewModel : BindableBase, INavigatedAware
    {
        private readonly INavigationService _navigationService;
        private ObservableCollection<DocumentoPerElenco> _listaDaVisualizzare;
        /// <summary>
        /// _inLettura is true only while CreaLista is running.
        /// </summary>
        private bool _iswaiting, _listaVuota, _inLettura;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand AddCommand => new DelegateCommand(() => _navigationService.NavigateAsync("ListinoArticoli"));
        public DelegateCommand RefreshCommand => new DelegateCommand(async () => await CreaLista());

        private DelegateCommand<DocumentoPerElenco> _selItemCommand;
        /// <summary>
        /// Cached on first use so the list binding keeps one command instance.
        /// </summary>
        public DelegateCommand<DocumentoPerElenco> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<DocumentoPerElenco>(SceltaEffettuata));

        public ObservableCollection<DocumentoPerElenco> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        public bool ListaVuota { get => _listaVuota; set => SetProperty(ref _listaVuota, value); }

        public GestioneDocumentiViewModel(INavigationService navigationService)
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
        /// Runs on every arrival, including the return from an order's detail, so the list is read
        /// again each time.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await CreaLista();
        }

        private void SceltaEffettuata(DocumentoPerElenco documento)
        {
            Analytics.TrackEvent("GestioneDocumenti | SceltaEffettuata");
            // The object itself goes under "Documento", the key
            // DettaglioDocumentoViewModel.Initialize reads its ID and date from.
            _navigationService.NavigateAsync("DettaglioDocumento", new NavigationParameters { { "Documento", documento } });
        }

        /// <summary>
        /// The orders from the server's ElencoDocumenti; a failed call leaves an empty list.
        /// </summary>
        private async Task CreaLista()
        {
            // Setting IsWaiting pulls the RefreshView, which runs RefreshCommand: one read at a time.
            if (_inLettura)
                return;
            // Set before IsWaiting, so the RefreshCommand that IsWaiting triggers returns at the
            // guard.
            _inLettura = true;
            IsWaiting = true;
            Analytics.TrackEvent("GestioneDocumenti | CreaLista");
            try
            {
                // Retries network exceptions only, five more times, 2, 4, 8, 16 and 32 s apart.
                // The body of an error status is returned as it is.
                var risultato = await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (HttpClient client = new HttpClient())
                        {
                            var url = @"https://functions.example/api/ElencoDocumenti";
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                            var valori = new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } };
                            var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            var response = await client.PostAsync(url, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
                // JSON null becomes an empty list; a body that is not an array throws into the
                // catch.
                ListaDaVisualizzare = JsonConvert.DeserializeObject<ObservableCollection<DocumentoPerElenco>>(risultato) ?? new ObservableCollection<DocumentoPerElenco>();
            }
            catch (Exception)
            {
                Analytics.TrackEvent("GestioneDocumenti | CreaLista | KO");
                ListaDaVisualizzare = new ObservableCollection<DocumentoPerElenco>();
            }
            // Set after success or failure alike, so a failed read shows the empty state.
            ListaVuota = ListaDaVisualizzare.Count == 0;
            IsWaiting = false;
            // Released last, once the list and flags are final.
            _inLettura = false;
        }
    }
}
