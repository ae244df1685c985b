// Stands in for the shop's server: the client's bookings and waiting-list requests as "Le mie
// prenotazioni" (GestionePrenotazioniViewModel) lists, cancels and withdraws them; the booking
// (PrenotaOra, PrenotaQuando5, PrenotaConferma): the free and busy slots of a day computed from the
// shop's hours, the services' minutes, the stations and the bookings, the booking itself, the client's
// fiscal code; and the chat hub whose day channels hear of each booking made or cancelled.
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace MelroNex.Backend;

public static class Prenotazioni
{
    /// <summary>
    /// ListaPrenotazioni (GestionePrenotazioniViewModel LeggiPrenotazioni2). Keys: id_cliente (the
    /// registration at the shop), iniziogiorno/mese/anno, finegiorno/mese/anno, dataora (yyyyMMddHHmm).
    /// Reply: a JSON array, by time, of the client's bookings not cancelled whose day lies in the range
    /// (those already begun at dataora left out): {ID, ID_Pacchetto, Locked, DataOra, Immagine (the
    /// shop's logo), Prestazione, Note, Postazione}.
    /// </summary>
    public static Risposta ListaPrenotazioni(Richiesta r)
    {
        var inizio = Giorno(r, "inizio");
        var fine = Giorno(r, "fine");
        bool conOra = DateTime.TryParseExact(r.Testo("dataora"), "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var adesso);
        int idCliente = r.Intero("id_cliente");
        var righe = Dati.Prenotazioni
            .Where(p => p.IdCliente == idCliente && !p.Cancellata && p.Inizio.Date >= inizio && p.Inizio.Date <= fine && (!conOra || p.Inizio >= adesso || fine < adesso.Date))
            .OrderBy(p => p.Inizio)
            .Select(p =>
            {
                var b = Dati.Barbiere(p.IdBarbiere);
                return new
                {
                    ID = p.IdPrenotazione,
                    ID_Pacchetto = p.IdPacchetto,
                    Locked = p.Bloccata,
                    DataOra = p.Inizio,
                    Immagine = b?.Logo ?? "",
                    Prestazione = b?.Prestazioni.FirstOrDefault(x => x.IdPrestazione == p.IdPrestazione)?.Descrizione ?? "",
                    Note = p.Note ?? "",
                    Postazione = b?.Postazioni.FirstOrDefault(x => x.IdPostazione == p.IdPostazione)?.Descrizione ?? "",
                };
            });
        return Risposta.Json(righe.ToList());
    }

    /// <summary>
    /// CancellaPrenotazione (GestionePrenotazioniViewModel CancellaPrenotazione2). Keys: id, tipo ("C":
    /// by the client). Reply: "OK" once cancelled (its slot is free again); a message otherwise (unknown
    /// or already cancelled, or locked by the shop).
    /// </summary>
    public static Risposta CancellaPrenotazione(Richiesta r)
    {
        var p = Dati.Prenotazioni.FirstOrDefault(x => x.IdPrenotazione == r.Intero("id") && !x.Cancellata);
        if (p == null)
            return Risposta.Testo("Prenotazione non trovata.");
        return Risposta.Testo(Cancella(new[] { p }, r.Testo("tipo")));
    }

    /// <summary>
    /// CancellaPrenotazioniInPacchetto (GestionePrenotazioniViewModel CancellaPacchetto2). Key: id (the
    /// package). Reply: "OK" once every booking of the package is cancelled; a message otherwise
    /// (nothing to cancel, or one of them locked: then none is cancelled).
    /// </summary>
    public static Risposta CancellaPrenotazioniInPacchetto(Richiesta r)
    {
        int id = r.Intero("id");
        var pacchetto = Dati.Prenotazioni.Where(x => id > 0 && x.IdPacchetto == id && !x.Cancellata).ToList();
        if (pacchetto.Count == 0)
            return Risposta.Testo("Pacchetto non trovato.");
        return Risposta.Testo(Cancella(pacchetto, "C"));
    }

    /// <summary>
    /// ElencoRichieste (GestionePrenotazioniViewModel LeggiRichieste2). Key: id_cliente. Reply: a JSON
    /// array, by time, of the start (day and "dalle") of the client's waiting-list requests from today on.
    /// </summary>
    public static Risposta ElencoRichieste(Richiesta r)
    {
        int idCliente = r.Intero("id_cliente");
        return Risposta.Json(Dati.Richieste
            .Where(x => x.IdCliente == idCliente && x.Giorno >= DateTime.Today)
            .Select(Inizio)
            .OrderBy(d => d)
            .ToList());
    }

    /// <summary>
    /// RimuoviRichiesta (GestionePrenotazioniViewModel RimuoviRichiesta2). Keys: id_cliente,
    /// dataoradisponibilita (the request's start, yyyyMMddHHmm). Reply: "OK" once withdrawn; a
    /// message when the client has no request then.
    /// </summary>
    public static Risposta RimuoviRichiesta(Richiesta r)
    {
        int idCliente = r.Intero("id_cliente");
        string quando = r.Testo("dataoradisponibilita");
        int tolte = Dati.Richieste.RemoveAll(x => x.IdCliente == idCliente && Inizio(x).ToString("yyyyMMddHHmm") == quando);
        return Risposta.Testo(tolte > 0 ? "OK" : "Richiesta non trovata.");
    }

    private static string Cancella(IList<Prenotazione> prenotazioni, string tipo)
    {
        if (prenotazioni.Any(p => p.Bloccata))
            return "Prenotazione bloccata dal salone: non si può cancellare dall'app.";
        foreach (var p in prenotazioni)
        {
            p.Cancellata = true;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} prenotazione {p.IdPrenotazione} del negozio {p.IdBarbiere} cancellata ({tipo}): libero {p.Inizio:dd/MM HH:mm} per {p.Minuti} minuti");
            AvvisaCanale(Dati.Barbiere(p.IdBarbiere), p.Inizio, "CP");
        }
        return "OK";
    }

