/*
 * Signs the user in through an external identity provider, then logs in an existing account or
 * registers a new one. The Apple scheme on iOS 13 or later uses native Apple sign-in; every other
 * case opens a web authentication page and waits for the app callback. The returned properties
 * give the email, names, picture and user ID, with Apple-specific keys taking precedence for
 * Apple. VerificaEmail then picks the branch: an existing account goes straight to FaiLogin, while
 * an unknown email first collects a phone number and runs InizioRegistrazione. Each failure path
 * shows the same alert, with a numbered title that tells which path failed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Prism;
using Prism.Common;
using System.Security.Cryptography;
using Prism.Navigation;
using Prism.Mvvm;
using MelroNex.Models;
using MelroNex.Views;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Prism.Services.Dialogs;
using MelroNex.Resources;
using System.Net.Http;
using DebounceMonitoring;
using Xamarin.Essentials;
using static Xamarin.Essentials.WebAuthenticator;
using static Xamarin.Essentials.AppleSignInAuthenticator;
using Xamarin.Forms.Internals;

namespace MelroNex.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The scheme is matched by exact, case-sensitive comparison, and only "Apple" and
        /// "Facebook" get special handling; a null scheme throws at the first Equals and ends in
        /// the "Login (1)" alert.
        /// </summary>
        private async Task ShowAuth(string scheme)
        {
            try
            {
                WebAuthenticatorResult r = null;

                // All three conditions must hold, so Apple on iOS 12 or on Android falls through
                // to the web flow below.
                if (scheme.Equals("Apple")
                    && Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS
                    && Xamarin.Essentials.DeviceInfo.Version.Major >= 13)
                {
                    // Use Native Apple Sign In API's
                    r = await AppleSignInAuthenticator.AuthenticateAsync(
                        new AppleSignInAuthenticator.Options
                        {
                            IncludeEmailScope = true,
                            IncludeFullNameScope = true
                        });
                }
                else
                {
                    // Use Web Authenticator
                    string authorizationServerIdentifier = "";
                    // The provider page receives the custom app ID when it is positive, otherwise
                    // the package name; with an ID of 7 the identifier is "7".
                    if (App.ID_BarbiereAppPersonalizzata > 0)
                    {
                        authorizationServerIdentifier = App.ID_BarbiereAppPersonalizzata.ToString();
                    }
                    else
                    {
                        authorizationServerIdentifier = Xamarin.Essentials.AppInfo.PackageName;
                    }

                    // The request URL is authenticationUrl followed by the scheme, a pipe and the
                    // identifier; for scheme "Facebook" and ID 7 it ends with "Facebook|7".
                    var authUrl = new System.Uri(authenticationUrl + scheme + "|" + authorizationServerIdentifier);
                    var callbackUrl = new System.Uri("xamarinessentials://");
                    r = await WebAuthenticator.AuthenticateAsync(authUrl, callbackUrl);
                }

                // A null result skips all account handling and shows the "Login (3)" alert.
                if (r != null)
                {
                    string email = "";
                    string pictureUrl = "";
                    string userID = "";

                    if (r.Properties.TryGetValue("email", out string emailApp) && !string.IsNullOrEmpty(emailApp))
                    {
                        email = emailApp;
                    }
                    // givenName and surName stay null when the keys are absent; the null checks
                    // further down allow for this.
                    r.Properties.TryGetValue("givenName", out string givenName);
                    r.Properties.TryGetValue("surName", out string surName);
                    if (r.Properties.TryGetValue("picture", out string pictureApp) && !string.IsNullOrEmpty(pictureApp))
                    {
                        pictureUrl = pictureApp;
                    }
                    if (r.Properties.TryGetValue("nameIdentifier", out string nameIdentifierApp) && !string.IsNullOrEmpty(nameIdentifierApp))
                    {
                        userID = nameIdentifierApp;
                    }
                    // For Apple, "name" replaces givenName and "user_id" replaces the
                    // nameIdentifier value, but only when those keys are present and non-empty.
                    if (scheme == "Apple")
                    {
                        if (r.Properties.TryGetValue("name", out string nameApp) && !string.IsNullOrEmpty(nameApp))
                        {
                            givenName = nameApp;
                        }
                        if (r.Properties.TryGetValue("user_id", out string user_idApp) && !string.IsNullOrEmpty(user_idApp))
                        {
                            userID = user_idApp;
                        }
                    }

                    // The ID and photo URL are kept in fields for later use; schemes other than
                    // Facebook and Apple store nothing here.
                    switch (scheme)
                    {
                        case "Facebook":
                            facebookID = userID;
                            facebookPhotoURL = pictureUrl;
                            break;
                        case "Apple":
                            appleUserID = userID;
                            break;
                    }


                    if (!string.IsNullOrEmpty(email))
                    {
                        email = email.Replace("%40", "@");
                    }
                    if (!string.IsNullOrEmpty(surName))
                    {
                        surName = surName.Replace("+", " ");
                    }
                    if (!string.IsNullOrEmpty(givenName))
                    {
                        givenName = givenName.Replace("+", " ");
                    }

                    // When Apple returned no email, it is looked up from the Apple user ID, so
                    // this lookup must follow the Apple overrides above.
                    if (string.IsNullOrEmpty(email) && scheme == "Apple")
                    {
                        email = await RicavaEmailDaAppleUserID(userID);
                    }

                    string emailVerifica = await VerificaEmail(email);

                    // An empty VerificaEmail result together with a known email means the account
                    // does not exist yet, so the registration path runs.
                    if (string.IsNullOrEmpty(emailVerifica) && !string.IsNullOrEmpty(email))
                    {
                        Cognome = surName;
                        Nome = givenName;
                        IsVisibleEmail = true;
                        Email1 = email;
                        // Registration through a provider accepts the terms and privacy flags
                        // without asking the user.
                        CondizioniGenerali = true;
                        Privacy = true;
                        // These flags tell InizioRegistrazione whether the name or surname still
                        // has to be collected because the provider did not supply it.
                        bool richiedeNome = false;
                        bool richiedeCognome = false;
                        if (string.IsNullOrEmpty(Nome))
                        {
                            richiedeNome = true;
                        }
                        else
                        {
                            richiedeNome = false;
                        }
                        if (string.IsNullOrEmpty(Cognome))
                        {
                            richiedeCognome = true;
                        }
                        else
                        {
                            richiedeCognome = false;
                        }

                        bool continua = false;
                        string prefissoCell = "";
                        // The prompt cannot be cancelled, and the loop repeats until the input is
                        // 12 or 13 characters long, starts with '+' and has only digits after it.
                        // Input of any other length re-prompts with no alert.
                        do
                        {
                            PromptResult cellPromptResult = await UserDialogs.Instance.PromptAsync(new PromptConfig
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

                            // The digit check comes before the '+' check; "393331234567" passes
                            // the digit check but fails on the missing '+'.
                            if (cellPromptResult.Ok && !string.IsNullOrWhiteSpace(cellPromptResult.Text) && (cellPromptResult.Text.Length == 13 || cellPromptResult.Text.Length == 12))
                            {
                                if (!cellPromptResult.Text.Substring(1).All(char.IsDigit))
                                {
                                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                                }
                                else if (cellPromptResult.Text.Substring(0, 1) != "+")
                                {
                                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                                }
                                else
                                {
                                    prefissoCell = cellPromptResult.Text;
                                    continua = true;
                                }
                            }

                        } while (!continua);

                        // The first three characters become the prefix: "+393331234567" gives
                        // "+39" and "3331234567".
                        PrefissoScelto = prefissoCell.Substring(0, 3);
                        NCellulare = prefissoCell.Substring(3);

                        await InizioRegistrazione(false, true, richiedeNome, richiedeCognome, true, false);

                        // VerificaEmail is called again after registration, and its result becomes
                        // the Password that FaiLogin uses.
                        Password = await VerificaEmail(email);

                        // FaiLogin reads emailDaAltroProvider and Password, so both must be set
                        // before this call.
                        emailDaAltroProvider = email;
                        await FaiLogin(true, false, 0, false);
                        prefissoCell = null;
                    }
                    else if (!string.IsNullOrEmpty(emailVerifica) && !string.IsNullOrEmpty(email))
                    {
                        Password = emailVerifica;
                        emailDaAltroProvider = email;
                        await FaiLogin(true, false, 0, false);
                    }
                    else
                    {
                        // Reached when no email could be obtained, including an Apple lookup that
                        // returned nothing.
                        await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert("Login (4)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
                    }

                    email = null;
                    givenName = null;
                    surName = null;
                }
                else
                {
                    await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert("Login (3)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
                }
            }
            catch (OperationCanceledException e)
            {
                System.Console.WriteLine("Login canceled.");
                _ = System.String.Empty;
                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert("Login (2)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed: " + ex.Message);
                _ = System.String.Empty;
                await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert("Login (1)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
            }
        }
    }
}
