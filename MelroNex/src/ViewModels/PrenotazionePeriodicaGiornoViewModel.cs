/*
 * Lets the client set a recurring booking's frequency, from every week to every four weeks, and
 * its weekday. It then opens DateRange with both choices and with the booking data carried so far.
 * The constructor builds four frequencies and seven weekdays and preselects weekly, so a frequency
 * is in place before any day is tapped. Initialize stores the incoming step list, services,
 * client, station and station list, and SceltaGiorno forwards them. Going forward the shared step
 * index App.NStepPrenotazione stays unchanged, and GoBack moves it back.
 */
using System.Collections.ObjectModel;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The recurring booking's first choice: how often (every 1 to 4 weeks) and on which weekday. The
    /// weekday goes on, with the other choices, to the date range (DateRange).
    /// </summary>
    public class PrenotazionePeriodicaGiornoViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;
        private bool _iswaiting;
        private int _ID_ClienteCheStaPrenotando;
        private string _Nome_ClienteCheStaPrenotando;
        private Postazione _postazione;
        private ObservableCollection<Postazione> _elencoPP;
        /// <summary>
        /// Services chosen earlier; the list starts empty so SceltaGiorno has a collection to send
        /// even without Prestazioni.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        private Frequenza _frequenza;

        private DelegateCommand<Frequenza> _frequenzaCommand;
        private DelegateCommand<Giorno> _selItemCommand;
        /// <summary>
        /// Each command is created on first read and reused on later reads.
        /// </summary>
        public DelegateCommand<Frequenza> FrequenzaCommand => _frequenzaCommand ?? (_frequenzaCommand = new DelegateCommand<Frequenza>(SceltaFrequenza));
        public DelegateCommand<Giorno> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Giorno>(SceltaGiorno));
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set => SetProperty(ref _listaStepsDaVisualizzare, value);
        }

        public ObservableCollection<Frequenza> ListaFrequenze { get; }

        public ObservableCollection<Giorno> ListaGiorniDaVisualizzare { get; }

        public PrenotazionePeriodicaGiornoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ListaFrequenze = new ObservableCollection<Frequenza>();
            // Values 1 to 4 are weeks; 1 uses the OgniSettimana text, and the others format
            // OgniNSettimane with their number, for example 3.
            for (int settimane = 1; settimane <= 4; settimane++)
                ListaFrequenze.Add(new Frequenza { Valore = settimane, descrizione = settimane == 1 ? AppResources.OgniSettimana : string.Format(AppResources.OgniNSettimane, settimane) });
            // Codice, not Descrizione, goes to DateRange as Giorno, so the value sent is the same
            // whatever the resource language.
            ListaGiorniDaVisualizzare = new ObservableCollection<Giorno>
            {
                new Giorno { Codice = "LUN", Descrizione = AppResources.Lunedi },
                new Giorno { Codice = "MAR", Descrizione = AppResources.Martedi },
                new Giorno { Codice = "MER", Descrizione = AppResources.Mercoledi },
                new Giorno { Codice = "GIO", Descrizione = AppResources.Giovedi },
                new Giorno { Codice = "VEN", Descrizione = AppResources.Venerdi },
                new Giorno { Codice = "SAB", Descrizione = AppResources.Sabato },
                new Giorno { Codice = "DOM", Descrizione = AppResources.Domenica },
            };
            // Preselecting the first entry sets _frequenza to weekly before SceltaGiorno can read
            // it.
            SceltaFrequenza(ListaFrequenze[0]);
        }

        /// <summary>
        /// The chosen frequency shows its dot and its text in the theme's colour, the others none.
        /// </summary>
        public void SceltaFrequenza(Frequenza frequenza)
        {
            _frequenza = frequenza;
            foreach (Frequenza f in ListaFrequenze)
            {
                // The chosen entry gets the theme colour for both dot and text; the others get a
                // transparent dot and white text.
                f.ColoreSfera = f == frequenza ? (Color)Application.Current.Resources["PrimaryColor"] : Color.Transparent;
                f.ColorePeriodo = f == frequenza ? (Color)Application.Current.Resources["PrimaryColor"] : Color.White;
            }
        }

        public async void SceltaGiorno(Giorno giorno)
        {
            Analytics.TrackEvent("PrenotazionePeriodicaGiorno | SceltaGiorno");

            // The weekday and the date range share the "when" step: the index moves on after the range.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = giorno.Descrizione;

            NavigationParameters parameters = new NavigationParameters();
            // The parameters mirror what this page received, so DateRange can carry the booking
            // on.
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("elencoPP", _elencoPP);
            if (_postazione != null)
                parameters.Add("Postazione", _postazione);
            parameters.Add("Giorno", giorno.Codice);
            // The frequency is sent as its number of weeks, from 1 to 4.
            parameters.Add("Frequenza", _frequenza.Valore);
            await _navigationService.NavigateAsync("DateRange", parameters);
        }

        public void GoBack()
        {
            // Clears this step, moves the shared index back, then returns to the previous page.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            App.NStepPrenotazione--;
            _navigationService.GoBackAsync();
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Callers must pass step, because the list is indexed right after this.
            if (parameters.ContainsKey("step"))
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
            // The current step is coloured but left at half opacity.
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 0.5f;
            if (parameters.ContainsKey("Prestazioni"))
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            // Station and station list are only stored when present, and SceltaGiorno forwards the
            // station only when it is set.
            if (parameters.ContainsKey("Postazione"))
                _postazione = (Postazione)parameters["Postazione"];
            if (parameters.ContainsKey("elencoPP"))
                _elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
        }
    }
}
