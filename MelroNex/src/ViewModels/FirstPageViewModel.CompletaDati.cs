/*
 * Validates the registration form held in the view model's bound properties and, if it passes,
 * creates the customer through CreaClienteN and acts on the text reply. Each failing check shows
 * an alert and usually runs a shake command for the field. No check returns early, so every
 * problem is reported in one pass and ControlloOK gathers the result. Caller flags can skip the
 * surname, name, phone and email-confirmation checks, skip the post-registration notice and page
 * switch, or chain an automatic login with a customer id parsed from the reply.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MelroNex.Resources;
using FFImageLoading.Forms;
using MelroNex.Helpers;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigationAware, INavigatedAware
    { 

        private async Task CompletaDati(bool NoControlloCognome = false, 
            bool NoControlloNome = false, 
            bool NoControlloCellulare = false, 
            bool NoVerificaEmail = false, 
            bool NoAvvisoInvioPassword = false,
            bool FaiLoginAutomatico = false)
        {
            Analytics.TrackEvent("FirstPage | ScriviDati");

            // Starts true and is only ever set to false, so any failed check blocks the request
            // below while later checks still run.
            bool ControlloOK = true;

            if (!NoControlloCognome)
            {
                if (String.IsNullOrEmpty(Cognome))
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                    ShakeCommandCognome.Execute(null);
                    ControlloOK = false;
                }
                else
                {
                    // Trimming happens here only when the check runs; with NoControlloCognome set,
                    // the value is trimmed only inside the composed Descrizione below.
                    Cognome = Cognome.Trim();
                }
            }

            if (!NoControlloNome)
            {
                if (String.IsNullOrEmpty(Nome))
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                    ShakeCommandNome.Execute(null);
                    ControlloOK = false;
                }
                else
                {
                    Nome = Nome.Trim();
                }
            }

            // Null names become "" so the Trim calls below cannot throw, including when both name
            // checks were skipped by the flags.
            if (string.IsNullOrEmpty(Nome))
            {
                Nome = "";
            }

            if (string.IsNullOrEmpty(Cognome))
            {
                Cognome = "";
            }

            // Example: Nome "Anna", Cognome "" gives "Anna " and then "Anna"; two empty names give
            // " " and then "", which fails at the length check below. The result is capped at 50
            // characters.
            Descrizione = Nome.Trim() + " " + Cognome.Trim();
            Descrizione = Descrizione.Trim();
            if (Descrizione.Length > 50)
            {
                Descrizione = Descrizione.Substring(0, 50);
            }

            if (Descrizione == null)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                ShakeCommandD.Execute(null);
                ControlloOK = false;
            }
            else
            {
                Descrizione = Descrizione.Trim();

                // This catches an empty description even when the separate name and surname checks
                // were skipped.
                if (Descrizione.Length == 0)
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.DescrizioneNecessaria, AppResources.AlertOK);
                    ShakeCommandD.Execute(null);
                    ControlloOK = false;
                }
            }

            
            if (!NoControlloCellulare)
            {
                if (NCellulare == null)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.AlertMsgCellularePresente, AppResources.Registrazione);
                    ShakeCommandC.Execute(null);
                    ControlloOK = false;
                }
                else
                {
                    NCellulare = NCellulare.Trim();
                    // The length is measured after trimming, so " 3331234567 " becomes 10
                    // characters and passes. A value that fails both this check and the digit
                    // check shows two alerts.
                    if ((NCellulare.Length != 10) && (NCellulare.Length != 9))
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgCifreCellulare, AppResources.AlertOK);
                        ShakeCommandC.Execute(null);
                        ControlloOK = false;
                    }

                    // All returns true for an empty string, but an empty number has already failed
                    // the length check above.
                    if (!NCellulare.All(char.IsDigit))
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                        ShakeCommandC.Execute(null);
                        ControlloOK = false;
                    }
                }

                // The prefix is required only inside this block, so NoControlloCellulare also
                // skips it.
                if (PrefissoScelto == null)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.AlertMsgPrefissoPresente, AppResources.Registrazione);
                    ShakeCommandC.Execute(null);
                    ControlloOK = false;
                }
            }

            // Email is checked only while its field is shown. Null is treated as empty, and the
            // lowercased, trimmed value is written back to Email1.
            if (IsVisibleEmail)
            {
                Email1 = (Email1 ?? "").Trim().ToLower();
                if (String.IsNullOrEmpty(Email1))
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.EmailObbligatoria, AppResources.Registrazione);
                    ShakeCommandE.Execute(null);
                    ControlloOK = false;
                }
                else
                {
                    if (!Utility.IsValidEmail(Email1))
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.MsgValidazioneEmail, AppResources.Registrazione);
                        ShakeCommandE.Execute(null);
                        ControlloOK = false;
                    }
                    else
                    {
                        if (!NoVerificaEmail)
                        {
                            // The alert returns true for the Si button. Answering No fails the
                            // form without another message, so the user can correct the address.
                            // Only a confirmed address is checked for existence through
                            // VerificaEmail.
                            if (!await Application.Current.MainPage.DisplayAlert(Email1, AppResources.ConfermaPerFavoreLaTuaEmail, AppResources.Si, AppResources.No))
                            {
                                ControlloOK = false;
                            }
                            else
                            {
                                if (!await LeggiInformazioniMancanti.VerificaEmail(Email1))
                                {
                                    await App.Current.MainPage.DisplayAlert(Email1, AppResources.QuestoIndirizzoEmailNonEsiste, AppResources.AlertOK);
                                    ControlloOK = false;
                                }
                            }
                        }
                    }
                }
            }

            // The terms and privacy acceptances are checked whatever flags the caller passed.
            if (!CondizioniGenerali)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AccettaCondizioniGenerali, AppResources.AlertOK);
                ControlloOK = false;
            }

            if (!Privacy)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AccettaPrivacy, AppResources.AlertOK);
                ControlloOK = false;
            }

            if (ControlloOK)
            {
                // The button stays disabled while the request is awaited. It is re-enabled on the
                // success path only when the notice is shown, and on the error path.
                IsEnableBtnRegistra = false;
                string risposta = await CreaClienteN();
                // An empty reply leads to nothing further. A reply containing "OK" anywhere counts
                // as success.
                if (risposta != "")
                {
                    if (risposta.Contains("OK"))
                    {
                        if (NoAvvisoInvioPassword == false)
                        {
                            await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgRecuperoPswConSms, AppResources.AlertOK);
                            
                            NavigationParameters navigationParameters = new NavigationParameters
                            {
                                {"prefissoncellulare", PrefissoScelto},
                                {"NCellulare", NCellulare},
                            };
                            IsEnableBtnRegistra = true;
                            IsVisibleRegistrazioneConCellulare = false;
                            // The null-conditional call means no page change when nothing is
                            // subscribed to CambiaPagina.
                            CambiaPagina?.Invoke(1);
                        }

                        // This can run after the notice block above, so with default notice
                        // handling and FaiLoginAutomatico set, the page switches and then the
                        // login starts.
                        if (FaiLoginAutomatico)
                        {
                            // The id is read after the first "|": "OK|1234" gives index 2,
                            // Substring(3) gives "1234", and the id is 1234. Without "|", IndexOf
                            // returns -1 and the whole reply is parsed, which fails and leaves 0.
                            // The login is then skipped.
                            int posSeparatore = risposta.IndexOf("|");
                            int.TryParse(risposta.Substring(posSeparatore + 1), out var nIdCliente);
                            if (nIdCliente > 0)
                            {
                                // The id is stored on App before the password is read. The
                                // password is then put into Password, and FaiLogin receives the
                                // same id.
                                App.ID_ClienteNeutro = nIdCliente;
                                var kPsw = await LeggiInformazioniMancanti.LeggiPassword();
                                this.Password = kPsw;
                                FaiLogin(true, true, nIdCliente, false);
                            }
                        }
                    }
                    else
                    {
                        Analytics.TrackEvent("FirstPage | ScriviDati | NON VALIDO");

                        this.IsEnableBtnRegistra = true;

                        // A reply saying the customer already exists gets an extra line saying the
                        // password was sent. After the alert, it switches page the same way a
                        // success does.
                        if (risposta.Contains("esistente"))
                        {
                            risposta = $"{risposta}{Environment.NewLine}Abbiamo inviato un messaggio con la tua password per poter effettuare il login.";
                        }
                        await App.Current.MainPage.DisplayAlert(AppResources.Registrazione, risposta, AppResources.AlertOK);

                        // The check runs on the extended text, which still contains the marker
                        // word.
                        if (risposta.Contains("esistente"))
                        {
                            NavigationParameters navigationParameters = new NavigationParameters
                            {
                                {"prefissoncellulare", PrefissoScelto},
                                {"NCellulare", NCellulare},
                            };
                            IsEnableBtnRegistra = true;
                            IsVisibleRegistrazioneConCellulare = false;
                            CambiaPagina?.Invoke(1);
                        }
                    }
                }

            }
       }
    }

}
