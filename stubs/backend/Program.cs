// Stands in for the shop's server: the Azure Functions that the app calls at fixed
// https://<host>.example/api/<Name> URLs. ./start points those hosts at 127.0.0.1 and runs this
// server on 127.0.0.1:443 with a certificate the machine trusts. Every call is routed by <Name>,
// whatever the host; the body is the app's JSON dictionary of string values; the reply is exactly
// the text or JSON that the calling code parses. x-functions-key is not checked.
//
// Each endpoint is one small handler (Richiesta -> Risposta) registered in Funzioni.Tutti below;
// the handlers live in Clienti.cs, Barbieri.cs and Archivio.cs. To add one: write the handler and
// add a line to Tutti.
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using MelroNex.Backend;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();

string seme = builder.Configuration["seed"] ?? Path.Combine(Directory.GetCurrentDirectory(), "seed.json");
Dati.Outbox = builder.Configuration["outbox"] ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(seme)), "outbox.log");
string ascolto = builder.Configuration["listen"] ?? "127.0.0.1:443";
string certificato = builder.Configuration["cert"];
string chiave = builder.Configuration["key"];
Archivio.ConnessioneStorage = builder.Configuration["storage"] ?? "UseDevelopmentStorage=true";

Dati.Carica(seme);
// The outbox is this run's: PINs of an earlier run mean nothing to the fresh state.
File.WriteAllText(Dati.Outbox, "");
Console.WriteLine($"{DateTime.Now:HH:mm:ss} dati da {seme}: {Dati.Barbieri.Count} negozi, {Dati.ClientiNeutri.Count} clienti, {Dati.Clienti.Count} registrazioni, {Dati.Prenotazioni.Count} prenotazioni, {Dati.GiftCard.Count} gift card, {Dati.Blob.Count} file");

builder.WebHost.ConfigureKestrel(k =>
{
    var parti = ascolto.Split(':');
    var ip = IPAddress.Parse(parti[0]);
    int porta = int.Parse(parti[1]);
    k.Listen(ip, porta, l =>
    {
        if (!string.IsNullOrEmpty(certificato))
        {
            l.UseHttps(X509Certificate2.CreateFromPemFile(certificato, chiave));
        }
    });
});

builder.Services.AddSignalR();
var app = builder.Build();
// The chat hub of the booking's day channels (TheChat's stand-in joins it).
app.MapHub<CanaleHub>("/chathub");
Prenotazioni.Hub = app.Services.GetRequiredService<Microsoft.AspNetCore.SignalR.IHubContext<CanaleHub>>();

// Ready once the seed blobs are in azurite (./start waits for this).
app.MapGet("/health", () => Archivio.Pronto ? Results.Text("ok") : Results.Text("caricamento", statusCode: 503));

app.MapPost("/api/{name}", async (string name, HttpContext ctx) =>
{
    string corpo;
    using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
    {
        corpo = await reader.ReadToEndAsync();
    }
    return Funzioni.Esegui(name, Richiesta.DaJson(corpo), ctx);
});

// The app only POSTs; GET with the same keys in the query string is there for a person with curl.
app.MapGet("/api/{name}", (string name, HttpContext ctx) =>
    Funzioni.Esegui(name, Richiesta.DaQuery(ctx.Request.Query), ctx));

// https://storage.example/<container>/<blob>: the public blob addresses the app opens
// (gallery photos, documents), served from azurite.
app.MapGet("/{contenitore}/{**nome}", (string contenitore, string nome) => Archivio.Scarica(contenitore, nome));

_ = Task.Run(Archivio.CaricaSeme);

Console.WriteLine($"{DateTime.Now:HH:mm:ss} in ascolto su {(string.IsNullOrEmpty(certificato) ? "http" : "https")}://{ascolto}");
app.Run();

namespace MelroNex.Backend
{
    /// <summary>The app's request: a dictionary of string values (keys compared ignoring case).</summary>
    public class Richiesta
    {
        public readonly Dictionary<string, string> Valori = new(StringComparer.OrdinalIgnoreCase);
        public bool Valida = true;

