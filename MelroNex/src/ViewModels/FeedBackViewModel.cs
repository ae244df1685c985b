/*
 * Sends a user's feedback text to a remote HTTP endpoint and reports the outcome with alerts. The
 * user picks a segment (suggestion, problem or question), which sets the label and the type sent
 * along. GoAction starts Invia, which calls ScriviDati; ScriviDati wraps ScriviDati2 in a retry
 * policy, and ScriviDati2 builds and posts the JSON body. Invia then checks the reply for "OK" to
 * decide between the success and failure alerts. IsWaiting is set to true while a request is
 * running and back to false when it ends or fails.
 */
using MelroNex.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using MelroNex.Resources;

namespace MelroNex.ViewModels
{
    public class FeedBackViewModel : BindableBase, IInitialize
    {
        #region Commands

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand ActionCommand => new DelegateCommand(GoAction);
        public DelegateCommand SegmentChangedCommand => new DelegateCommand(SegmentChanged);

        #endregion Commands

        #region Services

        private INavigationService _navigationService;

        #endregion Services

        #region Campi

        private string _testo;
        private string _descrizioneEtichetta;
        private int _selectedSegment;
        /// <summary>
        /// Set by SegmentChanged and used both in the alert titles and as the first field of the
        /// "suggerimento" value.
        /// </summary>
        private string _tipo;
        /// <summary>
        /// Filled only from the "mittente" navigation parameter in Initialize; if that parameter is
        /// absent it stays null and is still sent as "tipo".
        /// </summary>
        private string _mittente;
        private bool _iswaiting;

        #endregion Campi

        #region Properties

        public string TestoFeedBack { get => testoFeedBack; set => SetProperty(ref testoFeedBack, value); }

