using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// Places the cart's order (to the recipient saved, paid as chosen) and shows how it went: the
    /// server stores it and emails the confirmation.
    /// </summary>
    public class FineOrdineViewModel : BindableBase, IInitializeAsync
    {
        public DelegateCommand CloseCommand => new DelegateCommand(DoClose);

        private readonly INavigationService _navigationService;
        private int _pagamento;
        private bool _emailSent;

        public bool EmailSent { get => _emailSent; set => SetProperty(ref _emailSent, value); }

        public FineOrdineViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            _pagamento = parameters.GetValue<int>("Pagamento");
            await InviaOrdine(false);
        }

        private async Task InviaOrdine(bool pagato)
        {
            var risultato = await CarrelloViewModel.Chiama("InviaOrdine", new Dictionary<string, string>
            {
                { "id_cliente", App.ID_Cliente.ToString() },
                { "id_barbiere", App.ID_Barbiere.ToString() },
                { "pagamento", _pagamento.ToString() },
                { "pagato", pagato.ToString() },
                { "righe", string.Join("|", CarrelloViewModel.Righe.Select(r => r.ID + ":" + r.Quantita)) },
            });
            Analytics.TrackEvent("FineOrdine | InviaOrdine | " + risultato);
            EmailSent = risultato.StartsWith("OK");
            if (EmailSent)
            {
                CarrelloViewModel.Righe.Clear();
                CarrelloViewModel.Pagamento = 0;
            }
        }

        public async void DoClose()
        {
            await _navigationService.NavigateAsync("/MainPage");
        }
    }
}
