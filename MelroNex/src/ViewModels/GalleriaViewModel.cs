/*
 * Loads the gallery photos for the current barber from blob storage and shows them as a list.
 * Initialize shows the platform loader, then checks up to App.NMaxFotoGalleria blob names built
 * from App.GUID_Barbiere. It adds one PrestazioneFoto for each blob that exists, and at the end it
 * sets IsVisibleListaFoto and closes the loader with Hide. Show and Hide forward to the
 * ILoaderInterface resolved through DependencyService.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Azure.Storage.Blobs;
using MelroNex.Helpers;
using MelroNex.Models;
using FFImageLoading.Work;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    public class GalleriaViewModel : ChildBaseViewModel, IInitialize, ILoaderInterface
    {
        INavigationService _navigationService;
        private ObservableCollection<PrestazioneFoto> _listaFoto;
        private bool _isVisibleListaFoto;
        private FFImageLoading.Work.ImageSource _imageSourceImmagine;

        //Delegate Commands
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);


        //Binding Properties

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

        public FFImageLoading.Work.ImageSource Immagine
        {
            get { return _imageSourceImmagine; }
            set
            {
                SetProperty(ref _imageSourceImmagine, value);
            }
        }

        public GalleriaViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// async void, so callers cannot await the gallery load. ChiediSAS("R") must finish before
        /// App.StorageConnection is read, because the container client is built from it. If there
        /// is no connection, ListaFoto stays null and the gallery is hidden.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            Show("un attimo...");
            //Aspetto un po per non sovraccaricare il dispositivo
            await Task.Delay(200);
            await LeggiInformazioniMancanti.ChiediSAS("R");
            
            if (!string.IsNullOrEmpty(App.StorageConnection))
            {
                BlobContainerClient container = new BlobContainerClient(new Uri(App.StorageConnection));

                // A new collection is created on each load, so photos from an earlier Initialize
                // are replaced rather than added to.
                ListaFoto = new ObservableCollection<PrestazioneFoto>();
                var nomefoto = "";
                // Index i runs from 0 to NMaxFotoGalleria - 1, written with two digits: i = 7
                // gives "Foto-07".
                for (int i = 0; i < App.NMaxFotoGalleria; i++)
                {
                    PrestazioneFoto temp = new PrestazioneFoto();
                    // Awaited on every pass, it picks the naming scheme. For i = 7, the name is
                    // "<GUID_Barbiere>/Foto-07.jpg" as a folder path or
                    // "<GUID_Barbiere>-Foto-07.jpg" as a flat name; no service id is used.
                    if (await LeggiInformazioniMancanti.LeggiBlobPerGuid())
                    {
                        nomefoto = App.GUID_Barbiere + "/" + "Foto-" + i.ToString("00") + ".jpg";
                    }
                    else
                    {
                        nomefoto = App.GUID_Barbiere + "-" + "Foto-" + i.ToString("00") + ".jpg";
                    }
                    bool existFoto;
                    try
                    {
                        existFoto = await container.GetBlobClient(nomefoto).ExistsAsync();
                    }
                    catch (Exception)
                    {
                        // The storage does not answer (offline): the photos found so far are shown.
                        break;
                    }
                    if (existFoto == true)
                    {
                        // The displayed address is a fixed base plus the blob name, not the
                        // container client's URI.
                        temp.PhotoImageSource = new Uri("https://storage.example/barbershop/" + nomefoto);
                        ListaFoto.Add(temp);
                    }
                }
            }
            // ListaFoto is still null here when there was no storage connection, because the
            // collection is created only inside the block above.
            if (ListaFoto != null)
            {
                if (ListaFoto.Count > 0)
                {
                    IsVisibleListaFoto = true;
                }
                else
                {
                    IsVisibleListaFoto = false;
                }
            }
            else
            {
                IsVisibleListaFoto = false;
            }
            // Reached after every branch, so the loader also closes when no connection was
            // available or the loop stopped early.
            Hide();
        }

        public void GoBack()
        {
            // No parameters are passed back, and false disables the transition animation on every
            // platform.
            _navigationService.GoBackAsync(null, null, false);
        }

        public void Show(string title = "un attimo...")
        {
            DependencyService.Get<ILoaderInterface>().Show("");
        }

        public void Hide()
        {
            DependencyService.Get<ILoaderInterface>().Hide();
        }
    }
}
