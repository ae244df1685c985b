/*
 * Reads a QR code from the camera scanner and, when its text is a GUID, sends it with
 * App.ID_ClienteNeutro to a web function. OnBarcodeScanned turns analysis off and uses
 * _isProcessing to keep scans from overlapping. RegistraConQRCode parses the pipe-separated reply,
 * saves the ids, barber name and address, and opens MainPage. ChiediAssociazioneClienteConQRCode
 * wraps the HTTP call made by ChiediAssociazioneClienteConQRCode2 in a Polly retry policy, while
 * IsWaiting shows that the call is in progress. Any path that does not navigate turns analysis
 * back on so the next code can be read.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Text;
using Prism.Commands;
using ZXing;
using System.Threading.Tasks;
using Prism.Services;
using Polly;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net;
using MelroNex.Helpers;

namespace MelroNex.ViewModels
{
    public class ScannerPageViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogue;
        private readonly IDeviceService _deviceService;
        
        /// <summary>
        /// Run when a code is read. It takes the text from Result, so Result must be set before it
        /// runs.
        /// </summary>
        public DelegateCommand OnBarcodeScannedCommand { get; set; }

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            set => SetProperty(ref _isAnalyzing, value);
        }

        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value);
        }

        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set => SetProperty(ref _isScanning, value);
        }
        private bool _isScanning;


        public Result Result
        {
            get => _result;
            set => SetProperty(ref _result, value);
        }
        private Result _result;

        private bool _isAnalyzing = true;
        private bool _isWaiting = true;


        public ScannerPageViewModel(INavigationService navigationService
            , IPageDialogService pageDialogService
            , IDeviceService deviceService)
            : base(navigationService)
        {
            Title = Resources.AppResources.Scan;
            _navigationService = navigationService;
            _pageDialogue = pageDialogService;
            _deviceService = deviceService;

            OnBarcodeScannedCommand = new DelegateCommand(OnBarcodeScanned);

            // The backing fields are set directly, and only IsScanning and IsAnalyzing are
            // announced. IsWaiting changes to false without notification, and a binding made
            // afterwards still reads false.
            _isScanning = true;
            _isAnalyzing = true;
            _isWaiting = false;

            RaisePropertyChanged("IsScanning");
            RaisePropertyChanged("IsAnalyzing");
        }

        /// <summary>
        /// Returns to the barber choice with refresh=true and no animation. On iOS the page name is
        /// relative and is pushed on the current stack. Elsewhere the leading slash makes Prism
        /// navigate absolutely, which replaces the stack.
        /// </summary>
        public void GoBack()
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("refresh", true);
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                _navigationService.NavigateAsync("SceltaBarbiere", parameters, null, false);
            }
            else
            {
                _navigationService.NavigateAsync("/SceltaBarbiere", parameters, null, false);
            }
        }

        private void OnBarcodeScanned()
        {
            // _isProcessing blocks new scans while one is being handled. It is reset when the text
            // is not a GUID, and after a call that ends without navigation.
            if (!_isProcessing)
            {
                _deviceService.BeginInvokeOnMainThread(async () =>
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScannerPage | OnBarcodeScanned");
                    // Set inside the main-thread callback. Analysis is turned off and announced at
                    // once, so the bound view is told to stop while this result is handled.
                    _isProcessing = true;
                    _isAnalyzing = false;
                    RaisePropertyChanged("IsAnalyzing");
                    string testoQrCode = Result.Text;
                    // Only text that Guid.TryParse accepts is sent on. Anything else resets the
                    // flags, and scanning continues.
                    bool IsCodiceBarbiere = Guid.TryParse(testoQrCode, out Guid result);
                    if (IsCodiceBarbiere == true)
                    {
                        await RegistraConQRCode(testoQrCode);
                    }
                    else
                    {
                        _isProcessing = false;
                        _isAnalyzing = true;
                        _isWaiting = false;
                        RaisePropertyChanged("IsAnalyzing");
                    }
                });
            }
        }


        private bool _isProcessing;

        /// <summary>
        /// Sends the GUID and acts on the reply. An empty GUID skips straight to re-enabling
        /// analysis, and an empty reply shows the AssociaClienteMsg alert. A reply without "OK" is
        /// shown as the alert text and leads back to the barber choice, while an "OK" reply with
        /// missing data falls through to the reset at the end.
        /// </summary>
        public async Task RegistraConQRCode(string _codiceBarbiere)
        {
            if (_codiceBarbiere != "")
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScannerPage | RegistraConQRCode");
                string risultato = await ChiediAssociazioneClienteConQRCode(_codiceBarbiere);
                if (risultato != "")
                {
                    if (risultato.Contains("OK"))
                    {

                        // Fields after the first are read in order, each only if present.
                        // "OK|12|Alfa|34|Beta" gives barber id 12, name "Alfa", client id 34 and
                        // address "Beta". A missing field keeps 0 or "", and a field that is not a
                        // number leaves its id at 0.
                        var valori = risultato.Split('|');
                        int pos = 1;
                        int _id_Barbiere = 0;
                        string _nomeBarbiere = "";
                        string _indirizzoBarbiere = "";
                        int _id_Cliente = 0;
                        if (valori.Length > pos)
                        {
                            Int32.TryParse(valori[pos], out _id_Barbiere);
                            pos++;
                        }
                        if (valori.Length > pos)
                        {
                            _nomeBarbiere = valori[pos];
                            pos++;
                        }
                        if (valori.Length > pos)
                        {
                            Int32.TryParse(valori[pos], out _id_Cliente);
                            pos++;
                        }
                        if (valori.Length > pos)
                        {
                            _indirizzoBarbiere = valori[pos];
                            pos++;
                        }

                        // Links are saved only when both ids are positive and the name is not
                        // empty. Otherwise the page stays on screen and scans again.
                        if (_id_Barbiere > 0 && _nomeBarbiere != "" && _id_Cliente > 0)
                        {
                            // Stored locally before navigating. The absolute "/MainPage" URI
                            // replaces the navigation stack, so the scanner is not left behind.
                            await ScriviLeggiDatiLocali.ScriviID_Cliente(_id_Cliente);
                            await ScriviLeggiDatiLocali.ScriviID_Barbiere(_id_Barbiere);
                            await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(_codiceBarbiere);
                            Settings.NomeBarbiere = _nomeBarbiere;
                            App.BarbiereIndirizzo = _indirizzoBarbiere;
                            // The analytics user id is "C" followed by the client id, for example
                            // "C34".
                            Microsoft.AppCenter.AppCenter.SetUserId("C" + _id_Cliente.ToString());
                            await _navigationService.NavigateAsync("/MainPage");
                            return;
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert(Resources.AppResources.AlertQrCode, risultato, Resources.AppResources.AlertOK);
                        NavigationParameters parameters = new NavigationParameters();
                        parameters.Add("refresh", true);
                        await _navigationService.NavigateAsync("/SceltaBarbiere", parameters);
                        return;
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(Resources.AppResources.AlertQrCode, Resources.AppResources.AssociaClienteMsg, Resources.AppResources.AlertOK);
                }
            }
            // Reached after an empty code, an empty reply or an incomplete "OK" reply. Analysis
            // resumes so another code can be scanned.
            _isProcessing = false;
            _isAnalyzing = true;
            RaisePropertyChanged("IsAnalyzing");
        }

        private async Task<string> ChiediAssociazioneClienteConQRCode(string _codiceBarbiere)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScannerPage | RegistraConQRCode | ChiediAssociazioneClienteConQRCode");
            string risultato = "";
            // Retries 5 times after the first try, waiting 2^n seconds (2, 4, 8, 16, 32), for up
            // to 62 seconds in all, on the network errors that ChiediAssociazioneClienteConQRCode2
            // lets through; after the last one the result stays "".
            var esito = await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>().WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))).ExecuteAndCaptureAsync(async () =>
                    {
                        risultato = await ChiediAssociazioneClienteConQRCode2(_codiceBarbiere);
                    });
            // When every attempt threw, ChiediAssociazioneClienteConQRCode2 never reached its own
            // IsWaiting = false, so IsWaiting is cleared here.
            if (esito.FinalException != null)
            {
                IsWaiting = false;
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScannerPage | RegistraConQRCode | KO");
            }
            return risultato;
        }

        private async Task<string> ChiediAssociazioneClienteConQRCode2(string _codiceBarbiere)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScannerPage | RegistraConQRCode | ChiediAssociazioneClienteConQRCode2");
            // Raised for each attempt, and cleared at the end only when the method returns
            // normally.
            IsWaiting = true;
            Exception error = null;
            string risultato = "";
            // A WebException, HttpRequestException or TimeoutException is not caught here. It
            // reaches the Polly policy and causes a retry, while any other error ends the attempt.
            try
            {
                using (var client = new HttpClient())
                {
                    string url = "https://functions-b.example/api/AssociaClienteConQRCode";
                    // The function key is fetched on every call for this URL through
                    // LeggiInformazioniMancanti.RecuperaKey.
                    client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));
                    // Body example: {"id_clienteneutro":"7","guidbarbiere":"<scanned GUID>"}, with
                    // the id sent as a string.
                    var newPost = new Dictionary<string, string>
                        {
                            { "id_clienteneutro",App.ID_ClienteNeutro.ToString()},
                            { "guidbarbiere",_codiceBarbiere}
                        };
                    var stringContent = new StringContent(JsonConvert.SerializeObject(newPost), System.Text.Encoding.UTF8, "application/json");
                    var responsem = await client.PostAsync(string.Format(url), stringContent);
                    // The body is read whatever the status code. An error text can therefore reach
                    // RegistraConQRCode and be shown in its alert when it lacks "OK".
                    risultato = await responsem.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex) when (!(ex is WebException || ex is HttpRequestException || ex is TimeoutException))
            {
                error = ex;
            }
            IsWaiting = false;
            // A failure returns "", for which RegistraConQRCode shows a message.
            if (error != null)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("ScannerPage | RegistraConQRCode | KO");
                return "";
            }
            else
            {
                return risultato;
            }
        }
    }
}
