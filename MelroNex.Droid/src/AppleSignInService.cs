// Stands in for Sign in with Apple on the device: it asks on the screen for the account's fields.
using System.Threading.Tasks;
using MelroNex.Models;
using MelroNex.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(MelroNex.Droid.AppleSignInService))]

namespace MelroNex.Droid
{
    /// <summary>
    /// The assembly attribute above registers this class with Xamarin.Forms DependencyService, so
    /// asking DependencyService for the interface gives this class on Android.
    /// </summary>
    public class AppleSignInService : IiOSAppleSignInService
    {
        public async Task<AppleAccount> SignInWithApple()
        {
            var page = Application.Current.MainPage;
            // Cancelling this first prompt or leaving it empty ends sign-in with null, and none of
            // the other prompts are shown.
            string id = await page.DisplayPromptAsync("Apple", "Identificativo dell'utente Apple", "OK", "Annulla", "id");
            if (string.IsNullOrEmpty(id))
                return null;

            // The email, first name and last name prompts run one after another in that order. Any
            // of them may come back null or empty, and the account is still returned with its
            // identifier.
            return new AppleAccount
            {
                UserIdentifier = id,
                UserEmail = await page.DisplayPromptAsync("Apple", "Email (vuota se nascosta)", "OK", "Annulla", "email", -1, Keyboard.Email),
                UserFirstName = await page.DisplayPromptAsync("Apple", "Nome", "OK", "Annulla", "nome"),
                UserLastName = await page.DisplayPromptAsync("Apple", "Cognome", "OK", "Annulla", "cognome"),
            };
        }

        /// <summary>
        /// Nothing to sign out of, since no state is kept between calls.
        /// </summary>
        public void SignOut()
        {
        }
    }
}
