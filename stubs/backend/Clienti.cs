// Stands in for the shop's server: the account endpoints that FirstPageViewModel* calls (log in,
// register, outside accounts, password recovery, joining the app's own shop). Each handler reads
// the keys the app sends and answers in the form its caller parses; see the comment of each.
using System.Security.Cryptography;

namespace MelroNex.Backend;

public static class Clienti
{
    /// <summary>
    /// LoginCliente (FirstPageViewModel.AccessoERegistrazione.cs Login2(int)).
    /// Keys: nomeapp; id_clienteneutrogiatrovato (an id already found: no password) or
    /// prefissoncellulare + password + ncellulare (or email); id_barbiere when the app is a shop's own.
    /// Reply: the JSON of ClienteNeutro {Id_ClienteNeutro, Nome, Cognome, NCellulare,
    /// PrefissonCellulare, Email, GUID_ClienteNeutro}, plus ID_Barbiere, GUID_Barbiere, NomeBarbiere,
    /// ID_Cliente (0: not registered there) when id_barbiere names a shop.
    /// Unknown client or wrong password: the text null (FaiLogin deserializes it to null and alerts).
    /// </summary>
    public static Risposta LoginCliente(Richiesta r)
    {
        ClienteNeutro c;
        int giaTrovato = r.Intero("id_clienteneutrogiatrovato");
        if (giaTrovato > 0)
        {
            c = Dati.ClienteNeutro(giaTrovato);
        }
        else
        {
            string email = r.Testo("email");
            c = email != "" ? Dati.PerEmail(email) : Dati.PerCellulare(r.Testo("prefissoncellulare"), r.Testo("ncellulare"));
            if (c != null && c.Password != r.Testo("password"))
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} LoginCliente: password errata per il cliente {c.IdClienteneutro}");
                c = null;
            }
        }
        if (c == null)
        {
            return Risposta.Testo("null");
        }

        var risposta = new Dictionary<string, object>
        {
            ["Id_ClienteNeutro"] = c.IdClienteneutro,
            ["Nome"] = c.Nome,
            ["Cognome"] = c.Cognome,
            ["NCellulare"] = c.Ncellulare,
            ["PrefissonCellulare"] = c.Prefisso,
            ["Email"] = string.IsNullOrEmpty(c.Email) ? null : c.Email,
            ["GUID_ClienteNeutro"] = c.GuidClienteneutro,
        };
        var barbiere = Dati.Barbiere(r.Intero("id_barbiere"));
        if (barbiere != null)
        {
            risposta["ID_Barbiere"] = barbiere.IdBarbiere;
            risposta["GUID_Barbiere"] = barbiere.GuidBarbiere;
            risposta["NomeBarbiere"] = barbiere.Descrizione;
            risposta["ID_Cliente"] = Dati.Registrazione(c.IdClienteneutro, barbiere.IdBarbiere)?.IdCliente ?? 0;
        }
        return Risposta.Json(risposta);
    }

    /// <summary>
    /// CreaClienteNeutro (FirstPageViewModel.AccessoERegistrazione.cs CreaClienteN2).
    /// Keys: prefissoncellulare, ncellulare, descrizione ("Nome Cognome"; nome and cognome are read
    /// first when sent), nomeapp, marketing ("1"/"0"); email; id_barbiere + visualizzancellulare
    /// ("X") from a shop's own app, which also registers the client there; facebookID,
    /// facebookPhotoURL, appleUserID from an outside account.
    /// Reply: the new id as a bare integer; the 6-digit PIN goes out by "SMS" (outbox.log).
    /// A number, email or Apple id already registered: a message with "esistente" (as
    /// FirstPageViewModel.CompletaDati.cs expects), and the PIN is sent again to that number.
    /// Other invalid data: a message saying what is wrong.
    /// </summary>
    public static Risposta CreaClienteNeutro(Richiesta r)
    {
        string prefisso = Dati.Prefisso(r.Testo("prefissoncellulare"));
        string numero = Dati.SoloCifre(r.Testo("ncellulare"));
        string email = r.Testo("email");
        string appleId = r.Testo("appleUserID");
        string facebookId = r.Testo("facebookID");

        if (prefisso == "")
            return Risposta.Testo("Prefisso del cellulare mancante");
        if (numero.Length < 6 || numero.Length > 15)
            return Risposta.Testo("Numero di cellulare non valido");
        if (email != "" && !System.Net.Mail.MailAddress.TryCreate(email, out _))
            return Risposta.Testo("Email non valida");

        var esistente = Dati.PerCellulare(prefisso, numero);
        if (esistente != null)
        {
            Dati.InviaSms(esistente.Prefisso, esistente.Ncellulare, $"la tua password è {esistente.Password}");
            return Risposta.Testo("Cliente esistente: questo numero di cellulare è già registrato.");
        }
        if (Dati.PerEmail(email) != null)
            return Risposta.Testo("Cliente esistente: questa email è già registrata con un altro numero di cellulare.");
        if (Dati.PerAppleUserId(appleId) != null)
            return Risposta.Testo("Cliente esistente: questo account Apple è già registrato.");

        string nome = r.Testo("nome");
        string cognome = r.Testo("cognome");
        if (nome == "" && cognome == "")
        {
            var parti = r.Testo("descrizione").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            nome = parti.Length > 0 ? parti[0] : "";
            cognome = parti.Length > 1 ? parti[1] : "";
        }

        var c = new ClienteNeutro
        {
            IdClienteneutro = Dati.ClientiNeutri.Count == 0 ? 1 : Dati.ClientiNeutri.Max(x => x.IdClienteneutro) + 1,
            GuidClienteneutro = Guid.NewGuid().ToString(),
            Nome = nome,
            Cognome = cognome,
            Prefisso = prefisso,
            Ncellulare = numero,
            Password = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6"),
            Email = email,
            AppleUserId = appleId,
            FacebookId = facebookId,
            FacebookPhotoUrl = r.Testo("facebookPhotoURL"),
            Marketing = r.Testo("marketing") == "1",
            Creato = DateTime.Now,
        };
        Dati.ClientiNeutri.Add(c);
        Console.WriteLine($"{DateTime.Now:HH:mm:ss} nuovo cliente {c.IdClienteneutro}: {c.Nome} {c.Cognome} {c.Prefisso} {c.Ncellulare} (app \"{r.Testo("nomeapp")}\")");

        var barbiere = Dati.Barbiere(r.Intero("id_barbiere"));
        if (barbiere != null)
        {
            Dati.Registra(c.IdClienteneutro, barbiere.IdBarbiere, r.Testo("visualizzancellulare") == "X");
        }

        Dati.InviaSms(c.Prefisso, c.Ncellulare, $"la tua password è {c.Password}");
        return Risposta.Testo(c.IdClienteneutro.ToString());
    }

    /// <summary>
    /// VerificaEmail (FirstPageViewModel.AccessoERegistrazione.cs VerificaEmail2; ShowAuth, AppleLogin, GoogleLogin and
    /// LeggiInformazioniMancanti.VerificaEmail). Key: email.
    /// Reply: the password of the client with that email, which the outside-account flows then log
    /// in with (Password = VerificaEmail(email); FaiLogin with that email); "" when no client has it.
    /// </summary>
    public static Risposta VerificaEmail(Richiesta r) => Risposta.Testo(Dati.PerEmail(r.Testo("email"))?.Password ?? "");

    /// <summary>
    /// RicavaEmailDaAppleUserID (FirstPageViewModel.ShowAuth.cs, .AppleLogin.cs). Key: id (the Apple user id).
    /// Reply: the email of the client with that Apple id; "" when unknown or without email.
    /// </summary>
    public static Risposta RicavaEmailDaAppleUserID(Richiesta r) => Risposta.Testo(Dati.PerAppleUserId(r.Testo("id"))?.Email ?? "");

    /// <summary>
    /// OttieniDatiTramiteAppleUserID (FirstPageViewModel.AppleLogin.cs). Key: id (the Apple user id).
    /// Reply: "email|password" for a known Apple id, "|" for a known one without email,
    /// "" for an unknown one.
    /// </summary>
    public static Risposta OttieniDatiTramiteAppleUserID(Richiesta r)
    {
        var c = Dati.PerAppleUserId(r.Testo("id"));
        if (c == null) return Risposta.Testo("");
        if (string.IsNullOrEmpty(c.Email)) return Risposta.Testo("|");
        return Risposta.Testo($"{c.Email}|{c.Password}");
    }

    /// <summary>
    /// InviaPasswordCliente (FirstPageViewModel.RecuperaPassword.cs). Keys: prefissoncellulare,
    /// ncellulare, nomeapp, emailrisposta. Reply: "OK" when the number and the email belong to the
    /// same client (the caller reads any reply containing "OK" as sent): the client's password is
    /// emailed to that address (a line in outbox.log); else "KO" and nothing is sent.
    /// </summary>
    public static Risposta InviaPasswordCliente(Richiesta r)
    {
        var c = Dati.PerCellulare(r.Testo("prefissoncellulare"), r.Testo("ncellulare"));
        string email = r.Testo("emailrisposta");
        bool ok = c != null && email != "" && string.Equals(c.Email?.Trim(), email, StringComparison.OrdinalIgnoreCase);
        if (ok) Dati.InviaEmail(email, $"la tua password è {c.Password}");
        return Risposta.Testo(ok ? "OK" : "KO");
    }

    /// <summary>
    /// AssociaBarbiereCliente (FirstPageViewModel.AccessoERegistrazione.cs AssociaBarbiereCliente2, .Login.cs Login; the
    /// shop list). Keys: id_clienteneutro, id_barbiere. Registers the client at the shop (or finds
    /// the registration). Reply: "OK|id_cliente" (.Login.cs reads Substring(3)); a message otherwise.
    /// </summary>
    public static Risposta AssociaBarbiereCliente(Richiesta r)
    {
        var c = Dati.ClienteNeutro(r.Intero("id_clienteneutro"));
        if (c == null) return Risposta.Testo("Cliente non trovato");
        var b = Dati.Barbiere(r.Intero("id_barbiere"));
        if (b == null) return Risposta.Testo("Negozio non trovato");
        if (!b.Attivo) return Risposta.Testo("Negozio non attivo");
        return Risposta.Testo($"OK|{Dati.Registra(c.IdClienteneutro, b.IdBarbiere).IdCliente}");
    }
}
