// Stands in for the shop's server: the online shop's endpoints (ListinoArticoliViewModel,
// ArticoloSuggerito after a booking, ProfiloDestinatarioViewModel, FineOrdineViewModel): a shop's
// articles, the recipient of the goods and how they are paid, placing an order (stored with its
// lines, the confirmation "emailed" as a line in outbox.log).
using System.Globalization;

namespace MelroNex.Backend;

public static class Negozio
{
    /// <summary>
    /// ElencoArticoli (ListinoArticoliViewModel). Key: id_barbiere. Reply: a JSON array of the
    /// articles of a shop that sells online {ID, Descrizione, Immagine, Tipo, PrezzoVendita,
    /// InOfferta, PrezzoVenditaInOfferta}, by name; [] for a shop that does not sell online.
    /// </summary>
    public static Risposta ElencoArticoli(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        var articoli = b != null && b.Ecommerce ? b.Articoli : new List<Articolo>();
        return Risposta.Json(articoli.OrderBy(a => a.Descrizione).Select(Json).ToList());
    }

    /// <summary>
    /// LeggiArticoloSuggerito (PrenotaConfermaViewModel after a booking). Keys: id_barbiere,
    /// id_prestazioni ("id|id", the services booked). Reply: the JSON of the first article of that
    /// shop suggested for one of them (as ElencoArticoli); the text null when none is.
    /// </summary>
    public static Risposta LeggiArticoloSuggerito(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        var prestazioni = r.Testo("id_prestazioni").Split('|').Select(s => int.TryParse(s, out var n) ? n : 0).ToList();
        var a = b != null && b.Ecommerce ? b.Articoli.FirstOrDefault(x => x.Prestazioni.Intersect(prestazioni).Any()) : null;
        return a == null ? Risposta.Testo("null") : Risposta.Json(Json(a));
    }

    /// <summary>
    /// LeggiDestinatario (ProfiloDestinatarioViewModel). Key: id_cliente. Reply: the JSON
    /// {Destinatario, DestinatarioIndirizzo, DestinatarioComune, DestinatarioCAP,
    /// DestinatarioProvincia, Pagamento (1 at the shop, 2 PayPal)}; the text null when none was saved.
    /// </summary>
    public static Risposta LeggiDestinatario(Richiesta r)
    {
        var d = Dati.Clienti.FirstOrDefault(c => c.IdCliente == r.Intero("id_cliente"))?.Destinatario;
        if (d == null) return Risposta.Testo("null");
        return Risposta.Json(new
        {
            Destinatario = d.Nome,
            DestinatarioIndirizzo = d.Indirizzo,
            DestinatarioComune = d.Comune,
            DestinatarioCAP = d.Cap,
            DestinatarioProvincia = d.Provincia,
            d.Pagamento,
        });
    }

    /// <summary>
    /// SalvaDestinatario (ProfiloDestinatarioViewModel). Keys: id_cliente, destinatario, indirizzo,
    /// comune, cap, provincia, pagamento (1 or 2). Every field is needed: the town without digits,
    /// the postcode of 5 digits, the province of 2 letters. Reply: "OK", or the message of what is wrong.
    /// </summary>
    public static Risposta SalvaDestinatario(Richiesta r)
    {
        var c = Dati.Clienti.FirstOrDefault(x => x.IdCliente == r.Intero("id_cliente"));
        if (c == null) return Risposta.Testo("Cliente non trovato.");
        var d = new Destinatario
        {
            Nome = r.Testo("destinatario"),
            Indirizzo = r.Testo("indirizzo"),
            Comune = r.Testo("comune"),
            Cap = r.Testo("cap"),
            Provincia = r.Testo("provincia").ToUpperInvariant(),
            Pagamento = r.Intero("pagamento"),
        };
        if (new[] { d.Nome, d.Indirizzo, d.Comune, d.Cap, d.Provincia }.Any(s => s == ""))
            return Risposta.Testo("Compila tutti i campi.");
        if (d.Comune.Any(char.IsDigit) || d.Cap.Length != 5 || !d.Cap.All(char.IsDigit) || d.Provincia.Length != 2 || !d.Provincia.All(char.IsLetter))
            return Risposta.Testo("Comune, CAP o provincia non validi.");
        if (d.Pagamento != 1 && d.Pagamento != 2)
            return Risposta.Testo("Scegli come pagare.");
        c.Destinatario = d;
        return Risposta.Testo("OK");
    }

