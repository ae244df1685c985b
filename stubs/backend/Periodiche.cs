// Stands in for the shop's server: the recurring booking (PrenotazionePeriodicaOra and
// PrenotazionePeriodicaConfermaViewModel): the times of a weekday, the count of the free dates of a
// series and the booking of each of them.
namespace MelroNex.Backend;

public static class Periodiche
{
    private static readonly string[] Codici = { "DOM", "LUN", "MAR", "MER", "GIO", "VEN", "SAB" };

    /// <summary>
    /// ChiediFascePeriodiche (PrenotazionePeriodicaOraViewModel). Keys: id_barbiere, giorno (LUN...DOM),
    /// id_prestazione or prestazioni ("id|id"), id_postazione (optional). Reply: a JSON array of
    /// {Descrizione "HH:mm", Inizio "HH:mm:ss"}: every MinutiFascia minutes of that weekday's opening
    /// hours, the starts at which the services, one after the other, end within them; empty for a closed day.
    /// </summary>
    public static Risposta ChiediFascePeriodiche(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        int giorno = Array.IndexOf(Codici, r.Testo("giorno").ToUpperInvariant());
        int minuti = Minuti(b, r);
        var fasce = new List<object>();
        if (b == null || giorno < 0 || minuti <= 0) return Risposta.Json(fasce);
        foreach (var f in b.OrariDel((DayOfWeek)giorno))
        {
            for (var inizio = TimeSpan.Parse(f.Dalle); inizio + TimeSpan.FromMinutes(minuti) <= TimeSpan.Parse(f.Alle); inizio += TimeSpan.FromMinutes(b.MinutiFascia))
                fasce.Add(new { Descrizione = inizio.ToString(@"hh\:mm"), Inizio = inizio.ToString(@"hh\:mm\:ss") });
        }
        return Risposta.Json(fasce);
    }

    /// <summary>
    /// ContaPossibiliPrenotazioni (PrenotazionePeriodicaConfermaViewModel). Keys: id_barbiere,
    /// id_prestazione or prestazioni, giorno, iniziogiorno/mese/anno, finegiorno/mese/anno, ora, minuti,
    /// frequenza (weeks), id_postazione (optional). Reply: the number of the series' dates (that weekday,
    /// from the first one on or after the start, every frequenza weeks, up to the end, not past) on which
    /// the shop is open and the station (or, without one, any station) is free for the services' minutes.
    /// </summary>
    public static Risposta ContaPossibiliPrenotazioni(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        if (b == null) return Risposta.Testo("0");
        int minuti = Minuti(b, r);
        return Risposta.Testo(Date(r).Count(d => PostazioneLibera(b, d, minuti, r.Intero("id_postazione")) > 0).ToString());
    }

    /// <summary>
    /// CreaPrenotazionePeriodica (PrenotazionePeriodicaConfermaViewModel). Keys: those of
    /// ContaPossibiliPrenotazioni, id_cliente (the shop's client), creatoda, note. Books each free date
    /// of the series (the services one after the other on the free station) and skips the taken ones.
    /// Each date's channel is told ("NP"). Reply: a JSON array of {ID, DataOra} of the bookings made, one
    /// a date (ID of its first service).
    /// </summary>
    public static Risposta CreaPrenotazionePeriodica(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        var fatte = new List<object>();
        var prestazioni = b == null ? new List<Prestazione>() : Prestazioni(b, r);
        if (b == null || prestazioni.Count == 0 || !Dati.Clienti.Any(c => c.IdCliente == r.Intero("id_cliente") && c.IdBarbiere == b.IdBarbiere))
            return Risposta.Json(fatte);
        int minuti = prestazioni.Sum(p => p.Minuti);
        foreach (var data in Date(r))
        {
            int postazione = PostazioneLibera(b, data, minuti, r.Intero("id_postazione"));
            if (postazione == 0) continue;
            var inizio = data;
            int primo = 0;
            foreach (var p in prestazioni)
            {
                var nuova = new Prenotazione
                {
                    IdPrenotazione = Dati.Prenotazioni.Count == 0 ? 1 : Dati.Prenotazioni.Max(x => x.IdPrenotazione) + 1,
                    GuidPrenotazione = Guid.NewGuid().ToString(),
                    IdBarbiere = b.IdBarbiere,
                    IdCliente = r.Intero("id_cliente"),
                    IdPostazione = postazione,
                    IdPrestazione = p.IdPrestazione,
                    Inizio = inizio,
                    Minuti = p.Minuti,
                    Note = r.Testo("note"),
                };
                Dati.Prenotazioni.Add(nuova);
                if (primo == 0) primo = nuova.IdPrenotazione;
                inizio = inizio.AddMinutes(p.Minuti);
            }
            Prenotazioni.AvvisaCanale(b, data, "NP");
            fatte.Add(new { ID = primo, DataOra = data });
        }
        return Risposta.Json(fatte);
    }

    /// <summary>The services asked for: id_prestazione, or prestazioni "id|id", of that shop.</summary>
    private static List<Prestazione> Prestazioni(Barbiere b, Richiesta r)
    {
        var id = r.Testo("prestazioni").Length > 0 ? r.Testo("prestazioni").Split('|') : new[] { r.Testo("id_prestazione") };
        return id.Select(x => b.Prestazioni.FirstOrDefault(p => p.IdPrestazione.ToString() == x.Trim())).Where(p => p != null).ToList();
    }

    private static int Minuti(Barbiere b, Richiesta r) => b == null ? 0 : Prestazioni(b, r).Sum(p => p.Minuti);

    /// <summary>The series' dates and times: that weekday from the start to the end, every frequenza weeks, not past.</summary>
    private static List<DateTime> Date(Richiesta r)
    {
        var date = new List<DateTime>();
        int giorno = Array.IndexOf(Codici, r.Testo("giorno").ToUpperInvariant());
        if (giorno < 0) return date;
        DateTime inizio, fine;
        try
        {
            inizio = new DateTime(r.Intero("inizioanno"), r.Intero("iniziomese"), r.Intero("iniziogiorno"));
            fine = new DateTime(r.Intero("fineanno"), r.Intero("finemese"), r.Intero("finegiorno"));
        }
        catch (ArgumentOutOfRangeException)
        {
            return date;
        }
        var ora = new TimeSpan(r.Intero("ora"), r.Intero("minuti"), 0);
        int settimane = Math.Max(1, r.Intero("frequenza"));
        var d = inizio.AddDays(((giorno - (int)inizio.DayOfWeek) + 7) % 7);
        for (; d <= fine; d = d.AddDays(7 * settimane))
        {
            if (d + ora > DateTime.Now) date.Add(d + ora);
        }
        return date;
    }

    /// <summary>
    /// The station free for [inizio, inizio+minuti] with the shop open: the one asked for, else the
    /// first free one of the shop; 0 when none.
    /// </summary>
    private static int PostazioneLibera(Barbiere b, DateTime inizio, int minuti, int idPostazione)
    {
        if (minuti <= 0 || !b.Aperto(inizio, minuti)) return 0;
        var postazioni = b.Postazioni.Select(p => p.IdPostazione).Where(p => idPostazione <= 0 || p == idPostazione);
        return postazioni.FirstOrDefault(p => Prenotazioni.Libera(b, p, inizio, minuti));
    }
}
