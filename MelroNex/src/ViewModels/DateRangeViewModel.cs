/*
 * Carries the recurring booking's state from the previous step to the time page. Initialize copies
 * whichever values arrived, and DoAction sends them all on with the chosen range. The step list is
 * the same object every booking page holds, so writing a step's text and opacity here updates the
 * step bar everywhere. App.NStepPrenotazione is a shared counter that points at the step this page
 * fills. DoAction advances that counter, while GoBack only clears the step's text and leaves the
 * counter where it is.
 */
using System;
using System.Collections.ObjectModel;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The recurring booking's date range: the first and the last day on the calendar, from today to
    /// MaxData. The range goes on, with the weekday and the frequency, to the time.
    /// </summary>
    public class DateRangeViewModel : BindableBase, IInitialize
    {
        private INavigationService _navigationService;
        private bool _iswaiting;
        /// <summary>
        /// The calendar allows days from today up to one year ahead, unless a MaxData parameter
        /// replaces the end.
        /// </summary>
        private DateTime _minData = DateTime.Today;
        private DateTime _maxData = DateTime.Today.AddYears(1);
        private SelectionRange _selectedRange;
        private int _ID_ClienteCheStaPrenotando;
        private string _Nome_ClienteCheStaPrenotando;
        private string _giorno;
        private int _frequenza;
        private Postazione _postazione;
        private ObservableCollection<Postazione> _elencoPP;
        /// <summary>
        /// Starts empty, so a missing "Prestazioni" parameter still passes on an empty list.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private ObservableCollection<Step> ListaStepsDaVisualizzare;

        public DelegateCommand DoActionCommand => new DelegateCommand(DoAction);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        public DateTime MinData { get => _minData; set => SetProperty(ref _minData, value); }
        public DateTime MaxData { get => _maxData; set => SetProperty(ref _maxData, value); }
        public SelectionRange SelectedRange { get => _selectedRange; set => SetProperty(ref _selectedRange, value); }
        public string TestoAzione => AppResources.Avanti;

        public DateRangeViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void DoAction()
        {
            Analytics.TrackEvent("DateRange | DoAction");

            // The null-conditional check also covers having no range at all: a null SelectedRange,
            // or a range with only its first day, shows the alert and stops.
            if (SelectedRange?.StartDate == null || SelectedRange.EndDate == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.IntervalloDate, AppResources.ScegliPrimoEUltimoGiorno, AppResources.AlertOK);
                return;
            }
            // Only the day is kept; any time of day the calendar gives is dropped.
            DateTime inizio = SelectedRange.StartDate.Value.Date;
            DateTime fine = SelectedRange.EndDate.Value.Date;

            // Written as day/month-day/month with no padding, e.g. 3 March to 28 April gives
            // "3/3-28/4".
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = inizio.Day + "/" + inizio.Month + "-" + fine.Day + "/" + fine.Month;
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1.0f;
            // Advanced after the write, so the next page fills the following step.
            App.NStepPrenotazione++;

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("Prestazioni", ElencoPrestazioni);
            parameters.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            parameters.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            parameters.Add("step", ListaStepsDaVisualizzare);
            parameters.Add("elencoPP", _elencoPP);
            // The key is left out when no station was passed, rather than sent as null.
            if (_postazione != null)
                parameters.Add("Postazione", _postazione);
            parameters.Add("Giorno", _giorno);
            parameters.Add("Frequenza", _frequenza);
            parameters.Add("inizio", inizio);
            parameters.Add("fine", fine);
            // The range's upper bound goes on too: one year from today by default when none
            // arrived.
            parameters.Add("MaxData", MaxData);
            await _navigationService.NavigateAsync("PrenotazionePeriodicaOra", parameters);
        }

        /// <summary>
        /// Back to the weekday: the step the two pages share loses the weekday written there.
        /// </summary>
        public void GoBack()
        {
            ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
            _navigationService.GoBackAsync();
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Each value is read only when its key is present; otherwise the field keeps its
            // default.
            if (parameters.ContainsKey("step"))
                ListaStepsDaVisualizzare = (ObservableCollection<Step>)parameters["step"];
            if (parameters.ContainsKey("Prestazioni"))
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
            if (parameters.ContainsKey("Postazione"))
                _postazione = (Postazione)parameters["Postazione"];
            if (parameters.ContainsKey("elencoPP"))
                _elencoPP = (ObservableCollection<Postazione>)parameters["elencoPP"];
            if (parameters.ContainsKey("Giorno"))
                _giorno = parameters["Giorno"].ToString();
            if (parameters.ContainsKey("Frequenza"))
                _frequenza = (int)parameters["Frequenza"];
            // Replaces the calendar's last selectable day; MinData stays today.
            if (parameters.ContainsKey("MaxData"))
                MaxData = (DateTime)parameters["MaxData"];
        }
    }
}
