/*
 * When Prism initializes the page, records an analytics event, raises IsWaiting, sends
 * App.ID_Cliente as "id_cliente" through LeggiInformazioniMancanti.Chiama, parses the JSON reply
 * and copies the points, the next reward's points and its description into bindable properties,
 * then lowers IsWaiting. A blank reply skips the parse and leaves those properties as they were,
 * which before any reply means 0, 0 and null. BackCommand pops the page through the navigation
 * service.
 */
using System.Collections.Generic;
using MelroNex.Helpers;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The rewards' first tab: the client's points and the next reward, from the server's
    /// SituazionePunti.
    /// </summary>
    public class SituazionePremiViewModel : BindableBase, IInitialize
    {
        /// <summary>
        /// The getter builds a new DelegateCommand on every read, so each binding that reads it
        /// gets its own instance.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private readonly INavigationService _navigationService;
        private int _nPunti, _nPuntiProssimo;
        private string _descrizioneProssimo;
        private bool _iswaiting;

        public int NPunti { get => _nPunti; set => SetProperty(ref _nPunti, value); }
        public int NPuntiProssimo { get => _nPuntiProssimo; set => SetProperty(ref _nPuntiProssimo, value); }
        public string DescrizioneProssimo { get => _descrizioneProssimo; set => SetProperty(ref _descrizioneProssimo, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public SituazionePremiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("SituazionePremi");
            IsWaiting = true;
            var risultato = await LeggiInformazioniMancanti.Chiama("https://functions.salone.example/api/SituazionePunti",
                new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } });
            var situazione = string.IsNullOrWhiteSpace(risultato) ? null : JsonConvert.DeserializeObject<JObject>(risultato);
            if (situazione != null)
            {
                // The int casts need NPunti and NPuntiProssimo present as numbers, while a missing
                // DescrizioneProssimo just gives null.
                NPunti = (int)situazione["NPunti"];
                NPuntiProssimo = (int)situazione["NPuntiProssimo"];
                DescrizioneProssimo = (string)situazione["DescrizioneProssimo"];
            }
            // Reached only when the call and the parsing finish without throwing.
            IsWaiting = false;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}