    private static DateTime Giorno(Richiesta r, string prefisso) =>
        DateTime.TryParse($"{r.Intero(prefisso + "anno")}-{r.Intero(prefisso + "mese")}-{r.Intero(prefisso + "giorno")}", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;

    private static DateTime Inizio(RichiestaAttesa x) => x.Giorno + TimeSpan.Parse(x.Dalle);

    /// <summary>The hub's context, set at start: the day channels are its groups.</summary>
    public static IHubContext<CanaleHub> Hub;

    /// <summary>The day of 2020-01-01 from which the availability ids count.</summary>
    private static readonly DateTime Origine = new(2020, 1, 1);

    /// <summary>
    /// ChiediFascieDisponibili (PrenotaOraViewModel, PrenotaQuando5ViewModel). Keys: id_cliente (the
    /// shop's client), prestazioni ("id|id") or id_prestazione, giornoscelto/mesescelto/annoscelto,
    /// giornoattuale/meseattuale/annoattuale/oreattuale/minutiattuale (the phone's now), id_postazione
    /// (0 or missing: any station), occupate ("X": the busy slots instead), orariomin/orariomax (busy
    /// slots only: their hours). The day's starts are every MinutiFascia minutes of each opening range
    /// at which the services, one after the other, end within it, and later than now.
    /// Reply: a JSON array of {Descrizione "HH:mm", Inizio "HH:mm:ss", ID_Disponibilita [one id per
    /// station free for the whole time (busy: per station of the query)], InizioMezzaFascia false}. No
    /// free slot: the single row "NESSUN ORARIO DISPONIBILE"; no busy one: [].
    /// </summary>
    public static Risposta ChiediFascieDisponibili(Richiesta r)
    {
        var cliente = Dati.Clienti.FirstOrDefault(c => c.IdCliente == r.Intero("id_cliente"));
        var b = Dati.Barbiere(cliente?.IdBarbiere ?? 0);
        bool occupate = r.Testo("occupate") == "X";
        var fasce = new List<object>();
        DateTime giorno, adesso;
        try
        {
            giorno = new DateTime(r.Intero("annoscelto"), r.Intero("mesescelto"), r.Intero("giornoscelto"));
            adesso = new DateTime(r.Intero("annoattuale"), r.Intero("meseattuale"), r.Intero("giornoattuale"), r.Intero("oreattuale"), r.Intero("minutiattuale"), 0);
        }
        catch (ArgumentOutOfRangeException)
        {
            return Risposta.Testo("Ci sono stati dei problemi: data non valida");
        }
        int minuti = b == null ? 0 : Servizi(b, r).Sum(p => p.Minuti);
        var postazioni = b == null ? new List<int>() : b.Postazioni.Select(p => p.IdPostazione).Where(p => r.Intero("id_postazione") <= 0 || p == r.Intero("id_postazione")).ToList();
        if (minuti > 0)
        {
            foreach (var f in b.OrariDel(giorno.DayOfWeek))
            {
                for (var ora = TimeSpan.Parse(f.Dalle); ora + TimeSpan.FromMinutes(minuti) <= TimeSpan.Parse(f.Alle); ora += TimeSpan.FromMinutes(b.MinutiFascia))
                {
                    var inizio = giorno + ora;
                    if (inizio <= adesso) continue;
                    var libere = postazioni.Where(p => Libera(b, p, inizio, minuti)).ToList();
                    if (occupate)
                    {
                        int min = r.Intero("orariomin"), max = r.Intero("orariomax");
                        if (libere.Count > 0 || (min > 0 && max > 0 && (ora.Hours < min || ora.Hours > max))) continue;
                        libere = postazioni;
                    }
                    else if (libere.Count == 0) continue;
                    fasce.Add(new
                    {
                        Descrizione = ora.ToString(@"hh\:mm"),
                        Inizio = ora.ToString(@"hh\:mm\:ss"),
                        ID_Disponibilita = libere.Select(p => IdDisponibilita(p, inizio)).ToList(),
                        InizioMezzaFascia = false,
                    });
                }
            }
        }
        if (fasce.Count == 0 && !occupate)
            fasce.Add(new { Descrizione = "NESSUN ORARIO DISPONIBILE", Inizio = "00:00:00", ID_Disponibilita = new List<int>(), InizioMezzaFascia = false });
        return Risposta.Json(fasce);
    }

    /// <summary>
    /// CreaPrenotazione (PrenotaConfermaViewModel.ScriviConferma2). Keys: id_cliente (the shop's
    /// client), prestazioni ("id|id") or id_prestazione, id_disponibilita ("id|id": the slot's station
    /// and start, one per station that was free), id_prenotazionepacchetto (its package), note, qualunque, tipo, creatore. Books the services
    /// one after the other at the first of those stations still free for their minutes, and tells the
    /// day's channel ("NP"). Reply: "OK|id" (the first service's booking); "GiaPresente" when no
    /// station of the slot is free any more (booked meanwhile); "KO" for an unknown client, service or slot.
    /// </summary>
    public static Risposta CreaPrenotazione(Richiesta r)
    {
        var cliente = Dati.Clienti.FirstOrDefault(c => c.IdCliente == r.Intero("id_cliente"));
        var b = Dati.Barbiere(cliente?.IdBarbiere ?? 0);
        var servizi = b == null ? new List<Prestazione>() : Servizi(b, r);
        var slot = r.Testo("id_disponibilita").Split('|', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => int.TryParse(x, out var id) ? Disponibilita(id) : (0, DateTime.MinValue))
            .Where(d => b != null && b.Postazioni.Any(p => p.IdPostazione == d.Item1)).ToList();
        if (servizi.Count == 0 || slot.Count == 0)
            return Risposta.Testo("KO");
        int minuti = servizi.Sum(p => p.Minuti);
        var (postazione, inizio) = slot.FirstOrDefault(d => b.Aperto(d.Item2, minuti) && Libera(b, d.Item1, d.Item2, minuti));
        if (postazione == 0)
            return Risposta.Testo("GiaPresente");
        int primo = 0;
        var ora = inizio;
        foreach (var p in servizi)
        {
            var nuova = new Prenotazione
            {
                IdPrenotazione = Dati.Prenotazioni.Count == 0 ? 1 : Dati.Prenotazioni.Max(x => x.IdPrenotazione) + 1,
                GuidPrenotazione = Guid.NewGuid().ToString(),
                IdBarbiere = b.IdBarbiere,
                IdCliente = cliente.IdCliente,
                IdPostazione = postazione,
                IdPrestazione = p.IdPrestazione,
                Inizio = ora,
                Minuti = p.Minuti,
                Note = r.Testo("note"),
                IdPacchetto = r.Intero("id_prenotazionepacchetto"),
            };
            Dati.Prenotazioni.Add(nuova);
            if (primo == 0) primo = nuova.IdPrenotazione;
            ora = ora.AddMinutes(p.Minuti);
        }
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} prenotazione {primo}: cliente {cliente.IdCliente}, negozio {b.IdBarbiere}, postazione {postazione}, {inizio:dd/MM/yyyy HH:mm}, {minuti} min");
        AvvisaCanale(b, inizio, "NP");
        return Risposta.Testo($"OK|{primo}");
    }

