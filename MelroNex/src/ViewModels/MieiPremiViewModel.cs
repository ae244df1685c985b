/*
 * Fetches the signed-in client's rewards once, when the page is initialized, and shows them; the
 * page offers no refresh. LeggiInformazioniMancanti.Chiama makes the server call with the client's
 * ID, and the text it returns becomes the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelroNex.Helpers;
using MelroNex.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The rewards' third tab: the rewards the client got, from the server's ListaPremiCliente.
    /// </summary>
    public class MieiPremiViewModel : BindableBase, IInitialize
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private readonly INavigationService _navigationService;
        private ObservableCollection<PremioCliente> _listaPremiCliente;
        private bool _listaMieiPremiIsVisible, _iswaiting;

        public ObservableCollection<PremioCliente> ListaPremiCliente { get => _listaPremiCliente; set => SetProperty(ref _listaPremiCliente, value); }
        public bool ListaMieiPremiIsVisible { get => _listaMieiPremiIsVisible; set => SetProperty(ref _listaMieiPremiIsVisible, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public MieiPremiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("MieiPremi");
            IsWaiting = true;
            // The only parameter is the current client's ID, so the list is always that client's
            // own.
            var risultato = await LeggiInformazioniMancanti.Chiama("https://functions.salone.example/api/ListaPremiCliente",
                new Dictionary<string, string> { { "id_cliente", App.ID_Cliente.ToString() } });
            // A blank or whitespace result is read as no rewards instead of being parsed.
            ListaPremiCliente = new ObservableCollection<PremioCliente>(string.IsNullOrWhiteSpace(risultato)
                ? new List<PremioCliente>() : JsonConvert.DeserializeObject<List<PremioCliente>>(risultato));
            // The list is shown only when it holds at least one reward.
            ListaMieiPremiIsVisible = ListaPremiCliente.Count > 0;
            IsWaiting = false;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}
