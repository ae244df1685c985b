/*
 * Loads the shop's rewards once, when Prism initializes the page. The shop and client IDs go to
 * ElencoPremi through LeggiInformazioniMancanti.Chiama. Each reward gets its dot colour from the
 * app resources, and the list is shown only when it has entries. There is no refresh; BackCommand
 * is the only command.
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
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The rewards' second tab: the shop's catalogue, from the server's ElencoPremi; the rewards the
    /// client has the points for show a coloured dot.
    /// </summary>
    public class ElencoPremiViewModel : BindableBase, IInitialize
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        private readonly INavigationService _navigationService;
        private ObservableCollection<Premio> _listaPremi;
        private bool _listaPremiIsVisible, _iswaiting;

        public ObservableCollection<Premio> ListaPremi { get => _listaPremi; set => SetProperty(ref _listaPremi, value); }
        public bool ListaPremiIsVisible { get => _listaPremiIsVisible; set => SetProperty(ref _listaPremiIsVisible, value); }
        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }

        public ElencoPremiViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void Initialize(INavigationParameters parameters)
        {
            Analytics.TrackEvent("ElencoPremi");
            IsWaiting = true;
            // The shop ID and the client ID together decide which rewards come back and which are
            // reached.
            var risultato = await LeggiInformazioniMancanti.Chiama("https://functions.salone.example/api/ElencoPremi", new Dictionary<string, string>
            {
                { "id_barbiere", App.ID_Barbiere.ToString() },
                { "id_cliente", App.ID_Cliente.ToString() },
            });
            // A blank or whitespace answer is taken as no rewards instead of being handed to the
            // deserializer.
            var premi = string.IsNullOrWhiteSpace(risultato) ? new List<Premio>() : JsonConvert.DeserializeObject<List<Premio>>(risultato);
            foreach (var premio in premi)
            {
                // Raggiunto true picks the "Giallo" resource and false picks "GrigioChiaro". Both
                // keys must hold a Color in the application's resources for the cast to succeed.
                premio.Colore = (Color)Application.Current.Resources[premio.Raggiunto ? "Giallo" : "GrigioChiaro"];
            }
            ListaPremi = new ObservableCollection<Premio>(premi);
            // An empty catalogue keeps the list hidden.
            ListaPremiIsVisible = ListaPremi.Count > 0;
            IsWaiting = false;
        }

        public void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}
