// Stands in for the shop's server: the endpoints of the other pages (price list, rewards, notice
// board, chat, messages, feedback).
using System.Net;

namespace MelroNex.Backend;

/// <summary>A reward of the shop's catalogue.</summary>
public class Premio
{
    public int IdPremio { get; set; }
    public string Descrizione { get; set; }
    public int NPunti { get; set; }
}

/// <summary>A reward a client got (its points are spent), delivered or still to be delivered.</summary>
public class PremioCliente
{
    public int IdPremioCliente { get; set; }
    public int IdCliente { get; set; }
    public int IdPremio { get; set; }
    public int GiorniDaOggi { get; set; }
    public DateTime Data { get; set; }
    public bool Consegnato { get; set; }
}

public class Avviso
{
    public string Titolo { get; set; }
    public string Testo { get; set; }
}

public class DomandaChat
{
    public string Domanda { get; set; }
    public string Risposta { get; set; }
}

/// <summary>A message of the shop to one of its clients.</summary>
public class Messaggio
{
    public int IdMessaggio { get; set; }
    public int IdCliente { get; set; }
    public string Titolo { get; set; }
    public string Testo { get; set; }
    public int GiorniDaOggi { get; set; }
    public string Ora { get; set; }
    public DateTime DataOra { get; set; }
    public bool Letto { get; set; }
}

/// <summary>A suggestion, problem or question sent from the app's feedback page.</summary>
public class Suggerimento
{
    public int IdSuggerimento { get; set; }
    public int IdCliente { get; set; }
    public int IdClienteneutro { get; set; }
    public int IdBarbiere { get; set; }
    public string Mittente { get; set; }
    public string Nomeapp { get; set; }
    public string Testo { get; set; }
    public DateTime Data { get; set; }
}

public static class Altro
{
    /// <summary>
    /// ListaPrestazioni (ListinoPrestazioniViewModel; PrenotaViewModel and the package search of
    /// PrenotaOra/PrenotaQuando5). Keys: id_barbiere, or id_cliente (the shop's client: that shop);
    /// listino "1" (the price list: nothing for a shop that does not show one); id (one service only).
    /// Reply: a JSON array of Prestazione {ID, Descrizione, DescrizioneLunga, NMinuti, Prezzo,
    /// Caparra, Categoria {ID, Descrizione}, Immagine (the photo's address, empty without one),
    /// Settimanale, ID_PostazionePerRiga, ID_PrestazionePacchetto, TipoBTA (a package's service)}; [] for an unknown shop.
    /// </summary>
    public static Risposta ListaPrestazioni(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere") > 0 ? r.Intero("id_barbiere") : Dati.Clienti.FirstOrDefault(c => c.IdCliente == r.Intero("id_cliente"))?.IdBarbiere ?? 0);
        if (b == null || (r.Testo("listino") == "1" && !b.Listino))
            return Risposta.Json(new object[0]);
        var categorie = b.Prestazioni.Select(p => p.Categoria ?? "").Distinct().ToList();
        return Risposta.Json(b.Prestazioni
            .Where(p => r.Intero("id") == 0 || p.IdPrestazione == r.Intero("id"))
            .Select(p => new
            {
                ID = p.IdPrestazione,
                p.Descrizione,
                p.DescrizioneLunga,
                NMinuti = p.Minuti,
                p.Prezzo,
                p.Caparra,
                Categoria = new { ID = categorie.IndexOf(p.Categoria ?? "") + 1, Descrizione = p.Categoria ?? "" },
                Immagine = string.IsNullOrEmpty(p.Foto) ? "" : "https://storage.example/barbershop/" + p.Foto,
                p.Settimanale,
                ID_PostazionePerRiga = p.IdPostazionePerRiga,
                ID_PrestazionePacchetto = p.IdPrestazionePacchetto,
                TipoBTA = p.TipoBta ?? "",
            }).ToList());
    }

    /// <summary>The client's registration and its shop; null when either is unknown.</summary>
    private static (Cliente Cliente, Barbiere Barbiere)? ClienteESalone(Richiesta r)
    {
        var c = Dati.Clienti.FirstOrDefault(x => x.IdCliente == r.Intero("id_cliente"));
        var b = c == null ? null : Dati.Barbiere(c.IdBarbiere);
        return b == null ? null : (c, b);
    }

