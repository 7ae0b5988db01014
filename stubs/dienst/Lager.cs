// Stand-in for the program's web service: the in-memory store, filled from saat.json and by the calls.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Updates;
using MibeNix.Stubs.Dienst.Routen;

namespace MibeNix.Stubs.Dienst;

/// <summary>
/// Alles, was der Dienst weiß. Die Anfragen unter api/ laufen nacheinander (<see cref="Schranke"/>),
/// daher brauchen die Listen keine eigene Sperre.
/// </summary>
public sealed class Lager
{
    /// <summary>Dieselben Einstellungen wie ApiClient.JsonOptions.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Schlüssel, unter dem ein Eintrag einer Sammlung seine Firma trägt.</summary>
    public const string Firmenfeld = "_firma";

    public readonly SemaphoreSlim Schranke = new(1, 1);

    public Anmelderegeln Anmeldung { get; set; } = new();
    public List<Nutzer> Nutzer { get; set; } = [];
    public List<Firma> Firmen { get; set; } = [];
    public List<Rolle> Rollen { get; set; } = [];
    public List<Mitglied> Mitglieder { get; set; } = [];
    public List<Bewerbung> Bewerbungen { get; set; } = [];
    public List<Rollenwechsel> Rollenwechsel { get; set; } = [];
    public List<Funktionszeile> Funktionen { get; set; } = [];
    public UpdateInfo? Update { get; set; }
    public UpdateInfo? Vorabupdate { get; set; }
    /// <summary>Wann die stabile und die Open-Beta-Fassung abgelegt wurden (die Updateübersicht zeigt es).</summary>
    public DateTime? UpdateAbgelegt { get; set; }
    public DateTime? VorabupdateAbgelegt { get; set; }

    /// <summary>Die Liste der Mac-Fassungen in der Form, die Macupdate liest (Routen/Macupdate.cs).</summary>
    public JsonObject? Macupdate { get; set; }

    /// <summary>Weitere Listen in den Formen von MibeNix.Contracts, je Name; ein Eintrag mit <see cref="Firmenfeld"/> gehört dieser Firma.</summary>
    public Dictionary<string, List<JsonObject>> Sammlungen { get; set; } = new();

    public List<Sitzung> Sitzungen { get; } = [];
    public Dictionary<string, (int Nutzer, DateTime Bis)> Kopplungen { get; } = new();

    private int _letzteId = 1000;

    public static Lager Lies(string pfad)
    {
        var lager = File.Exists(pfad)
            ? JsonSerializer.Deserialize<Lager>(File.ReadAllText(pfad), new JsonSerializerOptions(Json)
                { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })!
            : new Lager();
        foreach (var rolle in lager.Rollen.Where(r => r.IstInhaberrolle)) rolle.Rechte = Rechtekatalog.Alle;
        var ids = lager.Nutzer.Select(n => n.Id).Concat(lager.Firmen.Select(f => f.Id)).Concat(lager.Rollen.Select(r => r.Id))
            .Concat(lager.Sammlungen.Values.SelectMany(l => l).Select(o => (int?)o["id"] ?? 0));
        lager._letzteId = Math.Max(lager._letzteId, ids.DefaultIfEmpty(0).Max());
        return lager;
    }

    public int NeueId() => ++_letzteId;

