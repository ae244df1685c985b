// Stands in for the shop's server: the endpoints of the other pages (price list, rewards, notice
// board, chat, messages, feedback).
namespace MelroNex.Backend;

public static class Altro
{
    /// <summary>
    /// ListaPrestazioni (ListinoPrestazioniViewModel). Keys: id_barbiere; listino "1" (the price list:
    /// nothing for a shop that does not show one); id (one service only).
    /// Reply: a JSON array of Prestazione {ID, Descrizione, DescrizioneLunga, NMinuti, Prezzo,
    /// Caparra, Categoria {ID, Descrizione}}; [] for an unknown shop.
    /// </summary>
    public static Risposta ListaPrestazioni(Richiesta r)
    {
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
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
            }).ToList());
    }
}
