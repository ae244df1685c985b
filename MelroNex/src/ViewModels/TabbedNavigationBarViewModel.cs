using System.Threading.Tasks;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// The home page's bottom bar: notice board, chat, documents and messages, each with its icon
    /// and text; the notice board and the messages show a dot when something new is there.
    /// </summary>
    public class TabbedNavigationBarViewModel : BindableBase
    {
        public DelegateCommand Command1 => new DelegateCommand(() => Apri("Bacheca"));
        public DelegateCommand Command2 => new DelegateCommand(() => Apri("ChatBot"));
        public DelegateCommand Command3 => new DelegateCommand(() => Apri("MieiDocumenti"));
        public DelegateCommand Command4 => new DelegateCommand(() => Apri("ProfiloMessaggi"));

        private readonly INavigationService _navigationService;
        private bool _bachecaNotificaActive;
        private bool _profiloNotificaActive;
        private bool _imageCommand1IsEnabled = true;

        public bool BachecaNotificaActive { get => _bachecaNotificaActive; set => SetProperty(ref _bachecaNotificaActive, value); }
        public bool ProfiloNotificaActive { get => _profiloNotificaActive; set => SetProperty(ref _profiloNotificaActive, value); }
        public bool ImageCommand1IsEnabled { get => _imageCommand1IsEnabled; set => SetProperty(ref _imageCommand1IsEnabled, value); }

        public string Icona1 => "resource://MelroNex.Resources.bacheca.svg";
        public string Icona2 => "resource://MelroNex.Resources.chat.svg";
        public string Icona3 => "resource://MelroNex.Resources.doc.svg";
        public string Icona4 => "resource://MelroNex.Resources.messaggi.svg";
        public string Testo1 => AppResources.MenuBacheca;
        public string Testo2 => AppResources.MenuChat;
        public string Testo3 => AppResources.MenuDocumenti;
        public string Testo4 => AppResources.MenuMessaggi;

        /// <summary>
        /// The dots: the notice board's on tab 1, the messages' on tab 4; none on the others.
        /// </summary>
        public string IconaNotificaBacheca1 => "resource://MelroNex.Resources.notificationwhite.svg";
        public string IconaNotificaBacheca2 => null;
        public string IconaNotificaBacheca3 => null;
        public string IconaNotificaBacheca4 => null;
        public string IconaNotifica1 => null;
        public string IconaNotifica2 => null;
        public string IconaNotifica3 => null;
        public string IconaNotifica4 => "resource://MelroNex.Resources.notificationwhite.svg";

        public TabbedNavigationBarViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Opens a tab's page; one that is not there (not registered) does not open.
        /// </summary>
        private async void Apri(string pagina)
        {
            var risultato = await _navigationService.NavigateAsync(pagina);
            if (!risultato.Success)
            {
                Analytics.TrackEvent("TabbedNavigationBar | Apri | " + pagina + " | KO");
            }
        }
    }
}
