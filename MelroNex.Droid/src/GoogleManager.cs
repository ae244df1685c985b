// Stands in for Google's sign-in on the device: it asks on the screen for the account's fields.
using System;
using MelroNex.Models;
using Xamarin.Forms;

namespace MelroNex.Droid
{
    /// <summary>
    /// This class carries no Dependency attribute: AndroidInitializer in MainActivity registers it
    /// as the singleton IGoogleManager in the Prism container.
    /// </summary>
    public class GoogleManager : IGoogleManager
    {
        /// <summary>
        /// Because the method is async void, the caller gets no task to await. The result comes
        /// only through onLoginComplete: a user with "" on success, or null with a message on
        /// cancel.
        /// </summary>
        public async void Login(Action<GoogleUser, string> onLoginComplete)
        {
            var page = Application.Current.MainPage;
            string email = await page.DisplayPromptAsync("Google", "Email dell'account Google", "OK", "Annulla", "email", -1, Keyboard.Email);
            if (string.IsNullOrEmpty(email))
            {
                onLoginComplete(null, "Accesso con Google annullato");
                return;
            }

            // The phone and password prompts follow in order. Either may come back null or empty,
            // and the callback still gets the user with an empty message.
            onLoginComplete(new GoogleUser
            {
                Email = email,
                NCellulare = await page.DisplayPromptAsync("Google", "Numero di cellulare dell'account", "OK", "Annulla", "cellulare", -1, Keyboard.Telephone),
                Password = await page.DisplayPromptAsync("Google", "Password dell'account", "OK", "Annulla", "password", -1, Keyboard.Numeric),
            }, "");
        }

        /// <summary>
        /// Nothing to clear, since no user is kept.
        /// </summary>
        public void ClearUser()
        {
        }
    }
}
