/*
 * Backs the About page with fixed lists and commands. The three link commands open external pages
 * in the browser, and the token command shows this device's push token in an alert. The log-out
 * command records an analytics event before handing over to Utility.ClienteLogOut. The view model
 * comes either from the container or from the parameterless constructor, which resolves the
 * navigation service itself. Both paths end in the constructor that records the page's analytics
 * event.
 */
using System.Collections.ObjectModel;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// About the app: its version, the people who make it, the credits, its site, Facebook and
    /// Instagram. Tapping the title shows this device's push token; tapping the version logs out.
    /// </summary>
    public class AboutViewModel : BindableBase
    {
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        public DelegateCommand SitoCommand => new DelegateCommand(async () => await Browser.OpenAsync("https://www.melronex.example"));
        public DelegateCommand FacebookCommand => new DelegateCommand(async () => await Browser.OpenAsync("https://www.facebook.com/melronex"));
        public DelegateCommand InstagramCommand => new DelegateCommand(async () => await Browser.OpenAsync("https://www.instagram.com/melronex"));
        /// <summary>
        /// Shows "-" when the token is null or empty, so the alert never opens blank.
        /// </summary>
        public DelegateCommand TokenCommand => new DelegateCommand(async () =>
            await Application.Current.MainPage.DisplayAlert("Token", string.IsNullOrEmpty(App.TokenFCM) ? "-" : App.TokenFCM, AppResources.AlertOK));
        public DelegateCommand LogOutCommand => new DelegateCommand(async () =>
        {
            Analytics.TrackEvent("About | LogOut");
            await Utility.ClienteLogOut();
        });

        private readonly INavigationService _navigationService;
        private bool _iswaiting;

        public bool IsWaiting { get => _iswaiting; set => SetProperty(ref _iswaiting, value); }
        /// <summary>
        /// Built from the version and build the platform reports, e.g. version 2.1 and build 45
        /// give "ver 2.1 (45)".
        /// </summary>
        public string Versione => "ver " + AppInfo.VersionString + " (" + AppInfo.BuildString + ")";
        public string NomeAppPerProfessionista => "MelroNex Pro";
        /// <summary>
        /// True only when the shop's own app ID is above 0; the default 0 gives false.
        /// </summary>
        public bool IsPersonalizzata => App.ID_BarbiereAppPersonalizzata > 0;

        public ObservableCollection<Persona> PersoneInAzienda { get; } = new ObservableCollection<Persona>
        {
            new Persona { Image = "resource://MelroNex.Resources.nuser.svg", Nome = "MelroNex", Lavoro = "Sviluppo dell'app" },
            new Persona { Image = "resource://MelroNex.Resources.nuser.svg", Nome = "Assistenza", Lavoro = "Aiuto ai saloni e ai clienti" },
        };

        public ObservableCollection<Credits> CreditsToDisplay { get; } = new ObservableCollection<Credits>
        {
            new Credits { Name = "Xamarin.Forms", Object = "MIT" },
            new Credits { Name = "Prism", Object = "MIT" },
            new Credits { Name = "Newtonsoft.Json", Object = "MIT" },
            new Credits { Name = "Polly", Object = "BSD-3-Clause" },
            new Credits { Name = "FFImageLoading", Object = "MIT" },
            new Credits { Name = "Lottie", Object = "Apache-2.0" },
        };

        /// <summary>
        /// The About page makes its view model itself (About.Costruttore): the navigation is the app's, from
        /// the page on top.
        /// </summary>
        public AboutViewModel() : this(((PrismApplication)Application.Current).Container.Resolve<INavigationService>())
        {
        }

        public AboutViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Recorded once for each view model made, whichever constructor starts it.
            Analytics.TrackEvent("About");
        }

        public void GoBack()
        {
            // The returned task is not awaited, so the method returns before the page has gone
            // back.
            _navigationService.GoBackAsync();
        }
    }
}
