/*
 * Drives sign-in and sign-up for the first page. Phone and password entry, saved credentials
 * unlocked by Touch/Face ID, Google, web-based provider sign-in and Apple sign-in all end in
 * FaiLogin. FaiLogin posts through the Login/Login2 retry pair, copies the returned client into
 * the App statics and calls DopoLogin. Registration runs InizioRegistrazione, which validates the
 * form, asks for permissions and creates the client through CreaClienteN. Shared fields carry
 * state between steps: NCellulare, Password, PrefissoScelto, emailDaAltroProvider,
 * ID_ClienteProvasaltro, ClienteTrovato, ChangeUIAlert and the IsWaiting busy flag. Each network
 * call pairs a Polly retry wrapper with an inner method that posts JSON with a key header looked
 * up for that URL.
 */
using Acr.UserDialogs;
using MelroNex.Helpers;
using MelroNex.Models;
using MelroNex.Resources;
using MelroNex.Services;
using MelroNex.Views;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.Calendars;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.LocalNotification;
using Polly;
using Prism;
using Prism.Commands;
using Prism.Common;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Syncfusion.XForms.ProgressBar;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Net;


namespace MelroNex.ViewModels
{

	public partial class FirstPageViewModel : BindableBase, INavigationAware, INavigatedAware
	{
        /// <summary>
        /// Toggles the phone registration panel. When the panel turns on, the sub-panel with prefix
        /// choice shows only when App.ID_BarbiereAppPersonalizzata is 0; for example an id of 12
        /// keeps it hidden. Turning the panel off always hides the sub-panel as well, so it can
        /// never stay visible on its own.
        /// </summary>
        private void AttivaRegistrazioneConCellulare()
        {
			IsVisibleRegistrazioneConCellulare = !IsVisibleRegistrazioneConCellulare;
         

			if (IsVisibleRegistrazioneConCellulare)
			{
				if (App.ID_BarbiereAppPersonalizzata != 0)
                {
					IsVisibleRegistrazioneConCellularePersonalizzata = false;
				}
				else
                {
					IsVisibleRegistrazioneConCellularePersonalizzata = true;
				}
			}
			else
			{
				IsVisibleRegistrazioneConCellularePersonalizzata = false;
			}
		}

		/// <summary>
		/// Delegates to Utility.ClienteLogOut with false as its only argument; nothing else on the
		/// page is reset here.
		/// </summary>
		private void DoRefresh()
		{
			Utility.ClienteLogOut(false);
		}

        /// <summary>
        /// The scheme text is passed on to the alert messages and the provider lookup.
        /// </summary>
        private void DoLoginApple()
        {
            // The returned task is not awaited, so this handler returns before the Apple flow
            // finishes.
            OnAuthenticateApple("Apple");
        }

        /// <summary>
        /// The scheme becomes the last path segment of the web authentication address in
        /// OnAuthenticate.
        /// </summary>
        private void DoLoginFacebook()
		{
			OnAuthenticate("Facebook");
		}

		private void DoLoginGoogle()
		{
			// OnGoogleLoginComplete runs when the Google manager reports back, with either a user
			// or null.
			_googleManager.Login(OnGoogleLoginComplete);
        }

		/// <summary>
		/// Adapts the void callback shape the Google manager expects to the asynchronous handler
		/// below.
		/// </summary>
		private void OnGoogleLoginComplete(GoogleUser googleUser, string message)
		{
			OnGoogleLoginComplete2(googleUser, message);
        }


		/// <summary>
		/// Turns a Google sign-in result into a provider login. A null user, such as after a
		/// cancelled sign-in, does nothing.
		/// </summary>
		private async Task OnGoogleLoginComplete2(GoogleUser googleUser, string message)
		{
			if (googleUser != null)
			{

				NCellulare = googleUser.NCellulare;
				Password = googleUser.Password;

				// Empty strings become null so they are treated the same as values the provider
				// never set.
				if (NCellulare == "")
				{
					NCellulare = null;
				}

				if (Password == "")
				{
					Password = null;
				}

				// Setting this makes Login2 send the e-mail instead of the phone number; Entra
				// clears it again for a typed login.
				emailDaAltroProvider = googleUser.Email;

				IsVisibleTouchFaceID = false;
				// Skips the phone and password checks and keeps the Google user signed in. An id
				// of 0 makes Login2 look the client up by the credentials rather than by a known
				// client id.
				FaiLogin(true, true, 0, true);
			}
		}