    /// <summary>
    /// LeggiCodiceFiscale (LeggiInformazioniMancanti). Key: id_clienteneutro. Reply: the client's
    /// fiscal code, empty when it has none or is unknown.
    /// </summary>
    public static Risposta LeggiCodiceFiscale(Richiesta r) => Risposta.Testo(Dati.ClienteNeutro(r.Intero("id_clienteneutro"))?.CodiceFiscale ?? "");

    /// <summary>
    /// ScriviCodiceFiscale (LeggiInformazioniMancanti). Keys: id_clienteneutro, codicefiscale.
    /// Keeps it (upper case). Reply: OK; KO for an unknown client or an empty code.
    /// </summary>
    public static Risposta ScriviCodiceFiscale(Richiesta r)
    {
        var c = Dati.ClienteNeutro(r.Intero("id_clienteneutro"));
        if (c == null || r.Testo("codicefiscale") == "") return Risposta.Testo("KO");
        c.CodiceFiscale = r.Testo("codicefiscale").ToUpperInvariant();
        return Risposta.Testo("OK");
    }

    /// <summary>
    /// Tells the channel of the shop and day ("GUID_Barbiere|yyyyMMdd") that a booking was made
    /// ("NP") or cancelled ("CP"): the pages showing that day's slots read them again.
    /// </summary>
    public static void AvvisaCanale(Barbiere b, DateTime giorno, string tipologia)
    {
        if (b == null) return;
        var testo = JsonSerializer.Serialize(new { TipologiaItem = tipologia });
        _ = Hub?.Clients.Group(b.GuidBarbiere + "|" + giorno.ToString("yyyyMMdd")).SendAsync("SimpleTextMessage", "server", testo);
    }

