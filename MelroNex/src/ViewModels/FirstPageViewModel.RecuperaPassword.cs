/*
 * Handles a password-recovery request from the first page, in one async method of the view model.
 * It checks the entered mobile number, counts the attempt, and from the fourth attempt on offers a
 * help-desk email instead of calling the service. Otherwise, if the device is online, it asks the
 * user for a reply address, checks its format and that it exists, then posts the number and
 * address as JSON to a function endpoint. The outcome is shown in an alert, and the method also
 * sets the IsWaiting flag around the HTTP call.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using System;
using Prism.Mvvm;
using Xamarin.Forms;
using Prism.Navigation;
using MelroNex.Helpers;
using Acr.UserDialogs;
using System.Web;
using System.Linq;
using Xamarin.Essentials;
using Prism;
using MelroNex.Views;
using Prism.Unity;
using Prism.Unity.Ioc;
using Unity;
using MelroNex.Resources;
using System.Text;
using ZXing;
using Newtonsoft.Json;
using Settings = MelroNex.Helpers.Settings;
using System.Net.Http.Headers;

namespace MelroNex.ViewModels
{
    public partial class FirstPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        public async Task RecuperaPassword()
        {
            Analytics.TrackEvent("Login | RecuperaPassword", null);

            // Collects the result of all checks, so a number that is both too short and
            // non-numeric gets both alerts before the method stops.
            bool valido = true;

            if (NCellulare == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgCellularePresente, AppResources.AlertOK);
                ShakeCommandP.Execute(null);
                valido = false;
            }
            else
            {
                // Nine digits is the minimum accepted length, so "12345678" fails here.
                if (NCellulare.Length < 9)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    valido = false;
                }

                // Any non-digit, such as a space, "+" or "-", fails the check. The prefix is held
                // separately in PrefissoScelto.
                if (!NCellulare.All(char.IsDigit))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertMsgSoloCifreCellulare, AppResources.AlertOK);
                    ShakeCommandC.Execute(null);
                    valido = false;
                }
            }

            if (!valido)
            {
                return;
            }

            // The counter goes up on every attempt that passes the checks above, before
            // connectivity or the server result is known. Offline or failed attempts therefore
            // also count.
            Settings.NumeroRichiestePassword = Settings.NumeroRichiestePassword + 1;

            // With a stored count of 3, this attempt makes it 4, which is over the limit. The
            // service is no longer called, and only the support email is offered.
            if (Settings.NumeroRichiestePassword > 3)
            {
                // The body is built by putting the app name in place of "BarberShop" in the first
                // resource text, then adding the prefix, the number and the second resource text.
                if (await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.AlertRichiesteMassimeRaggiunte, AppResources.Si, AppResources.No))
                {
                    var EmailList = new List<string>();
                    EmailList.Add("help@helpdesk.example");

                    try
                    {
                        // Both catch blocks ignore failures: a device without mail support, or any
                        // other error, gives no feedback. The method then returns without calling
                        // the service.
                        await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage
                        {
                            Subject = AppResources.RecuperoPasswordCliente,
                            Body = AppResources.PrimoMsgRecuperoPassword.Replace("BarberShop", AppInfo.Name) + this.PrefissoScelto + this.NCellulare + AppResources.SecondoMsgRecuperoPassword,
                            To = EmailList,
                        });
                    }
                    catch (FeatureNotSupportedException)
                    {

                    }
                    catch (Exception)
                    {

                    }
                }
                return;
            }

            if (NetworkCheck.IsInternet())
            {
                // Repeats the earlier length and digit rules; "> 8" is the same as the "< 9"
                // rejection above.
                if (NCellulare.Length > 8 && NCellulare.All(char.IsDigit))
                {
                    String emailRisposta = "";
                    bool emailVerificata = false;
                    var prompt = await UserDialogs.Instance.PromptAsync(new PromptConfig()
                    {
                        InputType = InputType.EmailAddress,
                        OkText = AppResources.MsgRecupera,
                        CancelText = AppResources.MsgAnnulla,
                        IsCancellable = true,
                        Message = AppResources.MsgRecuperaLungo,
                        Title = AppResources.RecuperoPasswordCliente,
                        Text = emailRisposta
                    });

                    // If the prompt is cancelled or the text is blank, emailVerificata stays
                    // false. Nothing is sent and no further alert is shown.
                    if (prompt.Ok && !String.IsNullOrWhiteSpace(prompt.Text))
                    {
                        emailRisposta = prompt.Text;
                        if (!Utility.IsValidEmail(emailRisposta))
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.AlertRecuperaPassword, AppResources.MsgValidazioneEmail, AppResources.AlertOK);
                            emailVerificata = false;
                        }
                        else
                        {
                            // An address that is well formed is also checked through
                            // LeggiInformazioniMancanti.VerificaEmail. Only a true result allows
                            // the request.
                            if (await LeggiInformazioniMancanti.VerificaEmail(emailRisposta))
                            {
                                emailVerificata = true;
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(this.Email1, AppResources.QuestoIndirizzoEmailNonEsiste, AppResources.AlertOK);
                                emailVerificata = false;
                            }
                        }
                    }

                    if (emailVerificata)
                    {
                        // IsWaiting is set before the request and cleared after it. Because the
                        // catch only stores the exception, the flag is cleared even when the call
                        // throws.
                        IsWaiting = true;
                        Exception exception = null;
                        string result = "";
                        try
                        {
                            using HttpClient client = new HttpClient();

                            string uri = "https://functions.example/api/InviaPasswordCliente";
                            var headers = client.DefaultRequestHeaders;
                            // The function key is looked up for this exact URI and sent in the
                            // "x-functions-key" header.
                            var headerValue = await LeggiInformazioniMancanti.RecuperaKey(uri);
                            headers.Add("x-functions-key", headerValue);

                            var values = new Dictionary<string, string>
                            {
                                { "prefissoncellulare", PrefissoScelto }, { "ncellulare", NCellulare }, { "nomeapp", "Salone Demo" }, { "emailrisposta", emailRisposta }
                            };

                            // The dictionary is serialized to one flat JSON object with the four
                            // lowercase keys that the endpoint reads.
                            var content = new StringContent(JsonConvert.SerializeObject(values), Encoding.UTF8, "application/json");

                            var response = await client.PostAsync($"{uri}", content);

                            result = await response.Content.ReadAsStringAsync();
                        }
                        catch (Exception e)
                        {
                            exception = e;
                        }

                        IsWaiting = false;

                        // A thrown exception is only tracked in analytics; the user sees no alert
                        // for it.
                        if (exception != null)
                        {
                            Analytics.TrackEvent("Login | RecuperaPassword | KO", null);
                        }
                        else
                        {
                            // Success is decided only by the response body containing "OK"
                            // anywhere. The HTTP status code is not read.
                            if (result.Contains("OK"))
                            {
                                if (!string.IsNullOrEmpty(emailRisposta))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgRecuperoPswConEmail, AppResources.AlertOK);
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgRecuperoPswConSms, AppResources.AlertOK);
                                }
                            }
                            else
                            {
                                // Any other body is treated as an invalid number. It is logged
                                // separately from exceptions and shown to the user as such.
                                Analytics.TrackEvent("Login | RecuperaPassword | NON VALIDO", null);
                                await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgCellulareValido, AppResources.AlertOK);
                            }
                        }
                    }
                }
                else
                {
                    // Reached only if the number changed between validation and here, since the
                    // same rules were enforced above.
                    await Application.Current.MainPage.DisplayAlert(AppResources.RecuperoPasswordCliente, AppResources.AlertMsgCellulareValido, AppResources.AlertOK);
                }
            }
            else
            {
                // When offline, only the connection alert is shown, but the attempt counter has
                // already been increased.
                await Application.Current.MainPage.DisplayAlert(AppResources.Internet, AppResources.AlertMsgInternet, AppResources.AlertOK);
            }
        }
    }
}
