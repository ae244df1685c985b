/*
 * Shows one suggested article with its price and a choice of payment. It then either puts the
 * article in the cart shared through CarrelloViewModel's static members or leaves for the home
 * page. The article arrives as the "Scheda" navigation parameter, and the chosen payment is stored
 * in CarrelloViewModel.Pagamento for the order that follows.
 */
using System.Collections.ObjectModel;
using MelroNex.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The article suggested after a booking (Scheda): it goes into the cart, paid as chosen here,
    /// or the client goes on to the home page.
    /// </summary>
    public class ArticoloSuggeritoViewModel : BindableBase, IInitialize
    {
        public DelegateCommand AggiungiCommand => new DelegateCommand(Aggiungi);
        public DelegateCommand AnnullaCommand => new DelegateCommand(DoAnnulla);
        public DelegateCommand<Ordinamento> SelectPagamentoMerceCommand => _selectPagamentoMerceCommand ?? (_selectPagamentoMerceCommand = new DelegateCommand<Ordinamento>(ScegliPagamento));
        private DelegateCommand<Ordinamento> _selectPagamentoMerceCommand;

        private readonly INavigationService _navigationService;
        private Articolo _scheda;

        /// <summary>
        /// Raising Prezzo here refreshes the price binding, which is computed from the article.
        /// </summary>
        public Articolo Scheda { get => _scheda; set { SetProperty(ref _scheda, value); RaisePropertyChanged(nameof(Prezzo)); } }
        /// <summary>
        /// 0 with no article; otherwise the offer price when InOfferta is set, e.g. a list price of
        /// 20 and an offer price of 15 shows 15.
        /// </summary>
        public decimal Prezzo => Scheda == null ? 0 : Scheda.InOfferta ? Scheda.PrezzoVenditaInOfferta : Scheda.PrezzoVendita;
        public ObservableCollection<Ordinamento> ListaPagamentoMerce { get; } = ProfiloDestinatarioViewModel.CreaListaPagamenti();

        public ArticoloSuggeritoViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private void ScegliPagamento(Ordinamento pagamento)
        {
            ProfiloDestinatarioViewModel.ScegliPagamento(ListaPagamentoMerce, pagamento.ID);
            CarrelloViewModel.Pagamento = pagamento.ID;
        }

        private async void Aggiungi()
        {
            Analytics.TrackEvent("ArticoloSuggerito | Carrello | " + Scheda.ID);
            CarrelloViewModel.Aggiungi(Scheda);
            // The leading slash rebuilds the navigation stack as the home page with the cart on
            // top, so going back from the cart leads home rather than here.
            await _navigationService.NavigateAsync("/MainPage/Carrello");
        }

        public async void DoAnnulla()
        {
            Analytics.TrackEvent("ArticoloSuggerito | Annulla");
            await _navigationService.NavigateAsync("/MainPage");
        }

        public void Initialize(INavigationParameters parameters)
        {
            Scheda = parameters.GetValue<Articolo>("Scheda");
        }
    }
}
