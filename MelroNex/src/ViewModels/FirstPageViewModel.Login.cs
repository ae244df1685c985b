/*
 * Validates the phone number and password typed on the first page, then clears any previous
 * session and calls the string-returning Login overload, whose reply is a pipe-separated record.
 * On success it saves identifiers and credentials locally and, if the app is tied to one barber,
 * may link the customer to that barber through AssociaBarbiereCliente. Navigation then depends on
 * the AlertaAppPersonalizzata flag and on App.ID_Barbiere. Failed checks show alerts and run the
 * shake commands, and a reply without "OK" is shown to the user as the alert message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MelroNex.Views;
using Xamarin.Essentials;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using MelroNex.Resources;
using MelroNex.Models;
using MelroNex.Helpers;

namespace MelroNex.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {

        /// <summary>
        /// NoControlloCellulare and NoControlloPassword skip their checks, NoLogOutGoogle is
        /// forwarded to Utility.ClienteLogOut, and ID_ClienteNeutroGiaTrovato is passed on to the
        /// inner Login call.
        /// </summary>
        public async Task Login(bool NoControlloCellulare = false, bool NoControlloPassword = false, bool NoVerificaEmail = false, bool NoAvvisoInvioPassword = false, bool NoLogOutGoogle = false, bool FaiLoginAutomatico = false, int ID_ClienteNeutroGiaTrovato = 0)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | FaiLogin");
            bool controlliOK = true;
            // Every check below runs even after an earlier one fails, so one tap can show several
            // alerts and shakes in a row; controlliOK only records that at least one failed.
            if (!NoControlloCellulare)
            {
                if (string.IsNullOrEmpty(NCellulare))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgCellularePresente, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    controlliOK = false;
                }
                else
                {
                    // Nine or ten characters are accepted; length and digit checks are
                    // independent, so "33312345ab" passes the length test and fails only the digit
                    // test.
                    if (NCellulare.Length != 10 && NCellulare.Length != 9)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgCifreCellulare, AppResources.AlertOK);
                        ShakeCommandC.Execute(null);
                        controlliOK = false;
                    }

                    // Only reached for a non-empty string, because All would return true on an
                    // empty one.
                    if (NCellulare.All(Char.IsDigit) == false)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                        ShakeCommandC.Execute(null);
                        controlliOK = false;
                    }
                }
            }

            if (!NoControlloPassword)
            {
                if (string.IsNullOrEmpty(Password))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertPassword, AppResources.AlertOK);
                    ShakeCommandP.Execute(null);
                    controlliOK = false;
                }
                else
                {
                    // The password must be exactly six digits; "12a456" fails only the digit
                    // check, while "1234567" fails only the length check.
                    if (Password.Length != 6)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertPasswordNCifre, AppResources.AlertOK);
                        ShakeCommandP.Execute(null);
                        controlliOK = false;
                    }

                    if (Password.All(Char.IsDigit) == false)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, AppResources.AlertPasswordSoloNumeri, AppResources.AlertOK);
                        ShakeCommandP.Execute(null);
                        controlliOK = false;
                    }
                }
            }

            // Only when every enabled check passed; otherwise the method ends after the alerts.
            if (controlliOK)
            {
                // Logging out first clears the stored session before new values are written below.
                await Utility.ClienteLogOut(NoLogOutGoogle);
                string rispostaLogin = await Login(ID_ClienteNeutroGiaTrovato);
                // Success means "OK" appears anywhere in the reply, not only at its start.
                if (rispostaLogin.Contains("OK"))
                {
                    // Field 0 is the status, so Pos starts at 1; "OK|12|34|1|7|Name|g1|g2|x|pp"
                    // yields ID_ClienteNeutro 12, ID_Cliente 34, flag 1, ID_Barbiere 7,
                    // NomeBarbiere "Name", the two GUIDs g1 and g2, and PayPalID "pp".
                    string[] result = rispostaLogin.Split('|');
                    int Pos = 1;
                    int ID_ClienteNeutro = 0;
                    int ID_Barbiere = 0;
                    int AlertaAppPersonalizzata = 0;
                    int ID_Cliente = 0;
                    string NomeBarbiere = "";
                    string GUID_ClienteNeutro = "";
                    string GUID_Barbiere = "";
                    string PayPalID = "";
                    // A shorter reply leaves the remaining fields at 0 or "", and a field that
                    // fails to parse as a number also becomes 0.
                    if (result.Length > Pos) { int.TryParse(result[Pos], out ID_ClienteNeutro); Pos++; }
                    if (result.Length > Pos) { int.TryParse(result[Pos], out ID_Cliente); Pos++; }
                    if (result.Length > Pos) { int.TryParse(result[Pos], out AlertaAppPersonalizzata); Pos++; }
                    if (result.Length > Pos) { int.TryParse(result[Pos], out ID_Barbiere); Pos++; }
                    if (result.Length > Pos) { NomeBarbiere = result[Pos]; Pos++; }
                    if (result.Length > Pos) { GUID_ClienteNeutro = result[Pos]; Pos++; }
                    if (result.Length > Pos) { GUID_Barbiere = result[Pos]; Pos++; }
                    // The eighth field is stepped over without being read.
                    if (result.Length > Pos) { Pos++; }
                    if (result.Length > Pos) { PayPalID = result[Pos]; Pos++; }

                    //salvo i dati del cliente che ha effettuato il login
                    await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(ID_ClienteNeutro);
                    // The device is registered only when an FCM token is already present.
                    if (!string.IsNullOrEmpty(App.TokenFCM))
                        App.AddDeviceUser(App.TokenFCM);
                    await ScriviLeggiDatiLocali.ScriviGUID_ClienteNeutro(GUID_ClienteNeutro);
                    await ScriviLeggiDatiLocali.ScriviNCellulare(NCellulare);
                    await ScriviLeggiDatiLocali.ScriviPassword(Password);

                    // Runs when the app belongs to a specific barber and the reply names another
                    // barber or none (ID_Barbiere 0).
                    if (App.ID_BarbiereAppPersonalizzata > 0 && ID_Barbiere != App.ID_BarbiereAppPersonalizzata)
                    {
                        string rispostaAssocia = await AssociaBarbiereCliente(App.ID_BarbiereAppPersonalizzata);
                        //se ha associato il barbiere della app con il cliente faccio la lettura corretta dei dati
                        if (rispostaAssocia.Contains("OK"))
                        {
                            // The first three characters of the reply are skipped, so "OK|55" sets
                            // ID_Cliente to 55.
                            int.TryParse(rispostaAssocia.Substring(3), out ID_Cliente);

                            GUID_Barbiere = await LeggiInformazioniMancanti.LeggiGUIDBarbiere();

                            ID_Barbiere = App.ID_BarbiereAppPersonalizzata;
                            // Forcing the flag to 1 makes the branch below store the barber data
                            // for the newly linked barber.
                            AlertaAppPersonalizzata = 1;
                            await LeggiInformazioniMancanti.LeggiNomeBarbiere();

                            // The name is read from Settings after LeggiNomeBarbiere has run, so
                            // these two steps must stay in this order.
                            NomeBarbiere = Settings.NomeBarbiere;
                        }
                    }

                    // With flag 1 the barber data is stored and the user continues into the app;
                    // any other value sends them back to choose or scan.
                    if (AlertaAppPersonalizzata == 1)
                    {
                        await ScriviLeggiDatiLocali.ScriviID_Barbiere(ID_Barbiere);
                        await ScriviLeggiDatiLocali.ScriviGUID_Barbiere(GUID_Barbiere);
                        await ScriviLeggiDatiLocali.ScriviID_Cliente(ID_Cliente);
                        await ScriviLeggiDatiLocali.ScriviPayPalID(PayPalID);
                        Settings.NomeBarbiere = NomeBarbiere;

                        //se è stato scelto un negozio alla registrazione, che corrisponde alla app personalizzata, apro la pagina del calendario
                        if (App.ID_Barbiere == 0)
                        {
                            // App.ID_Barbiere still being 0 after the writes is treated as
                            // incomplete data: the user is alerted, logged out and returned to
                            // FirstPage. iOS navigates with the relative name, other platforms
                            // with "/FirstPage", which resets the navigation stack. IsWaiting
                            // stays true while this runs.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await Application.Current.MainPage.DisplayAlert("ATTENZIONE", "Alcuni dati non sono stati recuperati correttamente, per favore effettua nuovamente il Login.", "OK");

                                IsWaiting = true;
                                await Utility.ClienteLogOut();

                                await _navigationService.NavigateAsync("FirstPage");
                                IsWaiting = false;
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("ATTENZIONE", "Alcuni dati non sono stati recuperati correttamente, per favore effettua nuovamente il Login.", "OK");

                                IsWaiting = true;
                                await Utility.ClienteLogOut();

                                await _navigationService.NavigateAsync("/FirstPage");
                                IsWaiting = false;
                            }
                        }
                        else
                        {
                            // Both platforms go to MainPage in the same way.
                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                await _navigationService.NavigateAsync("MainPage");
                            }
                            else
                            {
                                await _navigationService.NavigateAsync("MainPage");
                            }
                        }

                    }
                    else
                    {
                        // The "refresh" parameter tells the destination page to reload.
                        var navigationParameters = new NavigationParameters();
                        navigationParameters.Add("refresh", true);

                        // An app tied to a barber returns to FirstPage; otherwise the user goes to
                        // ScansionaSubito.
                        if (App.ID_BarbiereAppPersonalizzata > 0)
                            await _navigationService.NavigateAsync("FirstPage", navigationParameters);
                        else
                            await _navigationService.NavigateAsync("ScansionaSubito", navigationParameters);
                    }
                }
                else
                {
                    // Tracks the failed login before the server reply is shown as the alert text.
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Login | Login | NON VALIDO");

                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch, rispostaLogin, AppResources.AlertOK);
                }
            }
        }
    }
}
