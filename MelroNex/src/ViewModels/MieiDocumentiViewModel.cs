/*
 * Shows the folders and files stored under the prefix built from App.GUIDBarbierePerPdf and
 * App.GUIDClienteNeutroPerPdf in an Azure blob container, as a browsable tree. On initialization
 * LeggiDati asks a web function for the container address through ChiediSAS.
 * ListBlobsHierarchicalListing then walks every virtual folder depth-first and fills one flat
 * list, where each entry records the path of its parent folder. Filtra copies into the bound list
 * only the entries of CurrentFolder, and SceltaEffettuata, GoBackList and the back entry move
 * CurrentFolder down or up. Choosing a file opens its blob address in the browser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelroNex.Helpers;
using MelroNex.Models;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace MelroNex.ViewModels
{
    public class MieiDocumentiViewModel : ViewModelBase, IInitialize
    {
        INavigationService _navigationService;

        /// <summary>
        /// Every folder and file read from storage, at any depth. LeggiDati replaces it with a new
        /// collection on each run, and it is never bound directly.
        /// </summary>
        ObservableCollection<ElementoBlob> _listaElementiCompleta;
        /// <summary>
        /// Only the entries whose FolderName equals CurrentFolder. Filtra rebuilds it as a new
        /// collection each time the folder changes.
        /// </summary>
        ObservableCollection<ElementoBlob> _listaElementiDaVisualizzare;
        private bool _isVisibleList;
        private bool _isVisibleBack;
        private bool _isVisibleBackHome;
        /// <summary>
        /// Folder paths have a leading slash and no trailing one: "/" is the root and
        /// "/Fatture/2020" is a nested folder. The empty start value becomes "/" once LeggiDati has
        /// loaded.
        /// </summary>
        string _currentFolder = "";
        private string _currentFolderToDisplay;

        /// <summary>
        /// The item command is created once and cached. GoBackInList and BackCommand below build a
        /// new DelegateCommand on every read.
        /// </summary>
        DelegateCommand<ElementoBlob> _selItemCommand;
        public DelegateCommand<ElementoBlob> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<ElementoBlob>(SceltaEffettuata));

        public DelegateCommand GoBackInList => new DelegateCommand(GoBackList);
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public bool IsVisibleBackHome
        {
            get
            {
                return _isVisibleBackHome;
            }
            set
            {
                SetProperty(ref _isVisibleBackHome, value);
            }
        }

        public bool IsVisibleBack
        {
            get
            {
                return _isVisibleBack;
            }
            set
            {
                SetProperty(ref _isVisibleBack, value);
            }
        }

        public string CurrentFolder
        {
            get
            {
                return _currentFolder;
            }
            set
            {
                SetProperty(ref _currentFolder, value);
            }
        }

        /// <summary>
        /// Breadcrumb text made by turning each slash into " &gt; ". So "/Fatture/2020" shows as "
        /// &gt; Fatture &gt; 2020", and the root shows as " &gt; ".
        /// </summary>
        public string CurrentFolderToDisplay
        {
            get
            {
                return _currentFolderToDisplay;
            }
            set
            {
                SetProperty(ref _currentFolderToDisplay, value);
            }
        }

        public bool IsVisibleList
        {
            get
            {
                return _isVisibleList;
            }
            set
            {
                SetProperty(ref _isVisibleList, value);
            }
        }

        public ObservableCollection<ElementoBlob> ListaElementiDaVisualizzare
        {
            get
            {
                return _listaElementiDaVisualizzare;
            }
            set
            {
                SetProperty(ref _listaElementiDaVisualizzare, value);
            }
        }

        public MieiDocumentiViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            // Stays empty until LeggiDati fills it. All three visibility flags start hidden until
            // the first listing is shown.
            _listaElementiCompleta = new ObservableCollection<ElementoBlob>();

            this.IsVisibleList = false;
            this.IsVisibleBackHome = false;
            this.IsVisibleBack = false;
        }

        /// <summary>
        /// Moves up one level by cutting CurrentFolder at its last slash. "/Fatture/2020" becomes
        /// "/Fatture", and "/Fatture" becomes "", which is turned back into "/". At the root, "/"
        /// also ends up as "/".
        /// </summary>
        void GoBackList()
        {
            CurrentFolder = CurrentFolder.Substring(0, CurrentFolder.LastIndexOf("/"));
            if (CurrentFolder.Length == 0)
            {
                CurrentFolder = "/";
                this.IsVisibleBack = false;
            }

            this.CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
            Filtra();
        }

        void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Handles a tap on a list entry, checking the name first and then Tipo. The
        /// "&lt;-indietro" entry goes up one level like GoBackList, "I" opens a file, "F" enters a
        /// folder, and any other Tipo does nothing.
        /// </summary>
        void SceltaEffettuata(ElementoBlob paramData)
        {
            if (paramData.Nome == "<-indietro")
            {
                //substring con lastindexof di /
                CurrentFolder = CurrentFolder.Substring(0, CurrentFolder.LastIndexOf("/"));
                if (CurrentFolder.Length == 0)
                {
                    CurrentFolder = "/";
                    this.IsVisibleBack = false;
                    this.IsVisibleBackHome = true;
                }

                this.CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
                Filtra();
                return;
            }
            // A file leaves CurrentFolder unchanged. Only the back-button flags are set for the
            // folder it was chosen in, and the blob's full name is handed to OpenPdf.
            if (paramData.Tipo == "I")
            {
                if (CurrentFolder == "/")
                {
                    this.IsVisibleBack = false;
                    this.IsVisibleBackHome = true;

                    OpenPdf(paramData.NomeCompleto);
                }
                else
                {
                    this.IsVisibleBack = true;
                    this.IsVisibleBackHome = false;
                    OpenPdf(paramData.NomeCompleto);
                }
            }
            else
            {
                if (paramData.Tipo == "F")
                {
                    this.IsVisibleBack = true;
                    this.IsVisibleBackHome = false;

                    // Root folders carry FolderName "/", so joining without an extra slash gives
                    // "/Fatture". Deeper ones give "/Fatture" + "/" + "2020" = "/Fatture/2020",
                    // which matches the FolderName the listing stores for their children.
                    if (CurrentFolder == "/")
                    {
                        CurrentFolder = paramData.FolderName + paramData.Nome;
                    }
                    else
                    {
                        CurrentFolder = paramData.FolderName + "/" + paramData.Nome;
                    }

                    this.CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
                    Filtra();
                }
            }
        }

        /// <summary>
        /// Opens the system browser at the fixed storage address followed by the full blob name,
        /// which still includes the barber and client prefix.
        /// </summary>
        public async Task OpenPdf(string url, BrowserLaunchOptions browserLaunchOptions = null)
        {
            await Browser.OpenAsync("https://storage.example/documents/" + url);
        }
        /// <summary>
        /// Rebuilds the visible list from the full one, with folders before files because "F" sorts
        /// before "I", and each group ordered by name. The list is hidden while it is replaced. The
        /// flags show the in-list back button away from the root and the home back button at the
        /// root.
        /// </summary>
        private void Filtra()
        {
            this.IsVisibleList = false;
            ListaElementiDaVisualizzare = new ObservableCollection<ElementoBlob>(_listaElementiCompleta.Where(item => item.FolderName == CurrentFolder).OrderBy(item=>item.Tipo).ThenBy(item=>item.Nome));
            if (CurrentFolder != "/")
            {
                this.IsVisibleBack = true;
                this.IsVisibleBackHome = false;
            }
            else
            {
                this.IsVisibleBack = false;
                this.IsVisibleBackHome = true;
            }
            this.IsVisibleList = true;
        }

        /// <summary>
        /// Prism calls this when the page is navigated to, and the load starts from here.
        /// </summary>
        public async void Initialize(Prism.Navigation.INavigationParameters parameters)
        {
            await LeggiDati();
        }

        private async Task LeggiDati()
        {
            // Cleared first, so the check below passes only if ChiediSAS stores a fresh reply
            // during this call.
            App.StorageConnection = "";

            await ChiediSAS("L", App.GUIDBarbierePerPdf);
            if (App.StorageConnection != "")
            {
                // The reply is used as the whole container URI. No other credential is passed, so
                // any access rights must come from the URI itself.
                BlobContainerClient containerClient = new BlobContainerClient(new Uri(App.StorageConnection));
                IsVisibleList = false;
                _listaElementiCompleta = new ObservableCollection<ElementoBlob>();
                // Lists from the barber-GUID/client-GUID root. The recursion fills
                // _listaElementiCompleta, so it must finish before Filtra runs. A listing that fails
                // (an expired SAS, no connection) shows what was read until then.
                try
                {
                    await this.ListBlobsHierarchicalListing(containerClient, App.GUIDBarbierePerPdf + "/" + App.GUIDClienteNeutroPerPdf, null);
                }
                catch (Exception)
                {
                }
                // Whatever was read, the view opens at the root.
                CurrentFolder = "/";
                this.CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
                Filtra();
                this.IsVisibleList = true;
                this.IsVisibleBackHome = true;
                this.IsVisibleBack = false;
            }
        }

        /// <summary>
        /// Sets App.StorageConnection only when the call succeeds with a reply longer than 2
        /// characters. Without a connection, or when an error occurs, it is left unchanged.
        /// </summary>
        private async Task ChiediSAS(string TipoAccesso, string GUID)
        {
            if (NetworkCheck.IsInternet())
            {
                Exception error = null;
                string risultato = "";
                try
                {
                    using (var client = new HttpClient())
                    {
                        var uri = "https://functions-a.example/api/ChiediSAS";
                        client.DefaultRequestHeaders.Add("x-functions-key", "YOUR_FUNCTION_KEY");
                        // The body is a one-field JSON object, for example {"tipo":"L"} for the
                        // call from LeggiDati.
                        var newPost = new Dictionary<string, string>
                        {
                            { "tipo",TipoAccesso}
                        };
                        var stringContent = new StringContent(JsonConvert.SerializeObject(newPost), System.Text.Encoding.UTF8, "application/json");
                        // Only a successful answer is taken as the container address.
                        var risposta = await client.PostAsync(string.Format(uri), stringContent);
                        if (risposta.IsSuccessStatusCode)
                            risultato = await risposta.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                if (error == null)
                {
                    if (risultato.Length > 2)
                    {
                        App.StorageConnection = risultato;
                    }
                }
            }
        }
        /// <summary>
        /// Writes the name of every blob in the container to the console, with a blank line after
        /// each page. A failed request is logged and rethrown.
        /// </summary>
        static async Task ListBlobsFlatListing(BlobContainerClient blobContainerClient, int? segmentSize)
        {
            try
            {
                // Call the listing operation and return pages of the specified size.
                var resultSegment = blobContainerClient.GetBlobsAsync()
                    .AsPages(default, segmentSize);

                await foreach (Azure.Page<BlobItem> blobPage in resultSegment)
                {
                    foreach (BlobItem blobItem in blobPage.Values)
                    {
                        Console.WriteLine("Blob name: {0}", blobItem.Name);
                    }

                    Console.WriteLine();
                }
            }
            catch (Azure.RequestFailedException e)
            {
                Console.WriteLine(e.Message);
                Console.ReadLine();
                throw;
            }
        }
        /// <summary>
        /// Walks the folder tree depth-first. With "/" as delimiter, each page returns the files
        /// directly under prefix plus one prefix entry per subfolder, and each subfolder is listed
        /// in full by a recursive call before the next item. A null segmentSize leaves the page
        /// size to the service. A request failure is logged and rethrown, which ends the whole
        /// walk.
        /// </summary>
        private async Task ListBlobsHierarchicalListing(BlobContainerClient container, string prefix, int? segmentSize)
        {
            try
            {
                // Call the listing operation and return pages of the specified size.
                var resultSegment = container.GetBlobsByHierarchyAsync(prefix: prefix, delimiter: "/")
                    .AsPages(default, segmentSize);

                // Enumerate the blobs returned for each page.
                await foreach (Azure.Page<BlobHierarchyItem> blobPage in resultSegment)
                {
                    foreach (var item in blobPage.Values)
                    {
                        if (item.IsPrefix)
                        {
                            Console.WriteLine("Virtual directory prefix: {0}", item.Prefix);
                            // The first call uses the root prefix without a trailing slash, so its
                            // only result is that same path with the slash added. Here it becomes
                            // empty, so it is not listed as a folder and is only recursed into.
                            if (item.Prefix.Replace(App.GUIDBarbierePerPdf + "/" + App.GUIDClienteNeutroPerPdf + "/", "").Length > 0)
                            {
                                ElementoBlob newElem = new ElementoBlob();
                                newElem.ImageFolder = "resource://MelroNex.Resources.emptyfolder.svg";

                                // Example with prefix "X/Y/" and item "X/Y/Fatture/": Nome becomes
                                // "Fatture/", and the trailing slash is then removed to give
                                // "Fatture".
                                newElem.Nome = item.Prefix.Replace(prefix, "");
                                if (newElem.Nome.Length > 1)
                                {
                                    newElem.Nome = newElem.Nome.Substring(0, newElem.Nome.Length - 1);
                                }
                                newElem.NomeCompleto = item.Prefix;

                                // FolderName is the parent folder path. "X/Y/Fatture/" loses the
                                // root to give "/Fatture/", then drops the trailing slash, the
                                // name and the slash before it, leaving "/". For
                                // "X/Y/Fatture/2020/" the same steps give "/Fatture", the same
                                // CurrentFolder that SceltaEffettuata builds.
                                newElem.FolderName = item.Prefix.Replace(App.GUIDBarbierePerPdf + "/" + App.GUIDClienteNeutroPerPdf, "");
                                if (newElem.FolderName.Length > 1)
                                {
                                    newElem.FolderName = newElem.FolderName.Substring(0, newElem.FolderName.Length - 1);
                                    newElem.FolderName = newElem.FolderName.Substring(0, newElem.FolderName.Length - newElem.Nome.Length);
                                    if (newElem.FolderName.Length>1)
                                    {
                                        newElem.FolderName = newElem.FolderName.Substring(0, newElem.FolderName.Length - 1);
                                    }
                                }
                                newElem.Tipo = "F";
                                _listaElementiCompleta.Add(newElem);
                            }
                            // Recursion runs for every prefix, including the skipped root one, and
                            // is awaited, so a folder's contents are added before its next
                            // sibling.
                            await ListBlobsHierarchicalListing(container, item.Prefix, default);
                        }
                        else
                        {
                            Console.WriteLine("Blob name: {0}", item.Blob.Name);
                            ElementoBlob newElem = new ElementoBlob();
                            newElem.ImageFolder = "resource://MelroNex.Resources.doc.svg";

                            // A file's parent is its listing prefix without the root and the
                            // trailing slash. Blob "X/Y/Fatture/a.pdf" listed under "X/Y/Fatture/"
                            // gives Nome "a.pdf" and FolderName "/Fatture", and files directly
                            // under the root get "/".
                            newElem.Nome = item.Blob.Name.Replace(prefix, "");
                            newElem.FolderName = prefix.Replace(App.GUIDBarbierePerPdf + "/" + App.GUIDClienteNeutroPerPdf, "");
                            if (newElem.FolderName.Length > 1)
                            {
                                newElem.FolderName = newElem.FolderName.Substring(0, newElem.FolderName.Length - 1);
                            }
                            // NomeCompleto keeps the whole blob name, which OpenPdf appends to the
                            // storage address.
                            newElem.NomeCompleto = item.Blob.Name;
                            newElem.Tipo = "I";
                            _listaElementiCompleta.Add(newElem);
                        }
                    }

                    Console.WriteLine();
                }
            }
            catch (Azure.RequestFailedException e)
            {
                Console.WriteLine(e.Message);
                Console.ReadLine();
                throw;
            }
        }
    }
}
