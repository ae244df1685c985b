/*
 * Shows the lines of one order. Initialize takes the order's ID and date from the navigation
 * parameter, then CreaLista posts that ID with the client's ID as JSON and binds the returned
 * lines. The _inLettura flag stops a second CreaLista from starting while one is running.
 * IsWaiting and ListaVuota tell the page whether to show the spinner or the empty state.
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
    /// The lines of one order (the parameter "Documento", a DocumentoPerElenco), its date as the title.
    /// </summary>
    public class DettaglioDocumentoViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;
        private ObservableCollection<RigaDocumento> _listaDaVisualizzare;
        private DateTime _data;
        private bool _iswaiting, _listaVuota, _inLettura;
        /// <summary>
        /// Stays 0 when no "Documento" parameter came, and CreaLista then sends that 0.
        /// </summary>
        private int _id;

        /// <summary>
        /// Both commands are built anew each time the property is read; the bound control keeps the
        /// instance it got first.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(async () => await CreaLista());

        public ObservableCollection<RigaDocumento> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public DateTime Data { get => _data; set => SetProperty(ref _data, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        public bool ListaVuota { get => _listaVuota; set => SetProperty(ref _listaVuota, value); }

        public DettaglioDocumentoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public async void Initialize(INavigationParameters parameters)
        {
            var documento = parameters.GetValue<DocumentoPerElenco>("Documento");
            // Without the parameter, Data keeps default(DateTime) and the read below still runs.
            if (documento != null)
            {
                _id = documento.ID;
                Data = documento.Data;
            }
            // Initialize is async void, so it hands control back to Prism at this await and the
            // page can appear before the lines arrive.
            await CreaLista();
        }

        /// <summary>
        /// The lines from the server's DettaglioDocumento; a failed call leaves an empty list.
        /// </summary>
        private async Task CreaLista()
        {
            // Setting IsWaiting pulls the RefreshView, which runs RefreshCommand: one read at a time.
            if (_inLettura)
                return;
            _inLettura = true;
            IsWaiting = true;
            Analytics.TrackEvent("DettaglioDocumento | CreaLista");
            try
            {
                // Polly retries only the three network exception types, up to five times after the
                // first try, waiting 2^n seconds: 2, 4, 8, 16 and 32 s. A dead link can therefore
                // hold IsWaiting for about a minute before the catch. Any other exception goes
                // straight to the catch.
                var risultato = await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        // A new HttpClient for each attempt, disposed when the attempt ends; the
                        // key header is fetched again on every attempt.
                        using (HttpClient client = new HttpClient())
                        {
                            var url = @"https://functions.example/api/DettaglioDocumento";
                            client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                            var valori = new Dictionary<string, string>
                            {
                                { "id", _id.ToString() },
                                { "id_cliente", App.ID_Cliente.ToString() },
                            };
                            var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                            // PostAsync does not throw on an error status, so the body of a 4xx or
                            // 5xx reply is returned as it is and goes to the deserializer.
                            var response = await client.PostAsync(url, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
                // A body of "null" deserializes to null, which becomes an empty list; a body that
                // is not a JSON array throws and lands in the catch.
                ListaDaVisualizzare = JsonConvert.DeserializeObject<ObservableCollection<RigaDocumento>>(risultato) ?? new ObservableCollection<RigaDocumento>();
            }
            catch (Exception)
            {
                Analytics.TrackEvent("DettaglioDocumento | CreaLista | KO");
                ListaDaVisualizzare = new ObservableCollection<RigaDocumento>();
            }
            // Set after either path, so a failed read shows the empty state rather than the
            // previous list.
            ListaVuota = ListaDaVisualizzare.Count == 0;
            IsWaiting = false;
            // Released last, after the page state is final, so a new read can start only now.
            _inLettura = false;
        }
    }
}
