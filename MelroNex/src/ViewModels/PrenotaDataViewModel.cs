/*
 * Shows the days the shop is open from today and, on a tap, moves the booking to its next step.
 * InitializeAsync copies every incoming parameter into _ricevuti, highlights the current step and
 * loads the days through ElencoGiorniDisponibiliPerBarbiere. SceltaEffettuata and GoBack both
 * rebuild their outgoing parameters from _ricevuti. Each moves the shared step index
 * App.NStepPrenotazione, forward or back, before navigating, so the next page finds its own step
 * at that index.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The booking's day step (QU): the days the shop works from today; a tap goes on to the next
    /// step of the shop's order with the day (Data) and every parameter this page received.
    /// </summary>
    public class PrenotaDataViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Every parameter received, kept so that forward and back navigation both pass them on
        /// unchanged.
        /// </summary>
        private NavigationParameters _ricevuti = new NavigationParameters();
        private ObservableCollection<Postazione> _listaDaVisualizzare;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        private bool _isWaiting;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand<Postazione> SelectItemCommand => new DelegateCommand<Postazione>(SceltaEffettuata);

        public ObservableCollection<Postazione> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public ObservableCollection<Step> ListaStepsDaVisualizzare { get => _listaStepsDaVisualizzare; set => SetProperty(ref _listaStepsDaVisualizzare, value); }
        public bool IsWaiting { get => _isWaiting; set => SetProperty(ref _isWaiting, value); }

        public PrenotaDataViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            Analytics.TrackEvent("PrenotaData");
            IsWaiting = true;
            foreach (var p in parameters)
                _ricevuti.Add(p.Key, p.Value);

            ListaStepsDaVisualizzare = parameters.ContainsKey("step") ? (ObservableCollection<Step>)parameters["step"] : new ObservableCollection<Step>();
            // The step is styled only when the shared index falls inside the list, so a missing or
            // short step list is left alone.
            if (App.NStepPrenotazione < ListaStepsDaVisualizzare.Count)
            {
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            }

            // Cast to ObservableCollection, the type in which PrenotaViewModel sends it; when the
            // key is missing, no service counts as weekly.
            var prestazioni = parameters.ContainsKey("Prestazioni") ? (ObservableCollection<Prestazione>)parameters["Prestazioni"] : new ObservableCollection<Prestazione>();
            // The days offered depend on whether any chosen service is weekly (Settimanale).
            ListaDaVisualizzare = await LeggiInformazioniMancanti.ElencoGiorniDisponibiliPerBarbiere(prestazioni.Any(p => p.Settimanale));
            IsWaiting = false;
        }

        private async void SceltaEffettuata(Postazione giorno)
        {
            if (giorno == null)
                return;
            Analytics.TrackEvent("PrenotaData | SceltaEffettuata");
            IsWaiting = true;
            // The step shows the day as day/month; for example, 5 March gives "05/03".
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = giorno.Giorno.ToString("dd/MM");
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
            // Records which step holds the date before the index moves on to the next page's step.
            App.iStepPrenotazioneData = App.NStepPrenotazione;
            App.NStepPrenotazione++;

            var param = new NavigationParameters();
            // Drops any earlier Data so that only the day just tapped goes on.
            foreach (var p in _ricevuti.Where(p => p.Key != "Data"))
                param.Add(p.Key, p.Value);
            param.Add("Data", giorno.Giorno);

            // In the COQUCHOR order the station follows the day; the photo flag received earlier
            // decides which station page opens.
            if (App.OrdinePrenotazione == "COQUCHOR")
            {
                bool conFoto = _ricevuti.ContainsKey("SceltaPostazioneConFoto") && (bool)_ricevuti["SceltaPostazioneConFoto"];
                // An existing SceltaPostazione value is kept.
                if (!param.ContainsKey("SceltaPostazione"))
                    param.Add("SceltaPostazione", true);
                await _navigationService.NavigateAsync(conFoto ? "PrenotaSceltaPostazioneConFoto" : "PrenotaSceltaPostazione", param);
            }
            else
                await _navigationService.NavigateAsync("PrenotaOra", param);
            IsWaiting = false;
        }

        /// <summary>
        /// Back one step: to the station in the usual order, else to the services.
        /// </summary>
        public async void GoBack()
        {
            // Undoes this page's step styling and moves the shared index back before leaving.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione--;

            var param = new NavigationParameters();
            foreach (var p in _ricevuti.Where(p => p.Key != "Data"))
                param.Add(p.Key, p.Value);
            if (App.OrdinePrenotazione == "" || App.OrdinePrenotazione == "COCHQUOR")
            {
                if (!param.ContainsKey("SceltaPostazione"))
                    param.Add("SceltaPostazione", true);
                await _navigationService.NavigateAsync("PrenotaSceltaPostazione", param);
            }
            else
                await _navigationService.NavigateAsync("Prenota", param);
        }
    }
}
