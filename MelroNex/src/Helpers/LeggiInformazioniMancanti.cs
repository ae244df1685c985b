using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelroNex.Models;
using MelroNex.Resources;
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
        public static Task<string> RecuperaKey(string uri) => Task.FromResult(Preferences.Get("x-functions-key " + new Uri(uri).Host, string.Empty));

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

        /// <summary>
        /// True when the shop sells goods in the app.
        /// </summary>
        public static async Task<bool> LeggiEcommerceBarbiere(int id_barbiere) => (bool?)(await LeggiBarbiere(id_barbiere))?["Ecommerce"] ?? false;

        /// <summary>
        /// The current shop's article suggested for the services booked ("id|id"); null when none is.
        /// </summary>
        public static async Task<Models.Articolo> LeggiArticoloSuggerito(string id_prestazioni)
        {
            string risultato = await Chiama("https://functions.salone.example/api/LeggiArticoloSuggerito", new Dictionary<string, string> { { "id_barbiere", App.ID_Barbiere.ToString() }, { "id_prestazioni", id_prestazioni } });
            return string.IsNullOrWhiteSpace(risultato) ? null : JsonConvert.DeserializeObject<Models.Articolo>(risultato);
        }

        /// <summary>
        /// The shop's name and GUID, for a shop that is not (yet) the client's: a price list opened
        /// from the login page.
        /// </summary>
        public static async Task<(string Nome, string GUID)> LeggiNomeEGUIDBarbiere(int id_barbiere)
        {
            var barbiere = await LeggiBarbiere(id_barbiere);
            return ((string)barbiere?["Descrizione"], (string)barbiere?["GUID_Barbiere"]);
        }

        /// <summary>
        /// True when the shop of App.GUID_Barbiere keeps its photos in a folder named by its GUID
        /// ("GUID/Foto-00.jpg"), false when their names only start with it ("GUID-Foto-00.jpg").
        /// </summary>
        public static async Task<bool> LeggiBlobPerGuid()
        {
            string risultato = await Chiama("https://functions.salone.example/api/LeggiBarbiere", new Dictionary<string, string> { { "guidbarbiere", App.GUID_Barbiere ?? "" } });
            return !string.IsNullOrWhiteSpace(risultato) && (bool?)JsonConvert.DeserializeObject<JObject>(risultato)?["BlobPerGuid"] == true;
        }

        /// <summary>
        /// Asks the server for a SAS address of the storage container: "R" the photos, "L" the
        /// documents. A reply of 2 characters or fewer leaves App.StorageConnection as it was.
        /// </summary>
        public static async Task ChiediSAS(string tipoAccesso)
        {
            string risultato = await Chiama("https://functions-a.example/api/ChiediSAS", new Dictionary<string, string> { { "tipo", tipoAccesso } });
            if (risultato.Length > 2)
            {
                App.StorageConnection = risultato;
            }
        }

        /// <summary>
        /// The PayPal business id of the shop being booked (App.ID_Barbiere); empty when it takes
        /// no payments online.
        /// </summary>
        public static async Task<string> LeggiPayPalBusinessBarbiere() => (string)(await LeggiBarbiere(App.ID_Barbiere))?["PayPalID"] ?? "";

        /// <summary>
        /// The shop's own words added to the reminder notification and the calendar event; empty
        /// when it has none.
        /// </summary>
        public static async Task<string> LeggiTestoAggiuntivoLocalNotification() => (string)(await LeggiBarbiere(App.ID_Barbiere))?["TestoAggiuntivoLocalNotification"] ?? "";

        private static async Task<JObject> LeggiBarbiere(int id_barbiere = 0)
        {
            string risultato = await Chiama("https://functions.salone.example/api/LeggiBarbiere", new Dictionary<string, string> { { "id_barbiere", (id_barbiere > 0 ? id_barbiere : App.ID_BarbiereAppPersonalizzata).ToString() } });
            return string.IsNullOrWhiteSpace(risultato) ? null : JsonConvert.DeserializeObject<JObject>(risultato);
        }

        // Booking (Prenota..., PrenotaOra, PrenotaConferma): the shop's settings, from the current shop's data

        /// <summary>The seconds a slot is held while the client books it; 0 for no hold.</summary>
        public static async Task<int> LeggiBarbiereTimerPrenotazione() => (int?)(await LeggiBarbiere(App.ID_Barbiere))?["TimerPrenotazione"] ?? 0;

        /// <summary>"min|max": the hours between which the busy slots are shown (0|0: all).</summary>
        public static async Task<string> LeggiOrariMinMax()
        {
            var negozio = await LeggiBarbiere(App.ID_Barbiere);
            return negozio == null ? "" : $"{(int?)negozio["OrarioMin"] ?? 0}|{(int?)negozio["OrarioMax"] ?? 0}";
        }

        /// <summary>The shop issues e-invoices: a booking needs the client's fiscal code.</summary>
        public static async Task<bool> LeggiFEBarbiere(int id_barbiere) => (bool?)(await LeggiBarbiere(id_barbiere))?["FE"] ?? false;

        /// <summary>
        /// The days the shop is open, from today for as many days as it takes bookings; with
        /// ancheUsoInterno also the days it keeps for its own use.
        /// </summary>
        public static async Task<ObservableCollection<Postazione>> ElencoGiorniDisponibiliPerBarbiere(bool ancheUsoInterno)
        {
            var negozio = await LeggiBarbiere(App.ID_Barbiere);
            if (negozio == null)
                return null;
            var aperto = negozio["Orari"].Select(o => (int)o["Giorno"])
                .Concat(ancheUsoInterno ? negozio["GiorniUsoInterno"]?.Select(g => (int)g) ?? Enumerable.Empty<int>() : Enumerable.Empty<int>())
                .ToList();
            var italiano = new CultureInfo("it-IT");
            var giorni = new ObservableCollection<Postazione>();
            for (int i = 0; i < ((int?)negozio["GiorniPrenotabili"] ?? 30); i++)
            {
                var giorno = DateTime.Today.AddDays(i);
                if (aperto.Contains((int)giorno.DayOfWeek))
                    giorni.Add(new Postazione { Giorno = giorno, Descrizione = giorno.ToString("ddd dd/MM", italiano) });
            }
            return giorni;
        }

        /// <summary>The client's fiscal code as the server keeps it; empty when it has none.</summary>
        public static Task<string> LeggiCodiceFiscale() =>
            Chiama("https://functions.salone.example/api/LeggiCodiceFiscale", new Dictionary<string, string> { { "id_clienteneutro", App.ID_ClienteNeutro.ToString() } });

        public static Task<string> ScriviCodiceFiscale(string codiceFiscale) =>
            Chiama("https://functions.salone.example/api/ScriviCodiceFiscale", new Dictionary<string, string> { { "id_clienteneutro", App.ID_ClienteNeutro.ToString() }, { "codicefiscale", codiceFiscale } });

        /// <summary>
        /// True when the current shop takes this client's bookings from the app.
        /// </summary>
        public static async Task<bool> PossoPrenotare() => (bool?)(await LeggiBarbiereCorrente())?["PossoPrenotare"] ?? false;

        /// <summary>
        /// The current shop's order of the booking steps ("CHCOQUOR"...; "" for the usual one).
        /// </summary>
        public static async Task<string> LeggiOrdinePrenotazione() => (string)(await LeggiBarbiereCorrente())?["OrdinePrenotazione"] ?? "";

        public static async Task<bool> LeggiSceltaPostazioneConFotoBarbiere() => (bool?)(await LeggiBarbiereCorrente())?["SceltaPostazioneConFoto"] ?? false;

        /// <summary>
        /// True when the current shop lets its clients see their past bookings.
        /// </summary>
        public static async Task<bool> LeggiClienteVedeStorico() => (bool?)(await LeggiBarbiereCorrente())?["ClienteVedeStorico"] ?? false;

        /// <summary>The shop's stations, "any" (ID 0) first when the shop has more than one.</summary>
        public static async Task<ObservableCollection<Postazione>> CreaListaPostazioni()
        {
            var postazioni = (await LeggiBarbiereCorrente())?["Postazioni"] ?? new JArray();
            var elenco = new ObservableCollection<Postazione>(postazioni.Select(p => new Postazione { ID = (int)p["ID_Postazione"], Descrizione = (string)p["Descrizione"], Colore = (string)p["Colore"] ?? "", Foto = (string)p["Foto"] }));
            if (elenco.Count > 1)
                elenco.Insert(0, new Postazione { ID = 0, Descrizione = AppResources.Qualunque, Colore = "" });
            return elenco;
        }

        /// <summary>
        /// The shop the client is in, with the client's registration there.
        /// </summary>
        private static async Task<JObject> LeggiBarbiereCorrente()
        {
            string risultato = await Chiama("https://functions.salone.example/api/LeggiBarbiere", new Dictionary<string, string> { { "id_barbiere", App.ID_Barbiere.ToString() }, { "id_clienteneutro", App.ID_ClienteNeutro.ToString() } });
            return string.IsNullOrWhiteSpace(risultato) ? null : JsonConvert.DeserializeObject<JObject>(risultato);
        }

        /// <summary>
        /// A POST of the values to the server's function; its reply, "" when the call fails.
        /// </summary>
        public static async Task<string> Chiama(string url, Dictionary<string, string> values)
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
                            // An error answer (its text) is no answer.
                            return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : "";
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
