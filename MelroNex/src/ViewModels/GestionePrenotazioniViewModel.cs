/*
 * Drives the page that lists the client's bookings and pending requests, switching between them
 * with two view tabs and, for bookings, between a past and a future date range. Every server call
 * is a Polly retry wrapper around a helper that posts a JSON body with an x-functions-key header,
 * and results become bindable collections and visibility flags. Cancelling a booking or package
 * also removes its local notifications and, when a calendar entry was saved in Preferences, the
 * matching device calendar event. The two list loaders share one isWorking guard, and
 * OnNavigatedTo loads the bookings when their grid is showing.
 */
using Plugin.Calendars;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net; // questo è per WebException
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism.Services.Dialogs;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

using System.Globalization;
using Polly;
using Polly.Retry;
using Microsoft.AppCenter.Analytics;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using MonkeyCache;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Plugin.LocalNotification;
using Xamarin.Essentials;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Xamarin.Forms.Internals;


namespace MelroNex.ViewModels
{
    /// <summary>
    /// Bound to the bookings page; INavigatedAware lets Prism call OnNavigatedTo on arrival, which
    /// is where bookings are first fetched, since the constructor loads nothing.
    /// </summary>
    public class GestionePrenotazioniViewModel : BindableBase, INavigatedAware
    {
        /// <summary>
        /// Created on first read and cached in the field below, so the page binds one instance; it
        /// switches between the bookings and requests tabs.
        /// </summary>
        public DelegateCommand<Ordinamento> SelectSceltaViewCommand => _selSceltaViewCommand ?? (_selSceltaViewCommand = new DelegateCommand<Ordinamento>(SceltaViewEffettuata));


        private DelegateCommand<Ordinamento> _selSceltaViewCommand;
        /// <summary>
        /// Cached like the tab command; it marks the past or future range as active and reloads the
        /// bookings.
        /// </summary>
        public DelegateCommand<Ordinamento> SelectOrdinamentoCommand => _selOrdinamentoCommand ?? (_selOrdinamentoCommand = new DelegateCommand<Ordinamento>(SceltaOrdinamentoEffettuata));


        private DelegateCommand<Ordinamento> _selOrdinamentoCommand;
        

        

        /// <summary>
        /// These commands are built anew on every read of the property, while the selection
        /// commands are cached.
        /// </summary>
        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public DelegateCommand RefreshListaPrenotazioniCommand => new DelegateCommand(Refresh);

        public DelegateCommand RefreshListaRichiesteCommand => new DelegateCommand(RefreshRichieste);

        public DelegateCommand AddCommand => new DelegateCommand(() => { DoAdd(); });

        /// <summary>
        /// The awaited cancel-all runs inside an async lambda because DelegateCommand takes a plain
        /// action.
        /// </summary>
        public DelegateCommand CancellaTutteLePrenotazioniCommand => new DelegateCommand(async () => await CancellaTutteLePrenotazioni());


        /// <summary>
        /// Tapping a booking starts its cancellation; ScriviDati asks for confirmation on this
        /// path.
        /// </summary>
        public DelegateCommand<PrenotazioneInChiaro> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<PrenotazioneInChiaro>(SceltaEffettuata));
        private DelegateCommand<PrenotazioneInChiaro> _selItemCommand;


        /// <summary>
        /// Tapping a request asks to remove that time slot on the server.
        /// </summary>
        public DelegateCommand<Richieste> SelectRichiestaCommand => _selRichiestaCommand ?? (_selRichiestaCommand = new DelegateCommand<Richieste>(SceltaRichiestaEffettuata));
        private DelegateCommand<Richieste> _selRichiestaCommand;

        
        /// <summary>
        /// Shows the bookings list; the tab logic keeps it opposite to IsVisibleGridRichieste,
        /// though SceltaViewEffettuata briefly sets both false.
        /// </summary>
        public bool IsVisibleGridPrenotazioni
        {
            get { return _isVisibleGridPrenotazioni; }
            set { SetProperty(ref _isVisibleGridPrenotazioni, value); }
        }

        public bool IsVisibleGridRichieste
        {
            get { return _isVisibleGridRichieste; }
            set { SetProperty(ref _isVisibleGridRichieste, value); }
        }





        private INavigationService _navigationService;
        private string _title;
        private ObservableCollection<Ordinamento> _listaOrdinamenti;
        /// <summary>
        /// Two tabs, index 0 bookings and index 1 requests; SceltaViewEffettuata reaches them by
        /// position, so the constructor's order must stay.
        /// </summary>
        public ObservableCollection<Ordinamento> _elencoViews;
        public ObservableCollection<Ordinamento> ElencoViews
        {
            get { return _elencoViews; }
            set
            {
                SetProperty(ref _elencoViews, value);
            }
        }

