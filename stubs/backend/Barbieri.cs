// Stands in for the shop's server: the shop endpoints, for joining a shop (ScannerPageViewModel's
// QR code, the SceltaBarbiere list) and reading a shop's data.
namespace MelroNex.Backend;

public static class Barbieri
{
    /// <summary>
    /// AssociaClienteConQRCode (ScannerPageViewModel.cs). Keys: id_clienteneutro, guidbarbiere (the
    /// shop's QR text). Registers the client at the shop (or finds the registration).
    /// Reply: "OK|id_barbiere|nome|id_cliente|indirizzo"; a message without "OK" for an unknown
    /// GUID or client (the caller shows it and goes to SceltaBarbiere).
    /// </summary>
    public static Risposta AssociaClienteConQRCode(Richiesta r)
    {
        var b = Dati.BarbierePerGuid(r.Testo("guidbarbiere"));
        if (b == null || !b.Attivo)
            return Risposta.Testo("Codice QR non valido: nessun negozio ha questo codice.");
        var c = Dati.ClienteNeutro(r.Intero("id_clienteneutro"));
        if (c == null)
            return Risposta.Testo("Cliente non trovato: accedi di nuovo e riprova.");
        var reg = Dati.Registra(c.IdClienteneutro, b.IdBarbiere);
        return Risposta.Testo($"OK|{b.IdBarbiere}|{Campo(b.Descrizione)}|{reg.IdCliente}|{Campo(b.Indirizzo)}");
    }

    /// <summary>
    /// ElencoBarbieri (the shop-choice page). Keys: id_clienteneutro, latitudine, longitudine
    /// (strings; "." or "," decimals; missing: no distance).
    /// Reply: a JSON array of {ID_Barbiere, GUID_Barbiere, Descrizione, Indirizzo, Latitudine,
    /// Longitudine, Logo, Colore, Registrato, InAttesa, ID_Cliente, Listino, AppPersonalizzata,
    /// Distanza}, Distanza in km from the position (0 without one); nearest first when the position
    /// is known, else by name. Registrato/ID_Cliente: this client's registration there; InAttesa: it
    /// has waiting-list requests there from today on.
    /// </summary>
    public static Risposta ElencoBarbieri(Richiesta r)
    {
        int idClienteNeutro = r.Intero("id_clienteneutro");
        double? lat = r.Numero("latitudine");
        double? lon = r.Numero("longitudine");
        bool posizione = lat.HasValue && lon.HasValue && Math.Abs(lat.Value) <= 90 && Math.Abs(lon.Value) <= 180;

        var righe = Dati.Barbieri.Where(b => b.Attivo).Select(b =>
        {
            var reg = idClienteNeutro > 0 ? Dati.Registrazione(idClienteNeutro, b.IdBarbiere) : null;
            return new
            {
                ID_Barbiere = b.IdBarbiere,
                GUID_Barbiere = b.GuidBarbiere,
                b.Descrizione,
                b.Indirizzo,
                b.Latitudine,
                b.Longitudine,
                Logo = b.Logo ?? "",
                Colore = b.Colore ?? "",
                Registrato = reg != null,
                InAttesa = reg != null && Dati.Richieste.Any(x => x.IdCliente == reg.IdCliente && x.IdBarbiere == b.IdBarbiere && x.Giorno >= DateTime.Today),
                ID_Cliente = reg?.IdCliente ?? 0,
                b.Listino,
                b.AppPersonalizzata,
                Distanza = posizione ? Math.Round(DistanzaKm(lat.Value, lon.Value, b.Latitudine, b.Longitudine), 2) : 0,
            };
        });
        righe = posizione ? righe.OrderBy(x => x.Distanza) : righe.OrderBy(x => x.Descrizione, StringComparer.CurrentCultureIgnoreCase);
        return Risposta.Json(righe.ToList());
    }

