// Stand-in for the program's web service: conspicuous trips and bot suspicion (api/admin/auffaellig*, api/admin/bot*),
// flagged at each delivery (api/jobs/{id}/ende) from what the app reports there, by the rules the client shares
// (Auffaelligkeitsregeln, Botregeln).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Ein Fall liegt in der Sammlung "auffaellig" unter der Nummer seiner Fahrt (Stand, Notiz, Bearbeiter); was er zeigt, kommt
/// aus der Fahrt. Die Bot-Note einer Fahrt liegt an ihr unter "_bot" (Botfahrt), die eines Kontos in "botverdacht" (Botverdachtzeile).
/// </summary>
public static class Auffaelliges
{
    public static void Melde(WebApplication app)
    {
        var g = app.Bereich("", Adminbereich.Auffaellig);
        g.MapGet("auffaellig", (Ich ich) => Faelle(ich.Lager).Where(f => f.Stand == Auffaelligstand.Offen && f.BearbeiterId == 0));
        g.MapGet("auffaellig/faelle", (Ich ich) => Faelle(ich.Lager));
        Stand(g, "geprueft", Auffaelligkeitsregeln.Geprueft, _ => new { stand = Auffaelligstand.Ok });
        Stand(g, "offen", Auffaelligkeitsregeln.WiederOffen, _ => new { stand = Auffaelligstand.Offen, bearbeiter = (string?)null, bearbeiterId = 0 });
        Stand(g, "uebernehmen", "übernommen", ich => new { bearbeiter = ich.Nutzer.Name, bearbeiterId = ich.Nutzer.Id });
        Stand(g, "abgeben", "abgegeben", _ => new { bearbeiter = (string?)null, bearbeiterId = 0 });
        g.MapPost("auffaellig/{id:int}/notiz", (int id, Auffaellignotiz notiz, Ich ich) => Admin.Ok(ich.Lager.Zeile("auffaellig", id)["notiz"] = notiz.Text));

        g.MapGet("bot", (Ich ich) => ich.Lager.Alle<Botverdachtzeile>("botverdacht"));
        g.MapGet("bot/{id:int}", (int id, Ich ich) => Konto(ich.Lager, id));
        foreach (var (pfad, stand) in new[] { ("inordnung", Botstand.InOrdnung), ("bestaetigt", Botstand.Bestaetigt) })
            g.MapPost("bot/{id:int}/" + pfad, (int id, Ich ich) =>
            {
                var zeile = ich.Lager.Zeile("botverdacht", "userId", id) ?? throw Fehler.NichtDa();
                Zeilen.Vermerke(ich, Botregeln.ProtokollTabelle, id, Botregeln.ProtokollSpalte,
                    Botregeln.Standtext((Botstand)((int?)zeile["stand"] ?? 0)), Botregeln.Standtext(stand), id);
                zeile.Setze(new { stand, von = ich.Nutzer.Name, zeitpunkt = DateTime.UtcNow });
                return Results.NoContent();
            });
    }

    /// <summary>POST auffaellig/{id}/{pfad}: setzt die Felder am Fall und vermerkt es in dessen Verlauf.</summary>
    private static void Stand(RouteGroupBuilder g, string pfad, string vermerk, Func<Ich, object> felder) =>
        g.MapPost("auffaellig/{id:int}/" + pfad, (int id, Ich ich) =>
        {
            ich.Lager.Zeile("auffaellig", id).Setze(felder(ich));
            Zeilen.Vermerke(ich, "auffaellig", id, pfad, null, vermerk, (int?)ich.Lager.Zeile(Auftraege.Fahrten, id)["userId"]);
            return Results.NoContent();
        });

