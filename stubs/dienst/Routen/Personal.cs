// Stand-in for the program's web service: staff and roles (api/mitglieder/*, api/rollen/*, api/rollenwechsel/*).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Personal
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("api/mitglieder", (Ich ich) => Mitglieder(ich));

        app.MapDelete("api/mitglieder/{userId:int}", (int userId, string? grund, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            if (firma.InhaberId == userId) throw Fehler.Verboten();
            ich.Lager.Mitglieder.Remove(ich.Lager.MitgliedMit(firma.Id, userId));
            Freigeben(ich.Lager, firma.Id, userId);
            melder.AnNutzer(userId, "Entlassen", grund ?? "");
            Kuendigung(ich, melder, firma.Id, $"{ich.Lager.NutzerMit(userId).Name} wurde aus {firma.Name} entlassen", grund ?? "");
            melder.FahrerGeaendert(firma.Id);
            return Mitglieder(ich);
        });

        app.MapPut("api/mitglieder/{userId:int}/tankkarte", (int userId, Tankkartenwunsch wunsch, Ich ich) =>
        {
            ich.Lager.MitgliedMit(ich.MeineFirma.Id, userId).Tankkarte = wunsch.An;
            return Mitglieder(ich);
        });

        app.MapPut("api/mitglieder/{userId:int}/rolle/{rolleId:int}", (int userId, int rolleId, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            ich.Lager.MitgliedMit(firma.Id, userId).RolleId = ich.Lager.RolleMit(firma.Id, rolleId).Id;
            melder.AnNutzer(userId, "RechteGeaendert");
            melder.FahrerGeaendert(firma.Id);
            return Mitglieder(ich);
        });

        app.MapGet("api/rollen", (Ich ich) => Rollen(ich));

        app.MapPost("api/rollen", (RolleAnlegenRequest wunsch, Ich ich) =>
        {
            var firma = ich.MeineFirma;
            ich.Lager.Rollen.Add(new Rolle
            {
                // Ein Name, den die Firma schon hat, bekommt die erste freie Nummer dahinter (Rollenregeln.FreierName).
                Id = ich.Lager.NeueId(), FirmaId = firma.Id, Farbe = wunsch.Farbe, Rechte = wunsch.Rechte,
                Name = Rollenregeln.FreierName(Name(wunsch.Name), ich.Lager.Rollen.Where(r => r.FirmaId == firma.Id).Select(r => r.Name).ToArray()),
                Bruttolohn = wunsch.Bruttolohn,
                Reihenfolge = ich.Lager.Rollen.Where(r => r.FirmaId == firma.Id).Select(r => r.Reihenfolge + 1).DefaultIfEmpty(0).Max(),
            });
            return Rollen(ich);
        });

        app.MapPut("api/rollen/reihenfolge", (Rollenreihenfolge wunsch, Ich ich) =>
        {
            var firma = ich.MeineFirma;
            for (var i = 0; i < wunsch.Ids.Length; i++) ich.Lager.RolleMit(firma.Id, wunsch.Ids[i]).Reihenfolge = i;
            return Rollen(ich);
        });

        app.MapPut("api/rollen/{id:int}", (int id, RolleAendernRequest wunsch, Ich ich, Melder melder) =>
        {
            var rolle = ich.Lager.RolleMit(ich.MeineFirma.Id, id);
            (rolle.Name, rolle.Farbe, rolle.Rechte, rolle.Bruttolohn) = (Name(wunsch.Name), wunsch.Farbe, wunsch.Rechte, wunsch.Bruttolohn);
            melder.AnFirma(rolle.FirmaId, "RechteGeaendert");
            return Rollen(ich);
        });

        app.MapPut("api/rollen/{id:int}/startrolle", (int id, Ich ich) =>
        {
            var firma = ich.MeineFirma;
            var neu = ich.Lager.RolleMit(firma.Id, id);
            foreach (var rolle in ich.Lager.Rollen.Where(r => r.FirmaId == firma.Id)) rolle.IstStandard = rolle == neu;
            return Rollen(ich);
        });

        app.MapDelete("api/rollen/{id:int}", (int id, Ich ich) =>
        {
            var zeile = Rollen(ich).FirstOrDefault(r => r.Id == id) ?? throw Fehler.NichtDa();
            if (!zeile.Loeschbar) throw Fehler.Ungueltig("rolle_belegt", "Diese Rolle lässt sich nicht löschen.");
            ich.Lager.Rollen.RemoveAll(r => r.Id == id);
            return Rollen(ich);
        });

        app.MapGet("api/rollenwechsel", (Ich ich) => ich.Lager.Rollenwechsel.Where(w => w.FirmaId == ich.FirmaId)
            .Select(w =>
            {
                var mitglied = ich.Lager.Mitglieder.FirstOrDefault(m => m.FirmaId == w.FirmaId && m.NutzerId == w.NutzerId);
                return new Rollenwechselanfrage
                {
                    Id = w.Id, UserId = w.NutzerId, Name = ich.Lager.NutzerMit(w.NutzerId).Name,
                    AlteRolle = ich.Lager.Rollen.FirstOrDefault(r => r.Id == mitglied?.RolleId)?.Name ?? "",
                    NeueRolle = ich.Lager.Rollen.FirstOrDefault(r => r.Id == w.RolleId)?.Name ?? "",
                    Grund = w.Grund, AngefragtVon = w.Von, AngefragtAm = w.Am,
                };
            }).ToArray());

        app.MapPost("api/rollenwechsel/{id:int}/entscheiden", (int id, Rollenwechselentscheid entscheid, Ich ich, Melder melder) =>
        {
            var wechsel = ich.Lager.Rollenwechsel.FirstOrDefault(w => w.Id == id && w.FirmaId == ich.FirmaId)
                          ?? throw Fehler.NichtDa();
            ich.Lager.Rollenwechsel.Remove(wechsel);
            if (entscheid.Annehmen)
            {
                ich.Lager.MitgliedMit(wechsel.FirmaId, wechsel.NutzerId).RolleId = ich.Lager.RolleMit(wechsel.FirmaId, wechsel.RolleId).Id;
                melder.AnNutzer(wechsel.NutzerId, "RechteGeaendert");
                melder.FahrerGeaendert(wechsel.FirmaId);
            }
            return Results.NoContent();
        });
    }

    /// <summary>Der Rollenname nach Rollenregeln.PruefeName; ein ungültiger wird mit dem Text der Regel abgewiesen.</summary>
    static string Name(string? roh) => Rollenregeln.PruefeName(roh) is var (gueltig, fehler, normal) && gueltig
        ? normal : throw Fehler.Ungueltig("name_ungueltig", fehler);

    /// <summary>
    /// Wer bei Austritt oder Entlassung benachrichtigt werden will (Recht.NachrichtBeiKuendigung), bekommt es mit dem Grund ins
    /// Postfach; nur der nicht, der austritt oder entlässt.
    /// </summary>
    public static void Kuendigung(Ich ich, Melder melder, int firma, string titel, string grund)
    {
        foreach (var m in ich.Lager.Mitglieder.Where(m => m.FirmaId == firma && m.NutzerId != ich.Nutzer.Id && Rechtekatalog.Erlaubt(
                     ich.Lager.Rollen.FirstOrDefault(r => r.Id == m.RolleId)?.Rechte ?? 0, Recht.NachrichtBeiKuendigung)).ToArray())
            Zeilen.Post(ich.Lager, melder, m.NutzerId, "Spedition", titel, grund);
    }

    /// <summary>Wer geht, verliert die Fahrzeuge, die ihm in der Firma zugewiesen waren, wie beim Entfernen durch das Team.</summary>
    public static void Freigeben(Lager l, int firma, int nutzer)
    {
        foreach (var fahrzeug in l.Sammlung("niederlassungen").Where(n => (int?)n[Lager.Firmenfeld] == firma)
                     .SelectMany(n => new[] { n["lkws"], n["anhaengerliste"] }.OfType<JsonArray>().SelectMany(a => a.OfType<JsonObject>()))
                     .Where(f => (int?)f["fahrerId"] == nutzer))
            fahrzeug.Setze(new { fahrerId = (int?)null, fahrer = "" });
    }

    public static MitgliedRow[] Mitglieder(Ich ich)
    {
        var firma = ich.MeineFirma;
        return ich.Lager.Mitglieder.Where(m => m.FirmaId == firma.Id).Select(m =>
        {
            var nutzer = ich.Lager.NutzerMit(m.NutzerId);
            var rolle = ich.Lager.Rollen.FirstOrDefault(r => r.Id == m.RolleId);
            return new MitgliedRow(nutzer.Id, nutzer.Name, nutzer.AvatarUrl, rolle?.Id, rolle?.Name ?? "", rolle?.Farbe ?? "",
                firma.InhaberId == nutzer.Id, m.DabeiSeit, Schmuck(ich.Lager, nutzer, m.DabeiSeit), rolle?.Bruttolohn, Tankkarte: m.Tankkarte,
                Fuehrerscheine: ich.Lager.Sammlung("fuehrerscheine").Where(o => (int?)o["_nutzer"] == nutzer.Id)
                    .Select(o => o.Deserialize<Fuehrerschein>(Lager.Json)!).ToArray());
        }).ToArray();
    }

    /// <summary>
    /// Was einer trägt (Schmuckregeln.Traegt): seine angelegten Stücke ("schmuck"), die Krone, wenn er vor dem Stichtag
    /// angemeldet ist (angemeldet heißt hier wie im Steckbrief des Teams: sein erster Eintritt in eine Firma), die Monate
    /// seit <paramref name="dabeiSeit"/>, seine Rolle im Team und das Abzeichen seines Adventskalenders.
    /// </summary>
    public static Schmuck Schmuck(Lager l, Nutzer nutzer, DateTime? dabeiSeit)
    {
        var eintritte = l.Mitglieder.Where(m => m.NutzerId == nutzer.Id).Select(m => m.DabeiSeit).ToArray();
        var advent = l.Zeile("akten", "_nutzer", nutzer.Id)?["advent"];
        int[] Tage(string feld) => advent?[feld]?.AsArray().Select(t => (int)t!).ToArray() ?? [];
        return Schmuckregeln.Traegt(l.Sammlung("schmuck").Where(o => (int?)o["_nutzer"] == nutzer.Id).Select(o => o.Deserialize<Schmuckbesitz>(Lager.Json)!),
            eintritte.Length == 0 ? null : Schmuckregeln.Anfang(eintritte.Min()), dabeiSeit, (int)nutzer.Systemrolle,
            Adventsregeln.Abzeichen(Tage("geoeffnet").Length, Tage("eingeloest").Contains(Adventsregeln.AbzeichenTag),
                Tage("eingeloest").Contains(Adventsregeln.LetzterTag)));
    }

    public static RolleRow[] Rollen(Ich ich)
    {
        var firma = ich.MeineFirma;
        return ich.Lager.Rollen.Where(r => r.FirmaId == firma.Id).OrderBy(r => r.Reihenfolge)
            .Select(r => new RolleRow(r.Id, r.Name, r.Farbe, r.Rechte, r.IstStandard, r.IstInhaberrolle,
                ich.Lager.Mitglieder.Count(m => m.RolleId == r.Id), r.Bruttolohn, r.Reihenfolge))
            .ToArray();
    }
}
