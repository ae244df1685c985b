/*
 * Loads the chat page once, when the view model is initialised. The shop's ID and the client's
 * name are posted through LeggiInformazioniMancanti.Chiama, and the returned HTML is shown in a
 * web view, with the waiting flag raised during the call.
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
    /// The chat with the shop: the page the server's LeggiChatBot makes from the shop's data.
    /// </summary>
    public class ChatBotViewModel : BindableBase, IInitialize
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private readonly INavigationService _navigationService;
        private HtmlWebViewSource _htmlSource;
        private bool _iswaiting;

        public HtmlWebViewSource HtmlSource { get => _htmlSource; set => SetProperty(ref _htmlSource, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public ChatBotViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("ChatBot");
            IsWaiting = true;
            // A null name is sent as an empty string, so the dictionary never holds a null value.
            var html = await LeggiInformazioniMancanti.Chiama("https://functions.salone.example/api/LeggiChatBot", new Dictionary<string, string>
            {
                { "id_barbiere", App.ID_Barbiere.ToString() },
                { "nome", App.Nome ?? "" },
            });
            // Assigning a new source makes the web view load the returned page.
            HtmlSource = new HtmlWebViewSource { Html = html };
            IsWaiting = false;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}
