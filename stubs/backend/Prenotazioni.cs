// Stands in for the shop's server: the client's bookings and waiting-list requests as "Le mie
// prenotazioni" (GestionePrenotazioniViewModel) lists, cancels and withdraws them.
using System.Globalization;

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
        }
        return "OK";
    }

    private static DateTime Giorno(Richiesta r, string prefisso) =>
        DateTime.TryParse($"{r.Intero(prefisso + "anno")}-{r.Intero(prefisso + "mese")}-{r.Intero(prefisso + "giorno")}", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;

    private static DateTime Inizio(RichiestaAttesa x) => x.Giorno + TimeSpan.Parse(x.Dalle);
}
