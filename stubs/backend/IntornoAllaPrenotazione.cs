// Stands in for the shop's server: the endpoints around a booking's confirmation that
// PrenotaConfermaViewModel (and PrenotazionePeriodicaConfermaViewModel) call: the client's missing
// phone number or name, the payment made online, a package's booking; and the waiting-list request
// of PopUpSeSiLibera. Each handler reads the keys the app sends and
// answers in the form its caller parses; see the comment of each.
namespace MelroNex.Backend;

public static class IntornoAllaPrenotazione
{
    /// <summary>
    /// VerificaNCellularePresente (PrenotaConfermaViewModel.VerificaNCellularePresente2).
    /// Keys: id (the neutral client). Reply: the client's number with its prefix ("+39 3331234567"),
    /// or empty when the client has none (the app then asks for it) or is unknown.
    /// </summary>
    public static Risposta VerificaNCellularePresente(Richiesta r)
    {
        var c = Dati.ClienteNeutro(r.Intero("id"));
        if (c == null || Dati.SoloCifre(c.Ncellulare) == "")
        {
            return Risposta.Testo("");
        }
        return Risposta.Testo((Dati.Prefisso(c.Prefisso) + " " + Dati.SoloCifre(c.Ncellulare)).Trim());
    }

    /// <summary>
    /// ModificaClienteNeutro (PrenotaConfermaViewModel.ScriviDatiCliente2(string)).
    /// Keys: id (the neutral client), ncellulare (with its prefix, "+393331234567": the last ten
    /// digits are the number), noverificacellulare ("X": no SMS check). Reply: OK; KO for an
    /// unknown client, a number that is not one, or one another client has.
    /// </summary>
    public static Risposta ModificaClienteNeutro(Richiesta r)
    {
        var c = Dati.ClienteNeutro(r.Intero("id"));
        string testo = r.Testo("ncellulare");
        string cifre = Dati.SoloCifre(testo);
        if (c == null || cifre.Length < 9)
        {
            return Risposta.Testo("KO");
        }
        string numero = cifre.Length > 10 ? cifre.Substring(cifre.Length - 10) : cifre;
        string prefisso = testo.StartsWith("+") && cifre.Length > 10 ? "+" + cifre.Substring(0, cifre.Length - 10) : c.Prefisso;
        var altro = Dati.PerCellulare(prefisso, numero);
        if (altro != null && altro != c)
        {
            return Risposta.Testo("KO");
        }
        c.Prefisso = prefisso;
        c.Ncellulare = numero;
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} cliente {c.IdClienteneutro}: cellulare {prefisso} {numero}");
        return Risposta.Testo("OK");
    }

    /// <summary>
    /// ModificaCliente (PrenotaConfermaViewModel.ScriviDatiCliente2()).
    /// Keys: id (the client's id at the shop, App.ID_Cliente), descrizione ("Nome Cognome": the
    /// first word is the name, the rest the surname). Reply: OK; KO for an unknown client or an
    /// empty name.
    /// </summary>
    public static Risposta ModificaCliente(Richiesta r)
    {
        var registrazione = Dati.Clienti.FirstOrDefault(x => x.IdCliente == r.Intero("id"));
        var c = registrazione == null ? null : Dati.ClienteNeutro(registrazione.IdClienteneutro);
        var parole = r.Testo("descrizione").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (c == null || parole.Length == 0)
        {
            return Risposta.Testo("KO");
        }
        c.Nome = parole[0];
        c.Cognome = parole.Length > 1 ? parole[1].Trim() : "";
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} cliente {c.IdClienteneutro}: nome {c.Nome} {c.Cognome}");
        return Risposta.Testo("OK");
    }

    /// <summary>
    /// PrenotazionePagata (PrenotaConfermaViewModel.ScriviPrenotazionePagata2), after PayPal's
    /// return page. Keys: id (the booking), importo (the amount paid, "10" or "10,00" or "10.00").
    /// Reply: OK, the amount written on the booking; KO for an unknown booking or amount.
    /// </summary>
    public static Risposta PrenotazionePagata(Richiesta r)
    {
        var p = Dati.Prenotazioni.FirstOrDefault(x => x.IdPrenotazione == r.Intero("id"));
        var importo = r.Numero("importo");
        if (p == null || importo == null || importo < 0)
        {
            return Risposta.Testo("KO");
        }
        p.Pagato = (decimal)importo.Value;
        return Risposta.Testo("OK");
    }

    /// <summary>
    /// CreaRichiesta (PopUpSeSiLiberaViewModel.CreaRichiesta2): be told if a busy slot frees up.
    /// Keys: id_cliente (the shop's client), prestazioni ("id|id"), id_disponibilita ("id|id": the
    /// busy slots chosen, each a station and a start). Writes one waiting-list request per start
    /// still to come that the client has not asked for yet, for the services' minutes; my bookings
    /// then list it (ElencoRichieste). Reply: "OK|n" (the requests written); "KO" for an unknown
    /// client or service, or no slot of that shop.
    /// </summary>
    public static Risposta CreaRichiesta(Richiesta r)
    {
        var cliente = Dati.Clienti.FirstOrDefault(c => c.IdCliente == r.Intero("id_cliente"));
        var b = Dati.Barbiere(cliente?.IdBarbiere ?? 0);
        var servizi = r.Testo("prestazioni").Split('|').Select(x => b?.Prestazioni.FirstOrDefault(p => p.IdPrestazione.ToString() == x.Trim())).Where(p => p != null).ToList();
        var inizi = r.Testo("id_disponibilita").Split('|', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => int.TryParse(x, out var id) ? Prenotazioni.Disponibilita(id) : (0, DateTime.MinValue))
            .Where(d => b != null && b.Postazioni.Any(p => p.IdPostazione == d.Item1) && d.Item2 > DateTime.Now)
            .Select(d => d.Item2).Distinct().OrderBy(d => d).ToList();
        if (servizi.Count == 0 || inizi.Count == 0)
        {
            return Risposta.Testo("KO");
        }
        int fatte = 0;
        foreach (var inizio in inizi)
        {
            if (Dati.Richieste.Any(x => x.IdCliente == cliente.IdCliente && x.Giorno == inizio.Date && x.Dalle == inizio.ToString("HH:mm")))
            {
                continue;
            }
            Dati.Richieste.Add(new RichiestaAttesa
            {
                IdRichiesta = Dati.Richieste.Count == 0 ? 1 : Dati.Richieste.Max(x => x.IdRichiesta) + 1,
                IdBarbiere = b.IdBarbiere,
                IdCliente = cliente.IdCliente,
                IdPrestazione = servizi[0].IdPrestazione,
                Giorno = inizio.Date,
                Dalle = inizio.ToString("HH:mm"),
                Alle = inizio.AddMinutes(servizi.Sum(p => p.Minuti)).ToString("HH:mm"),
                Note = string.Join(", ", servizi.Select(p => p.Descrizione)),
            });
            fatte++;
        }
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} cliente {cliente.IdCliente}: {fatte} richieste se si libera presso il negozio {b.IdBarbiere}");
        return Risposta.Testo($"OK|{fatte}");
    }

    private static int _ultimoPacchetto;

    /// <summary>
    /// CreaPrenotazionePacchetto (PrenotaConfermaViewModel.ScriviPrenotazionePacchetto2), before
    /// the package's services are booked one by one (CreaPrenotazione with id_prenotazionepacchetto).
    /// Key: id_prestazionepacchetto (the package). Reply: "OK|id" (the new package booking's id);
    /// "KO" when no shop has that package.
    /// </summary>
    public static Risposta CreaPrenotazionePacchetto(Richiesta r)
    {
        int pacchetto = r.Intero("id_prestazionepacchetto");
        if (pacchetto <= 0 || !Dati.Barbieri.Any(b => b.Prestazioni.Any(p => p.IdPrestazionePacchetto == pacchetto)))
        {
            return Risposta.Testo("KO");
        }
        _ultimoPacchetto = Math.Max(_ultimoPacchetto, Dati.Prenotazioni.Select(p => p.IdPacchetto).DefaultIfEmpty(0).Max()) + 1;
        return Risposta.Testo($"OK|{_ultimoPacchetto}");
    }
}
