using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The general terms' page: it records an analytics event when it opens and navigates back.
    /// </summary>
    public class CondizioniGeneraliViewModel : BindableBase, IInitialize
    {
        INavigationService _navigationService;

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public CondizioniGeneraliViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public void Initialize(INavigationParameters parameters)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("CondizioniGenerali");
        }
    }
}