        public int SelectedSegment { get => _selectedSegment; set => SetProperty(ref _selectedSegment, value); }
        public string DescrizioneEtichetta { get => _descrizioneEtichetta; set => SetProperty(ref _descrizioneEtichetta, value); }
        public string Testo { get => _testo; set => SetProperty(ref _testo, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        #endregion Properties

        private string testoFeedBack;

        public FeedBackViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Segment 0, the suggestion: SegmentChanged sets _tipo and the label that go with it.
            SelectedSegment = 0;
            Testo = "";
            DescrizioneEtichetta = "";
            // The prompt ends with the barber name read from Settings at construction time, so a
            // later change of that setting is not shown.
            TestoFeedBack = AppResources.TestoFeedBack + Settings.NomeBarbiere;
            // Setting SelectedSegment does not run SegmentChanged, so it is called directly to
            // fill the label and _tipo for segment 0.
            SegmentChanged();
        }

        #region Methods

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        public void GoAction()
        {
            Analytics.TrackEvent("Feedback | GoAction");
            try
            {
                // An empty or null text sends nothing. Any exception that reaches this point from
                // the send is ignored.
                if (!string.IsNullOrEmpty(Testo))
                {
                    Invia().Await();
                }
            }
            catch (Exception)
            {
            }
        }

        private async Task Invia()
        {
            if (Testo.Length > 0)
            {
                Analytics.TrackEvent("Feedback | Invia");

                var risposta = await ScriviDati();

                // A failed send returns "", which takes the else branch. The user then sees the
                // InvioNonRiuscito alert first and the AlertInvioTestoFallito alert after it.
                if (risposta.Contains("OK"))
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.AlertTestoInviato, AppResources.AlertOK);
                    GoBack();
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.AlertInvioTestoFallito, AppResources.AlertOK);
                }
            }
        }

        private async Task<string> ScriviDati()
        {
            Analytics.TrackEvent("Feedback | ScriviDati");

            // There is one first try and up to five retries for network, HTTP and timeout
            // exceptions. The waits are 2, 4, 8, 16 and 32 seconds, so about 62 seconds of waiting
            // can pass before the final failure.
            var esito = await Policy.Handle<WebException>()
            .Or<HttpRequestException>()
            .Or<TimeoutException>()
            .WaitAndRetryAsync(
            5, // Retry 5 times
            retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))) // Wait 2^retryAttempt seconds before retrying
            .ExecuteAndCaptureAsync(async () =>
            {
                return await ScriviDati2();
            });

            // FinalException is set only when every attempt threw a handled exception. In that
            // case ScriviDati2 never reached its own reset, which is why IsWaiting is cleared
            // here.
            if (esito.FinalException != null)
            {
                // The last retry failed too.
                IsWaiting = false;
                Analytics.TrackEvent("Feedback | Invia | KO");
                await App.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.InvioNonRiuscito, AppResources.AlertOK);
                return "";
            }

            return esito.Result;
        }

        /// <summary>
        /// A network error or a timeout is left to the retry policy in ScriviDati; any other
        /// exception is turned here into an alert and an empty result.
        /// </summary>
        private async Task<string> ScriviDati2()
        {
            Analytics.TrackEvent("Feedback | ScriviDati2");

            IsWaiting = true;

            string Risultato = "";

            Exception ex = null;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    var url = @"https://feedback-functions.example/api/InviaSuggerimento";

                    // The function key is fetched again on every attempt, because each retry runs
                    // this whole method from the start.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));

                    var valori = new Dictionary<string, string>();

                    // The value has the form type|text|ver Version (Build)|platform, with each
                    // part separated by a pipe.
                    valori.Add("suggerimento", _tipo + "|" + Testo + "|ver " + Xamarin.Essentials.AppInfo.VersionString + " (" + Xamarin.Essentials.AppInfo.BuildString + ")" + "|" + Xamarin.Forms.Device.RuntimePlatform);
                    valori.Add("tipo", _mittente);
                    valori.Add("nomeapp", "Demo Salon");
                    valori.Add("id_cliente", App.ID_Cliente.ToString());
                    valori.Add("id_clienteneutro", App.ID_ClienteNeutro.ToString());
                    valori.Add("id_barbiere", App.ID_Barbiere.ToString());

                    // The dictionary is serialized as a flat JSON object of string values. A null
                    // _mittente becomes a JSON null.
                    var content = new StringContent(JsonConvert.SerializeObject(valori), Encoding.UTF8, "application/json");
                    // string.Format with no arguments returns the URL unchanged.
                    var response = await client.PostAsync(string.Format(url), content);

                    // The body is read whatever the HTTP status is. Invia only looks for "OK"
                    // inside it.
                    Risultato = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception error) when (!(error is WebException || error is HttpRequestException || error is TimeoutException))
            {
                ex = error;
            }

            IsWaiting = false;

            if (ex != null)
            {
                Analytics.TrackEvent("Feedback | Invia | KO");
                await App.Current.MainPage.DisplayAlert(AppResources.Invio + _tipo, AppResources.InvioNonRiuscito, AppResources.AlertOK);
                return "";
            }

            return Risultato;
        }

        public void SegmentChanged()
        {
            Analytics.TrackEvent("Feedback | SegmentChanged");

            // The segment's index; anything but 0, 1 or 2 leaves the label and _tipo as they were.
            switch (SelectedSegment)
            {
                case 0:
                    DescrizioneEtichetta = AppResources.ScriviIlTuoSuggerimento;
                    _tipo = "Suggerimento";
                    break;

                case 1:
                    DescrizioneEtichetta = AppResources.SegnalaciUnProblema;
                    _tipo = "Problema";
                    break;

                case 2:
                    DescrizioneEtichetta = AppResources.InviaciUnaDomanda;
                    _tipo = "Domanda";
                    break;

                default:
                    break;
            }
        }

        #endregion Methods

        #region Navigation

        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        #endregion Navigation

        #region Navigations events

        public void Initialize(INavigationParameters parameters)
        {
            // The parameter is optional; without it, _mittente keeps its earlier value.
            if (parameters.ContainsKey("mittente"))
                _mittente = (string)parameters["mittente"];

            IsWaiting = false;
        }

        #endregion Navigations events
    }
}
