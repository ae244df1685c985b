// Stands in for the shop's server: the client's orders (GestioneDocumenti, DettaglioDocumento), gift
// cards (ElencoGiftCard) and subscriptions (ElencoAbbonamenti), and the bookings paid with a card or
// made with a subscription (ListaPrenotazioniAssociateGiftCard/Abbonamento). Line amounts, order
// totals, the used amount of a card and the used sessions of a subscription are computed from the
// rows, never stored.
namespace MelroNex.Backend;

/// <summary>A line of an order: Importo = Quantita x Prezzo less Sconto %.</summary>
public class RigaOrdine
{
    public int Quantita { get; set; }
    public string Descrizione { get; set; }
    public decimal Prezzo { get; set; }
    /// <summary>Discount in percent.</summary>
    public decimal Sconto { get; set; }
    public decimal Importo => Math.Round(Quantita * Prezzo * (100 - Sconto) / 100, 2);
}

/// <summary>An order of a client at a shop (the online shop's orders land here).</summary>
public class Ordine
{
    public int IdOrdine { get; set; }
    public int IdBarbiere { get; set; }
    public int IdCliente { get; set; }
    /// <summary>Seed only: the day, counted from today.</summary>
    public int GiorniDaOggi { get; set; }
    public DateTime Data { get; set; }
    public List<RigaOrdine> Righe { get; set; } = new();
    public decimal Totale => Righe.Sum(r => r.Importo);
}

/// <summary>A subscription: Quantita sessions of one service, bought on DataOra.</summary>
public class Abbonamento
{
    public int IdAbbonamento { get; set; }
    public int IdBarbiere { get; set; }
    public int IdCliente { get; set; }
    public int IdPrestazione { get; set; }
    /// <summary>Seed only: the day of purchase, counted from today.</summary>
    public int GiorniDaOggi { get; set; }
    public DateTime DataOra { get; set; }
    public int Quantita { get; set; }
}

public static class Documenti
{
    /// <summary>
    /// ElencoDocumenti (GestioneDocumentiViewModel). Key: id_cliente (the client at the shop).
    /// Reply: JSON array of that client's orders {ID, Data, TotaleDocumento}, newest first.
    /// </summary>
    public static Risposta ElencoDocumenti(Richiesta r)
    {
        int idCliente = r.Intero("id_cliente");
        return Risposta.Json(Dati.Ordini.Where(o => o.IdCliente == idCliente).OrderByDescending(o => o.Data).ThenByDescending(o => o.IdOrdine)
            .Select(o => new { ID = o.IdOrdine, o.Data, TotaleDocumento = o.Totale }));
    }

    /// <summary>
    /// DettaglioDocumento (DettaglioDocumentoViewModel). Keys: id (the order), id_cliente.
    /// Reply: JSON array of its lines {Quantita, Descrizione, Prezzo, Sconto, Importo}; empty for
    /// an order that is not this client's.
    /// </summary>
    public static Risposta DettaglioDocumento(Richiesta r)
    {
        var o = Dati.Ordini.FirstOrDefault(x => x.IdOrdine == r.Intero("id") && x.IdCliente == r.Intero("id_cliente"));
        return Risposta.Json(o?.Righe ?? new List<RigaOrdine>());
    }

    /// <summary>
    /// ElencoGiftCard (ElencoGiftCardViewModel). Key: id_cliente. Reply: JSON array of the client's
    /// gift cards {ID, Codice, Descrizione, ImportoTotale, ImportoConsumato, Scadenza}; the used
    /// amount is the price of the bookings paid with the card and not cancelled.
    /// </summary>
    public static Risposta ElencoGiftCard(Richiesta r)
    {
        int idCliente = r.Intero("id_cliente");
        return Risposta.Json(Dati.GiftCard.Where(g => g.IdCliente == idCliente).OrderBy(g => g.Scadenza).Select(g => new
        {
            ID = g.IdGiftcard,
            g.Codice,
            g.Descrizione,
            ImportoTotale = g.Importo,
            ImportoConsumato = Associate(p => p.IdGiftcard == g.IdGiftcard).Sum(p => Prezzo(p)),
            g.Scadenza,
        }));
    }

    /// <summary>
    /// ElencoAbbonamenti (ElencoAbbonamentiViewModel). Key: id_cliente. Reply: JSON array of the
    /// client's subscriptions {ID, DescrizionePrestazione, DataOra, Quantita, QuantitaConsumata},
    /// newest first; used = the bookings made with it and not cancelled.
    /// </summary>
    public static Risposta ElencoAbbonamenti(Richiesta r)
    {
        int idCliente = r.Intero("id_cliente");
        return Risposta.Json(Dati.Abbonamenti.Where(a => a.IdCliente == idCliente).OrderByDescending(a => a.DataOra).Select(a => new
        {
            ID = a.IdAbbonamento,
            DescrizionePrestazione = Dati.Barbiere(a.IdBarbiere)?.Prestazioni.FirstOrDefault(p => p.IdPrestazione == a.IdPrestazione)?.Descrizione ?? "",
            a.DataOra,
            a.Quantita,
            QuantitaConsumata = Associate(p => p.IdAbbonamento == a.IdAbbonamento).Count(),
        }));
    }

    /// <summary>
    /// ListaPrenotazioniGiftCardAbbonamento (ListaPrenotazioniAssociateGiftCardViewModel and the
    /// subscription's). Key: id, of a gift card or of a subscription (their ids differ).
    /// Reply: JSON array of the bookings paid with it or made with it, not cancelled, newest first:
    /// {Descrizione (the service), DataOra, Importo (its price)}.
    /// </summary>
    public static Risposta ListaPrenotazioniGiftCardAbbonamento(Richiesta r)
    {
        int id = r.Intero("id");
        bool giftCard = Dati.GiftCard.Any(g => g.IdGiftcard == id);
        return Risposta.Json(Associate(p => giftCard ? p.IdGiftcard == id : p.IdAbbonamento == id && id > 0)
            .OrderByDescending(p => p.Inizio).Select(p => new
            {
                Descrizione = Dati.Barbiere(p.IdBarbiere)?.Prestazioni.FirstOrDefault(x => x.IdPrestazione == p.IdPrestazione)?.Descrizione ?? "",
                DataOra = p.Inizio,
                Importo = Prezzo(p),
            }));
    }

    private static IEnumerable<Prenotazione> Associate(Func<Prenotazione, bool> filtro) =>
        Dati.Prenotazioni.Where(p => !p.Cancellata && filtro(p));

    private static decimal Prezzo(Prenotazione p) =>
        Dati.Barbiere(p.IdBarbiere)?.Prestazioni.FirstOrDefault(x => x.IdPrestazione == p.IdPrestazione)?.Prezzo ?? 0;
}
