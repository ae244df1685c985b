using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using Xamarin.Essentials;

namespace MelroNex.Helpers
{
    /// <summary>
    /// Reads from the shop's server what the device does not keep.
    /// </summary>
    public static class LeggiInformazioniMancanti
    {
        /// <summary>
        /// The function key for a server address, as this device's settings hold it.
        /// </summary>
        public static Task<string> RecuperaKey(string url) => Task.FromResult(Preferences.Get("x-functions-key " + new Uri(url).Host, string.Empty));

        public static Task<string> LeggiPassword() => ScriviLeggiDatiLocali.LeggiPassword();

        /// <summary>
        /// True when the email belongs to a client of the server.
        /// </summary>
        public static async Task<bool> VerificaEmail(string email)
        {
            string risultato = await Chiama("https://functions.salone.example/api/VerificaEmail", new Dictionary<string, string> { { "email", email } });
            return !string.IsNullOrWhiteSpace(risultato);
        }

        public static async Task<string> LeggiGUIDBarbiere() => (string)(await LeggiBarbiere())?["GUID_Barbiere"];

        public static async Task LeggiNomeBarbiere()
        {
            var barbiere = await LeggiBarbiere();
            if (barbiere != null)
            {
                Settings.NomeBarbiere = (string)barbiere["Descrizione"];
            }
        }

        private static async Task<JObject> LeggiBarbiere()
        {
            string risultato = await Chiama("https://functions.salone.example/api/LeggiBarbiere", new Dictionary<string, string> { { "id_barbiere", App.ID_BarbiereAppPersonalizzata.ToString() } });
            return string.IsNullOrWhiteSpace(risultato) ? null : JsonConvert.DeserializeObject<JObject>(risultato);
        }

        private static async Task<string> Chiama(string url, Dictionary<string, string> values)
        {
            try
            {
                return await Policy.Handle<WebException>()
                    .Or<HttpRequestException>()
                    .Or<TimeoutException>()
                    .WaitAndRetryAsync(5, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)))
                    .ExecuteAsync(async () =>
                    {
                        using (var client = new HttpClient())
                        {
                            client.DefaultRequestHeaders.Add("x-functions-key", await RecuperaKey(url));
                            var content = new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json");
                            var response = await client.PostAsync(url, content);
                            return await response.Content.ReadAsStringAsync();
                        }
                    });
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
