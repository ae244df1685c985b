/*
 * Handles the result of a Google sign-in. It normalizes the returned email, then asks
 * VerificaEmail for a stored password. If a password comes back, it logs in directly with
 * FaiLogin. If none comes back, it prefills the registration fields, loops a phone prompt until a
 * valid number is entered, and registers through InizioRegistrazione. It then queries
 * VerificaEmail again and logs in. A null googleUser only shows the caller's message.
 */
using System;
using System.Threading.Tasks;
using MelroNex.Models;
using MelroNex.Resources;
using MelroNex.Services;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using MonkeyCache.FileStore;
using Acr.UserDialogs;
using System.Windows.Input;
using static Xamarin.Essentials.Permissions;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Linq;
using DebounceMonitoring;
using Plugin.LocalNotification;
using Xamarin.Essentials;
#pragma warning disable CS0618

namespace MelroNex.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        public async Task PressWasDone(GoogleUser googleUser, string message)
        {
            if (googleUser != null)
            {
                string name = "";
                string email = "";
                email = googleUser.Email;
                name = googleUser.Name;
                if (!string.IsNullOrEmpty(email))
                {
                    // "%40" is the URL-encoded form of "@", so an address such as name%40host
                    // becomes name@host before the lookup.
                    email = email.Replace("%40", "@");
                }
                else
                {
                    email = "";
                }

                // Three cases follow. An empty password with a non-empty email means a new user. A
                // password plus an email means an existing account. An empty email always ends in
                // the failure alert.
                string password = await VerificaEmail(email);
                if ((string.IsNullOrEmpty(password))
                    && (!string.IsNullOrEmpty(email)))
                {
                    //Questo è il caso di un nuovo utente
                    this.Cognome = name; this.Nome = "";
                    // The whole Google display name goes into Cognome and Nome is cleared. So
                    // nameIsMandatory below is always true, and surnameIsMandatory is true only
                    // when the Google name was empty.
                    this.IsVisibleEmail = true;
                    this.Email1 = email;
                    this.CondizioniGenerali = true;
                    this.Privacy = true;

                    bool nameIsMandatory;
                    if (String.IsNullOrEmpty(this.Nome))
                        nameIsMandatory = true;
                    else
                        nameIsMandatory = false;

                    bool surnameIsMandatory;
                    if (String.IsNullOrEmpty(this.Cognome))
                        surnameIsMandatory = true;
                    else
                        surnameIsMandatory = false;

                    bool controlloOk = false;
                    string wasValidatedNumber = "";
                    do
                    {
                        // The prompt is not cancellable and the loop only ends when controlloOk is
                        // set. The user cannot go on without entering a number that passes every
                        // check below.
                        var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                        {
                            InputType = InputType.Phone,                   // Specify the number type of input method keyboard display.
                            OkText = AppResources.Salva,       // OK button is the Positive button.
                            Title = AppResources.AlertMsgCellularePresente,
                            Message = AppResources.InserisciNumCellulare,
                            IsCancellable = false,
                            MaxLength = 13,                 // Set the number size
                            Placeholder = "+39",    // Hint text in the input box.
                            Text = "+39"
            });

                        // Input of any length other than 12 or 13 characters reprompts with no
                        // alert. For example, the prefilled "+39" alone is 3 characters and is
                        // simply asked again.
                        if (result.Ok && !String.IsNullOrWhiteSpace(result.Text)
                                && (result.Text.Length == 13 || result.Text.Length == 12))
                        {
                            // Substring(1) skips the first character, because that position is
                            // checked separately for "+" just below.
                            bool soloNumeri = result.Text.Substring(1).All(Char.IsDigit);
                            if (soloNumeri == false)
                                await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                            else
                            {
                                if (result.Text.Substring(0, 1) != "+")
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.Registrazione, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);

                                }
                                else
                                {
                                    wasValidatedNumber = result.Text;
                                    controlloOk = true;
                                }
                            }
                        }
                    } while (!controlloOk);

                    // The first three characters become the prefix. For example, "+393331234567"
                    // gives PrefissoScelto "+39" and NCellulare "3331234567", so the split assumes
                    // a two-digit country code.
                    this.PrefissoScelto = wasValidatedNumber.Substring(0, 3);
                    this.NCellulare = wasValidatedNumber.Substring(3);


                    //Non c'è... fa direttamente la registrazione
                    await this.InizioRegistrazione(false, true, nameIsMandatory, surnameIsMandatory, true, false);

                    // The lookup is repeated after registration so that FaiLogin receives the
                    // password of the account that InizioRegistrazione has just created.
                    password = await VerificaEmail(email);

                    this.Password = password;
                    this.emailDaAltroProvider = email;
                    await this.FaiLogin(true, false, 0, true);
                }
                else
                {
                    //L'email c'era e vado avanti
                    if ((!string.IsNullOrEmpty(password))
                        && (!string.IsNullOrEmpty(email)))
                    {
                        // For an existing account, FaiLogin gets the same arguments as at the end
                        // of the new-user branch, so both paths end in the same login call.
                        this.Password = password;
                        this.emailDaAltroProvider = email;
                        await this.FaiLogin(true, false, 0, true);
                    }
                    else
                    {
                        // This alert is reached only when the email was null or empty, since every
                        // non-empty email is handled by one of the two branches above.
                        await Application.Current.MainPage.DisplayAlert("Login (G4)", "L'autenticazione NON ha avuto successo, saresti così gentile da riprovare oppure cambiare tipologia", "OK");
                    }
                }
            }
            else
            {
                //GoogleUser nullo per errore strano e quindi messaggio di uscita
                await Application.Current.MainPage.DisplayAlert("Message", message, "Ok");
            }
        }
    }
}