    /// <summary>
    /// The client's points at the shop: its rule (PuntiPerEuro) times the price of each past booking
    /// not cancelled, less the points of the rewards the client got.
    /// </summary>
    public static int Punti(Cliente c, Barbiere b)
    {
        decimal speso = Dati.Prenotazioni
            .Where(p => p.IdCliente == c.IdCliente && p.IdBarbiere == b.IdBarbiere && !p.Cancellata && p.Inizio < DateTime.Now)
            .Sum(p => b.Prestazioni.FirstOrDefault(x => x.IdPrestazione == p.IdPrestazione)?.Prezzo ?? 0);
        int spesi = Dati.PremiClienti.Where(p => p.IdCliente == c.IdCliente)
            .Sum(p => b.Premi.FirstOrDefault(x => x.IdPremio == p.IdPremio)?.NPunti ?? 0);
        return (int)Math.Floor(speso * b.PuntiPerEuro) - spesi;
    }

    /// <summary>
    /// SituazionePunti (SituazionePremiViewModel). Key: id_cliente. Reply: JSON {NPunti,
    /// NPuntiProssimo, DescrizioneProssimo}: the client's points and the cheapest reward of the
    /// catalogue that they do not reach yet (the dearest one when they reach all; 0 and "" without
    /// a catalogue); the text null for an unknown client.
    /// </summary>
    public static Risposta SituazionePunti(Richiesta r)
    {
        if (ClienteESalone(r) is not var (c, b)) return Risposta.Testo("null");
        int punti = Punti(c, b);
        var prossimo = b.Premi.OrderBy(p => p.NPunti).FirstOrDefault(p => p.NPunti > punti) ?? b.Premi.OrderBy(p => p.NPunti).LastOrDefault();
        return Risposta.Json(new { NPunti = punti, NPuntiProssimo = prossimo?.NPunti ?? 0, DescrizioneProssimo = prossimo?.Descrizione ?? "" });
    }

    /// <summary>
    /// ElencoPremi (ElencoPremiViewModel). Keys: id_barbiere; id_cliente (optional). Reply: JSON
    /// array of the catalogue {ID, Descrizione, NPunti, Raggiunto (the client has the points)},
    /// fewest points first.
    /// </summary>
    public static Risposta ElencoPremi(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        int punti = ClienteESalone(r) is var (c, cb) && cb == b ? Punti(c, b) : 0;
        return Risposta.Json((b?.Premi ?? new()).OrderBy(p => p.NPunti).Select(p => new { ID = p.IdPremio, p.Descrizione, p.NPunti, Raggiunto = p.NPunti <= punti }).ToList());
    }

    /// <summary>
    /// ListaPremiCliente (MieiPremiViewModel). Key: id_cliente. Reply: JSON array of the rewards the
    /// client got {ID, Data, DescrizionePremio, NPunti, Consegnato}, latest first.
    /// </summary>
    public static Risposta ListaPremiCliente(Richiesta r)
    {
        if (ClienteESalone(r) is not var (c, b)) return Risposta.Json(new object[0]);
        return Risposta.Json(Dati.PremiClienti.Where(p => p.IdCliente == c.IdCliente).OrderByDescending(p => p.Data).Select(p =>
        {
            var premio = b.Premi.FirstOrDefault(x => x.IdPremio == p.IdPremio);
            return new { ID = p.IdPremioCliente, p.Data, DescrizionePremio = premio?.Descrizione ?? "", NPunti = premio?.NPunti ?? 0, p.Consegnato };
        }).ToList());
    }

    /// <summary>
    /// LeggiBacheca (BachecaViewModel). Key: id_barbiere. Reply: the notice board as an HTML page
    /// (a heading and a paragraph per notice; a line saying it is empty when there is none).
    /// </summary>
    public static Risposta LeggiBacheca(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        var avvisi = b?.Avvisi ?? new();
        var corpo = avvisi.Count == 0 ? "<p>Nessun avviso in bacheca.</p>"
            : string.Concat(avvisi.Select(a => $"<h3>{WebUtility.HtmlEncode(a.Titolo)}</h3><p>{WebUtility.HtmlEncode(a.Testo)}</p>"));
        return Risposta.Testo(Pagina(corpo));
    }

