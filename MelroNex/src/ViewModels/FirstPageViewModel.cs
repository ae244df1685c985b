/*
 * View model for the sign-in and registration page, built on Prism. Most members are bindable
 * properties whose setters go through SetProperty, plus command properties that hand a fresh
 * DelegateCommand to the page. After a login, DopoLogin ties the client to the shop and picks the
 * next page. For an account from another sign-in provider, CercaClienteAltroProvider looks up an
 * existing client by email and stores its password, while ProvaAltriProvider copies the account's
 * details into the registration fields.
 */
using System;
using System.Threading.Tasks;
using MelroNex.Helpers;
using Prism.Mvvm;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Prism.Commands;
using Prism.Navigation;
using System.Globalization;
using Xamarin.Essentials;
using Prism.Services.Dialogs;
using System.Windows.Input;
using System.Net.Http;
using Prism;
using Prism.Unity;
using Prism.Ioc;
using Acr.UserDialogs;
using MelroNex.Models;

namespace MelroNex.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        /// <summary>
        /// Used by DopoLogin for every page change that follows a login.
        /// </summary>
        private INavigationService _navigationService;

        /// <summary>
        /// Set once in the constructor and never reassigned, since the field is readonly.
        /// </summary>
        private readonly IGoogleManager _googleManager;

        private GoogleUser GoogleUser;

        private IDialogService _dialogService;

        /// <summary>
        /// Receives its services from Prism's container. It turns on the Google and Apple buttons
        /// by default and builds the one command that is stored rather than rebuilt on each read.
        /// </summary>
        public FirstPageViewModel(INavigationService navigationService, IGoogleManager googleManager, IDialogService dialogService)
        {
            _navigationService = navigationService;
            _googleManager = googleManager;
            _dialogService = dialogService;

            IsVisibleGoogleAuth = true;
            IsVisibleAppleLogin = true;

            // The lambda never uses its Prefisso argument: the dialog "DialogPrefissi" always
            // opens with no parameters, and its result goes to CloseDialogCallback.
            ShowDialogPrefissiCommand = new DelegateCommand<Prefisso>(prefisso => _dialogService.ShowDialog("DialogPrefissi", null, CloseDialogCallback));
        }

        /// <summary>
        /// Each read of this getter builds a new command object. These properties raise no change
        /// notification, so a binding keeps the instance it read first. The same pattern holds for
        /// the other getter-only commands below.
        /// </summary>
        public DelegateCommand RefreshCommand
        {
            get
            {
                return new DelegateCommand(DoRefresh);
            }
        }

        public Action<Int32> CambiaPagina { get; set; }

        public DelegateCommand AttivaRegistrazioneConCellulareCommand { get
            {
                return new DelegateCommand(AttivaRegistrazioneConCellulare);
            }
        }

        public DelegateCommand LoginFacebookCommand { get
            {
                return new DelegateCommand(DoLoginFacebook);
            }
        }

        public DelegateCommand LoginGoogleCommand { get
            {
                return new DelegateCommand(DoLoginGoogle);
            }
        }

        public DelegateCommand LoginAppleCommand { get
            {
                return new DelegateCommand(DoLoginApple);
            }
        }

        /// <summary>
        /// The constructor does not set these shake commands. They stay null until something
        /// assigns them through their public setters.
        /// </summary>
        public ICommand ShakeCommandCognome { get; set; }
        public ICommand ShakeCommandNome { get; set; }

        public ICommand ShakeCommandP { get; set; }

        public ICommand ShakeCommandD { get; set; }

        public ICommand ShakeCommandER { get; set; }

        public ICommand ShakeCommandC { get; set; }

        public ICommand ShakeCommandE { get; set; }

        public DelegateCommand LoginCommand
        {
            get
            {
                return new DelegateCommand(Entra);
            }
        }

        public DelegateCommand RecuperaPasswordCommand
        {
            get
            {
                // The call is wrapped in a lambda rather than passed as a method group, so
                // whatever RecuperaPassword returns is dropped by the command.
                return new DelegateCommand(() => RecuperaPassword());
            }
        }

        public DelegateCommand IDCommand
        {
            get
            {
                return new DelegateCommand(GoID);
            }
        }

        public DelegateCommand CondizioniGeneraliCommand
        {
            get
            {
                return new DelegateCommand(GoCondizioniGenerali);
            }
        }

        public DelegateCommand PrivacyCommand
        {
            get
            {
                return new DelegateCommand(GoPrivacy);
            }
        }

        public DelegateCommand RegistraCommand
        {
            get
            {
                return new DelegateCommand(Registra);
            }
        }

        public DelegateCommand ElencoBarbieriCommand
        {
            get
            {
                return new DelegateCommand(GoElencoBarbieri);
            }
        }

        /// <summary>
        /// Assigned in the constructor. The public setter still lets it be replaced from outside.
        /// </summary>
        public DelegateCommand<Prefisso> ShowDialogPrefissiCommand { get; set; }

        private string _testoRegistrazioneConCellulare;

        /// <summary>
        /// Like every property here, the setter goes through SetProperty. That raises
        /// PropertyChanged only when the new value differs from the stored one, so assigning the
        /// same text twice does not refresh the view.
        /// </summary>
        public string TestoRegistrazioneConCellulare
        {
            get { return _testoRegistrazioneConCellulare; }
            set
            {
                SetProperty(ref _testoRegistrazioneConCellulare, value);
            }
        }


        private bool _isVisibleRegistrazioneConCellularePersonalizzata;

        public bool IsVisibleRegistrazioneConCellularePersonalizzata
        {
            get { return _isVisibleRegistrazioneConCellularePersonalizzata; }
            set
            {
                SetProperty(ref _isVisibleRegistrazioneConCellularePersonalizzata, value);
            }
        }


        private bool _isVisibleGoogleAuth;

        private bool _isVisibleSegmentRegistrati;

        public bool IsVisibleGoogleAuth
        {
            get { return _isVisibleGoogleAuth; }
            set
            {
                SetProperty(ref _isVisibleGoogleAuth, value);
            }
        }

        private bool marketing;

        public bool Marketing
        {
            get { return marketing; }
            set
            {
                SetProperty(ref marketing, value);
            }
        }

        private bool _isVisibleRegistrazioneConCellulare;

        public bool IsVisibleRegistrazioneConCellulare
        {
            get { return _isVisibleRegistrazioneConCellulare; }
            set
            {
                SetProperty(ref _isVisibleRegistrazioneConCellulare, value);
            }
        }


        private bool isVisibleAppleLogin;

        public bool IsVisibleAppleLogin
        {
            get { return isVisibleAppleLogin; }
            set
            {
                SetProperty(ref isVisibleAppleLogin, value);
            }
        }


        private string _prefissoScelto;

        public string PrefissoScelto
        {
            get { return _prefissoScelto; }
            set
            {
                SetProperty(ref _prefissoScelto, value);
            }
        }

        private bool _isEnableBtnRegistra;

        public bool IsEnableBtnRegistra
        {
            get { return _isEnableBtnRegistra; }
            set
            {
                SetProperty(ref _isEnableBtnRegistra, value);
            }
        }



        private ObservableCollection<string> _listaFiltroPagina;

        const string authenticationUrl = "https://auth.example/mobileauth/";

        public ObservableCollection<string> ListaFiltroPagina
        {
            get { return _listaFiltroPagina; }
            set
            {
                SetProperty(ref _listaFiltroPagina, value);
            }
        }

        private string email1;

        public string Email1
        {
            get { return email1; }
            set
            {
                SetProperty(ref email1, value);
            }
        }

        private bool isVisibleEmail;

        public bool IsVisibleEmail
        {
            get { return isVisibleEmail; }
            set
            {
                SetProperty(ref isVisibleEmail, value);
            }
        }

        /// <summary>
        /// Holds the email that CercaClienteAltroProvider matched to a known client. It is written
        /// together with Password and only when a client is found.
        /// </summary>
        private string emailDaAltroProvider;

        /// <summary>
        /// Filled by ProvaAltriProvider for every scheme other than "Apple", including a null
        /// scheme.
        /// </summary>
        private string facebookID;

        private string facebookPhotoURL;

        /// <summary>
        /// Filled by ProvaAltriProvider only when the scheme is exactly "Apple", compared
        /// case-sensitively.
        /// </summary>
        private string appleUserID;

        private ObservableCollection<Prefisso> _listaPrefissi;

        private CultureInfo language;

        public ObservableCollection<Prefisso> ListaPrefissi
        {
            get { return _listaPrefissi; }
            set
            {
                SetProperty(ref _listaPrefissi, value);
            }
        }

        private string _nome;

        public string Nome
        {
            get { return _nome; }
            set
            {
                SetProperty(ref _nome, value);
            }
        }


        private string _cognome;

        public string Cognome
        {
            get { return _cognome; }
            set
            {
                SetProperty(ref _cognome, value);
            }
        }


        private Color _fontColoreDisattivo;
        public Color FontColoreDisattivo
        {
            get { return _fontColoreDisattivo; }
            set
            {
                SetProperty(ref _fontColoreDisattivo, value);
            }
        }

        private Color _thumbColore;
        public Color ThumbColore
        {
            get { return _thumbColore; }
            set
            {
                SetProperty(ref _thumbColore, value);
            }
        }


        private Color _fontColoreAttivo;
        public Color FontColoreAttivo
        {
            get { return _fontColoreAttivo; }
            set
            {
                SetProperty(ref _fontColoreAttivo, value);
            }
        }


        private Color _coloreBackgroundelementi;
        public Color ColoreBackgroundelementi
        {
            get { return _coloreBackgroundelementi; }
            set
            {
                SetProperty(ref _coloreBackgroundelementi, value);
            }
        }

        private Color _coloreFirstPage;
        public Color ColoreFirstPage
        {
            get { return _coloreFirstPage; }
            set
            {
                SetProperty(ref _coloreFirstPage, value);
            }
        }


        private string _testoFaceID;

        public string TestoFaceID
        {
            get { return _testoFaceID; }
            set
            {
                SetProperty(ref _testoFaceID, value);
            }
        }

        private ImageSource _imageSourceImmagine;

        public ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set
            {
                SetProperty(ref _imageSourceImmagine, value);
            }
        }

        private bool _iswaiting;

        public bool IsWaiting
        {
            get { return _iswaiting; }
            set
            {
                SetProperty(ref _iswaiting, value);
            }
        }

        private bool _isVisibleTouchFaceID;

        public bool IsVisibleTouchFaceID
        {
            get { return _isVisibleTouchFaceID; }
            set
            {
                SetProperty(ref _isVisibleTouchFaceID, value);
            }
        }

        /// <summary>
        /// Besides user input, CercaClienteAltroProvider writes here the password that
        /// VerificaEmail returns for a matched email.
        /// </summary>
        private string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                SetProperty(ref _password, value);
            }
        }

        private string _descrizione;

        public string Descrizione
        {
            get { return _descrizione; }
            set
            {
                SetProperty(ref _descrizione, value);
            }
        }

        private string _nCellulare;

        public string NCellulare
        {
            get { return _nCellulare; }
            set
            {
                SetProperty(ref _nCellulare, value);
            }
        }

        private bool _condizioniGenerali;

        public bool CondizioniGenerali
        {
            get { return _condizioniGenerali; }
            set
            {
                SetProperty(ref _condizioniGenerali, value);
            }
        }

        private bool _privacy;

        public bool Privacy
        {
            get { return _privacy; }
            set
            {
                SetProperty(ref _privacy, value);
            }
        }

        private bool isWorkingGoogleAuth;

        /// <summary>
        /// Set when the outside account's lookup finds a client who can log in with it.
        /// </summary>
        private bool ClienteTrovato;

        /// <summary>
        /// A client found through another sign-in provider, whom the new provider can be tied to.
        /// </summary>
        private int ID_ClienteProvasaltro;

        /// <summary>
        /// Set once the registration has been filled from an outside account.
        /// </summary>
        private bool ChangeUIAlert;

        /// <summary>
        /// The step after a successful login: the shop's home page when the app belongs to one shop
        /// and the client is tied to it, else the choice of a shop.
        /// </summary>
        async Task DopoLogin()
        {
            // A value of zero or below skips the association entirely and falls through to the
            // shop-choice navigation at the end.
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                // The reply is a string rather than a status code. Success is recognised by the
                // text "OK" appearing anywhere in it.
                string associa = await AssociaBarbiereCliente(App.ID_BarbiereAppPersonalizzata);
                if (associa.Contains("OK"))
                {
                    // Substring(3) reads from the fourth character on, so the client id must
                    // follow a three-character prefix. For example, "OK:57" yields 57. If the rest
                    // does not parse, TryParse leaves id_Cliente at 0, and that 0 is still written
                    // below.
                    int.TryParse(associa.Substring(3), out int id_Cliente);
                    // Both ids are saved locally before navigating, so the page reached next can
                    // read them.
                    await ScriviLeggiDatiLocali.ScriviID_Barbiere(App.ID_BarbiereAppPersonalizzata);
                    await ScriviLeggiDatiLocali.ScriviID_Cliente(id_Cliente);
                    // The leading slash makes this an absolute Prism navigation, which replaces
                    // the whole stack, so back does not return to this page. The return keeps the
                    // fallback navigation below from also running.
                    await _navigationService.NavigateAsync("/MainPage");
                    return;
                }
            }

            // Reached when the app has no single shop or when the association reply lacks "OK".
            // The page receives refresh = true as a navigation parameter.
            var navigationParameters = new NavigationParameters { { "refresh", true } };
            await _navigationService.NavigateAsync("ScansionaSubito", navigationParameters);
        }

        /// <summary>
        /// Fills the registration with what the outside account tells, for a client still unknown.
        /// </summary>
        private Task ProvaAltriProvider(string email, string id, string scheme, bool NoVerificaEmail, string descrizione, string nome, string cognome)
        {
            // Only the id matching the scheme is overwritten, so an id from an earlier attempt
            // with the other provider stays in its field.
            if (scheme == "Apple")
                appleUserID = id;
            else
                facebookID = id;

            Nome = nome;
            Cognome = cognome;
            Descrizione = descrizione;
            Email1 = email;
            // The email field is shown so the prefilled address from the provider can be seen and
            // edited.
            IsVisibleEmail = true;

            // Called only when the phone registration is not yet visible, so filling the form
            // again does not run it a second time.
            if (!IsVisibleRegistrazioneConCellulare)
                AttivaRegistrazioneConCellulare();

            // All work here is synchronous. The Task return only lets callers await it like the
            // other provider steps.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Looks the outside account up: a client with its email (for Apple, the email the server
        /// holds for the Apple id) is found, and logs in with that email and the password it has.
        /// </summary>
        private async Task<bool> CercaClienteAltroProvider(string email, string id, string scheme, bool NoVerificaEmail, string descrizione, string nome, string cognome)
        {
            // The server lookup is tried only for Apple, with no email and a non-empty id. Other
            // providers with an empty email go straight to the false result below.
            if (string.IsNullOrEmpty(email) && scheme == "Apple" && !string.IsNullOrEmpty(id))
                email = await RicavaEmailDaAppleUserID(id);

            // Returning here leaves ClienteTrovato untouched, so it keeps whatever value an
            // earlier lookup gave it.
            if (string.IsNullOrEmpty(email))
                return false;

            // VerificaEmail's result doubles as the answer: a null, empty or whitespace-only
            // string means no client with this email.
            string password = await VerificaEmail(email);
            ClienteTrovato = !string.IsNullOrWhiteSpace(password);
            if (ClienteTrovato)
            {
                // Password and emailDaAltroProvider are both written only on a match. A failed
                // lookup leaves any earlier values in place.
                Password = password;
                emailDaAltroProvider = email;
            }

            return ClienteTrovato;
        }

        /// <summary>
        /// Closes every modal page through Xamarin.Forms navigation rather than Prism's navigation
        /// service. The loop rereads ModalStack.Count after each awaited pop, so it stops once the
        /// stack is empty and does nothing if no modal is open.
        /// </summary>
        private async Task CloseAllPopup()
        {
            var navigation = Application.Current.MainPage.Navigation;
            while (navigation.ModalStack.Count > 0)
                await navigation.PopModalAsync();
        }
    }
}