    public static string Zufall(int bytes = 32) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));

    /// <summary>Für Hubs und alles außerhalb der Anfragen unter api/: unter derselben Schranke lesen.</summary>
    public T Unter<T>(Func<T> tun)
    {
        Schranke.Wait();
        try { return tun(); }
        finally { Schranke.Release(); }
    }

    // — Sitzung —

    /// <summary>Die Sitzung zu "UserId:SessionKey", wie X-Session und das Hub-Token sie tragen.</summary>
    public Sitzung? Sitzung(string? kopf)
    {
        var teile = (kopf ?? "").Split(':', 2);
        return teile.Length == 2 && int.TryParse(teile[0], out var id)
            ? Sitzungen.FirstOrDefault(s => s.NutzerId == id && s.Schluessel == teile[1])
            : null;
    }

    public LoginResponse Oeffne(Nutzer nutzer, bool handy = false)
    {
        var sitzung = new Sitzung { NutzerId = nutzer.Id, Schluessel = Zufall(), Handy = handy };
        Sitzungen.Add(sitzung);
        return new LoginResponse(nutzer.Id, sitzung.Schluessel, Sitzungsnutzer(nutzer));
    }

    public Nutzer NeuerNutzer(string steamId, string name)
    {
        var nutzer = new Nutzer { Id = NeueId(), SteamId = steamId, Name = name, Angelegt = DateTime.UtcNow };
        Nutzer.Add(nutzer);
        return nutzer;
    }

    // — Nachschlagen; unbekannte Nummern geben 404 —

    public Nutzer NutzerMit(int id) => Nutzer.FirstOrDefault(n => n.Id == id) ?? throw Fehler.NichtDa();
    public Firma FirmaMit(int id) => Firmen.FirstOrDefault(f => f.Id == id) ?? throw Fehler.NichtDa();
    public Rolle RolleMit(int firma, int id) => Rollen.FirstOrDefault(r => r.Id == id && r.FirmaId == firma) ?? throw Fehler.NichtDa();
    public Mitglied MitgliedMit(int firma, int nutzer) =>
        Mitglieder.FirstOrDefault(m => m.FirmaId == firma && m.NutzerId == nutzer) ?? throw Fehler.NichtDa();

    /// <summary>Die Firma, in der der Nutzer gerade arbeitet: die der gewünschten Art, sonst die andere.</summary>
    public Firma? AktiveFirma(Nutzer nutzer, Firmenart? art = null)
    {
        var eigene = Mitglieder.Where(m => m.NutzerId == nutzer.Id)
            .Select(m => Firmen.FirstOrDefault(f => f.Id == m.FirmaId)).OfType<Firma>().ToList();
        var gewuenscht = art ?? nutzer.Aktiv;
        return eigene.FirstOrDefault(f => f.Art == gewuenscht) ?? eigene.FirstOrDefault();
    }

    public SessionUser Sitzungsnutzer(Nutzer nutzer, Firmenart? art = null)
    {
        var firma = AktiveFirma(nutzer, art);
        var mitglied = firma is null ? null : Mitglieder.First(m => m.FirmaId == firma.Id && m.NutzerId == nutzer.Id);
        var rolle = mitglied is null ? null : Rollen.FirstOrDefault(r => r.Id == mitglied.RolleId);
        var spedition = AktiveFirma(nutzer, Firmenart.Spedition) is { Art: Firmenart.Spedition } s ? s : null;
        var bus = AktiveFirma(nutzer, Firmenart.Busunternehmen) is { Art: Firmenart.Busunternehmen } b ? b : null;
        return new SessionUser(nutzer.Id, nutzer.Name, nutzer.SteamId, nutzer.AvatarUrl, firma?.Id, rolle?.Id,
            nutzer.Sprache, nutzer.Sprachausgabe, rolle?.Rechte ?? 0, rolle?.Name ?? "", firma?.InhaberId == nutzer.Id,
            !nutzer.Eingerichtet, firma?.Tag, firma?.Name, nutzer.Systemrolle, (bool?)this.Akte(nutzer.Id)["zweitfenster"] ?? false,
            firma?.Art ?? Firmenart.Spedition,
            spedition?.Id, spedition?.Name, bus?.Id, bus?.Name);
    }

    // — Sammlungen: Listen in den Formen der Contracts —

    public List<JsonObject> Sammlung(string name) =>
        Sammlungen.TryGetValue(name, out var liste) ? liste : Sammlungen[name] = [];

    /// <summary>Die Einträge der Firma (und die ohne Firma); ohne Firma alle.</summary>
    public IEnumerable<JsonObject> Eintraege(string name, int? firma) =>
        Sammlung(name).Where(o => firma is null || o[Firmenfeld] is null || (int?)o[Firmenfeld] == firma);

    public T[] Liste<T>(string name, int? firma) => Eintraege(name, firma).Select(Als<T>).ToArray();

    public T? Eintrag<T>(string name, int id, int? firma) =>
        Eintraege(name, firma).FirstOrDefault(o => (int?)o["id"] == id) is { } o ? Als<T>(o) : default;

    /// <summary>Legt einen Eintrag an; ohne eigene Nummer bekommt er eine neue.</summary>
    public T Neu<T>(string name, T wert, int? firma)
    {
        var o = JsonSerializer.SerializeToNode(wert, Json)!.AsObject();
        if ((int?)o["id"] is null or 0) o["id"] = NeueId();
        if (firma is not null) o[Firmenfeld] = firma;
        Sammlung(name).Add(o);
        return Als<T>(o);
    }

    /// <summary>Ersetzt den Eintrag mit der Nummer; 404, wenn es ihn nicht gibt.</summary>
    public T Setze<T>(string name, int id, T wert, int? firma)
    {
        var liste = Sammlung(name);
        var alt = Eintraege(name, firma).FirstOrDefault(o => (int?)o["id"] == id) ?? throw Fehler.NichtDa();
        var o = JsonSerializer.SerializeToNode(wert, Json)!.AsObject();
        o["id"] = id;
        if (alt[Firmenfeld] is { } f) o[Firmenfeld] = f.DeepClone();
        liste[liste.IndexOf(alt)] = o;
        return Als<T>(o);
    }

    public void Entferne(string name, int id, int? firma)
    {
        var alt = Eintraege(name, firma).FirstOrDefault(o => (int?)o["id"] == id) ?? throw Fehler.NichtDa();
        Sammlung(name).Remove(alt);
    }

    private static T Als<T>(JsonObject o) => o.Deserialize<T>(Json)!;
}