    /// <summary>
    /// InviaOrdine (FineOrdineViewModel). Keys: id_cliente, id_barbiere, pagamento (1 at the shop,
    /// 2 PayPal), pagato ("True" once PayPal answered paid), righe ("id_articolo:quantità|..."). The
    /// prices are the shop's (the offer price for an article on sale); the order goes to the
    /// client's saved recipient. A PayPal order not paid is not placed. Reply: "OK|id_ordine" (the
    /// confirmation is "emailed" to the client: a line in outbox.log), or the message of what is wrong.
    /// </summary>
    public static Risposta InviaOrdine(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        var c = Dati.Clienti.FirstOrDefault(x => x.IdCliente == r.Intero("id_cliente") && x.IdBarbiere == b?.IdBarbiere);
        if (b == null || !b.Ecommerce || c == null) return Risposta.Testo("Questo negozio non vende online.");
        if (c.Destinatario == null) return Risposta.Testo("Manca il destinatario.");
        int pagamento = r.Intero("pagamento");
        if (pagamento != 1 && pagamento != 2) return Risposta.Testo("Scegli come pagare.");
        if (pagamento == 2 && !string.Equals(r.Testo("pagato"), "true", StringComparison.OrdinalIgnoreCase))
            return Risposta.Testo("Pagamento PayPal non riuscito: ordine non inviato.");

        var ordine = new Ordine
        {
            IdOrdine = Dati.Ordini.Count == 0 ? 14001 : Dati.Ordini.Max(o => o.IdOrdine) + 1,
            IdBarbiere = b.IdBarbiere,
            IdCliente = c.IdCliente,
            Data = DateTime.Now,
        };
        foreach (var riga in r.Testo("righe").Split('|', StringSplitOptions.RemoveEmptyEntries))
        {
            var parti = riga.Split(':');
            var a = b.Articoli.FirstOrDefault(x => x.IdArticolo.ToString() == parti[0]);
            if (a == null || parti.Length != 2 || !int.TryParse(parti[1], out int quantita) || quantita < 1)
                return Risposta.Testo("Articolo non disponibile: " + riga);
            ordine.Righe.Add(new RigaOrdine { Descrizione = a.Descrizione, Quantita = quantita, Prezzo = a.Prezzo });
        }
        if (ordine.Righe.Count == 0) return Risposta.Testo("Il carrello è vuoto.");
        Dati.Ordini.Add(ordine);

        var cliente = Dati.ClienteNeutro(c.IdClienteneutro);
        Dati.InviaEmail(string.IsNullOrEmpty(cliente?.Email) ? b.Email : cliente.Email,
            $"ordine n. {ordine.IdOrdine} presso {b.Descrizione}: "
            + string.Join(", ", ordine.Righe.Select(x => $"{x.Quantita} x {x.Descrizione}"))
            + $"; totale {ordine.Totale.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',')} €, "
            + (pagamento == 2 ? "pagato con PayPal" : "da pagare in negozio")
            + $"; consegna a {c.Destinatario.Nome}, {c.Destinatario.Indirizzo}, {c.Destinatario.Cap} {c.Destinatario.Comune} ({c.Destinatario.Provincia})");
        return Risposta.Testo($"OK|{ordine.IdOrdine}");
    }

    /// <summary>An article as the app reads it; prices with two decimals, as the shop's database keeps money.</summary>
    private static object Json(Articolo a) => new
    {
        ID = a.IdArticolo,
        a.Descrizione,
        Immagine = a.Immagine ?? "",
        Tipo = a.Tipo ?? "",
        PrezzoVendita = a.PrezzoVendita + 0.00m,
        a.InOfferta,
        PrezzoVenditaInOfferta = a.PrezzoVenditaInOfferta + 0.00m,
    };
}