        public static Richiesta DaJson(string corpo)
        {
            var r = new Richiesta();
            if (string.IsNullOrWhiteSpace(corpo)) return r;
            try
            {
                using var doc = JsonDocument.Parse(corpo);
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    r.Valida = false;
                    return r;
                }
                foreach (var p in doc.RootElement.EnumerateObject())
                {
                    r.Valori[p.Name] = p.Value.ValueKind switch
                    {
                        JsonValueKind.String => p.Value.GetString(),
                        JsonValueKind.Null => null,
                        _ => p.Value.GetRawText(),
                    };
                }
            }
            catch (JsonException)
            {
                r.Valida = false;
            }
            return r;
        }

        public static Richiesta DaQuery(IQueryCollection query)
        {
            var r = new Richiesta();
            foreach (var q in query) r.Valori[q.Key] = q.Value.ToString();
            return r;
        }

        /// <summary>The value, trimmed; "" when missing or null.</summary>
        public string Testo(string chiave) => Valori.TryGetValue(chiave, out var v) && v != null ? v.Trim() : "";

        public int Intero(string chiave) => int.TryParse(Testo(chiave), out var n) ? n : 0;

        /// <summary>A coordinate as the app may write it: "45.46", "45,46" (Italian culture).</summary>
        public double? Numero(string chiave)
        {
            var t = Testo(chiave).Replace(',', '.');
            return double.TryParse(t, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) && !double.IsNaN(d) ? d : null;
        }