        /// <summary>
        /// Signs in through the system web authenticator for the given scheme, then matches the
        /// provider account to a client. App.ValoreSec counts completed authentications and starts
        /// from 0. Each exit either breaks out of the loop or sets tentativo to 655, so the
        /// increment at the bottom moves it past the limit of 5. Any exception, including a missing
        /// name, family_name, given_name or id property, which the indexer reports as
        /// KeyNotFoundException, lands in the final catch and is only logged.
        /// </summary>
        private async Task OnAuthenticate(string scheme)
		{
            App.ValoreSec = 0;
            var tentativo = 0;

			try
			{
				while (tentativo<5)
                {
					var result = await WebAuthenticator.AuthenticateAsync(new Uri("https://auth.salone.example/" + "mobile/" + scheme), new Uri("io.identityserver.demo:/"));

					App.ValoreSec = App.ValoreSec + 1;

					var descrizione = result.Properties["name"];
					var lastname = result.Properties["family_name"];
					var firstname = result.Properties["given_name"];
					string email = "";
					// E-mail is optional in the result, unlike the other properties read by
					// indexer.
					if (result.Properties.ContainsKey("email"))
					{
						email = result.Properties["email"];
					}
					var id = result.Properties["id"];

					if (tentativo + 1 == 5)
					{
						id = "";
					}

					// These fields are cleared before the lookup so that values left from an
					// earlier attempt are not read after it.
					ID_ClienteProvasaltro = 0;
					ClienteTrovato = false;
					// ChangeUIAlert lets ProvaAltriProvider start only once until a path that
					// leads to login sets the flag back to false.
					if (ChangeUIAlert == false)
					{
						ChangeUIAlert = true;
						ProvaAltriProvider(email, id, scheme, false, descrizione, firstname, lastname);
					}
					bool risultato = await CercaClienteAltroProvider(email, id, scheme, false, descrizione, firstname, lastname);

					// There are four outcomes, depending on ClienteTrovato and whether
					// ID_ClienteProvasaltro is positive. A positive id asks the user to link the
					// new provider to an existing account. A found client with no positive id goes
					// straight to login.
					if (ClienteTrovato)
					{
						if (ID_ClienteProvasaltro > 0)
						{
							int idc = ID_ClienteProvasaltro;
							ChangeUIAlert = false;

							// The title fills @2 with the scheme and @@ with the e-mail. The body
							// below fills @@ first and then @1, so an e-mail that contains "@1"
							// would also be rewritten.
							string messaggiotraduzioneProvider = AppResources.RegistrazioneConNuovoProvider.Replace("@2", "" + scheme +"").Replace("@@", "" + email +"");

							string message2 = AppResources.RegistrazioneConNuovoProviderEmail.Replace("@@", "" + email +"");
							string messaggiotraduzioneProvider2 = message2.Replace("@1", "" + scheme +"");


							var accediConProvider = await PrismApplicationBase.Current.MainPage.DisplayAlert(messaggiotraduzioneProvider, messaggiotraduzioneProvider2, AppResources.AlertOK, AppResources.AlertCambiaPasswordNo);

							if (accediConProvider==false)
								{

								await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione, AppResources.Registrazioneassociazione5, AppResources.AlertOK);

								}

							if (accediConProvider==true)
							{

								await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione, AppResources.RegistrazioneAccediConIDiPassword, AppResources.AlertOK);

								// The client id found by the lookup is passed as the argument of
								// AssociaBarbiereCliente.
								await AssociaBarbiereCliente(idc);


								await CloseAllPopup();
								IsVisibleTouchFaceID = false;
								// A positive id makes Login2 send only id_clienteneutrogiatrovato
								// instead of phone and password.
								await FaiLogin(true, true, idc, true);
								break;
							}
							else
							{
								break;
							}

						}
						else
						{
							int idc = ID_ClienteProvasaltro;
							ChangeUIAlert = false;
							await CloseAllPopup();
							IsVisibleTouchFaceID = false;
							// Here idc is 0 or less, so Login2 falls back to the prefix, the
							// password and either the phone or the provider e-mail.
							await FaiLogin(true, true, idc, true);
							break;

						}
					}
					else
					{
                        // No client was found, but a positive id still offers to link the account,
                        // with the same prompt as above.
                        if (ID_ClienteProvasaltro > 0)
                        {
							int idc = ID_ClienteProvasaltro;
							ChangeUIAlert = false;

							string messaggiotraduzioneProvider = AppResources.RegistrazioneConNuovoProvider.Replace("@2", "" + scheme + "").Replace("@@", "" + email + "");

							string message2 = AppResources.RegistrazioneConNuovoProviderEmail.Replace("@@", "" + email + "");
							string messaggiotraduzioneProvider2 = message2.Replace("@1", "" + scheme + "");


							var accediConProvider = await PrismApplicationBase.Current.MainPage.DisplayAlert(messaggiotraduzioneProvider, messaggiotraduzioneProvider2, AppResources.AlertOK, AppResources.AlertCambiaPasswordNo);

							if (accediConProvider == false)
							{

								await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                AppResources.Registrazioneassociazione5, AppResources.AlertOK);

							}

							if (accediConProvider == true)
							{

								await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                AppResources.RegistrazioneAccediConIDiPassword, AppResources.AlertOK);

								await AssociaBarbiereCliente(idc);


								await CloseAllPopup();
								IsVisibleTouchFaceID = false;
								await FaiLogin(true, true, idc, true);
								break;
							}
							else
							{
								Analytics.TrackEvent("Login OnAuthenticate | Utente non trovato", null);
							
									// 655 is incremented to 656 below, which fails the loop test
									// and ends the attempts without another sign-in.
									tentativo = 655;
								
							}

						}

                        else
                        {
							Analytics.TrackEvent("Login4 OnAuthenticate | Utente non trovato", null);
						
								tentativo = 655;
							
						}



					}

