/*
 * Lists the calendars handed in by the caller and, on a tap, navigates on to the page the caller
 * named, passing the chosen calendar's name. Initialize keeps every parameter it received in
 * _parametri so that SceltaEffettuata can forward them. The popup adds nothing else to what it
 * passes on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Analytics;
using Plugin.Calendars.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The device's calendars (param "elenco"): the one tapped goes, as "Calendario", to the page
    /// named by "VaiA", with every other parameter the popup received.
    /// </summary>
    public class PopUpCalendariViewModel : BindableBase, IInitialize
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Empty until Initialize replaces it with the parameters received.
        /// </summary>
        private INavigationParameters _parametri = new NavigationParameters();

        public DelegateCommand<Calendar> SelectItemCommand => new DelegateCommand<Calendar>(SceltaEffettuata);
        public DelegateCommand NavigateBackCommand => new DelegateCommand(OnNavigateBackCommandExecuted);

        private ObservableCollection<Calendar> _listaDaVisualizzare;
        public ObservableCollection<Calendar> ListaDaVisualizzare
        {
            get { return _listaDaVisualizzare; }
            set { SetProperty(ref _listaDaVisualizzare, value); }
        }

        private bool _isWaiting;
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }

        public PopUpCalendariViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void Initialize(INavigationParameters parameters)
        {
            _parametri = parameters;
            // A missing elenco gives an empty list rather than a null one.
            ListaDaVisualizzare = new ObservableCollection<Calendar>(parameters.GetValue<IEnumerable<Calendar>>("elenco") ?? new List<Calendar>());
        }

        private async void SceltaEffettuata(Calendar calendario)
        {
            Analytics.TrackEvent("PopUpCalendari | SceltaEffettuata");
            IsWaiting = true;
            var parameters = new NavigationParameters();
            // Everything except the list and the target is passed on. If the popup received
            // elenco, VaiA "X" and Data d, page X gets Data d plus Calendario with the tapped
            // calendar's name.
            foreach (var parametro in _parametri)
            {
                if (parametro.Key != "elenco" && parametro.Key != "VaiA")
                    parameters.Add(parametro.Key, parametro.Value);
            }
            // Only the calendar's name is passed on, not the Calendar object.
            parameters.Add("Calendario", calendario.Name);
            await _navigationService.NavigateAsync(_parametri.GetValue<string>("VaiA"), parameters);
            IsWaiting = false;
        }

        public async void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpCalendari | Annulla");
            await _navigationService.GoBackAsync();
        }
    }
}
