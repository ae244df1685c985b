/*
 * Runs a Sign in with Apple login and then either logs the user in with stored credentials or
 * registers them first. It calls the platform Apple authenticator, reads the email, user id and
 * name fields from the result's properties, normalizes them, and looks up a missing email from the
 * Apple user id. VerificaEmail then picks the branch: a non-empty returned message is used as the
 * password for FaiLogin, while an empty one leads to a phone-number prompt, InizioRegistrazione, a
 * second VerificaEmail and then FaiLogin. These steps share state through view-model properties
 * such as appleUserID, Password, emailDaAltroProvider, Nome, Cognome and Email1. Each failing step
 * shows an alert with its own code and returns.
 */
using Acr.UserDialogs;
using MelroNex.Resources;
using MelroNex.Models;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelroNex.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        /// <summary>
        /// Any scheme other than "Apple", a non-iOS platform or iOS below 13 leaves result null, so
        /// the method ends at the 3a alert. Most alerts below are not awaited, so the method
        /// returns while the alert is still on screen.
        /// </summary>
        public async Task appleOnClickedLogin(string scheme)
        {
            try
            {
                // Stays null unless the Apple branch below runs and succeeds.
                WebAuthenticatorResult result = null;

                // Failures of the authenticator, including cancellation of the Apple sheet, are
                // caught here as 4a rather than by the outer handlers.
                try
                {
                    if (scheme.Equals("Apple")
                        && DeviceInfo.Platform == DevicePlatform.iOS
                        && DeviceInfo.Version.Major >= 13)
                    {
                        // Requests both email and full-name scopes; later steps still handle a
                        // result that carries neither, because the code has to work when those
                        // values are absent.
                        result = await AppleSignInAuthenticator.AuthenticateAsync(new AppleSignInAuthenticator.Options { IncludeEmailScope = true, IncludeFullNameScope = true });
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.MainPage.DisplayAlert("Login (4a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                    return;
                }

                if (result != null)
                {
                    string emailUtente = "";
                    string vAppleUserID = "";

                    // TryGetValue leaves the out variable null when a key is missing, so both
                    // names may be null from here on.
                    result.Properties.TryGetValue("givenName", out string vgivenName);
                    result.Properties.TryGetValue("surName", out string vsurName);

                    try
                    {
                        if (result.Properties.TryGetValue("email", out var email) && !string.IsNullOrEmpty(email))
                        {
                            emailUtente = email;
                        }

                        // nameIdentifier is the first source of the Apple user id; a non-empty
                        // user_id read in the Apple block below replaces it.
                        if (result.Properties.TryGetValue("nameIdentifier", out var nameidentifier) && !string.IsNullOrEmpty(nameidentifier))
                        {
                            vAppleUserID = nameidentifier;
                        }

                        if (scheme == "Apple")
                        {
                            // A non-empty "name" property overrides the givenName read earlier.
                            if (result.Properties.TryGetValue("name", out var name) && !string.IsNullOrEmpty(name))
                            {
                                vgivenName = name;
                            }

                            if (result.Properties.TryGetValue("user_id", out var user_id) && !string.IsNullOrEmpty(user_id))
                            {
                                vAppleUserID = user_id;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.Current.MainPage.DisplayAlert("Login (5a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                        return;
                    }

                    try
                    {
                        // Stored on the view model because the fallback lookup in the no-user
                        // branch reads this.appleUserID rather than the local variable.
                        this.appleUserID = vAppleUserID;
                    }
                    catch (Exception ex)
                    {
                        Application.Current.MainPage.DisplayAlert("Login (6a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                        return;
                    }

                    try
                    {
                        // surName e givenName in realtà sono rispettivamente cognome e nome...
                        if (!string.IsNullOrEmpty(emailUtente))
                        {
                            // Values may arrive URL-encoded: an email like x%40y becomes x@y and a
                            // name like Anna+Maria becomes "Anna Maria".
                            emailUtente = emailUtente.Replace("%40", "@");
                        }
                        if (!string.IsNullOrEmpty(vsurName))
                        {
                            vsurName = vsurName.Replace("+", " ");
                        }
                        if (!string.IsNullOrEmpty(vgivenName))
                        {
                            vgivenName = vgivenName.Replace("+", " ");
                        }
                    }
                    catch (Exception ex)
                    {
                        Application.Current.MainPage.DisplayAlert("Login (7a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                        return;
                    }

                    // For Apple, an empty email is filled from the Apple user id; if that lookup
                    // also returns empty, the fallback below runs.
                    if (scheme == "Apple" && String.IsNullOrEmpty(emailUtente))
                    {
                        try
                        {
                            emailUtente = await RicavaEmailDaAppleUserID(vAppleUserID);
                        }
                        catch (Exception ex)
                        {
                            Application.Current.MainPage.DisplayAlert("Login (8a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                            return;
                        }
                    }

                    // 1^ Verifica se l'utente ha già fatto il login
                    string mMessaggioRitornato = "";
                    try
                    {
                        // A non-empty return is treated as the stored password for an existing
                        // user; an empty one means no user was found for this email.
                        mMessaggioRitornato = await VerificaEmail(emailUtente);
                    }
                    catch (Exception ex)
                    {
                        Application.Current.MainPage.DisplayAlert("Login (9a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                        return;
                    }

                    // Runs only when both the lookup and the email are empty; a non-empty email
                    // with no message skips straight to registration.
                    if (String.IsNullOrEmpty(mMessaggioRitornato) && String.IsNullOrEmpty(emailUtente)) /* nessun utente trovato con quella mail oppure con apple user ID */
                    {
                        // Provo a chiedermi di nuovo con l'user ID Apple
                        if (!String.IsNullOrEmpty(this.appleUserID))
                        {
                            // Provo a chiedermi la mail di nuovo
                            string email2Apple = "";
                            try
                            {
                                // The returned string is read as "email|message": empty or a lone
                                // "|" gives a generated identity, otherwise it is split at the
                                // first pipe.
                                email2Apple = await OttieniDatiTramiteAppleUserID(this.appleUserID);
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("Login (15a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                                return;
                            }

                            // With no data from the user id, a placeholder identity is built so
                            // registration can still proceed.
                            if (string.IsNullOrEmpty(email2Apple))
                            {
                                Random random = new Random();
                                // Repeats the digit string four times and picks one random
                                // character from each copy, giving four digits such as "4071", so
                                // the name becomes "Utente 4071".
                                string rndpwd = new string(Enumerable.Repeat("1234567890", 4).Select(s => s[random.Next(s.Length)]).ToArray());

                                vgivenName = "Utente " + rndpwd;
                                vsurName = "Apple";

                                this.IsVisibleEmail = true; // rendo visibile cmq la mail
                                // The "N" format gives 32 hex digits with no hyphens, so each
                                // generated email is unique per call.
                                emailUtente = Guid.NewGuid().ToString("N") + "@nomail.com";
                            }
                            else if (email2Apple == "|") /* secondo accesso ad Apple sign, perchè non ritorna nome, cognome e mail E NON DEVI PIU' CHIEDERLA */
                            {
                                Random random = new Random();
                                string rndpwd = new string(Enumerable.Repeat("1234567890", 4).Select(s => s[random.Next(s.Length)]).ToArray());

                                vgivenName = "Utente " + rndpwd;
                                vsurName = "Apple";

                                this.IsVisibleEmail = true; // rendo visibile cmq la mail
                                emailUtente = Guid.NewGuid().ToString("N") + "@nomail.com";
                            }
                            else
                            {
                                // Splits at the first pipe: "a|b" yields email "a" and message
                                // "b", which leads to the direct-login branch; "a|" yields an
                                // empty message, which leads to registration with email "a".
                                int posiz = email2Apple.IndexOf("|");
                                if (posiz > -1)
                                {
                                    emailUtente = email2Apple.Substring(0, posiz);
                                    mMessaggioRitornato = email2Apple.Substring((posiz + 1));
                                }
                                else
                                {
                                    // A string with no pipe at all is not used as an email; a
                                    // placeholder identity is generated as in the empty case.
                                    Random random = new Random();
                                    string rndpwd = new string(Enumerable.Repeat("1234567890", 4).Select(s => s[random.Next(s.Length)]).ToArray());

                                    vgivenName = "Utente " + rndpwd;
                                    vsurName = "Apple";

                                    this.IsVisibleEmail = true; // rendo visibile cmq la mail
                                    emailUtente = Guid.NewGuid().ToString("N") + "@nomail.com";
                                }
                            }
                        }
                    }

                    // Empty message means the user is not registered yet, so the registration path
                    // is taken.
                    if (String.IsNullOrEmpty(mMessaggioRitornato))
                    {
                        if (!string.IsNullOrEmpty(emailUtente))
                        {
                            bool richiedeNome = false;
                            bool richiedeCognome = false;

                            try
                            {
                                // The names may be null or empty here; terms and privacy
                                // acceptance are set on the user's behalf.
                                this.Cognome = vsurName;
                                this.Nome = vgivenName;
                                this.IsVisibleEmail = true; // rendo visibile cmq la mail
                                this.Email1 = emailUtente;
                                this.CondizioniGenerali = true;
                                this.Privacy = true;

                                // Verifico se è vuoto il nome
                                if (string.IsNullOrEmpty(this.Nome))
                                {
                                    // These flags are passed to InizioRegistrazione so it can ask
                                    // for whichever name part is missing.
                                    richiedeNome = true;
                                }
                                else
                                {
                                    richiedeNome = false;
                                }

                                // Verifico se è vuoto il cognome
                                if (string.IsNullOrEmpty(this.Cognome))
                                {
                                    richiedeCognome = true;
                                }
                                else
                                {
                                    richiedeCognome = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("Login (10a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                                return;
                            }

                            // The prompt is not cancellable, so a valid number is the only way out
                            // of this loop; exceptions from it reach the outer handlers.
                            bool esci = false;
                            string prefissoCell = "";
                            while (esci == false)
                            {
                                var cellPromptResult = await UserDialogs.Instance.PromptAsync(new PromptConfig()
                                {
                                    InputType = InputType.Phone,
                                    OkText = AppResources.Salva,
                                    Title = AppResources.AlertMsgCellularePresente,
                                    Message = AppResources.InserisciNumCellulare,
                                    IsCancellable = false,
                                    MaxLength = 13,
                                    Placeholder = "+39",
                                    Text = "+39"
                                });

                                // Accepts only Ok with 12 or 13 characters, e.g. "+39" followed by
                                // 10 digits is 13; other input silently shows the prompt again.
                                if ((cellPromptResult.Ok) && (!string.IsNullOrWhiteSpace(cellPromptResult.Text) &&
                                  (cellPromptResult.Text.Length == 13 || cellPromptResult.Text.Length == 12)))
                                {
                                    // Controllo il formato del cellulare (prefisso e cifre)

                                    if (!cellPromptResult.Text.Substring(1).All(char.IsDigit))
                                    {
                                        // Voleva inserire me, ma sbaglia carattere
                                        await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                                    }
                                    else
                                    {
                                        // The first character must be '+', so a number typed
                                        // without the prefix is rejected even if all digits.
                                        if (cellPromptResult.Text.Substring(0, 1) != "+")
                                        {
                                            await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                                        }
                                        else
                                        {
                                            // OK - esce
                                            prefissoCell = cellPromptResult.Text;
                                            esci = true;
                                        }
                                    }
                                }
                            }

                            // Takes exactly three characters as the prefix, matching the "+39"
                            // default; with "+39" and 10 digits the number gets the 10 digits.
                            // Other country-code lengths are split at the same position.
                            this.PrefissoScelto = prefissoCell.Substring(0, 3);
                            this.NCellulare = prefissoCell.Substring(3);

                            try
                            {
                                // Registers rather than logs in; the boolean arguments carry the
                                // name flags computed above.
                                await InizioRegistrazione(false, true, richiedeNome, richiedeCognome, true, false); // non facciamo il login ma la registrazione
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("Login (11a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                                return;
                            }

                            try
                            {
                                // Queried again after registration so the returned message can be
                                // used as the password for the login that follows.
                                mMessaggioRitornato = await VerificaEmail(emailUtente);
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("Login (12a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                                return;
                            }

                            try
                            {
                                // Password and emailDaAltroProvider must be set before FaiLogin,
                                // which runs the login with them.
                                this.Password = mMessaggioRitornato;
                                this.emailDaAltroProvider = emailUtente;
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("Login (13a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                                return;
                            }

                            try
                            {
                                // FaiLogin is not awaited here, so only exceptions thrown before
                                // its first await reach this handler.
                                FaiLogin(true, false, 0, false);
                            }
                            catch (Exception ex)
                            {
                                Application.Current.MainPage.DisplayAlert("Login (14a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                                return;
                            }

                            // Clears the phone value once login has been started.
                            prefissoCell = null;
                        }
                        else
                        {
                            // Reached when no email could be found or generated for a user with no
                            // stored message.
                            Application.Current.MainPage.DisplayAlert("Login (4a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
                            return;
                        }
                    }
                    else if (!String.IsNullOrEmpty(mMessaggioRitornato) && !string.IsNullOrEmpty(emailUtente))
                    {
                        try
                        {
                            // Mi aveva già lasciato OK ed utilizzo le credenziali in automatico procedendo con il login.
                            this.Password = mMessaggioRitornato;
                            this.emailDaAltroProvider = emailUtente;
                        }
                        catch (Exception ex)
                        {
                            Application.Current.MainPage.DisplayAlert("Login (15a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                            return;
                        }

                        try
                        {
                            FaiLogin(true, false, 0, false);
                        }
                        catch (Exception ex)
                        {
                            Application.Current.MainPage.DisplayAlert("Login (16a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
                            return;
                        }
                    }
                    else
                    {
                        // Reached when a message was returned but the email is empty, which gives
                        // no login credentials.
                        Application.Current.MainPage.DisplayAlert("Login (4a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
                        return;
                    }

                    // Clears the local credential values once login has been started.
                    emailUtente = null;
                    vgivenName = null;
                    vsurName = null;
                    mMessaggioRitornato = null;
                }
                else
                {
                    // Reached when authentication did not run or gave no result.
                    Application.Current.MainPage.DisplayAlert("Login (3a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
                }
            }
            catch (OperationCanceledException)
            {
                // Reached only by cancellations the inner handlers do not catch, such as those
                // from the phone prompt loop or its awaited alerts.
                Console.WriteLine("Login canceled.");
                Application.Current.MainPage.DisplayAlert("Login (2a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
            }
            catch (Exception ex)
            {
                // Catches any other exception outside the inner handlers and shows its message
                // under code 1a.
                Console.WriteLine("Failed: " + ex.Message);
                Application.Current.MainPage.DisplayAlert("Login (1a)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia" + Environment.NewLine + "" + ex.Message, "OK");
            }
        }

    }
}