    /// <summary>
    /// LeggiBarbiere (LeggiInformazioniMancanti: the shop's GUID and name). Key: id_barbiere (or
    /// guidbarbiere); id_clienteneutro optional. Reply: the JSON of the shop {ID_Barbiere,
    /// GUID_Barbiere, Descrizione, Indirizzo, Telefono, Email, Latitudine, Longitudine, Logo, Colore,
    /// Listino, AppPersonalizzata, SceltaPostazione, BlobPerGuid, OrdinePrenotazione, SceltaPostazioneConFoto,
    /// ClienteVedeStorico, PayPalID, TestoAggiuntivoLocalNotification, Postazioni [{ID_Postazione,
    /// Descrizione, Colore, Foto}], the booking's settings (TimerPrenotazione, OrarioMin, OrarioMax, FE,
    /// Ecommerce, GiorniPrenotabili, GiorniUsoInterno), Prestazioni [{ID_Prestazione, Descrizione, DescrizioneLunga, NMinuti, Prezzo,
    /// Caparra}], Orari [{Giorno (0 = domenica), NomeGiorno, Dalle, Alle}]}, plus Registrato,
    /// ID_Cliente and PossoPrenotare (registered, not blocked) when id_clienteneutro is sent; the text
    /// null for an unknown shop.
    /// </summary>
    public static Risposta LeggiBarbiere(Richiesta r)
    {
        var b = r.Intero("id_barbiere") > 0 ? Dati.Barbiere(r.Intero("id_barbiere")) : Dati.BarbierePerGuid(r.Testo("guidbarbiere"));
        if (b == null) return Risposta.Testo("null");

        var risposta = new Dictionary<string, object>
        {
            ["ID_Barbiere"] = b.IdBarbiere,
            ["GUID_Barbiere"] = b.GuidBarbiere,
            ["Descrizione"] = b.Descrizione,
            ["Indirizzo"] = b.Indirizzo,
            ["Telefono"] = b.Telefono,
            ["Email"] = b.Email,
            ["Latitudine"] = b.Latitudine,
            ["Longitudine"] = b.Longitudine,
            ["Logo"] = b.Logo ?? "",
            ["Colore"] = b.Colore ?? "",
            ["Listino"] = b.Listino,
            ["AppPersonalizzata"] = b.AppPersonalizzata,
            ["SceltaPostazione"] = b.SceltaPostazione,
            ["BlobPerGuid"] = b.BlobPerGuid,
            ["OrdinePrenotazione"] = b.OrdinePrenotazione ?? "",
            ["SceltaPostazioneConFoto"] = b.SceltaPostazioneConFoto,
            ["ClienteVedeStorico"] = b.ClienteVedeStorico,
            ["PayPalID"] = b.PaypalId ?? "",
            ["TestoAggiuntivoLocalNotification"] = b.TestoAggiuntivoNotifica ?? "",
            ["Postazioni"] = b.Postazioni.Select(p => new { ID_Postazione = p.IdPostazione, p.Descrizione, Colore = p.Colore ?? "", Foto = string.IsNullOrEmpty(p.Foto) ? "" : "https://storage.example/barbershop/" + p.Foto }).ToList(),
            ["TimerPrenotazione"] = b.TimerPrenotazione,
            ["OrarioMin"] = b.OrarioMin,
            ["OrarioMax"] = b.OrarioMax,
            ["FE"] = b.Fe,
            ["Ecommerce"] = b.Ecommerce,
            ["GiorniPrenotabili"] = b.GiorniPrenotabili,
            ["GiorniUsoInterno"] = b.GiorniUsoInterno,
            ["Prestazioni"] = b.Prestazioni.Select(p => new
            {
                ID_Prestazione = p.IdPrestazione,
                p.Descrizione,
                p.DescrizioneLunga,
                NMinuti = p.Minuti,
                p.Prezzo,
                p.Caparra,
            }).ToList(),
            ["Orari"] = Enumerable.Range(0, 7).SelectMany(g => b.OrariDel((DayOfWeek)g).Select(f => new
            {
                Giorno = g,
                NomeGiorno = Barbiere.Giorni[g],
                f.Dalle,
                f.Alle,
            })).ToList(),
        };
        int idClienteNeutro = r.Intero("id_clienteneutro");
        if (idClienteNeutro > 0)
        {
            var reg = Dati.Registrazione(idClienteNeutro, b.IdBarbiere);
            risposta["Registrato"] = reg != null;
            risposta["ID_Cliente"] = reg?.IdCliente ?? 0;
            risposta["PossoPrenotare"] = reg != null && b.Attivo && !reg.PrenotazioniBloccate;
        }
        return Risposta.Json(risposta);
    }

    /// <summary>A field of a "|" reply: no "|" of its own.</summary>
    private static string Campo(string s) => (s ?? "").Replace('|', '/');

    /// <summary>Great-circle distance (haversine), in km.</summary>
    public static double DistanzaKm(double lat1, double lon1, double lat2, double lon2)
    {
        const double R = 6371.0;
        double rad(double g) => g * Math.PI / 180.0;
        double dLat = rad(lat2 - lat1), dLon = rad(lon2 - lon1);
        double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(a)));
    }
}