        public string Titolo
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }


        
        
        /// <summary>
        /// Two entries, index 0 past and index 1 future. LeggiPrenotazioni2 reads only IsActive of
        /// index 0, so a pair where neither is active loads future bookings.
        /// </summary>
        public ObservableCollection<Ordinamento> ListaOrdinamenti
        {
            get { return _listaOrdinamenti; }
            set
            {
                SetProperty(ref _listaOrdinamenti, value);
            }
        }

        /// <summary>
        /// Backs IsWaiting; each request helper sets it true on entry and false when its request
        /// ends.
        /// </summary>
        private bool _iswaiting;
        
        /// <summary>
        /// Builds empty lists, the two tabs with bookings active, and both range entries inactive;
        /// no data is fetched here.
        /// </summary>
        public GestionePrenotazioniViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            Titolo = AppResources.Prenotazioni;
            ListaDaVisualizzare = new ObservableCollection<PrenotazioneInChiaro>();
            ListaRichiesteDaVisualizzare = new ObservableCollection<Richieste>();



            // The active tab uses the PrimaryColor resource for text and dot, the inactive one
            // ColoreTesto with a transparent dot; both keys must exist in
            // Application.Current.Resources for these casts to work.
            ElencoViews = new ObservableCollection<Ordinamento>
            {
                new Ordinamento
                {
                    Descrizione = AppResources.Prenotazioni,
                    IsActive = true,
                    ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"],
                    Opacity = 0.5f,
                    ID = 1,
                    ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"], NProg = 1
                },
                new Ordinamento
                {
                    Descrizione = AppResources.Richieste,
                    IsActive = false,
                    ColorePeriodo = (Color)Application.Current.Resources["ColoreTesto"],
                    Opacity = 0.5f,
                    ID = 2,
                    ColoreSfera = Color.Transparent, NProg = 2
                }
            };

            // Derives grid visibility from whichever tab is active; with the tabs above, bookings
            // show and requests are hidden.
            foreach (Ordinamento view in ElencoViews)
            {
                if (view.Descrizione == AppResources.Prenotazioni && view.IsActive == true)
                {
                    IsVisibleGridPrenotazioni = true;
                    IsVisibleGridRichieste = false;
                }
                if (view.Descrizione == AppResources.Richieste && view.IsActive == true)
                {
                    IsVisibleGridPrenotazioni = false;
                    IsVisibleGridRichieste = true;
                }
            }


            // Both ranges start inactive; OnNavigatedTo may then mark the future one active.
            ListaOrdinamenti = new ObservableCollection<Ordinamento>
            {
                new Ordinamento { Descrizione = AppResources.Passato, IsActive = false, ColorePeriodo = Color.Transparent,
                    Opacity = 0.5f,ID=1, ColoreSfera = Color.Transparent, NProg = 1 },
                new Ordinamento { Descrizione = AppResources.Futuro, IsActive = false, ColorePeriodo = Color.Transparent,
                    Opacity = 0.5f,ID=2, ColoreSfera = Color.Transparent, NProg = 2}
            };

            // Clears the shared loading guard so the first CreateList or CreateListRichieste can
            // run.
            isWorking = false;
        }

        /// <summary>
        /// For the page made in code without navigation (GestionePrenotazioni.CostruttoriPerData); nothing navigates from it.
        /// </summary>
        public GestionePrenotazioniViewModel(Helpers.WeekDays week, DateTime firstDay) : this(firstDay)
        {
        }

        /// <summary>
        /// Chains into the main constructor with a null navigation service, so instances made this
        /// way hold none.
        /// </summary>
        public GestionePrenotazioniViewModel(DateTime date) : this((INavigationService)null)
        {
        }

        /// <summary>
        /// Hides both grids and the empty message, restyles the two tabs by position, then reloads
        /// the list for the chosen tab. A parameter matching neither description leaves both grids
        /// hidden.
        /// </summary>
        private async void SceltaViewEffettuata(Ordinamento paramData)
        {

            IsVisibleGridPrenotazioni = false;
            IsVisibleGridRichieste = false;
            ListaVuota = false;

            var viewprenotazioni = ElencoViews[0]; // Prenotazioni
            var viewrichieste = ElencoViews[1]; // Richieste
            




            if (paramData.Descrizione == AppResources.Prenotazioni)
            {
                viewprenotazioni.IsActive = true;
                viewprenotazioni.ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"];
                viewprenotazioni.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                viewprenotazioni.Opacity = 1.0f;

                viewrichieste.IsActive = false;
                viewrichieste.ColorePeriodo = (Color)Application.Current.Resources["ColoreTesto"];
                viewrichieste.ColoreSfera = Color.Transparent;
                viewrichieste.Opacity = 0.5f;

                // The page title follows the chosen tab.
                Titolo = paramData.Descrizione.ToString();
                IsVisibleGridPrenotazioni = true;
                IsVisibleGridRichieste = false;

                // A fresh collection empties the bound list at once; if another load holds the
                // shared guard, CreateList returns and this list stays empty.
                ListaDaVisualizzare = new ObservableCollection<PrenotazioneInChiaro>();
                await CreateList();

            }

            if (paramData.Descrizione == AppResources.Richieste)
            {

                viewprenotazioni.IsActive = false;
                viewprenotazioni.ColorePeriodo = (Color)Application.Current.Resources["ColoreTesto"];
                viewprenotazioni.ColoreSfera = Color.Transparent;
                viewprenotazioni.Opacity = 0.5f;

                viewrichieste.IsActive = true;
                viewrichieste.ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"];
                viewrichieste.ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];
                viewrichieste.Opacity = 1.0f;

                Titolo = paramData.Descrizione.ToString();
                IsVisibleGridPrenotazioni = false;
                IsVisibleGridRichieste = true;

                // CreateListRichieste only appends, so it gets an empty collection first to avoid
                // repeating earlier entries.
                ListaRichiesteDaVisualizzare = new ObservableCollection<Richieste>();
                await CreateListRichieste();

            }




        }



        /// <summary>
        /// Marks the tapped range active by replacing ListaOrdinamenti with a restyled pair, then
        /// reloads; LeggiPrenotazioni2 reads the new flag to pick its dates. A description matching
        /// neither range still reloads with the old pair.
        /// </summary>
        private async void SceltaOrdinamentoEffettuata(Ordinamento paramData)
        {
            if (paramData.Descrizione == AppResources.Passato)
            {
                // Empties the old collection before replacing it, so a view still holding it shows
                // no stale entries.
                ListaOrdinamenti.Clear();
                ListaOrdinamenti = new ObservableCollection<Ordinamento>
                {
                    new Ordinamento { Descrizione = AppResources.Passato, IsActive = true, ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"] ,
                        ID=1, ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"], NProg = 1, Opacity = 1.0f},
                    new Ordinamento { Descrizione = AppResources.Futuro, IsActive = false, ColorePeriodo = Color.White,
                        Opacity = 0.5f,ID=2, ColoreSfera = Color.Transparent, NProg=2}
                };
            }
            else if (paramData.Descrizione == AppResources.Futuro)
            {
                ListaOrdinamenti.Clear();
                ListaOrdinamenti = new ObservableCollection<Ordinamento>
                {
                    new Ordinamento { Descrizione = AppResources.Passato, IsActive = false, ColorePeriodo = Color.White ,
                        ID=1, ColoreSfera = Color.Transparent, NProg=1, Opacity = 0.5f},
                    new Ordinamento { Descrizione = AppResources.Futuro, IsActive = true, ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"],
                        Opacity = 1.0f,ID=2, ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"], NProg=2 }
                };
            }
            // Cleared in place so the reload starts empty; CreateList then swaps in the fetched
            // collection.
            ListaDaVisualizzare.Clear();
            await CreateList();

        }


        /// <summary>
        /// Returns to MainPage with refresh set to true; the navigation task is not awaited, so the
        /// method returns before the page changes.
        /// </summary>
        public void GoBack()
        {

            var navigationParameters = new NavigationParameters() {
                { "refresh", true }
            };
            // On iOS a relative path pushes MainPage; elsewhere the leading slash makes Prism
            // reset the navigation stack with MainPage as its root.
            if (Device.RuntimePlatform == "iOS")
            {
                _navigationService.NavigateAsync("MainPage", navigationParameters);
            }
            else
            { 
                _navigationService.NavigateAsync("/MainPage", navigationParameters); 
            }

        }

        /// <summary>
        /// async void because it is a command handler and is also called without awaiting from
        /// ScriviDati; it logs the same analytics event name as RefreshRichieste.
        /// </summary>
        private async void Refresh()
        {
            Analytics.TrackEvent("GestionePrenotazioni | Refresh");

            ListaDaVisualizzare.Clear();
            await CreateList();

        }

        private async void RefreshRichieste()
        {
            Analytics.TrackEvent("GestionePrenotazioni | Refresh");

            // Must be cleared before CreateListRichieste, which only appends.
            ListaRichiesteDaVisualizzare.Clear();
            await CreateListRichieste();

        }


        /// <summary>
        /// Starts a new booking through NuovaPrenotazione.Inizia; when that returns false, the book
        /// button is hidden and a message is shown. IsWaiting is cleared on every path before any
        /// alert appears.
        /// </summary>
        public async void DoAdd()
        {
            Analytics.TrackEvent("GestionePrenotazioni | DoAdd");

            IsWaiting = true;

            // This alert shows only on Android, when Settings.PayPalID is 80 characters long, it
            // or the barber name differs from its InPartenza copy, and PayPalIDInPartenza is
            // empty; the booking flow below goes on after it.
            if (Device.RuntimePlatform == "Android" && Helpers.Settings.PayPalID.Length == 80)
            {
                if (!(Helpers.Settings.PayPalID == Helpers.Settings.PayPalIDInPartenza && Helpers.Settings.NomeBarbiere == Helpers.Settings.NomeBarbiereInPartenza))
                {
                    if (Helpers.Settings.PayPalIDInPartenza == "")
                    {
                        IsWaiting = false;
                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.PagamentoPayPal, AppResources.PagamentoPayPalMsg, AppResources.AlertOK);
                    }
                }
            }


            // true means the new booking flow went ahead, and nothing more is done here.
            if (await NuovaPrenotazione.Inizia(_navigationService))
            {
                IsWaiting = false;
                return;
            }
            else
            {
                IsVisiblePrenota = false;
                IsWaiting = false;
                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.NuovaPrenotazione, AppResources.NuovaPrenotazioneMsg, AppResources.AlertOK);

            }



        }




        /// <summary>
        /// Kept as the command target; all the work is in CancellaTutto.
        /// </summary>
        private async Task CancellaTutteLePrenotazioni()
        {
            await CancellaTutto();
        }

        /// <summary>
        /// Asks once for confirmation, cancels every listed booking through ScriviDati with no
        /// per-item prompt, then returns to MainPage with refresh set instead of reloading this
        /// list.
        /// </summary>
        private async Task CancellaTutto()
        {
            // Answering No leaves all bookings in place and stays on this page.
            if (await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Cancellazione, AppResources.CancellazioneConfermaTutto, AppResources.Si, AppResources.No))
            {
                // One cancellation at a time, and all of them before going to MainPage.
                foreach (PrenotazioneInChiaro paramData in ListaDaVisualizzare)
                {
                    // Locked bookings are not cancelled; ScriviDati shows a refusal alert for
                    // each, so several locked items give several alerts in a row.
                    await ScriviDati(paramData, true);
                }

                // Same destination and platform split as GoBack, but awaited here.
                var navigationParameters = new NavigationParameters() {
                { "refresh", true }
                };
                if (Device.RuntimePlatform == "iOS")
                {
                    await _navigationService.NavigateAsync("MainPage", navigationParameters);
                }
                else
                {
                    await _navigationService.NavigateAsync("/MainPage", navigationParameters);
                }
            }


        }

        
        /// <summary>
        /// Book button visibility; OnNavigatedTo resets it to false unless the navigation
        /// parameters carry IsVisiblePrenota, and DoAdd hides it when a new booking cannot start.
        /// </summary>
        public bool IsVisiblePrenota
        {
            get { return _isVisiblePrenota; }
            set { SetProperty(ref _isVisiblePrenota, value); }
        }

        /// <summary>
        /// Drives the empty-list message; both loaders set it, so it reflects whichever list was
        /// loaded last.
        /// </summary>
        public bool ListaVuota
        {
            get { return _listaVuota; }
            set { SetProperty(ref _listaVuota, value); }
        }

        /// <summary>
        /// True only when more than one booking is listed, as set in CreateList.
        /// </summary>
        public bool IsVisibleBtnCancellaTutto
        {
            get { return _isVisibleBtnCancellaTutto; }
            set { SetProperty(ref _isVisibleBtnCancellaTutto, value); }
        }

        /// <summary>
        /// Set in OnNavigatedTo from the server's answer on whether the client may see past
        /// bookings.
        /// </summary>
        public bool IsVisibleStorico
        {
            get { return isVisibleStorico; }
            set { SetProperty(ref isVisibleStorico, value); }
        }

        private bool isVisibleStorico;

        /// <summary>
        /// Busy indicator raised by each request helper and cleared when its request ends, whether
        /// it failed or not.
        /// </summary>
        public bool IsWaiting
        {
            get { return _iswaiting; }
            set { SetProperty(ref _iswaiting, value); }
        }

        /// <summary>
        /// Guard shared by CreateList and CreateListRichieste: while either is loading, a call to
        /// either one returns at once without loading.
        /// </summary>
        private bool isWorking;

        private bool _isVisiblePrenota;

        private bool _listaVuota;
        private bool _isVisibleBtnCancellaTutto;

        private bool _isVisibleGridPrenotazioni;
        private bool _isVisibleGridRichieste;



        private ObservableCollection<PrenotazioneInChiaro> _listadavisualizzare;
        public ObservableCollection<PrenotazioneInChiaro> ListaDaVisualizzare
        {
            get { return _listadavisualizzare; }
            set { SetProperty(ref _listadavisualizzare, value); }
        }


        private ObservableCollection<Richieste> _listaRichiesteDaVisualizzare;
        /// <summary>
        /// Raises PropertyChanged only when a different collection is assigned; adding to or
        /// clearing the same collection is reported by the collection itself.
        /// </summary>
        public ObservableCollection<Richieste> ListaRichiesteDaVisualizzare
        {
            get { return _listaRichiesteDaVisualizzare; }
            set
            {
                if (_listaRichiesteDaVisualizzare != value)
                {
                    _listaRichiesteDaVisualizzare = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The task from ScriviDati is not awaited, so this handler returns at once while the
        /// confirmation and request go on.
        /// </summary>
        private void SceltaEffettuata(PrenotazioneInChiaro paramData)
        {

            ScriviDati(paramData, false);

        }



        /// <summary>
        /// Cancels one booking, or the whole package it belongs to, then removes what the app made
        /// for it on the device. With CancellaTutto true no confirmation is asked and no reload
        /// follows; with false the user confirms first and the bookings reload after a successful
        /// cancellation.
        /// </summary>
        private async Task ScriviDati(PrenotazioneInChiaro paramData, bool CancellaTutto)
        {
            Analytics.TrackEvent("GestionePrenotazioni | ScriviDati");

            // Locked bookings get a refusal alert and nothing is sent to the server.
            if (paramData.Locked)
            {
                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Cancellazione, AppResources.CancellazionePrenotazioneNegata, AppResources.AlertOK);
            }
            else
            {


                if (CancellaTutto == true)
                {
                    string risultato = "";

                    // A positive ID_Pacchetto means the booking belongs to a package, which is
                    // then cancelled as a whole by package id.
                    if (paramData.ID_Pacchetto > 0)
                    {
                        risultato = await CancellaPacchetto(paramData.ID_Pacchetto);

                    }
                    else
                    {
                        risultato = await CancellaPrenotazione(paramData.ID);

                    }

                    // Success is any reply containing OK; the empty string the helpers return
                    // after an exception counts as failure and skips the cleanup.
                    if (risultato.Contains("OK"))
                    {
                        // Each booking may own two local notifications, one keyed by its ID and
                        // one by its ID negated: booking 42 uses 42 and -42.
                        LocalNotificationCenter.Current.Cancel(paramData.ID);
                        LocalNotificationCenter.Current.Cancel(paramData.ID * -1);

                        // The Preferences entry keyed by the booking ID holds calendar name and
                        // event id joined by a pipe; a missing key yields the empty default and
                        // skips the calendar step.
                        var valoreIDCal = Preferences.Get(paramData.ID.ToString(), "");

                        if (!string.IsNullOrEmpty(valoreIDCal))
                        {
                            // Split at the first pipe: "Home|E7" gives calendar "Home" and event
                            // id "E7"; a value without a pipe is ignored.
                            var posizionetrattino = valoreIDCal.IndexOf("|");
                            if (posizionetrattino > -1)
                            {
                                string nomecalendario = valoreIDCal.Substring(0, posizionetrattino);
                                string idcalevent = valoreIDCal.Substring(posizionetrattino + 1);
                                await CancellaInCalendario(paramData.ID.ToString(), nomecalendario, idcalevent);
                            }

                        }
                    }

                }
                else
                {
                    // Single-booking path: the request is sent only after the user answers yes.
                    if (await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Cancellazione, AppResources.CancellazioneConferma, AppResources.Si, AppResources.No))
                    {
                        string risultato = "";

                        if (paramData.ID_Pacchetto > 0)
                        {
                            risultato = await CancellaPacchetto(paramData.ID_Pacchetto);

                        }
                        else
                        {
                            risultato = await CancellaPrenotazione(paramData.ID);

                        }

                        if (risultato.Contains("OK"))
                        {
                            LocalNotificationCenter.Current.Cancel(paramData.ID);
                            // Also the notification whose ID is the booking ID times -1, as the
                            // cancel-all path above does.
                            LocalNotificationCenter.Current.Cancel(paramData.ID * -1);

                            var valoreIDCal = Preferences.Get(paramData.ID.ToString(), "");

                            if (!string.IsNullOrEmpty(valoreIDCal))
                            {
                                var posizionetrattino = valoreIDCal.IndexOf("|");
                                if (posizionetrattino > -1)
                                {
                                    string nomecalendario = valoreIDCal.Substring(0, posizionetrattino);
                                    string idcalevent = valoreIDCal.Substring(posizionetrattino + 1);
                                    await CancellaInCalendario(paramData.ID.ToString(), nomecalendario, idcalevent);
                                }

                            }

                            // Not awaited; reloads the bookings so the cancelled one disappears.
                            Refresh();

                        }


                    }
                }
            }

        }



        /// <summary>
        /// Removes a pending request, identified by its time slot, after confirmation; a non-empty
        /// reply reloads the requests, and any exception ends the handler without a message.
        /// </summary>
        private async void SceltaRichiestaEffettuata(Richieste paramData)
        {
            // Slot key for the server: four-digit year, then two-digit month, day, 24-hour hour
            // and minute, twelve digits with no separators, the same pattern LeggiPrenotazioni2
            // sends as dataora.
            var formatteddata = paramData.DataOra.ToString("yyyyMMddHHmm");

            if (await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Cancellazione, AppResources.CancellazioneRichiestaConferma, AppResources.Si, AppResources.No))
            { 
                try
                {
                    string risultato = await RimuoviRichiesta(formatteddata);
                    // The reply text is not inspected; only the empty string returned after a
                    // failed request skips the reload.
                    if (!string.IsNullOrEmpty(risultato))
                    {
                        RefreshRichieste();
                    }
                }
                catch (Exception)
                {
                    return;
                }
            

            }

        }


        /// <summary>
        /// The policy reruns CancellaPrenotazione2 when it throws WebException,
        /// HttpRequestException or TimeoutException, waiting 2 to the power of the retry number in
        /// seconds: 2, 4, 8, 16 and 32 s, so up to six attempts and 62 s of waiting. Every other
        /// server call here uses the same policy shape.
        /// </summary>
        private async Task<string> CancellaPrenotazione(int ID)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaPrenotazione");



            return await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () => await CancellaPrenotazione2(ID));
        }


        /// <summary>
        /// Posts the booking id with tipo C and returns the raw reply; any exception while getting
        /// the key or sending is caught, logged as an analytics event, and returned as an empty
        /// string.
        /// </summary>
        private async Task<string> CancellaPrenotazione2(int ID)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaPrenotazione2");


            IsWaiting = true;

            Exception error = null;
            string risultato = "";


            try
            {

                using (var client = new HttpClient())
                {
                    var URI = "https://api6.example/api/CancellaPrenotazione";
                    // The function key is looked up for this URI and sent as the x-functions-key
                    // header.
                    var jsonkey = await LeggiInformazioniMancanti.RecuperaKey(URI);

                    client.DefaultRequestHeaders.Add("x-functions-key", jsonkey);

                    var values = new Dictionary<string, string>
                        {
                               { "id", ID.ToString() },
                               { "tipo", "C"}

                        };

                    // The body is a flat JSON object of strings, for example
                    // {"id":"42","tipo":"C"}.
                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    // String.Format with no arguments leaves this URI as it is.
                    var response = await client.PostAsync(String.Format(URI), content);
                    // The body is read whatever the status code, so an error reply reaches
                    // ScriviDati as text, judged only by whether it contains OK.
                    risultato = await response.Content.ReadAsStringAsync();


                }

            }
            catch (Exception e)
            {
                error = e;
            }

            // Cleared on both success and failure, before the result is returned.
            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("GestionePrenotazioni | ScriviDati | KO");

                return "";
            }
            else
            {
                return risultato;
            }
        }


        /// <summary>
        /// Same retry shape as CancellaPrenotazione, around the package cancellation.
        /// </summary>
        private async Task<string> CancellaPacchetto(int ID)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaPacchetto");



            return await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () => await CancellaPacchetto2(ID));
        }


        /// <summary>
        /// Posts only the package id; key lookup, error handling and the empty-string result follow
        /// CancellaPrenotazione2.
        /// </summary>
        private async Task<string> CancellaPacchetto2(int ID)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaPacchetto2");


            IsWaiting = true;

            Exception error = null;
            string risultato = "";


            try
            {

                using (var client = new HttpClient())
                {
                    var URI = "https://api6.example/api/CancellaPrenotazioniInPacchetto";
                    var jsonkey = await LeggiInformazioniMancanti.RecuperaKey(URI);

                    client.DefaultRequestHeaders.Add("x-functions-key", jsonkey);

                    var values = new Dictionary<string, string>
                        {
                               { "id", ID.ToString() }

                        };

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(String.Format(URI), content);
                    risultato = await response.Content.ReadAsStringAsync();


                }

            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("GestionePrenotazioni | CancellaPacchetto2 | KO");

                return "";
            }
            else
            {
                return risultato;
            }
        }


        /// <summary>
        /// Loads bookings for the active range into ListaDaVisualizzare and sets the empty,
        /// personalised and cancel-all flags; returns at once while another load holds the guard.
        /// </summary>
        public async Task CreateList()
        {
            if (isWorking)
                return;

            isWorking = true;
            Analytics.TrackEvent("GestionePrenotazioni | CreateList");

            // Replaces the collection; null comes back when the request or the JSON parsing
            // failed.
            ListaDaVisualizzare = await LeggiPrenotazioni();

            if (ListaDaVisualizzare != null)
            {
                if (ListaDaVisualizzare.Count > 0)
                {
                    ListaVuota = false;

                    foreach (PrenotazioneInChiaro p in ListaDaVisualizzare)
                    {
                        // Every item gets the same flag: true when
                        // App.ID_BarbiereAppPersonalizzata is positive.
                        if (App.ID_BarbiereAppPersonalizzata > 0)
                        {
                            p.IsPersonalizzata = true;
                        }
                        else
                        {
                            p.IsPersonalizzata = false;
                        }
                    }

                    // Cancel-all appears from two bookings up; a single booking shows no button.
                    if (ListaDaVisualizzare.Count > 1)
                    {
                        IsVisibleBtnCancellaTutto = true;
                    }
                    else
                    {
                        IsVisibleBtnCancellaTutto = false;
                    }
                }
                else
                {
                    // An empty but non-null result is shown as the empty state.
                    ListaDaVisualizzare.Clear();
                    ListaVuota = true;
                    IsVisibleBtnCancellaTutto = false;
                }
            }
            else
            {
                // A failed load is shown as an empty list with a fresh collection, so the view
                // never binds null.
                ListaDaVisualizzare = new ObservableCollection<PrenotazioneInChiaro>();
                ListaVuota = true;
                IsVisibleBtnCancellaTutto = false;
            }

            // Released so the next load of either list may run.
            isWorking = false;

        }



        /// <summary>
        /// Appends the client's pending request slots to ListaRichiesteDaVisualizzare, so callers
        /// first give it an empty collection. Any exception, including a reply that is not a JSON
        /// list of dates, releases the guard and sends the app to MainPage.
        /// </summary>
        public async Task CreateListRichieste()
        {
            if (isWorking)
                return;

            isWorking = true;

            Analytics.TrackEvent("GestionePrenotazioni | CreateListRichieste");

            try
            {
                var risposta = await LeggiRichieste();

                if (risposta != null)
                {
                    foreach (DateTimeOffset d in risposta)
                    {
                        // Numbers are not padded: a slot at 9:05 shows as "9:5", and the date
                        // reads day/month/year.
                        ListaRichiesteDaVisualizzare.Add(new Richieste { DataOra = d, Data = d.Day.ToString() + "/" + d.Month.ToString() + "/" + d.Year.ToString(), Ora = d.Hour.ToString() + ":" + d.Minute.ToString() });
                    }
                }


                if (ListaRichiesteDaVisualizzare != null)
                {

                    if (ListaRichiesteDaVisualizzare.Count > 0)
                    {
                        ListaVuota = false;

                        // Same personalisation flag as in CreateList.
                        foreach (Richieste p in ListaRichiesteDaVisualizzare)
                        {
                            if (App.ID_BarbiereAppPersonalizzata > 0)
                            {
                                p.IsPersonalizzata = true;
                            }
                            else
                            {
                                p.IsPersonalizzata = false;
                            }
                        }


                    }
                    else
                    {
                        ListaRichiesteDaVisualizzare.Clear();
                        ListaVuota = true;
                    }
                }
                else
                {
                    ListaRichiesteDaVisualizzare.Clear();
                    ListaVuota = true;
                }

                isWorking = false;

            }
            catch (Exception)
            {
                isWorking = false;

                // Same platform split as GoBack, without the refresh parameter.
                if (Device.RuntimePlatform == "iOS")
                {
                    await _navigationService.NavigateAsync("MainPage");
                }
                else
                {
                    await _navigationService.NavigateAsync("/MainPage");
                }

                return;
            }

    }


        /// <summary>
        /// Retry wrapper around LeggiPrenotazioni2, whose result is null when the request or
        /// parsing fails.
        /// </summary>
        private async Task<ObservableCollection<PrenotazioneInChiaro>> LeggiPrenotazioni()
        {
            Analytics.TrackEvent("GestionePrenotazioni | LeggiPrenotazioni");


            var elenco = await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () => await LeggiPrenotazioni2());

            return elenco;
        }


        /// <summary>
        /// Fetches the client's bookings in a date window chosen from ListaOrdinamenti and returns
        /// them parsed, or null on failure.
        /// </summary>
        private async Task<ObservableCollection<PrenotazioneInChiaro>> LeggiPrenotazioni2()
        {
            IsWaiting = true;

            Exception error = null;
            string risultato = "";


            try
            {

                DateTime InizioD;
                DateTime FineD;

                // Past range: from the same day a year ago through yesterday. Otherwise from now
                // to the same moment a year ahead; only day, month and year are sent, so today is
                // included.
                if (ListaOrdinamenti[0].IsActive == true)
                {
                    InizioD = DateTime.Today.AddYears(-1);
                    FineD = DateTime.Today.AddDays(-1);
                }
                else
                {
                    InizioD = DateTime.Now;
                    FineD = InizioD.AddYears(1);
                }

                using (var client = new HttpClient())
                {
                    var URI = "https://api6.example/api/ListaPrenotazioni";
                    var jsonkey = await LeggiInformazioniMancanti.RecuperaKey(URI);

                    client.DefaultRequestHeaders.Add("x-functions-key", jsonkey);

                    // The window goes as separate day, month and year strings, plus the current
                    // local time as a twelve-digit yyyyMMddHHmm stamp.
                    var values = new Dictionary<string, string>
                        {
                               { "id_cliente", App.ID_Cliente.ToString() },
                               { "iniziogiorno", InizioD.Day.ToString() },
                               { "iniziomese", InizioD.Month.ToString() },
                               { "inizioanno", InizioD.Year.ToString() },
                               { "finegiorno", FineD.Day.ToString() },
                               { "finemese", FineD.Month.ToString() },
                               { "fineanno", FineD.Year.ToString() },
                               { "dataora", DateTime.Now.ToString("yyyyMMddHHmm")}

                        };

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(String.Format(URI), content);
                    risultato = await response.Content.ReadAsStringAsync();


                }

            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("GestionePrenotazioni | CreateList | KO");

                return null;
            }
            else
            {
                // A body that is not the list (an error page) counts as a failed request.
                try
                {
                    return JsonConvert.DeserializeObject<ObservableCollection<PrenotazioneInChiaro>>(risultato);
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }




        /// <summary>
        /// Retry wrapper around LeggiRichieste2; a JSON parse error is none of the handled types,
        /// so it passes straight out to CreateListRichieste.
        /// </summary>
        private async Task<ObservableCollection<DateTimeOffset>> LeggiRichieste()
        {
            Analytics.TrackEvent("GestionePrenotazioni | LeggiRichieste");


            var elenco = await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () => await LeggiRichieste2());

            return elenco;
        }


        /// <summary>
        /// Fetches the client's pending request slots as DateTimeOffset values; a failed request
        /// yields null, while parsing sits outside the try, so a malformed body throws to the
        /// caller.
        /// </summary>
        private async Task<ObservableCollection<DateTimeOffset>> LeggiRichieste2()
        {
            IsWaiting = true;

            Exception error = null;
            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    var URI = "https://api3.example/api/ElencoRichieste";
                    var jsonkey = await LeggiInformazioniMancanti.RecuperaKey(URI);

                    client.DefaultRequestHeaders.Add("x-functions-key", jsonkey);

                    var values = new Dictionary<string, string>
                        {
                               { "id_cliente", App.ID_Cliente.ToString() }

                        };

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(String.Format(URI), content);
                    risultato = await response.Content.ReadAsStringAsync();


                }

            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("GestionePrenotazioni | LeggiRichieste | KO");

                return null;
            }
            else
            {
                // A JSON null body gives null here, which CreateListRichieste treats as no
                // requests.
                return JsonConvert.DeserializeObject<ObservableCollection<DateTimeOffset>>(risultato);
            }
        }




        /// <summary>
        /// Retry wrapper, same shape as the others, for removing one request slot.
        /// </summary>
        private async Task<string> RimuoviRichiesta(string value)
        {

            Analytics.TrackEvent("GestionePrenotazioni | RimuoviRichiesta");


            return await Policy.Handle<WebException>().Or<HttpRequestException>().Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                .ExecuteAsync(async () => await RimuoviRichiesta2(value));
        }


        /// <summary>
        /// Posts the client id and the twelve-digit slot key; returns the raw reply, or an empty
        /// string when the request threw.
        /// </summary>
        private async Task<string> RimuoviRichiesta2(string value)
        {
            Analytics.TrackEvent("GestionePrenotazioni | RimuoviRichiesta2");


            IsWaiting = true;

            Exception error = null;
            string risultato = "";

            try
            {
                using (var client = new HttpClient())
                {
                    var URI = "https://api3.example/api/RimuoviRichiesta";
                    var jsonkey = await LeggiInformazioniMancanti.RecuperaKey(URI);

                    client.DefaultRequestHeaders.Add("x-functions-key", jsonkey);

                    var values = new Dictionary<string, string>
                        {
                               { "id_cliente", App.ID_Cliente.ToString() },
                               { "dataoradisponibilita", value }
                        };

                    var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(String.Format(URI), content);
                    risultato = await response.Content.ReadAsStringAsync();


                }

            }
            catch (Exception e)
            {
                error = e;
            }

            IsWaiting = false;

            if (error != null)
            {
                Analytics.TrackEvent("GestionePrenotazioni | ScriviDati | KO");

                return "";
            }
            else
            {
                return risultato;
            }
        }



        /// <summary>
        /// Deletes the device calendar event saved for a booking, asking for calendar permission
        /// first when needed. Every failure, including denied permission or no matching calendar,
        /// ends without a message.
        /// </summary>
        private async Task CancellaInCalendario(string id_prenotazione, string nome_calendario, string id_prenotazione_in_calendario)
        {
            Analytics.TrackEvent("GestionePrenotazioni | CancellaInCalendario");

            try
            {
                Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<CalendarPermission>();

                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The rationale answer is not used; permission is requested either way.
                    await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Calendar);

                    status = await CrossPermissions.Current.RequestPermissionAsync<CalendarPermission>();
                }

                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {

                    try
                    {
                        var calendars = await CrossCalendars.Current.GetCalendarsAsync();

                        List<Plugin.Calendars.Abstractions.Calendar> listacalendari = new List<Plugin.Calendars.Abstractions.Calendar>();

                        // Only calendars that accept edits are searched, and the first whose name
                        // matches exactly is used.
                        listacalendari = new List<Plugin.Calendars.Abstractions.Calendar>(calendars.Where((item) => item.CanEditEvents));

                        var _CalendarioTrovato = listacalendari.FirstOrDefault(x => x.Name == nome_calendario);

                        if (_CalendarioTrovato != null)
                        {
                            // The event is fetched by its stored id and deleted from the matched
                            // calendar; with no matching calendar nothing is deleted.
                            var calevent = await CrossCalendars.Current.GetEventByIdAsync(id_prenotazione_in_calendario);
                            await CrossCalendars.Current.DeleteEventAsync(_CalendarioTrovato, calevent);
                        }


                        return;

                    }
                    catch (FeatureNotSupportedException)
                    {
                        return;
                    }
                    catch (FeatureNotEnabledException)
                    {
                        return;
                    }
                    catch (PermissionException)
                    {
                        return;
                    }
                    catch (Exception)
                    {
                        return;
                    }


                }

            }
            catch (Exception)
            {
                return;
            }

        }


        /// <summary>
        /// Nothing is saved when leaving the page.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Reads IsVisiblePrenota from the navigation parameters, defaulting to false; if the
        /// bookings grid is showing, asks the server whether the client may see history and loads
        /// the bookings.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            IsVisiblePrenota = false;

            if (parameters.ContainsKey("IsVisiblePrenota"))
            {
                // Cast to bool, so a caller must pass a bool under this key.
                IsVisiblePrenota = (bool)parameters["IsVisiblePrenota"];
            }


            if (IsVisibleGridPrenotazioni == true)
            {

                IsVisibleStorico = await LeggiInformazioniMancanti.LeggiClienteVedeStorico();

                // With history allowed, the future range is marked active so the range buttons
                // show the choice; without it both stay inactive and LeggiPrenotazioni2 still
                // loads future bookings because index 0 is not active.
                if (IsVisibleStorico == true)
                {

                    ListaOrdinamenti[0].IsActive = false; // Passato
                    ListaOrdinamenti[0].Opacity = 0.5f;
                    ListaOrdinamenti[0].ColorePeriodo = Color.White;
                    ListaOrdinamenti[0].ColoreSfera = Color.Transparent;

                    ListaOrdinamenti[1].IsActive = true; // Futuro
                    ListaOrdinamenti[1].Opacity = 1.0f;
                    ListaOrdinamenti[1].ColorePeriodo = (Color)Application.Current.Resources["PrimaryColor"];
                    ListaOrdinamenti[1].ColoreSfera = (Color)Application.Current.Resources["PrimaryColor"];

                    await CreateList();
                }
                else
                {


                    await CreateList();
                }


            }

            // Cleared on every arrival, including when the requests grid is showing and nothing
            // was loaded.
            IsWaiting = false;

        }




        /// <summary>
        /// Shows the platform loader resolved through DependencyService, passing it an empty
        /// string.
        /// </summary>
        public void Show(string title = "un attimo...")
        {

            var deps = DependencyService.Get<ILoaderInterface>();
            deps.Show("");


        }

        /// <summary>
        /// Hides the loader; each call resolves it again through DependencyService.
        /// </summary>
        public void Hide()
        {

            var deps = DependencyService.Get<ILoaderInterface>();
            deps.Hide();





        }







    }

}