        public override string ToString() => string.Join(", ", Valori.Select(kv =>
            kv.Key + "=" + (kv.Key.Contains("password", StringComparison.OrdinalIgnoreCase) ? "***" : kv.Value ?? "null")));
    }

    /// <summary>The reply: plain text (e.g. "OK|57", a bare id, "null") or the JSON of an object.</summary>
    public class Risposta
    {
        public string Corpo;
        public string Tipo;
        public int Stato = 200;

        public static readonly JsonSerializerOptions OpzioniJson = new()
        {
            PropertyNamingPolicy = null,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public static Risposta Testo(string testo) => new() { Corpo = testo ?? "", Tipo = "text/plain; charset=utf-8" };

        public static Risposta Json(object o) => new() { Corpo = JsonSerializer.Serialize(o, OpzioniJson), Tipo = "application/json; charset=utf-8" };
    }

    public static class Funzioni
    {
        public static readonly Dictionary<string, Func<Richiesta, Risposta>> Tutti = new(StringComparer.OrdinalIgnoreCase)
        {
            // The account (FirstPageViewModel*)
            ["LoginCliente"] = Clienti.LoginCliente,
            ["CreaClienteNeutro"] = Clienti.CreaClienteNeutro,
            ["VerificaEmail"] = Clienti.VerificaEmail,
            ["RicavaEmailDaAppleUserID"] = Clienti.RicavaEmailDaAppleUserID,
            ["OttieniDatiTramiteAppleUserID"] = Clienti.OttieniDatiTramiteAppleUserID,
            ["InviaPasswordCliente"] = Clienti.InviaPasswordCliente,
            ["AssociaBarbiereCliente"] = Clienti.AssociaBarbiereCliente,
            // Joining a shop (ScannerPageViewModel, SceltaBarbiere)
            ["AssociaClienteConQRCode"] = Barbieri.AssociaClienteConQRCode,
            ["ElencoBarbieri"] = Barbieri.ElencoBarbieri,
            ["LeggiBarbiere"] = Barbieri.LeggiBarbiere,
            // Storage (MieiDocumentiViewModel, Galleria, DettaglioPrestazione)
            ["ChiediSAS"] = Archivio.ChiediSAS,
            // My bookings (GestionePrenotazioniViewModel)
            ["ListaPrenotazioni"] = Prenotazioni.ListaPrenotazioni,
            ["CancellaPrenotazione"] = Prenotazioni.CancellaPrenotazione,
            ["CancellaPrenotazioniInPacchetto"] = Prenotazioni.CancellaPrenotazioniInPacchetto,
            ["ElencoRichieste"] = Prenotazioni.ElencoRichieste,
            ["RimuoviRichiesta"] = Prenotazioni.RimuoviRichiesta,

            // Booking (Prenota..., PrenotaOra, PrenotaConferma)
            ["ChiediFascieDisponibili"] = Prenotazioni.ChiediFascieDisponibili,
            ["CreaPrenotazione"] = Prenotazioni.CreaPrenotazione,
            ["LeggiCodiceFiscale"] = Prenotazioni.LeggiCodiceFiscale,
            ["ScriviCodiceFiscale"] = Prenotazioni.ScriviCodiceFiscale,

            // Around the booking (reminder, calendar, payment, waiting list, packages)
            ["VerificaNCellularePresente"] = IntornoAllaPrenotazione.VerificaNCellularePresente,
            ["ModificaClienteNeutro"] = IntornoAllaPrenotazione.ModificaClienteNeutro,
            ["ModificaCliente"] = IntornoAllaPrenotazione.ModificaCliente,
            ["PrenotazionePagata"] = IntornoAllaPrenotazione.PrenotazionePagata,
            ["CreaRichiesta"] = IntornoAllaPrenotazione.CreaRichiesta,
            ["CreaPrenotazionePacchetto"] = IntornoAllaPrenotazione.CreaPrenotazionePacchetto,

            // Recurring booking (PrenotazionePeriodica...)
            ["ChiediFascePeriodiche"] = Periodiche.ChiediFascePeriodiche,
            ["ContaPossibiliPrenotazioni"] = Periodiche.ContaPossibiliPrenotazioni,
            ["CreaPrenotazionePeriodica"] = Periodiche.CreaPrenotazionePeriodica,

            // Documents, orders, gift cards, subscriptions
            ["ElencoDocumenti"] = Documenti.ElencoDocumenti,
            ["DettaglioDocumento"] = Documenti.DettaglioDocumento,
            ["ElencoGiftCard"] = Documenti.ElencoGiftCard,
            ["ElencoAbbonamenti"] = Documenti.ElencoAbbonamenti,
            ["ListaPrenotazioniGiftCardAbbonamento"] = Documenti.ListaPrenotazioniGiftCardAbbonamento,

            // Other pages (price list, rewards, gallery, notices, chat, messages, feedback, about)
            ["ListaPrestazioni"] = Altro.ListaPrestazioni,
            ["SituazionePunti"] = Altro.SituazionePunti,
            ["ElencoPremi"] = Altro.ElencoPremi,
            ["ListaPremiCliente"] = Altro.ListaPremiCliente,
            ["LeggiBacheca"] = Altro.LeggiBacheca,
            ["LeggiChatBot"] = Altro.LeggiChatBot,
            ["ListaMessaggi"] = Altro.ListaMessaggi,
            ["SegnaMessaggioLetto"] = Altro.SegnaMessaggioLetto,
            ["InviaSuggerimento"] = Altro.InviaSuggerimento,

            // Online shop (articles, cart, recipient, order)
            ["ElencoArticoli"] = Negozio.ElencoArticoli,
            ["LeggiArticoloSuggerito"] = Negozio.LeggiArticoloSuggerito,
            ["LeggiDestinatario"] = Negozio.LeggiDestinatario,
            ["SalvaDestinatario"] = Negozio.SalvaDestinatario,
            ["InviaOrdine"] = Negozio.InviaOrdine,

        };

        public static IResult Esegui(string nome, Richiesta richiesta, HttpContext ctx)
        {
            Risposta risposta;
            if (!Tutti.TryGetValue(nome, out var gestore))
            {
                risposta = Risposta.Testo($"Funzione sconosciuta: {nome}");
                risposta.Stato = 404;
            }
            else if (!richiesta.Valida)
            {
                risposta = Risposta.Testo("Richiesta non valida: il corpo deve essere un oggetto JSON di valori testo");
                risposta.Stato = 400;
            }
            else
            {
                try
                {
                    lock (Dati.Lock)
                    {
                        risposta = gestore(richiesta);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    risposta = Risposta.Testo("Errore del server: " + e.Message);
                    risposta.Stato = 500;
                }
            }
            var breve = risposta.Corpo.Length > 300 ? risposta.Corpo.Substring(0, 300) + "..." : risposta.Corpo;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Host}/api/{nome} [{richiesta}] -> {risposta.Stato} {breve}");
            return Results.Text(risposta.Corpo, risposta.Tipo, Encoding.UTF8, risposta.Stato);
        }
    }
}