    /// <summary>
    /// Nach einer Ablieferung: die Bot-Note der Fahrt aus den gemeldeten Messwerten, ein Fall, wenn die Fahrt nach den Regeln
    /// auffällt oder ihre Note meldenswert ist, und die Note des Kontos neu.
    /// </summary>
    public static void Pruefe(Ich ich, Melder melder, JsonObject fahrt, JobRow j, Auftragsende ende)
    {
        var dauer = (j.FinishedAt ?? DateTime.UtcNow) - j.StartedAt;
        var minuten = (int)dauer.TotalMinutes;
        var werte = new Botkurzwerte(ende.BotLenkStreuung, ende.BotOhneEingabeProzent, ende.BotLaengsteRuheSek, ende.BotTaktwert,
            (Botgeraeteart)(ende.BotGeraeteart ?? 0), ende.BotAusgenommen ?? false, ende.BotTempomatProzent, (int)dauer.TotalSeconds);
        var note = Botregeln.Bewerte(werte);
        fahrt["_bot"] = JsonSerializer.SerializeToNode(new Botfahrt
        {
            Id = j.Id, Von = j.SourceCity, Nach = j.DestinationCity, Gestartet = j.StartedAt, Minuten = minuten, StreckeKm = j.ActualDistanceKm,
            LenkStreuung = werte.LenkStreuung, OhneEingabeProzent = werte.OhneEingabeProzent, LaengsteRuheSek = werte.LaengsteRuheSek,
            Taktwert = werte.Taktwert, Geraeteart = werte.Geraeteart, Ausgenommen = werte.Ausgenommen, TempomatProzent = werte.TempomatProzent,
            Punkte = note.Punkte, Gruende = note.Gruende,
        }, Lager.Json);
        if (Auffaelligkeitsregeln.IstAuffaellig(j.ActualDistanceKm, j.PlannedDistanceKm, minuten, (int)j.MaxSpeedKmh) || Botregeln.Meldenswert(note.Punkte))
        {
            ich.Lager.Neu("auffaellig", new { id = j.Id, stand = Auffaelligstand.Offen });
            Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Auffaellig, "EingangGeaendert");
        }
        Kontonote(ich.Lager, ich.Nutzer);
    }

    /// <summary>
    /// Die Note des Kontos aus seinen benoteten Fahrten der letzten Tage und den Konten auf seinem Gerät. Ein Verdacht entsteht ab
    /// der Meldegrenze; ein entschiedener nimmt die neue Zahl nur, wie Botregeln.Uebernehmen es sagt.
    /// </summary>
    public static void Kontonote(Lager l, Nutzer n)
    {
        var fahrten = Botfahrten(l, n.Id);
        var note = Botregeln.Konto([.. fahrten.Select(f => new Botbewertung(f.Punkte, f.Gruende))], Geraetekonten(l, n).Count);
        var zeile = l.Zeile("botverdacht", "userId", n.Id);
        if (zeile is null && !Botregeln.Meldenswert(note.Punkte)) return;
        zeile ??= l.Neu("botverdacht", new { userId = n.Id, stand = Botstand.Offen, punkte = 0, zeitpunkt = DateTime.UtcNow });
        var stand = (Botstand)((int?)zeile["stand"] ?? 0);
        var alt = (int?)zeile["punkte"] ?? 0;
        if (!Botregeln.Uebernehmen(stand, alt, note.Punkte)) return;
        var folge = Botregeln.Folgestand(stand, alt, note.Punkte);
        zeile.Setze(new { name = n.Name, spedition = l.AktiveFirma(n)?.Name, punkte = note.Punkte, gruende = note.Gruende, letzteFahrt = fahrten.FirstOrDefault()?.Id, stand = folge });
        if (folge != stand) zeile.Setze(new { von = (string?)null, zeitpunkt = DateTime.UtcNow });
    }

    /// <summary>Die benoteten Fahrten des Kontos in den letzten Botregeln.Tage, die neueste zuerst.</summary>
    private static Botfahrt[] Botfahrten(Lager l, int nutzer) => [.. l.Sammlung(Auftraege.Fahrten)
        .Where(o => (int?)o["userId"] == nutzer && o["_bot"] is not null).Select(o => o["_bot"].Deserialize<Botfahrt>(Lager.Json)!)
        .Where(f => f.Gestartet >= DateTime.UtcNow.AddDays(-Botregeln.Tage)).OrderByDescending(f => f.Gestartet).Take(Botregeln.FahrtenFuerKonto)];

    /// <summary>Die Konten, die dasselbe Gerät gemeldet haben (api/geraet), ihn selbst eingeschlossen.</summary>
    private static List<Nutzer> Geraetekonten(Lager l, Nutzer n) => n.Geraet is { } g ? l.Nutzer.Where(m => m.Geraet == g).ToList() : [];

    private static Botkonto Konto(Lager l, int id)
    {
        var z = (l.Zeile("botverdacht", "userId", id) ?? throw Fehler.NichtDa()).Als<Botverdachtzeile>();
        var n = l.NutzerMit(id);
        var akte = l.Akte(id);
        var konten = Geraetekonten(l, n);
        return new Botkonto
        {
            UserId = id, Name = n.Name, Spedition = z.Spedition, Punkte = z.Punkte, Gruende = z.Gruende, Stand = z.Stand, Von = z.Von,
            Zeitpunkt = z.Zeitpunkt, Gesperrt = (bool?)akte["gesperrt"] ?? false, Fahrten = Botfahrten(l, id),
            Geraete = n.Geraet is null ? [] : [new Botgeraet
            {
                Kennung = n.Geraet, Konten = konten.Count, Namen = [.. konten.Where(m => m.Id != id).Select(m => m.Name)],
                Zuerst = (DateTime?)akte["geraetZuerst"] ?? default, Zuletzt = (DateTime?)akte["geraetZuletzt"] ?? default,
            }],
        };
    }

    /// <summary>Die Fälle der letzten Auffaelligkeitsregeln.Tage, höchstens Auffaelligkeitsregeln.Hoechstzahl, die neuesten zuerst.</summary>
    public static IEnumerable<Auffaellig> Faelle(Lager l)
    {
        var fahrten = l.Sammlung(Auftraege.Fahrten);
        var faelle = l.Sammlung("auffaellig");
        return faelle.Select(fall => (fall, o: fahrten.FirstOrDefault(f => (int?)f["id"] == (int?)fall["id"])))
            .Where(x => x.o is not null).Select(x => (x.fall, x.o, j: x.o!.Als<JobRow>()))
            .Where(x => x.j.StartedAt >= DateTime.UtcNow.AddDays(-Auffaelligkeitsregeln.Tage))
            .OrderByDescending(x => x.j.StartedAt).Take(Auffaelligkeitsregeln.Hoechstzahl).ToList()
            .Select(x => Fall(l, faelle, x.fall, x.o!, x.j));
    }

    private static Auffaellig Fall(Lager l, List<JsonObject> faelle, JsonObject fall, JsonObject o, JobRow j)
    {
        var akte = l.Akte(j.UserId);
        // Was der Fahrer sonst abliefert: seine übrigen, unauffälligen Fahrten der letzten Tage.
        var sonst = l.Liste<JobRow>(Auftraege.Fahrten, null).Where(a => a.UserId == j.UserId && a.Id != j.Id && a.Status == JobStatus.Abgeschlossen
            && a.StartedAt >= DateTime.UtcNow.AddDays(-Auffaelligkeitsregeln.Tage) && !faelle.Any(f => (int?)f["id"] == a.Id)).ToList();
        var bot = o["_bot"]?.Deserialize<Botfahrt>(Lager.Json);
        var minuten = (int)((j.FinishedAt ?? DateTime.UtcNow) - j.StartedAt).TotalMinutes;
        return new Auffaellig
        {
            Id = j.Id, UserId = j.UserId, Fahrer = j.DriverName, Spedition = l.Firmen.FirstOrDefault(f => f.Id == (int?)o[Lager.Firmenfeld])?.Name,
            StreckeKm = j.ActualDistanceKm, Tempo = (int)j.MaxSpeedKmh, Minuten = minuten, GeplantKm = j.PlannedDistanceKm, Gestartet = j.StartedAt,
            Erloes = j.GrossIncome, Spiel = (int)j.Game, Von = j.SourceCity, Nach = j.DestinationCity,
            Stand = o["_geloescht"] is not null ? Auffaelligstand.Papierkorb : (Auffaelligstand)((int?)fall["stand"] ?? 0),
            Fahrten30 = sonst.Count, NormalTempo = sonst.Count > 0 ? (int)Math.Round(sonst.Average(a => a.MaxSpeedKmh)) : 0,
            NormalErloesJeKm = sonst.Count > 0 ? Math.Round(sonst.Average(a => Auffaelligkeitsregeln.ErloesJeKm(a.GrossIncome, a.ActualDistanceKm))) : 0,
            Verwarnt = akte["verwarnungen"] is JsonArray { Count: > 0 }, Gesperrt = (bool?)akte["gesperrt"] ?? false,
            BotGruende = bot is { } b && Botregeln.Meldenswert(b.Punkte) ? b.Gruende : [], BotPunkte = bot?.Punkte ?? 0,
            Verlauf = [.. l.Alle<Protokolleintrag>("adminprotokoll", e => (string?)e["tabelle"] == "auffaellig" && (int?)e["eintragId"] == j.Id)
                .Select(e => $"{e.Zeitpunkt:dd.MM. HH:mm} {Auffaelligkeitsregeln.Marke(e.Nachher)} ({e.Wer})")],
            Frueher = [.. faelle.Where(f => (int?)f["id"] != j.Id && l.Sammlung(Auftraege.Fahrten).Any(a => (int?)a["id"] == (int?)f["id"] && (int?)a["userId"] == j.UserId))
                .Select(f => $"Fahrt {f["id"]}, {((Auffaelligstand)((int?)f["stand"] ?? 0) == Auffaelligstand.Ok ? "in Ordnung" : "offen")}")],
            Grund = Auffaelligkeitsregeln.Grund(j.ActualDistanceKm, j.PlannedDistanceKm, minuten, (int)j.MaxSpeedKmh),
            Notiz = (string?)fall["notiz"] ?? "", Bearbeiter = (string?)fall["bearbeiter"] ?? "", BearbeiterId = (int?)fall["bearbeiterId"] ?? 0,
        };
    }
}