/// <summary>Was api/auth/config meldet.</summary>
public sealed class Anmelderegeln
{
    public string TermsVersion { get; set; } = "1";
    public int NameMin { get; set; } = 3;
    public int NameMax { get; set; } = 24;
}

public sealed class Nutzer
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string SteamId { get; set; } = "";
    public string AvatarUrl { get; set; } = "";
    public string Sprache { get; set; } = "de";
    public bool Sprachausgabe { get; set; }
    /// <summary>Hat das Onboarding hinter sich.</summary>
    public bool Eingerichtet { get; set; }
    public Systemrolle Systemrolle { get; set; }
    /// <summary>Wann das Konto angelegt wurde; die Saat nennt es nicht.</summary>
    public DateTime? Angelegt { get; set; }
    /// <summary>Die Art der Firma, in der er gerade arbeitet.</summary>
    public Firmenart Aktiv { get; set; }
    public string? Geraet { get; set; }
    /// <summary>Kauf und Probezeit der Handy-App gibt nur der echte Laden; die Saat setzt sie nicht.</summary>
    [System.Text.Json.Serialization.JsonIgnore] public bool HandyGekauft { get; set; }
    [System.Text.Json.Serialization.JsonIgnore] public DateTime? HandyProbeBisAm { get; set; }
    public bool HandyFreigegeben { get; set; } = true;
    public string? Handy { get; set; }
    public DateTime? GekoppeltAm { get; set; }
    public string? PushKennung { get; set; }
    public string? AppleKennung { get; set; }
    public Guid AppleToken { get; set; } = Guid.NewGuid();
}

public sealed class Firma
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string Tag { get; set; } = "";
    public string Beschreibung { get; set; } = "";
    public Firmenart Art { get; set; }
    public int InhaberId { get; set; }
    public bool NimmtBewerbungen { get; set; } = true;
    public string? LogoUrl { get; set; }
    public Zugang? Zugang { get; set; }
}

public sealed class Rolle
{
    public int Id { get; set; }
    public int FirmaId { get; set; }
    public string Name { get; set; } = "";
    public string Farbe { get; set; } = "#32C8C8";
    public long Rechte { get; set; }
    public bool IstStandard { get; set; }
    public bool IstInhaberrolle { get; set; }
    public decimal Bruttolohn { get; set; }
    public int Reihenfolge { get; set; }
}

public sealed class Mitglied
{
    public int NutzerId { get; set; }
    public int FirmaId { get; set; }
    public int RolleId { get; set; }
    public DateTime DabeiSeit { get; set; } = DateTime.UtcNow;
    public bool Tankkarte { get; set; }
}

public sealed class Bewerbung
{
    public int Id { get; set; }
    public int NutzerId { get; set; }
    public int FirmaId { get; set; }
    public string Nachricht { get; set; } = "";
    public ApplicationState Stand { get; set; }
    public DateTime Am { get; set; } = DateTime.UtcNow;
}

/// <summary>Eine Anfrage des Teams, einem Mitglied eine andere Rolle zu geben.</summary>
public sealed class Rollenwechsel
{
    public int Id { get; set; }
    public int FirmaId { get; set; }
    public int NutzerId { get; set; }
    public int RolleId { get; set; }
    public string Grund { get; set; } = "";
    public string Von { get; set; } = "";
    public DateTime Am { get; set; } = DateTime.UtcNow;
}

public sealed class Sitzung
{
    public int NutzerId { get; set; }
    public string Schluessel { get; set; } = "";
    public bool Handy { get; set; }
}

/// <summary>Der API-Zugang einer Firma.</summary>
public sealed class Zugang
{
    public int Paket { get; set; }
    public string Schluessel { get; set; } = "";
    public DateTime ErstelltAm { get; set; } = DateTime.UtcNow;
    public DateTime? ZuletztBenutztAm { get; set; }
}