    /// <summary>
    /// LeggiChatBot (ChatBotViewModel). Keys: id_barbiere, nome (the client's name). Reply: the chat
    /// page as HTML: the shop's greeting to the client, then its answers to the usual questions
    /// and how to reach it.
    /// </summary>
    public static Risposta LeggiChatBot(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        if (b == null) return Risposta.Testo(Pagina("<p>Chat non disponibile.</p>"));
        string nome = r.Testo("nome");
        var corpo = $"<h3>{WebUtility.HtmlEncode(b.Descrizione)}</h3><p>Ciao{(nome.Length > 0 ? " " + WebUtility.HtmlEncode(nome) : "")}, come possiamo aiutarti?</p>"
            + string.Concat(b.Chat.Select(d => $"<p><b>{WebUtility.HtmlEncode(d.Domanda)}</b><br/>{WebUtility.HtmlEncode(d.Risposta)}</p>"))
            + $"<p>Per altro chiamaci al {WebUtility.HtmlEncode(b.Telefono)} o scrivi a {WebUtility.HtmlEncode(b.Email)}.</p>";
        return Risposta.Testo(Pagina(corpo));
    }

    private static string Pagina(string corpo) =>
        "<html><head><meta name=\"viewport\" content=\"width=device-width\"/></head><body style=\"color:#FFFFFF;background-color:transparent\">" + corpo + "</body></html>";

    /// <summary>
    /// ListaMessaggi (ProfiloMessaggiViewModel). Key: id_cliente. Reply: JSON array of the shop's
    /// messages to the client {ID, Letto, DataOra, Titolo, Testo}, latest first.
    /// </summary>
    public static Risposta ListaMessaggi(Richiesta r)
    {
        int id = r.Intero("id_cliente");
        return Risposta.Json(Dati.Messaggi.Where(m => m.IdCliente == id && id > 0).OrderByDescending(m => m.DataOra)
            .Select(m => new { ID = m.IdMessaggio, m.Letto, DataOra = new DateTimeOffset(m.DataOra), m.Titolo, m.Testo }).ToList());
    }

    /// <summary>
    /// SegnaMessaggioLetto (ProfiloMessaggiViewModel). Keys: id (the message), id_cliente (its
    /// client). Marks it read. Reply: "OK"; "KO" for a message that is not the client's.
    /// </summary>
    public static Risposta SegnaMessaggioLetto(Richiesta r)
    {
        var m = Dati.Messaggi.FirstOrDefault(x => x.IdMessaggio == r.Intero("id") && x.IdCliente == r.Intero("id_cliente"));
        if (m == null) return Risposta.Testo("KO");
        m.Letto = true;
        return Risposta.Testo("OK");
    }

    /// <summary>
    /// InviaSuggerimento (FeedBackViewModel). Keys: suggerimento ("kind|text|ver 1.0 (1)|Android"),
    /// tipo (who sends it), nomeapp, id_cliente, id_clienteneutro, id_barbiere. Stores it (and
    /// prints it in the log). Reply: "OK"; "KO" when the text part is empty.
    /// </summary>
    public static Risposta InviaSuggerimento(Richiesta r)
    {
        var parti = r.Testo("suggerimento").Split('|');
        if (parti.Length < 2 || parti[1].Trim().Length == 0) return Risposta.Testo("KO");
        var s = new Suggerimento
        {
            IdSuggerimento = Dati.Suggerimenti.Count + 13000,
            IdCliente = r.Intero("id_cliente"),
            IdClienteneutro = r.Intero("id_clienteneutro"),
            IdBarbiere = r.Intero("id_barbiere"),
            Mittente = r.Testo("tipo"),
            Nomeapp = r.Testo("nomeapp"),
            Testo = r.Testo("suggerimento"),
            Data = DateTime.Now,
        };
        Dati.Suggerimenti.Add(s);
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} suggerimento {s.IdSuggerimento} dal cliente {s.IdClienteneutro} per il negozio {s.IdBarbiere}: {s.Testo}");
        return Risposta.Testo("OK");
    }
}
