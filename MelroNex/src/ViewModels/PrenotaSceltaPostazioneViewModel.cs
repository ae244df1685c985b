/*
 * Runs the station-choice step of a booking flow as a Prism view model. InitializeAsync reads the
 * navigation parameters: the station list, the step progress list, the client, the date, the
 * periodic flag and the service list. It goes back when one of these is missing or empty.
 * SceltaEffettuata copies the tapped station, marks the progress step and navigates to the next
 * page, chosen by App.OrdinePrenotazione and the periodic flag. GoBack undoes the step and returns
 * to the page that comes before this one in that order. The Step list travels by reference and
 * App.NStepPrenotazione is static, so every booking page reads and changes the same progress
 * state.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync with the incoming navigation parameters when this page is
    /// navigated to, and ILoaderInterface exposes the platform loading overlay through Show and
    /// Hide.
    /// </summary>
    public class PrenotaSceltaPostazioneViewModel: BindableBase , IInitializeAsync, ILoaderInterface
    {
        private ObservableCollection<Postazione> _listadavisualizzare;
        /// <summary>
        /// Each read of this property builds a new DelegateCommand that calls GoBack.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);
        private DelegateCommand<Postazione> _selItemCommand;
        /// <summary>
        /// The command is created on first read and then cached, so the view always binds to the
        /// same instance.
        /// </summary>
        public DelegateCommand<Postazione> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<Postazione>(SceltaEffettuata));
        private string _Nome_ClienteCheStaPrenotando;
        private string _prestazioneScelta;
        private bool _periodica;
        /// <summary>
        /// Starts empty and is replaced by the "Prestazioni" parameter. It goes back out unchanged
        /// in every navigation from this page.
        /// </summary>
        private ObservableCollection<Prestazione> ElencoPrestazioni = new ObservableCollection<Prestazione>();
        private bool _sceltaPostazioneConFoto;
        private bool _sceltaPostazione;
        private bool _isWaiting;
        private Prestazione _prestazioneDaPrenotazione;
        private int _ID_ClienteCheStaPrenotando;
        private System.DateTime? _data;
        private INavigationService _navigationService;
        private ObservableCollection<Step> _listaStepsDaVisualizzare;
        public bool IsWaiting
        {
            get => _isWaiting;
            set => SetProperty(ref _isWaiting, value);
        }

        public ObservableCollection<Step> ListaStepsDaVisualizzare
        {
            get => _listaStepsDaVisualizzare;
            set => SetProperty(ref _listaStepsDaVisualizzare, value);
        }


        /// <summary>
        /// Arrives as "elencoPP" and is handed on as "elencoPP" by GoBack, SceltaEffettuata and
        /// OnNavigateBackCommandExecuted, so the same collection moves between pages.
        /// </summary>
        public ObservableCollection<Postazione> ListaDaVisualizzare
        {
            get => _listadavisualizzare;
            set => SetProperty(ref _listadavisualizzare, value);
        }

        public PrenotaSceltaPostazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public  void GoBack()
        {
            // Clears the current step and steps the index back by one. When the list is null, or
            // the index is already before the first step (back again after leaving the booking in
            // the "CHCOQUOR" order), the index is left unchanged.
            if (ListaStepsDaVisualizzare != null && App.NStepPrenotazione >= 0)
            {
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = Color.White;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity =  (float)0.5;
                App.NStepPrenotazione--;
            }


            NavigationParameters param = new NavigationParameters();
            param.Add("Prestazioni", ElencoPrestazioni);
            param.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
            param.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
            param.Add("step", ListaStepsDaVisualizzare);
            // The stations go back too: the day's page hands them on to this screen again.
            param.Add("elencoPP", ListaDaVisualizzare);
            param.Add("SceltaPostazione", true);

            if (_periodica)
                {
                    param.Add("Periodica",true);
                }

            if (App.OrdinePrenotazione == "" ||  App.OrdinePrenotazione == "COCHQUOR")
            {
                // By this point the index has already been decremented, so this re-highlights the
                // previous step as the active one. Example: at index 1, step 1 turns white and
                // index becomes 0, then step 0 gets PrimaryColor at full opacity before navigating
                // to "Prenota".
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = (float)1;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].IsActive = true;
                _navigationService.NavigateAsync("Prenota", param);
            }
            else if (App.OrdinePrenotazione==
                     "COQUCHOR")
                _navigationService.NavigateAsync("PrenotaData", param);
            else if (App.OrdinePrenotazione ==
                     "CHCOQUOR")
                _navigationService.NavigateAsync("MainPage", null);
        } 

        public async void SceltaEffettuata(Postazione paramData)
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | SceltaEffettuata");

            // A new Postazione takes only ID, Descrizione and Colore from the tapped item, so the
            // next page receives its own object rather than the list entry.
            Postazione postazioneScelta = new Postazione();
            postazioneScelta.ID = paramData.ID;
            postazioneScelta.Descrizione = paramData.Descrizione;
            postazioneScelta.Colore = paramData.Colore;
            _Nome_ClienteCheStaPrenotando = paramData.Descrizione;

             NavigationParameters param = new NavigationParameters();
             param.Add("Prestazioni", ElencoPrestazioni);
             param.Add("ID_ClienteCheStaPrenotando", _ID_ClienteCheStaPrenotando);
             param.Add("Nome_ClienteCheStaPrenotando", _Nome_ClienteCheStaPrenotando);
             param.Add("step", ListaStepsDaVisualizzare);
             param.Add("elencoPP", ListaDaVisualizzare);
          
            //preventiva necessitata da indecisione dell'utente
            if (postazioneScelta.ID > 0)
            {
                // Both branches pass the station on. They differ only in App.Qualunque: an ID
                // above zero means a specific station (false), while zero or below means any
                // station (true).
                param.Add("Postazione", postazioneScelta);
                App.Qualunque = false;
            }
            else
            {
                param.Add("Postazione", postazioneScelta);
                App.Qualunque = true;
            }

            if (App.OrdinePrenotazione == "CHCOQUOR")//primo accesso dall'opzione: scelta prestazione e postazione
            {
                // In this order, station choice is the first step, so the index restarts at 0. A
                // single blank Step is created when no progress list was received, so later pages
                // can index step 0.
                App.NStepPrenotazione = 0;
                if (ListaStepsDaVisualizzare == null)
                {
                    ListaStepsDaVisualizzare = new ObservableCollection<Step>();
                }
                if (ListaStepsDaVisualizzare.Count == 0) {
                    Step s = new Step();
                    ListaStepsDaVisualizzare.Add(s);
                }
            }
            else
            {
                // The current step shows the chosen station name at full opacity, and the index
                // advances. Example: at index 1, step 1 is labelled and the index becomes 2 for
                // the next page.
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = paramData.Descrizione;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = 1;
                App.NStepPrenotazione++;
            }
            
            // Carries this page's navigation name to the next page.
            param.Add("TornaA", "PrenotaSceltaPostazione");
            // In the COQUCHOR order the day was chosen before the station: it goes on to the slots.
            if (_data != null)
                param.Add("Data", _data.Value);

            // && binds tighter than ||, so this branch matches an empty order, "COCHQUOR", or
            // "COQU" with a periodic booking. With "COQU" and no periodic flag, none of the
            // branches below matches and no navigation happens.
            if ( App.OrdinePrenotazione == "" ||
                 App.OrdinePrenotazione == "COCHQUOR" ||
                 App.OrdinePrenotazione == "COQU"&&_periodica)
            {
                if (_periodica)
                {
                  await  _navigationService.NavigateAsync("PrenotazionePeriodicaGiorno", param);
                }                          
                else
                  await  _navigationService.NavigateAsync("PrenotaData", param);
            }
            else if (App.OrdinePrenotazione ==
                     "COQUCHOR")
            {
                // IsWaiting stays true after navigating. Only the end of InitializeAsync sets it
                // back to false.
                IsWaiting = true;
                await Task.Delay(200);
                if (_periodica)
                {
                    await _navigationService.NavigateAsync("PrenotazionePeriodicaOra", param);
                    
                }
                else
                    await _navigationService.NavigateAsync("PrenotaOra", param);
            }

            else if (App.OrdinePrenotazione ==
                     "CHCOQUOR")
            {
                IsWaiting = true;
                await Task.Delay(200);
                if (_periodica)
                {
                    await _navigationService.NavigateAsync("PrenotazionePeriodicaOra", param);
                    
                }
                else
                    await _navigationService.NavigateAsync("Prenota", param);
            }
                
        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {  

            // Each value is read only when its key is present. The direct casts throw
            // InvalidCastException if a page passes a value of another type.
            if (parameters.ContainsKey("SceltaPostazione"))
            {
                _sceltaPostazione = (bool) parameters["SceltaPostazione"];
            }

            if (parameters.ContainsKey("elencoPP"))
            {

                ListaDaVisualizzare = (ObservableCollection<Postazione>)parameters["elencoPP"];


            }
             

            if (parameters.ContainsKey("step"))
            {
                ListaStepsDaVisualizzare = (ObservableCollection<Step>) parameters["step"];
                // The received list is reused, and the step at the current shared index is reset
                // to PrimaryColor at half opacity with no label.
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Colore = (Color)Application.Current.Resources["PrimaryColor"];
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Opacity = (float) 0.5;
                ListaStepsDaVisualizzare[App.NStepPrenotazione].Descrizione = "";
                
            }
            else
            {
                // With no list and any order other than "CHCOQUOR", a four-step list is built with
                // only the first step active. In "CHCOQUOR" the list stays null until
                // SceltaEffettuata creates it.
                if (App.OrdinePrenotazione != "CHCOQUOR") {
                    ObservableCollection<Step> l = new ObservableCollection<Step>();
                    l.Add(new Step() { Descrizione = "", IsActive = true, Colore = (Color)Application.Current.Resources["PrimaryColor"], Opacity = (float)1});
                    l.Add(new Step() { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = (float)0.5 });
                    l.Add(new Step() { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = (float)0.5 });
                    l.Add(new Step() { Descrizione = "", IsActive = false, Colore = Color.White, Opacity = (float)0.5 });
                    ListaStepsDaVisualizzare = l;
                } 
            }


            // A missing client ID starts GoBackAsync, but the method does not return, so the
            // remaining parameters are still read.
            if (parameters.ContainsKey("ID_ClienteCheStaPrenotando"))
            {
                _ID_ClienteCheStaPrenotando = (int)parameters["ID_ClienteCheStaPrenotando"];
            }else
                await _navigationService.GoBackAsync();

            if (parameters.ContainsKey("Nome_ClienteCheStaPrenotando"))
            {
                _Nome_ClienteCheStaPrenotando = parameters["Nome_ClienteCheStaPrenotando"].ToString();
               
            }

            if (parameters.ContainsKey("Data"))
                _data = (System.DateTime)parameters["Data"];


                if (parameters.ContainsKey("Periodica"))
                {
                    _periodica = (bool)parameters["Periodica"];
                }

                if (parameters.ContainsKey("Prestazioni"))
            { 
                ElencoPrestazioni = (ObservableCollection<Prestazione>)parameters["Prestazioni"];

                // With no services, the page goes back without returning. With exactly one
                // service, its description is kept. With two or more, the AppResources.Varie text
                // is used.
                if (ElencoPrestazioni.Count == 0)
                {
                    await _navigationService.GoBackAsync();
                }else if (ElencoPrestazioni.Count == 1)
                {
                    _prestazioneScelta = ElencoPrestazioni[0].Descrizione;
                }
                else
                {
                    _prestazioneScelta = AppResources.Varie;
                }

            }
                else
                {
                    // Outside "CHCOQUOR", a missing service list goes back and returns early, so
                    // IsWaiting is left as it was.
                    if (App.OrdinePrenotazione != "CHCOQUOR")
                    {
                        await _navigationService.GoBackAsync();
                        return;
                    }
                }
            
           
           IsWaiting = false;
        }
        
        
        /// <summary>
        /// Returns to the previous page and passes the current station list back as "elencoPP".
        /// </summary>
        private void OnNavigateBackCommandExecuted()
        {
            Analytics.TrackEvent("PopUpPostazionePrestazione | Esci");

            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("elencoPP", this.ListaDaVisualizzare);
            _navigationService.GoBackAsync(parameters);
        }
         

        /// <summary>
        /// Resolves the platform ILoaderInterface through DependencyService and shows it with an
        /// empty string. The title argument is not passed on.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        /// <summary>
        /// Hides the loader through the same DependencyService-resolved ILoaderInterface that Show
        /// uses.
        /// </summary>
        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