					tentativo++;

				}

			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("Login3 OnAuthenticate | Utente non trovato", null);
			}


		}

        /// <summary>
        /// Apple sign-in through the IiOSAppleSignInService dependency, with the same lookup and
        /// link-or-login outcomes as OnAuthenticate. A null result takes a separate branch by
        /// platform. Unlike OnAuthenticate, declining the link offer sets tentativo to 655 rather
        /// than breaking. Any exception ends the method in an empty catch, with no message and no
        /// analytics event.
        /// </summary>
        private async Task OnAuthenticateApple(string scheme)
        {
            App.ValoreSec = 0;
            var tentativo = 0;

            try
            {
                while (tentativo < 5)
                {
                    var appleSignIn = Xamarin.Forms.DependencyService.Get<IiOSAppleSignInService>();
				
							var result = await appleSignIn.SignInWithApple();

							if (result != null)

							{

								 var idd = result.UserIdentifier;


								var email = "";

								// A null UserEmail is kept as an empty string, so the alert
								// placeholders and the lookup always receive a string.
								if (result.UserEmail != null )
                                {
									email = result.UserEmail;
								}

                             

						  
							 var lastname = result.UserLastName;
							 var firstname = result.UserFirstName;


							if (tentativo + 1 == 5)
							{
								appleSignIn.SignOut();
								idd = "";

							}

							ID_ClienteProvasaltro = 0;
							ClienteTrovato = false;
							if (ChangeUIAlert == false)
							{
								ChangeUIAlert = true;

								// Apple passes an empty description, unlike the web flow, which
								// passes the provider's full name.
								ProvaAltriProvider(email, idd, scheme, false, "", firstname, lastname);
							}
							bool risultato = await CercaClienteAltroProvider(email, idd, scheme, false,"",firstname,lastname);



							if (ClienteTrovato)
                            {
                                if (ID_ClienteProvasaltro>0)
                                {
									int idc = ID_ClienteProvasaltro;
									ChangeUIAlert = false;

									string messaggiotraduzioneProvider = AppResources.RegistrazioneConNuovoProvider.Replace("@2", "" + scheme + "").Replace("@@", "" + email + "");

									string message2 = AppResources.RegistrazioneConNuovoProviderEmail.Replace("@@", "" + email + "");
									string messaggiotraduzioneProvider2 = message2.Replace("@1", "" + scheme + "");


									var accediConProvider = await PrismApplicationBase.Current.MainPage.DisplayAlert(
										messaggiotraduzioneProvider, messaggiotraduzioneProvider2, AppResources.AlertOK, AppResources.AlertCambiaPasswordNo);

									if (accediConProvider == false)
									{

										await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                        AppResources.Registrazioneassociazione5, AppResources.AlertOK);

									}

									if (accediConProvider == true)
									{

										await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                            AppResources.RegistrazioneAccediConIDiPassword, AppResources.AlertOK);

										await AssociaBarbiereCliente(idc);


										await CloseAllPopup();
										IsVisibleTouchFaceID = false;
										await FaiLogin(true, true, idc, true);
										break;
									}
									else
                                    {
										Analytics.TrackEvent("Login OnAuthenticateApple | Utente non trovato", null);
									
											tentativo = 655;
										
									}
								}
                                else
                                {
									// A found client with no positive id logs in at once; idc is 0
									// or less here.
									int idc = ID_ClienteProvasaltro;
									ChangeUIAlert = false;
									await CloseAllPopup();
									IsVisibleTouchFaceID = false;
									await FaiLogin(true, true, idc, true);
									break;

								}
							}
							else
							{
                                if (ID_ClienteProvasaltro >0)
                                {
									int idc = ID_ClienteProvasaltro;
									ChangeUIAlert = false;

									string messaggiotraduzioneProvider = AppResources.RegistrazioneConNuovoProvider.Replace("@2", "" + scheme + "").Replace("@@", "" + email + "");

									string message2 = AppResources.RegistrazioneConNuovoProviderEmail.Replace("@@", "" + email + "");
									string messaggiotraduzioneProvider2 = message2.Replace("@1", "" + scheme + "");


									var accediConProvider = await PrismApplicationBase.Current.MainPage.DisplayAlert(messaggiotraduzioneProvider, messaggiotraduzioneProvider2, AppResources.AlertOK, AppResources.AlertCambiaPasswordNo);

									if (accediConProvider == false)
									{

										await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione, AppResources.Registrazioneassociazione5, AppResources.AlertOK);

									}

									if (accediConProvider == true)
									{

										await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                            AppResources.RegistrazioneAccediConIDiPassword, AppResources.AlertOK);

										await AssociaBarbiereCliente(idc);


										await CloseAllPopup();
										IsVisibleTouchFaceID = false;
										await FaiLogin(true, true, idc, true);
										break;
									}
									else
									{
										Analytics.TrackEvent("Login2 OnAuthenticateApple | Utente non trovato", null);
									
											tentativo = 655;
										
									}
								}

                                else
                                {
									Analytics.TrackEvent("Login3 OnAuthenticateApple | Utente non trovato", null);
									
										tentativo = 655;
									
								}


								
							}

							tentativo++;

                            }
						else
                        {

							// A null result on Android still signs out and runs the lookup with an
							// empty id and e-mail, so an existing match can still lead to login.
							if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                            {
								appleSignIn.SignOut();
								var idd = "";
								var email = "";

								ID_ClienteProvasaltro = 0;
								ClienteTrovato = false;
								if (ChangeUIAlert == false)
								{
									ChangeUIAlert = true;
									ProvaAltriProvider("", idd, scheme, false,"","","");
								}
								bool risultato = await CercaClienteAltroProvider("", idd, scheme, false, "","","");


								if (ClienteTrovato)
								{
									 if (ID_ClienteProvasaltro>0)
                                     {
										 int idc = ID_ClienteProvasaltro;
										 ChangeUIAlert = false;

										 string messaggiotraduzioneProvider = AppResources.RegistrazioneConNuovoProvider.Replace("@2", "" + scheme + "").Replace("@@", "" + email + "");

										 string message2 = AppResources.RegistrazioneConNuovoProviderEmail.Replace("@@", "" + email + "");
										 string messaggiotraduzioneProvider2 = message2.Replace("@1", "" + scheme + "");


										 var accediConProvider = await PrismApplicationBase.Current.MainPage.DisplayAlert(messaggiotraduzioneProvider, messaggiotraduzioneProvider2, AppResources.AlertOK, AppResources.AlertCambiaPasswordNo);

										 if (accediConProvider == false)
										 {

											 await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                             AppResources.Registrazioneassociazione5, AppResources.AlertOK);

										 }

										 if (accediConProvider == true)
										 {

											 await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                                 AppResources.RegistrazioneAccediConIDiPassword, AppResources.AlertOK);

											 await AssociaBarbiereCliente(idc);


											 await CloseAllPopup();
											 IsVisibleTouchFaceID = false;
											 await FaiLogin(true, true, idc, true);
											 break;
										 }
										 else
										 {
											 Analytics.TrackEvent("Login4 OnAuthenticateApple | Utente non trovato", null);
											 
												 tentativo = 655;
											 
										 }
									 }
									 else
                                     {
										 // This Android path calls FaiLogin without closing popups
										 // first, unlike the other found-client paths.
										 int idc = ID_ClienteProvasaltro;
										 ChangeUIAlert = false;
										 IsVisibleTouchFaceID = false;
										 await FaiLogin(true, true, idc, true);
										 break;
									 }
								}
								else
								{
									 if (ID_ClienteProvasaltro > 0)
                                     {
										 int idc = ID_ClienteProvasaltro;
										 ChangeUIAlert = false;

										 string messaggiotraduzioneProvider = AppResources.RegistrazioneConNuovoProvider.Replace("@2", "" + scheme + "").Replace("@@", "" + email + "");

										 string message2 = AppResources.RegistrazioneConNuovoProviderEmail.Replace("@@", "" + email + "");
										 string messaggiotraduzioneProvider2 = message2.Replace("@1", "" + scheme + "");


										 var accediConProvider = await PrismApplicationBase.Current.MainPage.DisplayAlert(messaggiotraduzioneProvider, messaggiotraduzioneProvider2,
																										  AppResources.AlertOK, AppResources.AlertCambiaPasswordNo);

										 if (accediConProvider == false)
										 {

											 await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione, AppResources.Registrazioneassociazione5, AppResources.AlertOK);

										 }

										 if (accediConProvider == true)
										 {

											 await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Attenzione,
                                             AppResources.RegistrazioneAccediConIDiPassword, AppResources.AlertOK);

											 await AssociaBarbiereCliente(idc);


											 await CloseAllPopup();
											 IsVisibleTouchFaceID = false;
											 await FaiLogin(true, true, idc, true);
											 break;
										 }
										 else
										 {
											 Analytics.TrackEvent("Login5 OnAuthenticateApple | Utente non trovato", null);

											 tentativo = 655;

										 }
									 }
									 else
                                     {

										 Analytics.TrackEvent("Login6 OnAuthenticateApple | Utente non trovato", null);
										 tentativo = 655;

									 }



								}

								tentativo++;
							}
							else
                            {

								double versione = Convert.ToDouble(AppInfo.VersionString);

                                if (versione > 8.0)
                                {
									// Only iOS shows the e-mail failure alert. On other platforms
									// the loop simply ends.
									if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
									{
										tentativo = 655;
										Analytics.TrackEvent("Login7 OnAuthenticateApple | Utente non trovato", null);

										await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Email, AppResources.EmailFailAlert, AppResources.AlertOK);

									}

								}
                                else
                                {
									tentativo = 655;
									Analytics.TrackEvent("Login8 OnAuthenticateApple | Utente non trovato", null);
								}
								
							}

						}
					}

			}
			catch (Exception ex)
			{
			}


		}

		/// <summary>
		/// Stores the prefix chosen in the dialog under the "PrefissoScelto" key into the bound
		/// property.
		/// </summary>
		private void CloseDialogCallback(IDialogResult dialogResult)
		{
            PrefissoScelto = dialogResult.Parameters.GetValue<string>("PrefissoScelto");
		}

        /// <summary>
        /// Logs the event, then opens barber selection or the price list.
        /// </summary>
        public void GoElencoBarbieri()
        {
            Analytics.TrackEvent("FirstPage | GoElencoBarbieri");

            // è un barbiere che ha la app personalizzata da lui oppure dal corporate della catena e non deve scegliere il barbiere

            if (App.ID_BarbiereAppPersonalizzata == 0)
            {
                _navigationService.NavigateAsync("SceltaBarbiere");
            }
            else
            {

                // The price list receives the fixed barber id and a flag telling it that
                // navigation started from this page.
                var navigationParameters = new NavigationParameters
                {
                    {"id_barbiere", App.ID_BarbiereAppPersonalizzata},
					{"_sonoInFirstPage", true },
                };

                _navigationService.NavigateAsync("ListinoPrestazioni", navigationParameters);
            }

        }

		public  void GoCondizioniGenerali()
        {
            Analytics.TrackEvent("FirstPage | GoCondizioniGenerali");

            _navigationService.NavigateAsync("CondizioniGenerali");
		}

		public void GoPrivacy()
		{
            Analytics.TrackEvent("FirstPage | GoPrivacy");

            _navigationService.NavigateAsync("Privacy");
		}





		/// <summary>
		/// Unlocks the phone and password saved on the device with Touch/Face ID and logs in with
		/// them.
		/// </summary>
		public async void GoID()
		{
            Analytics.TrackEvent("Login | GoID");

			var request = new AuthenticationRequestConfiguration("Touch/Face ID", AppResources.AlertTouchIdFaceMessage);
			var result = await CrossFingerprint.Current.AuthenticateAsync(request);

			if (result.Authenticated)
			{
				NCellulare = await ScriviLeggiDatiLocali.LeggiNCellulare();
				Password = await ScriviLeggiDatiLocali.LeggiPassword();
				// Null reads become empty strings so the emptiness check below treats missing and
				// blank values alike.
				if (NCellulare==null)
                {
					NCellulare = "";
                }
				if (Password == null)
                {
					Password = "";
                }

				// The alert shows only when both values are empty. If only one is empty, Entra
				// still runs and FaiLogin reports incomplete data.
				if (NCellulare == "" && Password == "")
				{
					await	PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch,
																				  AppResources.AlertMsgLoginClienteWithTouch,
																				  AppResources.AlertOK);
				}
				else
                {

					// The task returned by Entra's login is not awaited here.
					Entra();

				}




			}
			else
			{
				await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AlertLoginClienteWithTouch,
				                                          AppResources.AlertMsgInvalidAuth,
				                                          AppResources.AlertOK);
			}


		}

		/// <summary>
		/// Starts password recovery; the task from Recupera is not awaited.
		/// </summary>
		public void RecuperaPasswordConPagina()
        {

			Recupera();

        }

        /// <summary>
        /// Opens the recovery page with the current phone, prefix and e-mail.
        /// </summary>
        private async Task Recupera()
        {
            if (PrefissoScelto==null)
            {
                // A null prefix becomes an empty string so the page receives a string value.
                PrefissoScelto = "";
            }
 
            //Pass the username to the next Page
            var navigationParameters = new NavigationParameters();

                    // These are the same keys OnNavigatedTo reads back: NCellulare,
                    // prefissoncellulare and email.
                    navigationParameters.Add("NCellulare", NCellulare);
                    navigationParameters.Add("prefissoncellulare", PrefissoScelto);
                    navigationParameters.Add("email", Email1);


            var navigationResult = await  _navigationService.NavigateAsync("HomePageRecupero",navigationParameters);
          

         }

        /// <summary>
        /// Login with typed credentials: every check is on and any Google user is cleared.
        /// </summary>
        public  void Entra()
		{
			// The phone and password typed, not the e-mail of an outside sign-in tried before.
			emailDaAltroProvider = null;

			FaiLogin(false, false, 0, false);
        }

		/// <summary>
		/// Logs in and, on success, fills the App statics and local storage, then runs DopoLogin.
		/// The NoControlloCellulare flag skips the phone and password checks, which provider logins
		/// need. A positive ID_ClienteNeutroGiaTrovato is sent instead of credentials.
		/// NoLogOutGoogle keeps the Google user signed in. An empty server reply ends the method
		/// with no message.
		/// </summary>
		async Task FaiLogin(bool NoControlloCellulare, bool NoControlloPassword, int ID_ClienteNeutroGiaTrovato, bool NoLogOutGoogle)
		{
            // With the prefix sub-panel shown, a prefix must be chosen before anything is sent.
            if (IsVisibleRegistrazioneConCellularePersonalizzata)
            {
                if (string.IsNullOrEmpty(PrefissoScelto))
                {
					await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.PrefissoSceltoTitolo, AppResources.PrefissoSceltoMessaggio, AppResources.AlertOK);

					return;
				}
            }

            // The regular expression keeps only digits and dots. For example, "333 123-4567"
            // becomes "3331234567" and "+39 333" becomes "39333". A null number is left null.
            var cellulare = NCellulare;
             // rimozione caratteri non numerici dal numero di cellulare
            if (cellulare != null)
             cellulare = System.Text.RegularExpressions.Regex.Replace(cellulare, "[^.0-9]", "");

            // The cleaned number is written back, so the bound field and the request both use it.
            NCellulare = cellulare;

            if (NoControlloCellulare == true)
			{
                // Provider logins skip the checks below; the Google user is cleared only when the
                // caller does not ask to keep it.
                if (_googleManager != null && NoLogOutGoogle == false)
                {
                    try
                    {
                       _googleManager.ClearUser();
                    }
                    catch
                    {
                    }
                }

            
			}
			else
			{
                if (string.IsNullOrWhiteSpace(NCellulare) || string.IsNullOrWhiteSpace(Password))
                {
                    await PrismApplicationBase.Current.MainPage.DisplayAlert(
                    AppResources.AlertDatiIncompleti,
                    AppResources.AlertMsgMancanoCellularePwd,
                    AppResources.AlertOK);
                    return;

                }

                // The length test runs on the cleaned number, so "12-345" counts as 5 digits and
                // is rejected.
                if (NCellulare.Length < 6)
                {
                    await PrismApplicationBase.Current.MainPage.DisplayAlert(
                     AppResources.AlertCellulareNonValido,
                     AppResources.AlertMsgCellulareNonValido,
                     AppResources.AlertOK);
                    return;
                }

            }

            string rispostaLogin = "";

            if (NoLogOutGoogle == false)
            {
                if (_googleManager != null && NoLogOutGoogle == false)
                {
                    try
                    {
                        _googleManager.ClearUser();
                    }
                    catch
                    {
                    }
                }
            }

                // Login has already retried network failures. An empty string means every attempt
                // failed or nothing was returned.
                rispostaLogin = await Login(ID_ClienteNeutroGiaTrovato);

            
            if (!string.IsNullOrWhiteSpace(rispostaLogin))
            {

				ClienteNeutro ris;
                // A reply that is not valid JSON throws here and is not caught in this method. A
                // literal null reply gives null, which shows the invalid-number alert.
                ris = JsonConvert.DeserializeObject<ClienteNeutro>(rispostaLogin);

                if (ris == null)
				{


					 await PrismApplicationBase.Current.MainPage.DisplayAlert(
                                  AppResources.AlertCellulareNonValido,
                                  AppResources.AlertMsgCellulareNonValido,
                                  AppResources.AlertOK);


				}
                else
                {
                    // The phone and password are stored so that Touch/Face ID can offer them on
                    // the next visit.
                    await ScriviLeggiDatiLocali.ScriviID_ClienteNeutro(NCellulare, Password);

                    App.ID_ClienteNeutro = ris.Id_ClienteNeutro;
                    App.Nome = ris.Nome;
                    App.Cognome = ris.Cognome;
                    // Trim removes the gap when a part is missing: Nome "Ana" with a null Cognome
                    // gives "Ana".
                    App.NomeCliente = (ris.Nome + " " + ris.Cognome).Trim();
                    App.NCellulare = ris.NCellulare;
                    App.PrefissoNCellulare = ris.PrefissonCellulare;

                    // A null e-mail leaves any value already in App.Email unchanged.
                    if(ris.Email != null)
                    {
                        App.Email = ris.Email;

                    }


                    // The client id is saved with 0 as the second value, the same pair
                    // InizioRegistrazione writes after registering.
                    await ScriviLeggiDatiLocali.ScriviID_ClienteNeutroEAltroCliente(ris.Id_ClienteNeutro.ToString(), 0);
                    await ScriviLeggiDatiLocali.ScriviGUID_ClienteNeutro(ris.GUID_ClienteNeutro);

                    await DopoLogin();

                    return;
				}



			}


		}

		/// <summary>
		/// Posts the link between the current client and the given id through
		/// AssociaBarbiereCliente2. The Polly policy retries on WebException, HttpRequestException
		/// or TimeoutException up to five more times, waiting 2^attempt seconds: 2, 4, 8, 16 and
		/// 32, about a minute in all.
		/// </summary>
		private async Task<String> AssociaBarbiereCliente(int id_barbiere)
		{
			Analytics.TrackEvent("Login | AssociaBarbiereCliente");
            return await Policy.Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), (ex, time) =>
            {
            })
                        .ExecuteAsync(async () =>
                        {
                            return await AssociaBarbiereCliente2(id_barbiere);
                        });
        }

		/// <summary>
		/// Posts id_clienteneutro, taken from App.ID_ClienteNeutro at the time of the call, and
		/// id_barbiere. Any exception shows an alert and returns an empty string. Otherwise the
		/// response body is returned whatever its status code.
		/// </summary>
		private async Task<String> AssociaBarbiereCliente2(int id_barbiere)
		{
			// IsWaiting is the busy flag bound to the page; it is cleared below on both the
			// success and the error path.
			IsWaiting = true;
            Exception error = null;
            string risultato = "";


            try
            {
                using (var client = new HttpClient())
                {
					string urlAssocia = "https://functions.salone.example/api/AssociaBarbiereCliente";
                    // The x-functions-key header is looked up for this exact URL, so each endpoint
                    // can have its own key.
                    client.DefaultRequestHeaders.Add("x-functions-key",
                                                     await LeggiInformazioniMancanti.RecuperaKey(urlAssocia));
					var values = new Dictionary<string, string>
					{
						{"id_clienteneutro", App.ID_ClienteNeutro.ToString()},
                        { "id_barbiere", id_barbiere.ToString()},
					};

					var content =
						new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");

					var response =
						await client.PostAsync(string.Format(urlAssocia),
						                       content);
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
                Analytics.TrackEvent("Login2 | AssociaBarbiereCliente2 | KO");
                await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AssociaCliente,
                AppResources.AssociaClienteMsg,
                AppResources.AlertOK);
                return "";
            }

			return risultato;
		}


		/// <summary>
		/// Wraps Login2 with the same five retries and exponential waits. ExecuteAndCaptureAsync
		/// returns the last exception instead of throwing it, so a call that fails every time
		/// yields an empty string.
		/// </summary>
		async Task<String> Login(int ID_ClienteNeutroGiaTrovato)
		{
			Analytics.TrackEvent("Login | Login");
			var esito = await Policy.Handle<WebException>()
				.Or<HttpRequestException>()
				.Or<TimeoutException>()
				.WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), (ex, time) =>
			{
			})
						.ExecuteAndCaptureAsync(async () =>
						{
							return await Login2(ID_ClienteNeutroGiaTrovato);
						});
			if (esito.FinalException != null)
			{
				// The last retry failed too.
				IsWaiting = false;
				Analytics.TrackEvent("Login2 | Login | KO");
				return "";
			}
			return esito.Result;
		}

		/// <summary>
		/// Builds the login request. With a known client id only that id is sent. Otherwise the
		/// prefix, the password and either the phone or the provider e-mail are sent. For example,
		/// Entra with prefix "+39" and phone "3331234567" posts nomeapp, prefissoncellulare "+39",
		/// password and ncellulare "3331234567".
		/// </summary>
		async Task<String> Login2(int ID_ClienteNeutroGiaTrovato)
		{
			IsWaiting = true;
			Exception error = null;
			string risultato = "";


			try
			{
				using (var client = new HttpClient())
				{
					string url = "https://functions.salone.example/api/LoginCliente";
					client.DefaultRequestHeaders.Add("x-functions-key",
													 await LeggiInformazioniMancanti.RecuperaKey(url));

					var values = new Dictionary<string, string>
					{
						{"nomeapp", "Salone Modello"},
                    };

                    if (ID_ClienteNeutroGiaTrovato>0)
                    {
                        values.Add("id_clienteneutrogiatrovato", ID_ClienteNeutroGiaTrovato.ToString());
                    }
                    else
                    {
                        values.Add("prefissoncellulare", PrefissoScelto);
                        values.Add("password", Password);

                        if (String.IsNullOrEmpty(emailDaAltroProvider))
                        {
                            values.Add("ncellulare", NCellulare);
                        }
                        else
						{
							values.Add("email", emailDaAltroProvider);
						}
					}

                    // Apps tied to one barber also send its id with every login.
                    if (App.ID_BarbiereAppPersonalizzata>0)
                    {
                        values.Add("id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString());
                       
                    }

                    var content =
						new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");

					var response =
						await client.PostAsync(string.Format(url),
											   content);
					risultato = await response.Content.ReadAsStringAsync();
				}
			}
			catch (Exception e) when (!(e is WebException || e is HttpRequestException || e is TimeoutException))
			{
				error = e;
			}

			IsWaiting = false;
			if (error != null)
			{
				Analytics.TrackEvent("Login2 | Login | KO");
				return "";
			}

			return risultato;
		}


		/// <summary>
		/// Registration from the form: phone, name and surname checks are on, e-mail verification
		/// runs, and DopoLogin follows. The password notice is skipped only for an "OK" reply.
		/// </summary>
		public void Registra()
		{

			InizioRegistrazione(false, true, false, false, false, true);


		}

        /// <summary>
        /// Same retry schedule as Login, without capturing the final outcome.
        /// </summary>
        async Task<String> CreaClienteN()
        {
            Analytics.TrackEvent("Registra | CreaClienteN");
            return await Policy.Handle<WebException>()
                .Or<HttpRequestException>()
                .Or<TimeoutException>()
                .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), (ex, time) =>
            {
            })
                        .ExecuteAsync(async () =>
                        {
                            return await CreaClienteN2();
                        });
        }

        /// <summary>
        /// Creates the client and returns the raw body, which InizioRegistrazione parses as the new
        /// client id.
        /// </summary>
        async Task<String> CreaClienteN2()
        {
            Analytics.TrackEvent("Registra | CreaClienteN2");
			IsWaiting = true;
			Exception error = null;
			string risultato = "";


			try
			{
				using (var client = new HttpClient())
				{
					string url = "https://functions.salone.example/api/CreaClienteNeutro";
					client.DefaultRequestHeaders.Add("x-functions-key", await LeggiInformazioniMancanti.RecuperaKey(url));


					var values = new Dictionary<string, string>
					{
						{"prefissoncellulare", PrefissoScelto},
						{"ncellulare", NCellulare},
						{"descrizione", Descrizione},
						{"nomeapp", "Salone Modello"},
					};


                    // E-mail is sent only while the e-mail field is visible.
                    if (IsVisibleEmail)
                    {
						values.Add("email", Email1);
					}

                    // For an app tied to one barber, the request carries that barber's id and
                    // visualizzancellulare set to "X".
                    if (App.ID_BarbiereAppPersonalizzata>0)
                    {
						values.Add("id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString());
						values.Add("visualizzancellulare", "X");
					}

                    // Provider account fields are added only when set, so a plain phone
                    // registration omits them.
                    if (!String.IsNullOrEmpty(facebookID))
                    {
                        values.Add("facebookID", facebookID);
                    }

                    if (!String.IsNullOrEmpty(facebookPhotoURL))
                    {
                        values.Add("facebookPhotoURL", facebookPhotoURL);
                    }

                    if (!String.IsNullOrEmpty(appleUserID))
                    {
                        values.Add("appleUserID", appleUserID);
                    }

                    // The marketing consent is sent as "1" or "0", never left out.
                    string ValoreMarketing = "";

                    if (Marketing==true)
                    {
						ValoreMarketing = "1";
					}
                    else
                    {
						ValoreMarketing = "0";
					}

                    values.Add("marketing", ValoreMarketing);


					var content =
						new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");

					var response =
						await client.PostAsync(string.Format(url),
											   content);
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
				Analytics.TrackEvent("Registra | CreaClienteN2 | KO");
				return "";
			}

			return risultato;
		}


		/// <summary>
		/// Asks the server about an e-mail address, with the same retry wrapper.
		/// InizioRegistrazione treats any non-blank reply as a pass.
		/// </summary>
		async Task<String> VerificaEmail(string email)
        {
			Analytics.TrackEvent("Login | VerificaEmail1");
			return await Policy.Handle<WebException>()
				.Or<HttpRequestException>()
				.Or<TimeoutException>()
				.WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), (ex, time) =>
			{
			})
						.ExecuteAsync(async () =>
						{
							return await VerificaEmail2(email);
						});
		}

		/// <summary>
		/// Any exception shows the link-failure alert and returns an empty string, which makes
		/// registration stop.
		/// </summary>
		async Task<String> VerificaEmail2(string email)
		{
			IsWaiting = true;
			Exception error = null;
			string risultato = "";


			try
			{
				using (var client = new HttpClient())
				{
					string url = "https://functions.salone.example/api/VerificaEmail";
					client.DefaultRequestHeaders.Add("x-functions-key",
													 await LeggiInformazioniMancanti.RecuperaKey(url));

					var values = new Dictionary<string, string>
					{
						{"email", email},
					};

					var content =
						new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");

					var response =
						await client.PostAsync(string.Format(url),
											   content);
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
				Analytics.TrackEvent("Login | VerificaEmail2 | KO");
				await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AssociaCliente,
				AppResources.AssociaClienteMsg,
				AppResources.AlertOK);
				return "";
			}

			return risultato;
		}


		/// <summary>
		/// Looks up the e-mail stored for an Apple user id, with the same five retries and
		/// exponential waits.
		/// </summary>
		async Task<String> RicavaEmailDaAppleUserID(string id)
		{
			Analytics.TrackEvent("Login | RicavaEmailDaAppleUserID");
			return await Policy.Handle<WebException>()
				.Or<HttpRequestException>()
				.Or<TimeoutException>()
				.WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), (ex, time) =>
			{
			})
						.ExecuteAsync(async () =>
						{
							return await RicavaEmailDaAppleUserID2(id);
						});
		}

		/// <summary>
		/// Posts {"id": id}. On an exception it shows an alert and returns an empty string;
		/// otherwise it returns the body unchanged.
		/// </summary>
		async Task<String> RicavaEmailDaAppleUserID2(string id)
		{
			IsWaiting = true;
			Exception error = null;
			string risultato = "";


			try
			{
				using (var client = new HttpClient())
				{
					string RicavaEmailDaAppleUserIDurl = "https://functions.salone.example/api/RicavaEmailDaAppleUserID";
					client.DefaultRequestHeaders.Add("x-functions-key",
													 await LeggiInformazioniMancanti.RecuperaKey(RicavaEmailDaAppleUserIDurl));

					var values = new Dictionary<string, string>
					{
						{"id", id},
					};

					var content =
						new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");

					var response =
						await client.PostAsync(string.Format(RicavaEmailDaAppleUserIDurl),
											   content);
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
				Analytics.TrackEvent("Login | RicavaEmailDaAppleUserID2 | KO");
				await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AssociaCliente,
				AppResources.AssociaClienteMsg,
				AppResources.AlertOK);
				return "";
			}

			return risultato;
		}


		/// <summary>
		/// Fetches the data stored for an Apple user id, with the same retry wrapper.
		/// </summary>
		async Task<String> OttieniDatiTramiteAppleUserID(string id)
		{
			Analytics.TrackEvent("Login | OttieniDatiTramiteAppleUserID");
			return await Policy.Handle<WebException>()
				.Or<HttpRequestException>()
				.Or<TimeoutException>()
				.WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), (ex, time) =>
			{
			})
						.ExecuteAsync(async () =>
						{
							return await OttieniDatiTramiteAppleUserID2(id);
						});
		}

		/// <summary>
		/// Same request shape as RicavaEmailDaAppleUserID2, sent to a different function.
		/// </summary>
		async Task<String> OttieniDatiTramiteAppleUserID2(string id)
		{
			IsWaiting = true;
			Exception error = null;
			string risultato = "";


			try
			{
				using (var client = new HttpClient())
				{
                    string url = "https://functions.salone.example/api/OttieniDatiTramiteAppleUserID";
					client.DefaultRequestHeaders.Add("x-functions-key",
													 await LeggiInformazioniMancanti.RecuperaKey(url));

					var values = new Dictionary<string, string>
					{
						{"id", id},
					};

					var content =
						new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");

					var response =
						await client.PostAsync(string.Format(url),
											   content);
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
				Analytics.TrackEvent("Login | OttieniDatiTramiteAppleUserID | KO");
				await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AssociaCliente,
				AppResources.AssociaClienteMsg,
				AppResources.AlertOK);
				return "";
			}

			return risultato;
		}


		/// <summary>
		/// Registers a new client after a fixed series of gates. Each gate shows an alert and
		/// returns at the first failure: terms, prefix, privacy, the platform notice, calendar
		/// permission, name, surname, phone and e-mail. The No... flags switch single checks off. A
		/// client is created only when NoControlloCellulare is false, and DopoLogin runs only when
		/// FaiLoginAutomatico is true.
		/// </summary>
		async Task InizioRegistrazione(bool NoControlloCellulare, bool NoAvvisoInvioPassword, bool NoControlloNome, bool NoControlloCognome, bool NoVerificaEmail, bool FaiLoginAutomatico)
		{

			 // The name and surname stay empty when their checks are skipped. The phone keeps its
			 // raw value unless the phone check cleans it.
			 string NCellularenew = NCellulare;
                                    string nomenew = "";
                                                             string cognomenew = "";

            if (CondizioniGenerali == false)
            {
				await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.CondizioniGenerali,
				AppResources.RegistratiConCondizioniGenerali, AppResources.AlertOK);
				return;
			}


            if (IsVisibleRegistrazioneConCellularePersonalizzata)
            {
                if (string.IsNullOrEmpty(PrefissoScelto))
                {
                    await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.PrefissoSceltoTitolo, AppResources.PrefissoSceltoMessaggio, AppResources.AlertOK);

                    return;
                }
            }

			if (Privacy == false)
			{
				await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.Privacy,
				AppResources.RegistratiConPrivacy, AppResources.AlertOK);
				return;
			}

           

          // The notice text is the body followed by ", " and the title resource.
          string del = "";
               del = ", " + AppResources.CellularePwdDimenticato_it;

			// iOS only shows the notice. Other platforms ask for contact access instead, and on
			// Android the permission is requested first.
			if (Xamarin.Forms.Device.RuntimePlatform == "iOS") {
			  await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.CellularePwdDimenticato_it, AppResources.CellularePwdDimenticato_itMsg + del, AppResources.AlertOK);
			}else{

				 if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                {
					await Permissions.RequestAsync<Permissions.ContactsRead>();
				}


                // A refusal only shows a warning; registration goes on.
                if (await Permissions.CheckStatusAsync<Permissions.ContactsRead>() != Xamarin.Essentials.PermissionStatus.Granted)
                {
					
					var result = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();
                    if (result != Xamarin.Essentials.PermissionStatus.Granted)
                    {
						await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AttenzioneAndroid, AppResources.AttenzioneAndroidMessaggio, AppResources.AlertOK);
					}

                }
			}




			try
			{
				// A Denied or Unknown calendar permission stops registration, and so does any
				// exception while asking for it.
				var permessoCalendario = await CrossCalendars.Current.RequestPermissions();
                if (permessoCalendario == Plugin.Calendars.Abstractions.PermissionStatus.Denied)
                {
					await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AttenzioneAndroid, AppResources.AttenzioneAndroidTrova + "\n\n" + AppResources.AttenzioneCalendario, AppResources.AlertOK);
					return;
				}
                else if (permessoCalendario == Plugin.Calendars.Abstractions.PermissionStatus.Unknown)
                {
					await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AttenzioneAndroid, AppResources.AttenzioneAndroidTrova + "\n\n" + AppResources.AttenzioneCalendario, AppResources.AlertOK);
					return;
				}
			}
			catch (Exception p)
			{
				// permessi almeno in lettura al calendario
				await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AttenzioneAndroid, AppResources.AttenzioneAndroidTrova + "\n\n" + AppResources.AttenzioneCalendario, AppResources.AlertOK);
				return;
			}
			

			



			if (NoControlloNome == false)
			{
                nomenew = Nome;

                if (string.IsNullOrWhiteSpace(Nome))
				{
					await PrismApplicationBase.Current.MainPage.DisplayAlert(
                    AppResources.AlertDatiNonValidi,
                    AppResources.AlertNomeNonValidoMsg,
                    AppResources.AlertOK);
					return;
				}

			   // Dots are removed before the numeric test, so "12.3" becomes "123", parses as a
			   // number and is rejected.
			   nomenew = Nome.Replace(".", "");

			   long lo;
			   if (long.TryParse(nomenew, out lo))
			   {
				   await PrismApplicationBase.Current.MainPage.DisplayAlert(
				   AppResources.AlertDatiNonValidi,
				   AppResources.AlertNomeNonValidoMsg,
				   AppResources.AlertOK);
                   return;
               }


                // Trimming happens after the test; long.TryParse already accepts surrounding
                // spaces, so " 42 " is rejected as well.
                nomenew = nomenew.Trim();



            }

			if (NoControlloCognome == false)
			{
                cognomenew = Cognome;
				if (string.IsNullOrWhiteSpace(Cognome))
				{
					await PrismApplicationBase.Current.MainPage.DisplayAlert(
                    AppResources.AlertDatiNonValidi,
                    AppResources.AlertCognomeNonValidoMsg,
                    AppResources.AlertOK);
					return;
				}

                // Same rule as the name: an all-numeric surname, even with dots, is rejected.
                cognomenew = Cognome.Replace(".", "");

				long lo;
				if (long.TryParse(cognomenew, out lo))
				{
					await PrismApplicationBase.Current.MainPage.DisplayAlert(
					AppResources.AlertDatiNonValidi,
					AppResources.AlertCognomeNonValidoMsg,
					AppResources.AlertOK);
					return;
				}


                cognomenew = cognomenew.Trim();

			}

            





			if (NoControlloCellulare == false)
			{
                NCellularenew = NCellulare;								
										

                if (String.IsNullOrEmpty(NCellularenew))
                {

					await PrismApplicationBase.Current.MainPage.DisplayAlert(
				   AppResources.AlertCellulareNonValido,
				   AppResources.AlertMsgCellulareNonValido  ,
				   AppResources.AlertOK);
					return;

				}

                // The raw number must parse as a long, so an optional leading sign is allowed but
                // inner spaces or dashes are not. "+393331234567" passes and "333 1234567" fails.
                long result;
                // Parse as Int64   
                bool converted = long.TryParse(NCellulare, out result);
                if (converted == false)
                {

					await PrismApplicationBase.Current.MainPage.DisplayAlert(
				   AppResources.AlertCellulareNonValido,
				   AppResources.AlertMsgCellulareNonValido,
				   AppResources.AlertOK);
					return;

				}

                // rimozione caratteri non numerici dal numero di cellulare
                NCellularenew = System.Text.RegularExpressions.Regex.Replace(NCellulare, "[^.0-9]", "");


				if (string.IsNullOrWhiteSpace(NCellularenew))
				{
					await PrismApplicationBase.Current.MainPage.DisplayAlert(
                    AppResources.AlertCellulareNonValido,
                    AppResources.AlertMsgCellulareNonValido,
                    AppResources.AlertOK);
					return;
				}

				if (NCellularenew.Length < 6)
				{
					await PrismApplicationBase.Current.MainPage.DisplayAlert(
				   AppResources.AlertCellulareNonValido,
				   AppResources.AlertMsgCellulareNonValido,
				   AppResources.AlertOK);
					return;
				}


                // A null prefix becomes empty so the comparison below and the request get a
                // string.
                if (String.IsNullOrEmpty(PrefissoScelto))
                    PrefissoScelto = "";
				
                // For the "+39" prefix the number must start with 3. For example, "3331234567"
                // passes and "0612345678" is rejected.
                if (PrefissoScelto == "+39")
                {

					if (NCellularenew[0] != '3')
                    {

                       await PrismApplicationBase.Current.MainPage.DisplayAlert(
                       AppResources.AlertCellulareNonValido,
                       AppResources.AlertMsgCellulareNonValido,
                       AppResources.AlertOK);
						return;
					}


				}
 

			}


					// The description is filled only when empty. If both name checks are skipped
					// it stays an empty string.
					if (String.IsNullOrEmpty(Descrizione))
						Descrizione = (nomenew + " " + cognomenew).Trim();

			if (NoVerificaEmail == false)
			{

                if(IsVisibleEmail==true)
                {
					// The text checked below and sent for verification is the value read here,
					// before any null is changed to empty.
					string email = Email1;

					if (String.IsNullOrEmpty(Email1))
						Email1 = "";

                    

					if (!string.IsNullOrWhiteSpace(Email1))
					{
						int checkIfNumber;
						// An e-mail made only of digits, such as "12345", is rejected before the
						// format check.
						if (int.TryParse(email, out checkIfNumber))
                        {
                                await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AlertDatiNonValidi,
									AppResources.AlertMsgEmailNonValida,
									AppResources.AlertOK);

								return;
                            
                        }

						if (new System.ComponentModel.DataAnnotations.EmailAddressAttribute().IsValid(email) == false)
						{
							await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AlertDatiNonValidi,
																						AppResources.AlertMsgEmailNonValida,
																						AppResources.AlertOK);

							return;
						}
					}



					
					// The reply is used only as a pass or fail. A blank reply, which includes a
					// failed request, stops registration.
					string password = await VerificaEmail(email);


					if (!string.IsNullOrWhiteSpace(password))
					{

					}
					else
					{
						Analytics.TrackEvent("Registra | VerificaEmail1");
						await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AlertCellulareTrovatoCliente,
							   AppResources.AssociaClienteMsg,
							   AppResources.AlertOK);

						return;
					}
				}
            }



			if (NoControlloCellulare == false)
			{
				// This runs only when the phone check was on, so registrations without that check
				// create no client here.
				string risultato = await CreaClienteN();

                if (risultato != "")
				{

					Analytics.TrackEvent("Registra | CreaClienteN | OK");
				}
                else
                {

                    Analytics.TrackEvent("Registra | CreaClienteN | KO");
				}


                if (!string.IsNullOrWhiteSpace(risultato))
				{

					// The password notice is skipped only when the caller asks for that and the
					// reply is exactly "OK".
					if (!(NoAvvisoInvioPassword == true && risultato == "OK"))
						await PrismApplicationBase.Current.MainPage.DisplayAlert(AppResources.AlertPassword, AppResources.AlertInvioPasswordMsg +" "+ AppResources.AlertInvioPasswordMsg13, AppResources.AlertOK);

                    // The body must be the new client id as an integer; any other text throws
                    // FormatException here.
                    App.ID_ClienteNeutro = int.Parse(risultato);
                    App.Nome = nomenew;
                    App.Cognome = cognomenew;
                    App.NomeCliente = (nomenew + " " + cognomenew).Trim();
                    // The App statics take the cleaned number and the chosen prefix, matching what
                    // was sent.
                    App.NCellulare = NCellularenew;
                    App.PrefissoNCellulare = PrefissoScelto;

                    if(IsVisibleEmail)
                    {
                        App.Email = Email1;
                    }
                    

					// The id is stored with 0 as the second value, the same pair FaiLogin writes
					// after a login.
					await ScriviLeggiDatiLocali.ScriviID_ClienteNeutroEAltroCliente(risultato, 0);

					if (FaiLoginAutomatico==true)
                        await DopoLogin();
				}

			}
		

		}

		public void OnNavigatedFrom(INavigationParameters parameters)
        {
                  
		}


		/// <summary>
		/// Runs on arrival at the page. It applies incoming parameters, picks a default prefix and
		/// decides whether to offer Touch/Face ID.
		/// </summary>
		async public void OnNavigatedTo(INavigationParameters parameters)
		{
            IsWaiting = false;

			IsVisibleTouchFaceID = true;


			// An incoming phone number, such as one sent back by the recovery page, fills the
			// field.
			if (parameters.ContainsKey("NCellulare"))
            {
				NCellulare = (string)parameters["NCellulare"];
                IsVisibleTouchFaceID = false;
            }

			if(parameters.ContainsKey("prefissoncellulare"))
			{ 
						PrefissoScelto = (string)parameters["prefissoncellulare"];
			}else{
					// With no incoming prefix it follows the app language: "it" gives +39, "en"
					// gives +44 and "fr" gives +33. Any other language keeps the current value.
					if(App.LinguaUtilizzata== "it")
					{
					  PrefissoScelto = "+39";
					}else if (App.LinguaUtilizzata == "en")
					{
					  PrefissoScelto = "+44";
					}
					else if (App.LinguaUtilizzata == "fr")
					{
						PrefissoScelto = "+33";
					}	
				}

            if (parameters.ContainsKey("email"))
			{
				Email1 = (string)parameters["email"];

			}

			// The e-mail field starts hidden on every arrival, whether or not an e-mail was passed
			// in.
			IsVisibleEmail = false;


			// Passing true also allows the device's alternative authentication when it checks
			// availability.
			if (await CrossFingerprint.Current.IsAvailableAsync(true) == false)
			{
				IsVisibleTouchFaceID = false;
			}
            else
            {
                string nCellulareSalvato = "";
                string passwordSalvata = "";
                nCellulareSalvato = await ScriviLeggiDatiLocali.LeggiNCellulare();
                passwordSalvata = await ScriviLeggiDatiLocali.LeggiPassword();
                if (nCellulareSalvato==null)
                {
					nCellulareSalvato = "";
                }
				if (passwordSalvata == null)
				{
					  passwordSalvata= "";
				}

			  // The biometric button is offered only when both a phone number and a password are
			  // saved, the values GoID later reads.
			  if (nCellulareSalvato!="" && passwordSalvata!="")
			  {
				IsVisibleTouchFaceID = true;

					bool iPhonex = false;
				if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
				{

					var model = Xamarin.Essentials.DeviceInfo.Model;


					// Only the listed model identifiers get the FaceID label; every other device
					// gets TouchID.
					if (model == "iPhone10,3" || model == "iPhone10,6" || model == "iPhone11,2" || model == "iPhone11,4"
						|| model == "iPhone11,6" || model == "iPhone11,8")
					{
						iPhonex = true;
					}
				}





				if (iPhonex==true)
				{
					// Both branches use the same image and differ only in the label.
					Immagine = "resource://MelroNex.Resources.touch.svg";
					TestoFaceID = "FaceID";
				}
				else
				{
					Immagine = "resource://MelroNex.Resources.touch.svg";
					TestoFaceID = "TouchID";

				}
			  }
            else
            {
				IsVisibleTouchFaceID = false;
            }

			}

		}
	}
}
