/*
 * Lists the client's messages from the server and shows a tapped one in an alert. CreateList posts
 * the client's ID through LeggiInformazioniMancanti.Chiama and replaces the whole list with the
 * reply, both on first navigation and on refresh. SceltaEffettuata shows the title and text; for
 * an unread message it tells the server the message was read, then reloads the list so the read
 * state comes from the server.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The shop's messages to the client (ListaMessaggi); a tapped message is shown and marked read
    /// on the server (SegnaMessaggioLetto).
    /// </summary>
    public class ProfiloMessaggiViewModel : BindableBase, IInitialize
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand RefreshCommand => new DelegateCommand(async () => await CreateList());
        public DelegateCommand<Messaggio> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Messaggio>(SceltaEffettuata));
        private DelegateCommand<Messaggio> _selItemCommand;

        private readonly INavigationService _navigationService;
        private ObservableCollection<Messaggio> _listaDaVisualizzare;
        private bool _iswaiting;

        public ObservableCollection<Messaggio> ListaDaVisualizzare { get => _listaDaVisualizzare; set => SetProperty(ref _listaDaVisualizzare, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public ProfiloMessaggiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("ProfiloMessaggi");
            await CreateList();
        }

        private async Task CreateList()
        {
            IsWaiting = true;
            var risultato = await LeggiInformazioniMancanti.Chiama("https://functions.salone.example/api/ListaMessaggi",
                new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } });
            // A blank reply becomes an empty list, so the bound list is never null after a load.
            ListaDaVisualizzare = new ObservableCollection<Messaggio>(string.IsNullOrWhiteSpace(risultato)
                ? new List<Messaggio>() : JsonConvert.DeserializeObject<List<Messaggio>>(risultato));
            IsWaiting = false;
        }

        private async void SceltaEffettuata(Messaggio messaggio)
        {
            // A null argument is ignored.
            if (messaggio == null)
                return;
            Analytics.TrackEvent("ProfiloMessaggi | SceltaEffettuata");
            await Application.Current.MainPage.DisplayAlert(messaggio.Titolo, messaggio.Testo, Resources.AppResources.AlertOK);
            // Only unread messages trigger the two extra requests; opening a message already read
            // costs nothing.
            if (!messaggio.Letto)
            {
                // Sends the message ID together with the client's ID. The reply is not checked;
                // the reload that follows shows whatever state the server now holds.
                await LeggiInformazioniMancanti.Chiama("https://functions.salone.example/api/SegnaMessaggioLetto", new Dictionary<string, string>
                {
                    { "id", messaggio.ID.ToString() },
                    { "id_cliente", App.ID_Cliente.ToString() },
                });
                await CreateList();
            }
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}
