using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The bookings made with a subscription (the parameter "id"): the same list, call, search and
    /// refresh as a gift card's; back returns to the subscriptions.
    /// </summary>
    public class ListaPrenotazioniAssociateAbbonamentoViewModel : ListaPrenotazioniAssociateGiftCardViewModel
    {
        private readonly INavigationService _navigationService;

        public ListaPrenotazioniAssociateAbbonamentoViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
        }

        public override void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}
