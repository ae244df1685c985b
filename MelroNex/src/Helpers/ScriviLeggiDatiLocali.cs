/*
 * Each setter writes its value both to App's static and to the device store, so code reading
 * either one sees the same value. Ids and GUIDs go to Preferences, the phone number and password
 * to SecureStorage. The synchronous setters return a completed task, so callers can await all of
 * them alike.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelroNex.Helpers
{
    /// <summary>
    /// Writes and reads the logged-in client's data on the device, keeping App's statics in step.
    /// The phone number and password stay after a log out, for the Touch/Face ID login.
    /// </summary>
    public static class ScriviLeggiDatiLocali
    {
        public static Task ScriviID_ClienteNeutro(int id_ClienteNeutro)
        {
            App.ID_ClienteNeutro = id_ClienteNeutro;
            Preferences.Set("ID_ClienteNeutro", id_ClienteNeutro);
            return Task.CompletedTask;
        }

        /// <summary>
        /// This overload touches no id: it stores only the phone number and password, in secure
        /// storage.
        /// </summary>
        public static async Task ScriviID_ClienteNeutro(string nCellulare, string password)
        {
            await ScriviNCellulare(nCellulare);
            await ScriviPassword(password);
        }

        public static async Task ScriviID_ClienteNeutroEAltroCliente(string id_ClienteNeutro, int id_Cliente)
        {
            // A string that is null or not a number leaves id at 0, so 0 is stored; for example
            // "12a" gives 0.
            int.TryParse(id_ClienteNeutro, out int id);
            await ScriviID_ClienteNeutro(id);
            await ScriviID_Cliente(id_Cliente);
        }

        public static Task ScriviID_Cliente(int id_Cliente)
        {
            App.ID_Cliente = id_Cliente;
            Preferences.Set("ID_Cliente", id_Cliente);
            return Task.CompletedTask;
        }

        public static Task ScriviID_Barbiere(int id_Barbiere)
        {
            App.ID_Barbiere = id_Barbiere;
            Preferences.Set("ID_Barbiere", id_Barbiere);
            return Task.CompletedTask;
        }

        public static Task ScriviGUID_Barbiere(string guid)
        {
            App.GUID_Barbiere = guid;
            Preferences.Set("GUID_Barbiere", guid);
            return Task.CompletedTask;
        }

        public static Task ScriviGUID_ClienteNeutro(string guid)
        {
            App.GUID_ClienteNeutro = guid;
            Preferences.Set("GUID_ClienteNeutro", guid);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stored through Settings under the key PayPalID; no App static is set.
        /// </summary>
        public static Task ScriviPayPalID(string payPalID)
        {
            Settings.PayPalID = payPalID;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null is stored as an empty string, so a later read gives "" rather than null.
        /// </summary>
        public static Task ScriviNCellulare(string nCellulare) => SecureStorage.SetAsync("NCellulare", nCellulare ?? "");

        public static Task ScriviPassword(string password) => SecureStorage.SetAsync("Password", password ?? "");

        /// <summary>
        /// Null when nothing was ever stored under the key.
        /// </summary>
        public static Task<string> LeggiNCellulare() => SecureStorage.GetAsync("NCellulare");

        public static Task<string> LeggiPassword() => SecureStorage.GetAsync("Password");
    }
}
