// Stands in for the shop's server: its storage side. The real server hands out SAS addresses of
// Azure Storage containers and serves the shops' photos and the clients' documents at
// https://storage.example/<container>/<blob>. Here the storage is azurite (started by ./start on
// http://127.0.0.1:10000 with the well-known development account devstoreaccount1); the seed's
// photos and documents are loaded into it at start, and the SAS URIs are real ones, signed with
// that account's key by Azure.Storage.Blobs.
using System.Text;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;

namespace MelroNex.Backend;

public static class Archivio
{
    /// <summary>The shops' photos and logos: "&lt;GUID_Barbiere&gt;/Foto-00.jpg", "&lt;GUID_Barbiere&gt;/&lt;id_prestazione&gt;-Foto-00.jpg"...</summary>
    public const string ContenitoreFoto = "barbershop";

    /// <summary>The clients' documents: "&lt;GUID_Barbiere&gt;/&lt;GUID_ClienteNeutro&gt;/&lt;folders&gt;/&lt;file&gt;".</summary>
    public const string ContenitoreDocumenti = "documents";

    public static string ConnessioneStorage = "UseDevelopmentStorage=true";

    /// <summary>True once the seed's blobs are in azurite (or loading them has given up).</summary>
    public static volatile bool Pronto;

    private static BlobContainerClient Contenitore(string nome) => new(ConnessioneStorage, nome);

    /// <summary>
    /// ChiediSAS (MieiDocumentiViewModel.cs; LeggiInformazioniMancanti.ChiediSAS for Galleria and
    /// DettaglioPrestazione). Key: tipo, "L" = the documents container (read + list),
    /// "R" = the photos container (read + list); contenitore may name either one instead.
    /// Reply: the container's SAS URI (valid 2 hours), which the caller passes to
    /// new BlobContainerClient(new Uri(...)); "" for an unknown tipo (the caller ignores replies of
    /// 2 characters or fewer).
    /// </summary>
    public static Risposta ChiediSAS(Richiesta r)
    {
        string nome = r.Testo("contenitore").ToLowerInvariant();
        if (nome != ContenitoreFoto && nome != ContenitoreDocumenti)
        {
            nome = r.Testo("tipo").ToUpperInvariant() switch
            {
                "L" => ContenitoreDocumenti,
                "R" => ContenitoreFoto,
                _ => null,
            };
        }
        if (nome == null) return Risposta.Testo("");
        var sas = Contenitore(nome).GenerateSasUri(BlobContainerSasPermissions.Read | BlobContainerSasPermissions.List, DateTimeOffset.UtcNow.AddHours(2));
        return Risposta.Testo(sas.ToString());
    }

    /// <summary>GET https://storage.example/&lt;container&gt;/&lt;blob&gt;: the blob from azurite.</summary>
    public static async Task<IResult> Scarica(string contenitore, string nome)
    {
        if (contenitore != ContenitoreFoto && contenitore != ContenitoreDocumenti)
            return Results.NotFound();
        try
        {
            var blob = await Contenitore(contenitore).GetBlobClient(nome).DownloadContentAsync();
            string tipo = blob.Value.Details.ContentType;
            if (string.IsNullOrEmpty(tipo) || tipo == "application/octet-stream") tipo = TipoContenuto(nome);
            return Results.Bytes(blob.Value.Content.ToArray(), tipo);
        }
        catch (RequestFailedException e) when (e.Status == 404)
        {
            return Results.NotFound();
        }
    }

    /// <summary>Creates the containers and loads the seed's blobs; retries while azurite is starting.</summary>
    public static async Task CaricaSeme()
    {
        var inizio = DateTime.Now;
        while (true)
        {
            try
            {
                List<BlobSeme> semi;
                lock (Dati.Lock) semi = Dati.Blob.ToList();
                foreach (var c in new[] { ContenitoreFoto, ContenitoreDocumenti })
                {
                    await Contenitore(c).CreateIfNotExistsAsync();
                }
                foreach (var s in semi)
                {
                    byte[] dati = s.TestoPdf != null ? Pdf(s.TestoPdf) : Convert.FromBase64String(s.Base64 ?? "");
                    await Contenitore(s.Contenitore).GetBlobClient(s.Nome).UploadAsync(new BinaryData(dati),
                        new BlobUploadOptions { HttpHeaders = new BlobHttpHeaders { ContentType = TipoContenuto(s.Nome) } });
                }
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} azurite: {semi.Count} file caricati in {ContenitoreFoto} e {ContenitoreDocumenti}");
                break;
            }
            catch (Exception e) when (DateTime.Now - inizio < TimeSpan.FromSeconds(60))
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} azurite non ancora pronto ({e.GetType().Name}); riprovo");
                await Task.Delay(1000);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} azurite: file del seme NON caricati: {e.Message}");
                break;
            }
        }
        Pronto = true;
    }

    private static string TipoContenuto(string nome) => Path.GetExtension(nome).ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => "image/jpeg",
        ".png" => "image/png",
        ".svg" => "image/svg+xml",
        ".pdf" => "application/pdf",
        ".txt" => "text/plain; charset=utf-8",
        _ => "application/octet-stream",
    };

    /// <summary>A one-page PDF with the lines in Helvetica (WinAnsi, so Italian accents show).</summary>
    public static byte[] Pdf(IList<string> righe)
    {
        var latin1 = Encoding.Latin1;
        string Esc(string s) => (s ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var testo = new StringBuilder("BT /F1 14 Tf 56 780 Td 18 TL\n");
        foreach (var riga in righe) testo.Append('(').Append(Esc(riga)).Append(") '\n");
        testo.Append("ET\n");
        var flusso = testo.ToString();

        var oggetti = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            $"<< /Length {latin1.GetByteCount(flusso)} >>\nstream\n{flusso}endstream",
        };
        var pdf = new MemoryStream();
        void Scrivi(string s) { var b = latin1.GetBytes(s); pdf.Write(b, 0, b.Length); }
        Scrivi("%PDF-1.4\n");
        var posizioni = new List<long>();
        for (int i = 0; i < oggetti.Length; i++)
        {
            posizioni.Add(pdf.Position);
            Scrivi($"{i + 1} 0 obj\n{oggetti[i]}\nendobj\n");
        }
        long xref = pdf.Position;
        Scrivi($"xref\n0 {oggetti.Length + 1}\n0000000000 65535 f \n");
        foreach (var p in posizioni) Scrivi($"{p:D10} 00000 n \n");
        Scrivi($"trailer\n<< /Size {oggetti.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return pdf.ToArray();
    }
}
