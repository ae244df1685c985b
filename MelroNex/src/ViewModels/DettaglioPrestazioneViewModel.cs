/*
 * Shows one service record (Prestazione) received through navigation, then the photos stored for
 * it in blob storage. InitializeAsync copies the record's fields into bindable properties and
 * awaits LeggiInformazioniMancanti.ChiediSAS("R") before it reads App.StorageConnection. It then
 * checks up to App.NMaxFotoPrestazione blob names and adds one PrestazioneFoto for each blob that
 * exists. IsWaiting drives the wait animation, and IsVisibleListaFoto shows the photo list only
 * when at least one photo was found. GoBack returns an "IsWaiting" = false parameter to the
 * previous page.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Azure.Storage.Blobs;
using MelroNex.Helpers;
using MelroNex.Models;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    public class DettaglioPrestazioneViewModel : BindableBase, IInitializeAsync, ILoaderInterface
    {
        INavigationService _navigationService;
        /// <summary>
        /// Holds the record taken from the "Scheda" parameter; its fields are copied into the
        /// bindable properties in InitializeAsync.
        /// </summary>
        Prestazione SchedaDaVisualizzare;
        private ObservableCollection<PrestazioneFoto> _listaFoto;
        string _descrizione, _descrizionelunga;
        /// <summary>
        /// Used to build the photo blob names; it keeps its default 0 when no "Scheda" parameter
        /// arrives.
        /// </summary>
        int _id_Prestazione;
        int _nMinuti, _id_ImmagineScelta;
        bool _isWaiting, _isVisibleListaFoto, _isPersonalizzata;
        decimal _prezzo;
        ImageSource _imageSourceImmagine;

        //Delegate Command
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);






        //Binding Property
        public bool IsVisibleListaFoto
        {
            get { return _isVisibleListaFoto; }
            set { SetProperty(ref _isVisibleListaFoto, value); }
        }

        //Lista delle foto
        public ObservableCollection<PrestazioneFoto> ListaFoto
        {
            get { return _listaFoto; }
            set
            {
                SetProperty(ref _listaFoto, value);
            }
        }


        public string DescrizioneLunga
        {
            get { return _descrizionelunga; }
            set { SetProperty(ref _descrizionelunga, value); }
        }

        public ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set
            {
                SetProperty(ref _imageSourceImmagine, value);
            }
        }

        public bool IsWaiting
        {
            get { return _isWaiting; }
            set { SetProperty(ref _isWaiting, value); }
        }

        public decimal Prezzo
        {
            get { return _prezzo; }
            set { SetProperty(ref _prezzo, value); }
        }

        public int NMinuti
        {
            get { return _nMinuti; }
            set { SetProperty(ref _nMinuti, value); }
        }

        public string Descrizione
        {
            get { return _descrizione; }
            set { SetProperty(ref _descrizione, value); }
        }

        public bool IsPersonalizzata
        {
            get { return _isPersonalizzata; }
            set { SetProperty(ref _isPersonalizzata, value); }
        }
        #region constructor
        public DettaglioPrestazioneViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            // Only a positive App.ID_BarbiereAppPersonalizzata counts as personalised; zero or a
            // negative value gives false.
            if (App.ID_BarbiereAppPersonalizzata > 0)
            {
                IsPersonalizzata = true;
            }
            else
            {
                IsPersonalizzata = false;
            }
            // Created here so InitializeAsync can add photos to it directly without creating the
            // list first.
            ListaFoto = new ObservableCollection<PrestazioneFoto>();
        }
        #endregion

        #region public
        /// <summary>
        /// Torna alla pagina precedente
        /// </summary>
        public void GoBack()
        {
            // The wait animation starts on this page while navigation runs; the parameter below
            // tells the previous page to stop its own.
            IsWaiting = true;
            //Restituisco un parametro per pilotare il comportamento della homepage che si riattiverà al ritorno
            NavigationParameters parameters = new NavigationParameters
                            {
                { "IsWaiting", false}
                            };

            //Vado indietro alla home passando il parametro
            if(Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the default navigation animation is used, and the return skips the
                // Android-style call below.
                _navigationService.GoBackAsync(parameters);
                return;
            }
            // On other platforms, false is passed as the animated flag, so the page closes without
            // a transition.
            _navigationService.GoBackAsync(parameters, null, false);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Quando arrivanvo a questa pagina prelevo le informazioni passate come parametri e visualizzo scheda documento
        /// </summary>
        /// <param name="parameters"></param>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            //Estraggo i parametri e compilo le label della scheda
            if (parameters.ContainsKey("Scheda"))
            {
                // The event is tracked only when a record actually arrived.
                Analytics.TrackEvent("DettaglioPrestazione");
                SchedaDaVisualizzare = (Prestazione)parameters["Scheda"];
                _id_Prestazione = SchedaDaVisualizzare.ID;
                Descrizione = SchedaDaVisualizzare.Descrizione;
                Prezzo = SchedaDaVisualizzare.Prezzo;
                NMinuti = SchedaDaVisualizzare.NMinuti;
                Immagine = SchedaDaVisualizzare.Immagine;
                _id_ImmagineScelta = SchedaDaVisualizzare.ID_Immagine;
                DescrizioneLunga = SchedaDaVisualizzare.DescrizioneLunga;
                IsWaiting = false;
            }
            else
            {
                await _navigationService.GoBackAsync();
                IsWaiting = false;
            }
            //Attivo l'animazione di attesa
            IsWaiting = true;
            //Aspetto un po per non sovraccaricare il dispositivo con tutte le chiamate in contemporanea
            await Task.Delay(200);
            // This must finish before App.StorageConnection is read, because the container client
            // below is built from that value.
            await LeggiInformazioniMancanti.ChiediSAS("R");
            
            if (!string.IsNullOrEmpty(App.StorageConnection))
            {
                // App.StorageConnection is used as the container URI. The empty string fallback is
                // never reached, because the check above already excludes null and empty.
                BlobContainerClient container = new BlobContainerClient(new Uri(App.StorageConnection??""));
                var nomefoto = "";
                // Index i runs from 0 to NMaxFotoPrestazione - 1 and is written with two digits,
                // so i = 3 gives "Foto-03".
                for (int i = 0; i < App.NMaxFotoPrestazione; i++)
                {
                    PrestazioneFoto temp = new PrestazioneFoto();
                    // Awaited on every pass, it picks the naming scheme. For record 12 and i = 3,
                    // the name is "<GUID_Barbiere>/12-Foto-03.jpg" when it is true and
                    // "12-Foto-03.jpg" when it is false.
                    if (await LeggiInformazioniMancanti.LeggiBlobPerGuid())
                    {
                        nomefoto = App.GUID_Barbiere + "/" + _id_Prestazione.ToString() + "-" + "Foto-" + i.ToString("00") + ".jpg";
                    }
                    else
                    {
                        nomefoto = _id_Prestazione.ToString() + "-" + "Foto-" + i.ToString("00") + ".jpg";
                    }

                    // Each name costs one existence request. A missing photo does not stop the
                    // loop, so photo 02 is still found when 01 is absent.
                    bool existFoto = await container.GetBlobClient(nomefoto).ExistsAsync();
                    if (existFoto == true)
                    {
                        // The displayed address is a fixed base plus the blob name, not the
                        // container client's URI.
                        temp.PhotoImageSource = new Uri("https://storage.example/barbershop/" + nomefoto);
                        ListaFoto.Add(temp);
                    }
                }
            }
            // Every branch clears IsWaiting, which ends the animation started before the delay.
            if (ListaFoto != null)
            {
                if (ListaFoto.Count > 0)
                {
                    IsVisibleListaFoto = true;
                    IsWaiting = false;
                }
                else
                {
                    IsVisibleListaFoto = false;
                    IsWaiting = false;
                }
            }
            else
            {
                IsVisibleListaFoto = false;
                IsWaiting = false;
            }
        }

        /// <summary>
        /// Show and Hide forward to the platform loader resolved through DependencyService.
        /// </summary>
        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }

        #endregion


    }
}
