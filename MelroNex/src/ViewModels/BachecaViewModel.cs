/*
 * Loads the shop's notice board once, when the page is initialised, and shows the returned HTML in
 * a web view. The waiting flag stays raised for the length of the call.
 */
using System.Collections.Generic;
using MelroNex.Helpers;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The shop's notice board: the HTML page of its notices, from the server's LeggiBacheca.
    /// </summary>
    public class BachecaViewModel : BindableBase, IInitialize
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private readonly INavigationService _navigationService;
        private HtmlWebViewSource _testoHtmlWebViewSource;
        private bool _iswaiting;

        public HtmlWebViewSource TestoHtmlWebViewSource { get => _testoHtmlWebViewSource; set => SetProperty(ref _testoHtmlWebViewSource, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public BachecaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("Bacheca");
            // Raised before the await, so the view shows its busy state during the call.
            IsWaiting = true;
            // Only the current shop's ID is sent, and the body the helper returns becomes the page
            // as it is.
            var html = await LeggiInformazioniMancanti.Chiama("https://functions.salone.example/api/LeggiBacheca",
                new Dictionary<string, string> { { "id_barbiere", App.ID_Barbiere.ToString() } });
            // A new source object is assigned, so the web view reloads through the property
            // change.
            TestoHtmlWebViewSource = new HtmlWebViewSource { Html = html };
            IsWaiting = false;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}
