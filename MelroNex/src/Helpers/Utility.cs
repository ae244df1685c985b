/*
 * Holds the client log out and an email check. The log out clears the stored ids and App's
 * statics, optionally clears the Google sign-in, and resets navigation to the login page.
 */
using System.Threading.Tasks;
using MelroNex.Models;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;

namespace MelroNex.Helpers
{
    public static class Utility
    {
        /// <summary>
        /// Forgets the logged-in client and the shop, then shows the login page again.
        /// </summary>
        public static async Task ClienteLogOut(bool NoLogOutGoogle = false)
        {
            // Only these preference keys are removed; secure storage and the PayPal id are left as
            // they are.
            foreach (var chiave in new[] { "ID_ClienteNeutro", "ID_Cliente", "ID_Barbiere", "GUID_Barbiere", "GUID_ClienteNeutro" })
            {
                Preferences.Remove(chiave);
            }
            Settings.NomeBarbiere = string.Empty;
            App.ID_ClienteNeutro = 0;
            App.ID_Cliente = 0;
            App.ID_Barbiere = 0;
            App.GUID_Barbiere = null;
            App.GUID_ClienteNeutro = null;

            var container = ((App)App.Current).Container;
            if (!NoLogOutGoogle)
            {
                container.Resolve<IGoogleManager>().ClearUser();
            }

            // The leading slash makes Prism replace the whole navigation stack, so back cannot
            // return to the logged-in pages.
            await container.Resolve<INavigationService>().NavigateAsync("/NavigationPage/FirstPage");
        }

        public static bool IsValidEmail(string email) => new System.ComponentModel.DataAnnotations.EmailAddressAttribute().IsValid(email);
    }
}
