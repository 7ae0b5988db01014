// Stand-in for the program's web service: the live state of the drivers (api/fahrt/*, the old version's api/telemetry/*),
// the plug-in update (api/telemetrie/aktuell), the truck's state and breakdowns (api/fahrzeuglage/*), error reports (api/protokoll).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Diagnose;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Contracts.Updates;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Fahrt
{
    public static void Melde(WebApplication app)
    {
        app.MapPost("api/fahrt/stand", (Fahrtmeldung m, Ich ich, Melder melder) =>
        {
            Setze(ich.Lager, ich.Nutzer.Id, ich.FirmaId, new Fahrerstand
            {
                Game = m.Game, SpeedKmh = m.SpeedKmh, HasJob = m.HasJob, CargoName = m.CargoName, CargoKg = m.CargoMass,
                SourceCity = m.SourceCity, SourceCompany = m.SourceCompany, DestCity = m.DestCity, DestCompany = m.DestCompany,
                NavDistKm = m.RestKm, PlannedKm = m.GeplantKm, WearTotal = m.Verschleiss, TrailerWear = m.AnhaengerVerschleiss,
                FuelPct = m.Tank, CargoDamage = m.CargoDamage, IsPaused = m.IsPaused, HasTruck = m.HasTruck, LkwMarke = m.LkwMarke,
                LkwName = m.LkwName, HasTrailer = m.HasTrailer, Modus = m.Modus, WeltX = m.X, WeltZ = m.Z, Richtung = m.Richtung,
                Kette = m.Kette, Anhaengerteile = m.Anhaengerteile ?? [], Busfahrzeug = m.Busfahrzeug, Bus = m.ImBus,
                NaechsterHalt = m.NaechsterHalt, Fahrgaeste = m.Fahrgaeste, Verspaetung = m.Verspaetung,
            });
            MeldeFahrer(melder, ich.FirmaId);
            return Results.NoContent();
        });

        app.MapDelete("api/fahrt/stand", (Ich ich, Melder melder) =>
        {
            ich.Lager.Sammlung(Staende).RemoveAll(o => (int?)o["userId"] == ich.Nutzer.Id);
            MeldeFahrer(melder, ich.FirmaId);
            return Results.NoContent();
        });

        app.MapGet("api/fahrt/spedition", (Ich ich) => Fahrer(ich.Lager, ich.MeineFirma.Id));

        app.MapGet("api/fahrt/letzte-orte", (Ich ich) => Fahrer(ich.Lager, ich.MeineFirma.Id)
            .Where(f => f.WeltX is not null && f.WeltZ is not null)
            .Select(f => new LetzterOrt(f.UserId, f.DisplayName, f.Kuerzel, f.Game == "ATS" ? 1 : 0, f.WeltX!.Value, f.WeltZ!.Value,
                f.Richtung, f.UpdatedAt)).ToArray());

        // Die Alt-Fassung (AltBruecke) meldet denselben Stand unter api/telemetry.
        app.MapPost("api/telemetry/status", (Fahrerstand stand, Ich ich, Melder melder) =>
        {
            Setze(ich.Lager, ich.Nutzer.Id, ich.FirmaId, stand);
            MeldeFahrer(melder, ich.FirmaId);
            return Results.NoContent();
        });

        app.MapGet("api/telemetry/company/{id:int}", (int id, Ich ich) =>
            ich.FirmaId == id ? Fahrer(ich.Lager, id) : throw Fehler.Verboten());

        app.MapDelete("api/telemetry/status/{userId:int}", (int userId, Ich ich, Melder melder) =>
        {
            if (userId != ich.Nutzer.Id) throw Fehler.Verboten();
            ich.Lager.Sammlung(Staende).RemoveAll(o => (int?)o["userId"] == userId);
            MeldeFahrer(melder, ich.FirmaId);
            return Results.NoContent();
        });

        // Die neueste Fassung des Spiel-Plug-ins (Sammlung "telemetrie", TelemetrieInfo); ohne Eintrag 204.
        app.MapGet("api/telemetrie/aktuell", (Lager l) => Rahmen.Optional(l.Liste<TelemetrieInfo>("telemetrie", null).LastOrDefault()));

        // — Zustand des LKW je Fahrer (Sammlung "fahrzeuglagen", Fahrzeuglage) —

        app.MapGet("api/fahrzeuglage", (int spiel, string? marke, string? modell, Ich ich) =>
            Lage(ich) ?? Firmenwagen(ich, l => l.Spiel == spiel && l.Marke == marke && l.Modell == modell)
            ?? Fahrzeuglage.Keine with { Bezeichnung = $"{marke} {modell}".Trim() });

        app.MapPost("api/fahrzeuglage/panne", (Pannenmeldung meldung, Ich ich) =>
            SetzeLage(ich, meldung.LkwId, l => l with { Panne = Pannenstand.Liegen, Grund = meldung.Grund, PannendienstBis = null }));
        app.MapPost("api/fahrzeuglage/pannendienst", (Pannenwunsch wunsch, Ich ich, Melder melder) =>
        {
            Bezahle(ich, melder, wunsch.LkwId, Eingriffsregeln.Pannendienst, "Pannendienst");
            return SetzeLage(ich, wunsch.LkwId, l => l with { Panne = Pannenstand.Bestellt, PannendienstBis = DateTime.UtcNow.Add(Eingriffsregeln.Pannendienstdauer) });
        });
        foreach (var ende in new[] { "geholfen", "getankt", "abgeschleppt" })
            app.MapPost("api/fahrzeuglage/" + ende, (Pannenwunsch wunsch, Ich ich, Melder melder) =>
            {
                if (ende == "abgeschleppt") Bezahle(ich, melder, wunsch.LkwId, Eingriffsregeln.Abschleppen, "Abschleppen");
                return SetzeLage(ich, wunsch.LkwId, l => l with { Panne = Pannenstand.Keine, Grund = Pannengrund.Keine, PannendienstBis = null });
            });

        app.MapPost("api/protokoll", (Fehlermeldung meldung, Ich ich) =>
        {
            ich.Lager.Neu("fehlermeldungen", meldung, ich.FirmaId);
            ich.Lager.Sammlung("fehlermeldungen").Last()["_nutzer"] = ich.Nutzer.Id;
            ich.Lager.Sammlung("fehlermeldungen").Last()["_am"] = DateTime.UtcNow;
            return Results.NoContent();
        });
    }

    private const string Staende = "fahrerstaende";

    /// <summary>
    /// Fahrtdienst holt die Fahrerliste höchstens alle 5 s (Fahrtdienst.Fahrerabstand) und wartet im Hub auf diesen
    /// Abruf; öfter meldet der Stand einer Firma FahrerGeaendert nicht, sonst stauen sich dahinter alle anderen Ereignisse.
    /// </summary>
    private static readonly TimeSpan Fahrerabstand = TimeSpan.FromSeconds(5);

    /// <summary>Je Firma, wann FahrerGeaendert zuletzt ging oder als Nächstes geht.</summary>
    private static readonly Dictionary<int, DateTime> Gemeldet = [];

    /// <summary>Meldet FahrerGeaendert sofort, oder einmal nach dem Abstand, wenn die letzte Meldung jünger ist.</summary>
    private static void MeldeFahrer(Melder melder, int? firma)
    {
        if (firma is not { } f) return;
        var jetzt = DateTime.UtcNow;
        DateTime wann;
        lock (Gemeldet)
        {
            var zuletzt = Gemeldet.GetValueOrDefault(f, DateTime.MinValue);
            // Eine Meldung steht schon aus: sie bringt auch diesen Stand.
            if (zuletzt > jetzt) return;
            wann = zuletzt + Fahrerabstand > jetzt ? zuletzt + Fahrerabstand : jetzt;
            Gemeldet[f] = wann;
        }
        if (wann == jetzt) melder.FahrerGeaendert(f);
        else _ = Task.Delay(wann - jetzt).ContinueWith(_ => melder.FahrerGeaendert(f));
    }

    /// <summary>Legt den Stand des Fahrers ab, mit Name, Firma, Rolle und laufendem Auftrag aus dem Lager.</summary>
    private static void Setze(Lager l, int nutzerId, int? firmaId, Fahrerstand stand)
    {
        var nutzer = l.NutzerMit(nutzerId);
        var firma = firmaId is { } f ? l.FirmaMit(f) : null;
        var mitglied = firma is null ? null : l.Mitglieder.FirstOrDefault(m => m.FirmaId == firma.Id && m.NutzerId == nutzerId);
        stand.UserId = nutzerId;
        stand.CompanyId = firma?.Id ?? 0;
        stand.DisplayName = nutzer.Name;
        stand.AvatarUrl = nutzer.AvatarUrl;
        stand.Kuerzel = firma?.Tag ?? "";
        stand.LogoUrl = firma?.LogoUrl ?? "";
        stand.DabeiSeit = mitglied?.DabeiSeit;
        stand.Rollenfarbe = l.Rollen.FirstOrDefault(r => r.Id == mitglied?.RolleId)?.Farbe ?? "";
        stand.AuftragId = l.Liste<JobRow>(Auftraege.Fahrten, null).Where(j => j.UserId == nutzerId && j.Status == JobStatus.Laeuft)
            .Select(j => j.Id).DefaultIfEmpty(0).Max();
        stand.UpdatedAt = DateTime.UtcNow;
        var liste = l.Sammlung(Staende);
        liste.RemoveAll(o => (int?)o["userId"] == nutzerId);
        liste.Add(JsonSerializer.SerializeToNode(stand, Lager.Json)!.AsObject());
    }

    private static Fahrerstand[] Fahrer(Lager l, int firma) =>
        l.Sammlung(Staende).Select(o => o.Deserialize<Fahrerstand>(Lager.Json)!).Where(f => f.CompanyId == firma)
            // Nur wer jetzt Mitglied ist: der abgelegte Stand eines Ausgetretenen oder Entlassenen bleibt draußen.
            .Where(f => l.Mitglieder.Any(m => m.FirmaId == firma && m.NutzerId == f.UserId)).Select(f => Geschmueckt(l, f)).ToArray();

    /// <summary>Der Stand mit dem, was der Fahrer jetzt trägt (Personal.Schmuck), und ob er Beta-Tester ist.</summary>
    private static Fahrerstand Geschmueckt(Lager l, Fahrerstand f)
    {
        var schmuck = Personal.Schmuck(l, l.NutzerMit(f.UserId), f.DabeiSeit);
        (f.Rahmen, f.Effekt, f.Titel, f.AnfangSeit, f.Team, f.Advent) =
            (schmuck.Rahmen, schmuck.Effekt, schmuck.Titel, schmuck.AnfangSeit, schmuck.Team, schmuck.Advent);
        f.IstBetaTester = (int?)l.Zeile("betatester", "userId", f.UserId)?["status"] == 1;
        return f;
    }

    private static Fahrzeuglage? Lage(Ich ich) =>
        Geholfen(ich.Lager.Sammlung("fahrzeuglagen").FirstOrDefault(o => (int?)o["_nutzer"] == ich.Nutzer.Id)?.Deserialize<Fahrzeuglage>(Lager.Json));

    /// <summary>
    /// Ist der bestellte Pannendienst da (PannendienstBis vorbei), bleibt, was er hinterlässt: Notlauf mit dem Grund, wenn der
    /// eine Werkstatt braucht (Eingriffsregeln.BrauchtWerkstatt), sonst keine Panne.
    /// </summary>
    private static Fahrzeuglage? Geholfen(Fahrzeuglage? lage) =>
        lage is not { Panne: Pannenstand.Bestellt, PannendienstBis: { } bis } || bis > DateTime.UtcNow ? lage
        : Eingriffsregeln.BrauchtWerkstatt(lage.Grund) ? lage with { Panne = Pannenstand.Notlauf }
        : lage with { Panne = Pannenstand.Keine, Grund = Pannengrund.Keine, PannendienstBis = null };

    /// <summary>Der LKW der Firma, den der Fahrer fährt (Fahrzeugzeile.FahrerId in den Niederlassungen), als Lage ohne Panne.</summary>
    private static Fahrzeuglage? Firmenwagen(Ich ich, Func<MibeNix.Contracts.Niederlassungen.Fahrzeugzeile, bool> welcher) =>
        ich.FirmaId is null ? null : Niederlassungen.Meine(ich).SelectMany(n => n.Lkws ?? []).Where(l => l.FahrerId == ich.Nutzer.Id && welcher(l))
            .Select(l => Fahrzeuglage.Keine with { LkwId = l.Id, Bezeichnung = $"{l.Marke} {l.Modell}", Kennzeichen = l.Kennzeichen, Kennzeichenland = l.Land })
            .FirstOrDefault();

    /// <summary>Was die Spedition für den Pannendienst oder das Abschleppen ihres LKW zahlt (Eingriffsregeln), aus der Kasse im Geld seines Spiels.</summary>
    private static void Bezahle(Ich ich, Melder melder, int lkwId, Func<bool, decimal> preis, string art)
    {
        var ats = Niederlassungen.Meine(ich).SelectMany(n => n.Lkws ?? []).FirstOrDefault(l => l.Id == lkwId)?.Spiel == 1;
        Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, ats ? Waehrung.Ats : Waehrung.Ets2, -Geld.Cents(preis(ats)), art, ich.Nutzer.Name, art);
    }

    private static Fahrzeuglage SetzeLage(Ich ich, int lkwId, Func<Fahrzeuglage, Fahrzeuglage> wie)
    {
        var neu = wie(Lage(ich) ?? Firmenwagen(ich, l => l.Id == lkwId) ?? Fahrzeuglage.Keine with { LkwId = lkwId });
        var liste = ich.Lager.Sammlung("fahrzeuglagen");
        liste.RemoveAll(o => (int?)o["_nutzer"] == ich.Nutzer.Id);
        var o = JsonSerializer.SerializeToNode(neu, Lager.Json)!.AsObject();
        o["_nutzer"] = ich.Nutzer.Id;
        liste.Add(o);
        return neu;
    }

    /// <summary>Was Fahrtdienst.MeldeAsync schickt.</summary>
    public sealed record Fahrtmeldung(string Game, float SpeedKmh, bool HasJob, string CargoName, float CargoMass, string SourceCity,
        string SourceCompany, string DestCity, string DestCompany, float RestKm, float GeplantKm, float Verschleiss,
        float AnhaengerVerschleiss, float Tank, float CargoDamage, bool IsPaused, bool HasTruck, string LkwMarke, string LkwName,
        bool HasTrailer, string Modus, double? X, double? Z, float Richtung, string Kette, double[]? Anhaengerteile,
        bool Busfahrzeug, bool ImBus, string NaechsterHalt, int Fahrgaeste, int Verspaetung);

    /// <summary>Eine Zeile der Fahrerliste, in der Form, die Fahrerzeile (und AltFahrer) liest.</summary>
    public sealed class Fahrerstand
    {
        public int UserId { get; set; }
        public int CompanyId { get; set; }
        public string? AvatarUrl { get; set; }
        public DateTime? DabeiSeit { get; set; }
        public bool IstBetaTester { get; set; }
        public int Rahmen { get; set; }
        public int Effekt { get; set; }
        public int Titel { get; set; }
        public DateTime? AnfangSeit { get; set; }
        public int Team { get; set; }
        public int Advent { get; set; }
        public string LogoUrl { get; set; } = "";
        public string Kuerzel { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string Game { get; set; } = "";
        public string CargoName { get; set; } = "";
        public string SourceCity { get; set; } = "";
        public string DestCity { get; set; } = "";
        public string SourceCompany { get; set; } = "";
        public string DestCompany { get; set; } = "";
        public string LkwMarke { get; set; } = "";
        public string LkwName { get; set; } = "";
        public string Rollenfarbe { get; set; } = "";
        public string Modus { get; set; } = "";
        public string Kette { get; set; } = "";
        public double[] Anhaengerteile { get; set; } = [];
        public bool Bus { get; set; }
        public bool Busfahrzeug { get; set; }
        public string NaechsterHalt { get; set; } = "";
        public int Fahrgaeste { get; set; }
        public int Verspaetung { get; set; }
        public float SpeedKmh { get; set; }
        public bool HasJob { get; set; }
        public float CargoKg { get; set; }
        public int AuftragId { get; set; }
        public float NavDistKm { get; set; }
        public float PlannedKm { get; set; }
        public float WearTotal { get; set; }
        public float TrailerWear { get; set; }
        public float FuelPct { get; set; }
        public float CargoDamage { get; set; }
        public bool IsPaused { get; set; }
        public bool HasTruck { get; set; }
        public bool HasTrailer { get; set; }
        public DateTime UpdatedAt { get; set; }
        public double? WeltX { get; set; }
        public double? WeltZ { get; set; }
        public float Richtung { get; set; }
    }
}
