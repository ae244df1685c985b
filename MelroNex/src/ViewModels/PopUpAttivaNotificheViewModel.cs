using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The prompt the home page shows once when the device's notifications are off for the app:
    /// open the device's settings, or carry on without notifications.
    /// </summary>
    public class PopUpAttivaNotificheViewModel : BindableBase
    {
        /// <summary>The preference that says the prompt has been answered: it is not shown again.</summary>
        public const string ChiaveMostrato = "PopUpAttivaNotificheMostrato";

        public DelegateCommand VaiAImpostazioniCommand => new DelegateCommand(VaiAImpostazioni);
        public DelegateCommand UsaSenzaNotificheCommand => new DelegateCommand(UsaSenzaNotifiche);

        private readonly INavigationService _navigationService;

        public bool IsPersonalizzata => App.ID_BarbiereAppPersonalizzata > 0;

        public PopUpAttivaNotificheViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private void VaiAImpostazioni()
        {
            Analytics.TrackEvent("PopUpAttivaNotifiche | VaiAImpostazioni");
            AppInfo.ShowSettingsUI();
            UsaSenzaNotifiche();
        }

        public void UsaSenzaNotifiche()
        {
            Preferences.Set(ChiaveMostrato, true);
            _navigationService.GoBackAsync();
        }
    }
}