    /// <summary>True when the station has no booking overlapping [inizio, inizio+minuti].</summary>
    public static bool Libera(Barbiere b, int postazione, DateTime inizio, int minuti)
    {
        var fine = inizio.AddMinutes(minuti);
        return !Dati.Prenotazioni.Any(x => !x.Cancellata && x.IdBarbiere == b.IdBarbiere && x.IdPostazione == postazione
            && x.Inizio < fine && inizio < x.Inizio.AddMinutes(x.Minuti));
    }

    /// <summary>The services asked for, of that shop: prestazioni "id|id", or id_prestazione.</summary>
    private static List<Prestazione> Servizi(Barbiere b, Richiesta r)
    {
        var id = r.Testo("prestazioni").Length > 0 ? r.Testo("prestazioni").Split('|') : new[] { r.Testo("id_prestazione") };
        return id.Select(x => b.Prestazioni.FirstOrDefault(p => p.IdPrestazione.ToString() == x.Trim())).Where(p => p != null).ToList();
    }

    /// <summary>An availability's id: the station and the start, in minutes from Origine.</summary>
    private static int IdDisponibilita(int postazione, DateTime inizio) => postazione * 10_000_000 + (int)(inizio - Origine).TotalMinutes;

    public static (int, DateTime) Disponibilita(int id) => (id / 10_000_000, Origine.AddMinutes(id % 10_000_000));
}

/// <summary>
/// The chat hub that the app's TheChat stand-in joins (https://chat.example/chathub): JoinChannel
/// puts the connection in a channel; the server sends "SimpleTextMessage"(sender, text) to it.
/// </summary>
public class CanaleHub : Hub
{
    public Task JoinChannel(string canale) => Groups.AddToGroupAsync(Context.ConnectionId, canale);
}
