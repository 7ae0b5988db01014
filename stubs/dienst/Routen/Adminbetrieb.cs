// Stand-in for the program's web service: the admin panel, part 2 (api/admin/*: companies and their fleet, jobs, fleet,
// beta testers, features, subscriptions, product keys, operations, conspicuous jobs, bots, error logs, requests, phone
// release, database, log, updates).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using Spielereignis = MibeNix.Contracts.Telemetrie.Spielereignis;
using Spielereignisart = MibeNix.Contracts.Telemetrie.Spielereignisart;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Adminbetrieb
{
    public static void Melde(WebApplication app)
    {
        Speditionen(app.Bereich("speditionen", Adminbereich.Speditionen));
        Fahrten(app.Bereich("fahrten", Adminbereich.Fahrten));
        Betatester(app.Bereich("betatester", Adminbereich.BetaTester));
        Funktionen(app.Bereich("funktionen", Adminbereich.Funktionen), app.Bereich("handy", Adminbereich.Funktionen));
        Betrieb(app.Bereich("betrieb", Adminbereich.Betrieb));
        Fehler(app.Bereich("fehler", Adminbereich.Fehler));

        // — Fuhrpark: die Fahrzeuge in den Niederlassungen —
        var fuhrpark = app.Bereich("fuhrpark", Adminbereich.Speditionen);
        fuhrpark.MapGet("", (string? suche, Ich ich) => Fahrzeuge(ich.Lager).Select(f => f.Fahrzeug)
            .Where(f => string.IsNullOrWhiteSpace(suche) || $"{f.Kennzeichen} {f.CustomName} {f.Spedition} {f.Fahrer} {f.Bezeichnung}".Contains(suche.Trim(), StringComparison.OrdinalIgnoreCase)));
        Fahrzeugroute<Kennzeichenwunsch>(fuhrpark, "kennzeichen", w => w.IstAnhaenger, w => new { kennzeichen = w.Kennzeichen });
        // Ein offener Werkstattauftrag wird dabei storniert, seine Kosten gehen an die Spedition zurück.
        fuhrpark.MapPost("{id:int}/werkstatt-raus", (int id, Fahrzeugeingriff w, Ich ich, Melder melder) =>
        {
            if (Fahrzeuge(ich.Lager).FirstOrDefault(z => z.Fahrzeug.Id == id && z.Fahrzeug.IstAnhaenger == w.IstAnhaenger).Zeile?["werkstattauftrag"]?["id"] is { } nummer
                && ich.Lager.Sammlung("werkstattauftraege").FirstOrDefault(o => (int?)o["id"] == (int)nummer) is { } roh && roh.Als<MibeNix.Contracts.Wartung.Werkstattauftrag>() is { Laeuft: true } auftrag)
            {
                ich.Lager.Sammlung("werkstattauftraege").Remove(roh);
                if (auftrag.Kosten > 0) Geld.BucheFirma(ich.Lager, melder, (int)roh[Lager.Firmenfeld]!, auftrag.Ats ? "ATS" : "ETS2", (long)(auftrag.Kosten * 100), "Werkstatt storniert", "Maintenance");
            }
            return Fahrzeugaenderung(ich, null, id, w.IstAnhaenger, "werkstatt-raus", new { inWerkstattSeit = (DateTime?)null, werkstattauftrag = (object?)null });
        });
        Fahrzeugroute<Fahrzeugeingriff>(fuhrpark, "zuweisung-loesen", w => w.IstAnhaenger, _ => new { fahrerId = (int?)null, fahrer = (string?)null });

        // — Namensanträge —
        var antraege = app.Bereich("antraege", Adminbereich.Antraege);
        antraege.MapGet("", (bool? offen, Ich ich) => Antraege(ich.Lager)
            .Where(a => offen != true || a.Zustand == Antragszustand.Offen));
        antraege.MapGet("{id:int}/verlauf", (int id, Ich ich) => Antraege(ich.Lager)
            .Where(a => a.UserId == (int?)ich.Lager.Zeile("antraege", id)["userId"] && a.Id != id).ToArray());
        antraege.MapPut("{id:int}", (int id, Antragsentscheidung wunsch, Ich ich, Melder melder) => Entscheide(ich, melder, id,
            wunsch.Annehmen ? Antragszustand.Angenommen : Antragszustand.Abgelehnt, wunsch.Grund));
        antraege.MapPost("{id:int}/rueckgaengig", (int id, Ich ich, Melder melder) => Entscheide(ich, melder, id, Antragszustand.Offen, null));

        // — Abos und Produktschlüssel: nur, was Kauf- und Einlöseroute und Admins eingetragen haben —
        var abos = app.Bereich("abos", Adminbereich.Abos);
        abos.MapGet("", (Ich ich) => ich.Lager.Nutzer.Select(n => Abozeile(ich.Lager, n)));
        abos.MapGet("{id:int}", (int id, Ich ich) => new
        {
            Zeile = Abozeile(ich.Lager, ich.Lager.NutzerMit(id)),
            Ereignisse = ich.Lager.Sammlung("adminprotokoll").Where(o => (string?)o["tabelle"] == "abos" && (int?)o["eintragId"] == id)
                .Select(o => new { Zeitpunkt = (DateTime)o["zeitpunkt"]!, Art = (string?)o["spalte"], Text = $"{o["nachher"]} ({o["wer"]})" }),
        });
        // Die Laufzeit verlängert der Lizenzteil des Dienstes nie.
        abos.MapPost("{id:int}/verlaengern", (int id, Abowunsch _, Ich _) =>
            Results.Json(new { error = "forbidden", message = "Die Laufzeit lässt sich hier nicht verlängern." }, statusCode: StatusCodes.Status403Forbidden));
        abos.MapPost("{id:int}/zuruecksetzen", (int id, Abowunsch wunsch, Ich ich, Melder melder) =>
        {
            ich.Lager.Akte(ich.Lager.NutzerMit(id).Id).Setze(new { probeBisAm = (DateTime?)null, gueltigBisAm = (DateTime?)null });
            Zeilen.Vermerke(ich, "abos", id, "zurueckgesetzt", null, wunsch.Grund, id);
            melder.AnNutzer(id, "OverlaystandGeaendert");
            return Results.NoContent();
        });
        abos.MapPost("{id:int}/ip", (int id, Ich _) => new { ip = "" });
        var schluessel = app.Bereich("overlay/schluessel", Adminbereich.Produktschluessel);
        schluessel.MapGet("", (string? suche, Ich ich) => ich.Lager.Alle<Produktschluesselzeile>("produktschluessel",
            o => string.IsNullOrWhiteSpace(suche) || o.ToJsonString().Contains(suche.Trim(), StringComparison.OrdinalIgnoreCase)));
        schluessel.MapGet("{text}", (string text, Ich ich) => ich.Lager.Zeile("produktschluessel", "schluessel", text.Trim().ToUpperInvariant()) is { } o
            ? new { Gefunden = true, Daten = o.Als<Produktschluesselzeile>() } : new { Gefunden = false, Daten = (Produktschluesselzeile?)null });
        var geschenke = app.Bereich("overlay/geschenke", Adminbereich.Abos);
        geschenke.MapGet("", (Ich ich) => ich.Lager.Alle<Produktschluesselzeile>("produktschluessel", o => o["erzeugtVon"] is not null));
        geschenke.MapPost("", (Geschenkwunsch wunsch, Ich ich) =>
        {
            var neu = ich.Lager.Neu("produktschluessel", new Produktschluesselzeile
            {
                Schluessel = string.Join("-", Enumerable.Range(0, 4).Select(_ => Lager.Zufall(2).ToUpperInvariant())), Paket = (int)wunsch.Paket,
                ErstelltAm = DateTime.UtcNow, ErzeugtVon = ich.Nutzer.Name, Fuer = wunsch.Fuer, Anlass = (int)wunsch.Anlass,
            });
            Zeilen.Vermerke(ich, "produktschluessel", (int)neu["id"]!, "geschenk", null, wunsch.Fuer);
            return neu.Als<Produktschluesselzeile>();
        });

        // — Leitung: Updates, Protokoll, Datenbank —
        // Wer welche Fassung fährt, nach dem, was die Apps zuletzt gemeldet haben (Rahmen: X-App-Version); gezählt wie Updateuebersichtregeln es tut.
        app.Bereich("updates", Adminbereich.Updates).MapGet("", (Ich ich) => Updateuebersichtregeln.Baue(
            ich.Lager.Update is { } s ? new Fassungszeile { Version = s.Version, Groesse = s.Size, IstStabil = true, Abgelegt = ich.Lager.UpdateAbgelegt ?? default } : null,
            ich.Lager.Vorabupdate is { } b ? new Fassungszeile { Version = b.Version, Groesse = b.Size, IstBeta = true, Abgelegt = ich.Lager.VorabupdateAbgelegt ?? default } : null,
            ich.Lager.Sammlung("akten").Count(o => (bool?)o["openBeta"] == true), DateTime.UtcNow,
            ich.Lager.Nutzer.Select(n => (n, a: ich.Lager.Akte(n.Id))).Where(x => x.a["zuletztDa"] is not null && (DateTime)x.a["zuletztDa"]! >= DateTime.UtcNow.AddDays(-7))
                .Select(x => new Updatenutzer { Name = x.n.Name, UserId = x.n.Id, Version = (string?)x.a["fassung"] ?? "", Zuletzt = (DateTime)x.a["zuletztDa"]!, OpenBeta = (bool?)x.a["openBeta"] == true })));
        app.Bereich("protokoll", Adminbereich.Protokoll).MapGet("", (Protokollbereich bereich, Protokollzeitraum zeitraum, int person, string? suche, int vor, Ich ich) =>
        {
            var ab = zeitraum switch { Protokollzeitraum.Heute => DateTime.UtcNow.Date, Protokollzeitraum.Woche => DateTime.UtcNow.AddDays(-7), Protokollzeitraum.Monat => DateTime.UtcNow.AddMonths(-1), _ => DateTime.MinValue };
            // Die Tabelle unter dem Namen, den Protokollregeln ihrem Bereich gibt (speditionen: Companies), sonst unter ihrem eigenen.
            var alle = ich.Lager.Sammlung("adminprotokoll").AsEnumerable().Reverse().Select(o => o.DeepClone().AsObject().Setze(new { tabelle =
                    Enum.TryParse<Protokollbereich>((string?)o["tabelle"], true, out var b) && Protokollregeln.Tabellen(b) is [var t, ..] ? t : (string?)o["tabelle"] }).Als<Protokolleintrag>())
                .Where(e => e.Zeitpunkt >= ab && (person == 0 || e.UserId == person) && (vor == 0 || e.Id < vor)
                            && (bereich == Protokollbereich.Alle || e.Bereich == bereich)
                            && (string.IsNullOrWhiteSpace(suche) || $"{e.Wer} {e.Spalte} {e.Vorher} {e.Nachher} {e.Zielname}".Contains(suche.Trim(), StringComparison.OrdinalIgnoreCase)))
                .ToList();
            return new Protokollseite
            {
                Eintraege = alle.Take(50).ToArray(), MehrDa = alle.Count > 50,
                Personen = alle.GroupBy(e => e.UserId).Select(g => new Protokollperson { UserId = g.Key, Name = g.First().Wer ?? "" }).ToArray(),
            };
        });
        var datenbank = app.Bereich("datenbank", Adminbereich.Datenbank);
        datenbank.MapGet("", (Ich ich) => new Datenbankueberblick
        {
            Tabellen = ich.Lager.Sammlungen.Select(s => new Tabellenzeile { Name = s.Key, Zeilen = s.Value.Count, Bytes = s.Value.Sum(o => o.ToJsonString().Length) }).ToArray(),
            Tabellenzahl = ich.Lager.Sammlungen.Count, GesamtBytes = ich.Lager.Sammlungen.Values.Sum(l => l.Sum(o => (long)o.ToJsonString().Length)),
        });
        datenbank.MapGet("{tabelle}", (string tabelle, string? suche, Ich ich) =>
        {
            var zeilen = (ich.Lager.Sammlungen.GetValueOrDefault(tabelle) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa())
                .Where(o => string.IsNullOrWhiteSpace(suche) || o.ToJsonString().Contains(suche.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            var spalten = zeilen.SelectMany(o => o.Select(p => p.Key)).Distinct().ToList();
            return new Datenblatt(tabelle, spalten.Select(s => new Spalte { Name = s, Typ = "json", Schluessel = s == "id" }).ToArray(),
                zeilen.Select(o => (IReadOnlyList<string>)spalten.Select(s => o[s] is JsonValue w ? w.ToString() : o[s]?.ToJsonString() ?? "").ToArray()).ToArray(), zeilen.Count, 1, zeilen.Count);
        });
    }

    // — Speditionen —

    private static void Speditionen(RouteGroupBuilder g)
    {
        g.MapGet("", (string? q, string? sort, Ich ich) => ich.Lager.Firmen
            .Where(f => string.IsNullOrWhiteSpace(q) || $"{f.Name} {f.Tag}".Contains(q.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(f => Speditionszeile(ich.Lager, f)));
        g.MapGet("kennzahlen", (Ich ich) =>
        {
            var zeilen = ich.Lager.Firmen.Select(f => Speditionszeile(ich.Lager, f)).ToList();
            return new Speditionskennzahlen
            {
                AnzahlSpeditionen = zeilen.Count, DurchschnittlicheGroesse = zeilen.Select(z => (double)z.MemberCount).DefaultIfEmpty(0).Average(),
                GesamtkasseCents = zeilen.Sum(z => z.KasseCents), GesamtkasseEts2Cents = zeilen.Sum(z => z.KasseEts2Cents),
                GesamtkasseAtsCents = zeilen.Sum(z => z.KasseAtsCents), GesperrteSpeditionen = zeilen.Count(z => z.Locked),
            };
        });
        g.MapGet("{id:int}", (int id, Ich ich) =>
        {
            var f = ich.Lager.FirmaMit(id);
            var akte = Firmenakte(ich.Lager, id);
            var z = Speditionszeile(ich.Lager, f);
            return new Speditionsdetails
            {
                Id = id, Name = f.Name, Tag = f.Tag, Description = f.Beschreibung, MemberCount = z.MemberCount, OwnerId = f.InhaberId,
                OwnerName = ich.Lager.NutzerMit(f.InhaberId).Name, KasseCents = z.KasseCents, KasseEts2Cents = z.KasseEts2Cents, KasseAtsCents = z.KasseAtsCents,
                AcceptsApplications = f.NimmtBewerbungen, Locked = z.Locked, LockedReason = (string?)akte["grund"], LockedAt = (DateTime?)akte["am"],
            };
        });
        // Der Verlauf nennt die Spalten, wie Speditionsverlauf.Text sie kennt (Locked, Sperrgrund, Name, Eingriff …).
        g.MapPost("{id:int}/sperren", (int id, Speditionssperrwunsch w, Ich ich) => Firmenaenderung(ich, id,
            new { gesperrt = true, grund = w.Grund, am = DateTime.UtcNow, von = ich.Nutzer.Name }, ("Locked", "1"), ("Sperrgrund", w.Grund)));
        g.MapPost("{id:int}/entsperren", (int id, Ich ich) => Firmenaenderung(ich, id, new { gesperrt = false, grund = (string?)null, am = (DateTime?)null }, ("Locked", "0")));
        g.MapPatch("{id:int}", (int id, Speditionsverwaltungswunsch w, Ich ich, Melder melder) =>
        {
            var f = ich.Lager.FirmaMit(id);
            foreach (var (spalte, vorher, nachher) in new[] { ("Name", f.Name, w.Name ?? f.Name), ("Tag", f.Tag, w.Tag ?? f.Tag), ("Description", f.Beschreibung, w.Description ?? f.Beschreibung) })
                if (vorher != nachher) Zeilen.Vermerke(ich, "speditionen", id, spalte, vorher, nachher);
            (f.Name, f.Tag, f.Beschreibung) = (w.Name ?? f.Name, w.Tag ?? f.Tag, w.Description ?? f.Beschreibung);
            melder.AnFirma(id, "RechteGeaendert");
            return Results.NoContent();
        });
        g.MapGet("{id:int}/mitarbeiter", (int id, Ich ich) => Mitglieder(ich.Lager, id).Select(m =>
        {
            var n = ich.Lager.NutzerMit(m.NutzerId);
            var r = ich.Lager.Rollen.FirstOrDefault(r => r.Id == m.RolleId);
            return new MitgliedRow(n.Id, n.Name, n.AvatarUrl, r?.Id, r?.Name ?? "", r?.Farbe ?? "", ich.Lager.FirmaMit(id).InhaberId == n.Id, m.DabeiSeit,
                Gehalt: r?.Bruttolohn, Tankkarte: m.Tankkarte);
        }));
        g.MapGet("{id:int}/finanzen", (int id, Ich ich) => Geld.Auszug(ich.Lager, Geld.Firmenkonto(ich.Lager.FirmaMit(id).Id)).Reverse()
            .Select(b => new Speditionsbuchungszeile
            {
                Id = b.Id, AmountCents = b.AmountCents, BalanceCents = b.BalanceCents, Reference = b.Reference, FromLabel = b.FromLabel, Game = b.Game, CreatedAt = b.CreatedAt,
                Type = Art(ich.Lager, b), DriverName = Fahrer(ich.Lager, b),
            }));
        g.MapPost("{id:int}/finanzen/buchung", (int id, Speditionsbuchungswunsch w, Ich ich, Melder melder) => Admin.Ok(Buche(ich, melder, id, w.Cents, false, w.Zweck)));
        g.MapPost("{id:int}/kasse/teambuchung", (int id, Teambuchung w, Ich ich, Melder melder) => Admin.Ok(Buche(ich, melder, id, w.Cents, w.Ats, w.Grund)));
        // Eine Teambuchung geht einmal zurück: die alte trägt danach "rueckbuchung", die Gegenbuchung "rueckbuchungVon".
        g.MapPost("{id:int}/kasse/{buchung:int}/zurueckbuchen", (int id, int buchung, Speditionsgrund w, Ich ich, Melder melder) =>
        {
            var alt = Geld.Auszug(ich.Lager, Geld.Firmenkonto(id)).FirstOrDefault(b => b.Id == buchung) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa();
            var roh = ich.Lager.Zeile(Geld.Buchungen, buchung);
            if (!Speditionseingriffe.KannZurueckbuchen(Art(ich.Lager, alt), (int?)roh["rueckbuchung"], (int?)roh["rueckbuchungVon"]))
                throw MibeNix.Stubs.Dienst.Fehler.Ungueltig("nicht_umkehrbar", "Diese Buchung lässt sich nicht zurückbuchen.");
            var gegen = Buche(ich, melder, id, -alt.AmountCents, alt.Game == "ATS", Speditionseingriffe.Rueckbuchzweck(w.Grund));
            (roh["rueckbuchung"], ich.Lager.Zeile(Geld.Buchungen, gegen.Id)["rueckbuchungVon"]) = (gegen.Id, buchung);
            return Results.NoContent();
        });
        g.MapGet("{id:int}/kasse", (int id, int tage, bool ats, Ich ich) =>
        {
            var konto = Geld.Firmenkonto(ich.Lager.FirmaMit(id).Id);
            var buchungen = Geld.Auszug(ich.Lager, konto, ats ? "ATS" : "ETS2").Where(b => b.CreatedAt >= DateTime.UtcNow.AddDays(-tage)).Reverse().ToList();
            return new Speditionskasse
            {
                Ats = ats, Tage = tage, StandCents = Geld.Stand(ich.Lager, konto, ats ? "ATS" : "ETS2"),
                // Je Art Einnahmen und Ausgaben getrennt, so wie die Kasse sie nach dem Vorzeichen in zwei Spalten teilt.
                Arten = buchungen.GroupBy(b => (Art: Art(ich.Lager, b), Plus: b.AmountCents > 0)).Select(a => new Kassenartzeile { Art = a.Key.Art, Cents = a.Sum(b => b.AmountCents) }).ToArray(),
                Buchungen = buchungen.Select(b => ich.Lager.Zeile(Geld.Buchungen, b.Id) is var roh ? new Speditionsbuchung
                {
                    Id = b.Id, AmountCents = b.AmountCents, Reference = b.Reference, Type = Art(ich.Lager, b), DriverName = Fahrer(ich.Lager, b), CreatedAt = b.CreatedAt,
                    Rueckbuchung = (int?)roh["rueckbuchung"], RueckbuchungVon = (int?)roh["rueckbuchungVon"],
                } : null).ToArray(),
            };
        });
        g.MapGet("{id:int}/fuhrpark", (int id, Ich ich) => ich.Lager.Liste<Niederlassungszeile>("niederlassungen", ich.Lager.FirmaMit(id).Id));
        g.MapGet("{id:int}/niederlassungen/{n:int}/firmen", (int id, int n, Ich ich) => Stadtfirmen(ich.Lager, Zweig(ich.Lager, id, n)));
        g.MapPost("{id:int}/niederlassungen/firma", (int id, Firmennachtrag w, Ich ich) =>
        {
            var zweig = Zweig(ich.Lager, id, w.Id);
            var name = Stadtfirmen(ich.Lager, zweig).FirstOrDefault(k => k.Kennung == w.Firma)?.Name
                       ?? throw MibeNix.Stubs.Dienst.Fehler.Ungueltig("firma_unbekannt", "Diese Firma gibt es in der Stadt nicht.");
            return Niederlassung(ich, id, zweig, "CompanyName", (string?)zweig["firma"], name, new { firma = name });
        });
        g.MapPost("{id:int}/niederlassungen/{n:int}/ausbauten", (int id, int n, Ausbaukorrektur w, Ich ich) =>
        {
            var zweig = Zweig(ich.Lager, id, n);
            var z = zweig.Als<Niederlassungszeile>();
            if (Speditionseingriffe.Ausbaufehler(w.Lkwplaetze, w.Anhaengerplaetze, w.Werkstattplaetze, w.Lagerstufen, (z.Lkws ?? []).Length, (z.Anhaengerliste ?? []).Length) is { } fehler)
                throw MibeNix.Stubs.Dienst.Fehler.Ungueltig("ausbau", fehler);
            return Niederlassung(ich, id, zweig, Speditionsverlauf.Eingriff, null, $"Ausbauten in {z.Stadt} korrigiert: {w.Grund}",
                new { w.Lkwplaetze, w.Anhaengerplaetze, w.Werkstattplaetze, w.Lagerstufen, tankGroesseLiter = w.Tankstelle ? 10000 : 0 });
        });
        g.MapPost("{id:int}/fuhrpark/zuweisen", (int id, Fahrerzuweisung w, Ich ich) =>
            Fahrzeugaenderung(ich, id, w.FahrzeugId, w.IstAnhaenger, w.Grund, new { fahrerId = w.FahrerId, fahrer = ich.Lager.NutzerMit(w.FahrerId).Name }));
        g.MapPost("{id:int}/fuhrpark/panne", (int id, Pannenbehebung w, Ich ich) =>
            Fahrzeugaenderung(ich, id, w.FahrzeugId, w.IstAnhaenger, w.Grund, new { schaeden = new JsonArray() }));
        g.MapPost("{id:int}/fuhrpark/werkstatt", (int id, Werkstattwunsch w, Ich ich) => Admin.Ok(
            Fahrzeugaenderung(ich, id, w.FahrzeugId, w.IstAnhaenger, "werkstatt", new { inWerkstattSeit = w.Hinein ? DateTime.UtcNow : (DateTime?)null })));
        g.MapGet("{id:int}/partnerschaften", (int id, Ich ich) => ich.Lager.Liste<Partnerzeile>("partnerschaften", ich.Lager.FirmaMit(id).Id));
        g.MapGet("{id:int}/bewerbungen", (int id, Ich ich) => ich.Lager.Bewerbungen.Where(b => b.FirmaId == id).Select(b =>
            ich.Lager.NutzerMit(b.NutzerId) is var n ? new IncomingApplication(b.Id, n.Id, n.Name, n.AvatarUrl, b.Nachricht, b.Stand, b.Am) : null));
        g.MapGet("{id:int}/verlauf", (int id, Ich ich) => ich.Lager.Alle<Protokolleintrag>("adminprotokoll",
            o => (string?)o["tabelle"] == "speditionen" && (int?)o["eintragId"] == id).Reverse()
            .Select(e => new Speditionsprotokollzeile { Id = e.Id, Von = e.Wer ?? "", Spalte = e.Spalte, Vorher = e.Vorher, Nachher = e.Nachher, Zeitpunkt = e.Zeitpunkt }));
        g.MapGet("{id:int}/seite", (int id, Ich ich) =>
        {
            var f = ich.Lager.FirmaMit(id);
            var z = Speditionszeile(ich.Lager, f);
            // Gründung und Regeln stehen im Steckbrief der Firma (Spedition.Blatt); Lohn, Fahrten und Bußgelder der Mitglieder
            // aus ihren Rollen und den Fahrten der Firma, Einnahmen und Ausgaben aus der ETS2-Kasse der letzten 30 Tage.
            var blatt = Spedition.Blatt(ich.Lager, f);
            var jetzt = DateTime.UtcNow;
            var fahrten = ich.Lager.Sammlung("fahrten").Where(o => (int?)o[Lager.Firmenfeld] == id && o["_geloescht"] is null)
                .Select(o => (Nutzer: (int?)o["userId"], Ende: (DateTime?)o["finishedAt"], Bussgelder: (int?)o["_bussgelder"] ?? 0)).ToList();
            var kasse = Geld.Auszug(ich.Lager, Geld.Firmenkonto(id), "ETS2").Where(b => b.CreatedAt >= jetzt.AddDays(-30)).ToList();
            var steuer = Steuer(ich.Lager, f);
            // Die Kredite der Firma, die noch laufen (api/kredite), der Rest in Euro.
            var kredite = ich.Lager.Liste<Kreditzeile>("kredite", id).Where(k => k.Laeuft).ToList();
            return new Speditionsseite
            {
                Steuermonat = steuer.Monat, SteuerAbgegeben = steuer.Abgegeben, LetzteSteuerCents = steuer.SteuerCents,
                DarlehenOffen = kredite.Count, DarlehenRestCents = kredite.Sum(k => Waehrung.Rechne(Geld.Cents(k.Rest), Steuerregeln.Spiel(k.Ats), Waehrung.Ets2)),
                Gegruendet = blatt.Gegruendet, Regeln = blatt, HatWebhook = blatt.DiscordWebhook is { Length: > 0 }, LockedAt = (DateTime?)Firmenakte(ich.Lager, id)["am"],
                Einnahmen30Cents = kasse.Where(b => b.AmountCents > 0).Sum(b => b.AmountCents), Ausgaben30Cents = kasse.Where(b => b.AmountCents < 0).Sum(b => b.AmountCents),
                FahrtenWochen = [.. Enumerable.Range(0, 8).Select(w => fahrten.Count(t => t.Ende is { } e && (int)(jetzt - e).TotalDays / 7 == 7 - w))],
                Id = id, Name = f.Name, Tag = f.Tag, Beschreibung = f.Beschreibung, OwnerId = f.InhaberId, Inhaber = ich.Lager.Nutzer.FirstOrDefault(n => n.Id == f.InhaberId)?.Name ?? "",
                Mitglieder = z.MemberCount, IstBus = f.Art == Firmenart.Busunternehmen, KasseEts2Cents = z.KasseEts2Cents, KasseAtsCents = z.KasseAtsCents,
                Locked = z.Locked, LockedReason = (string?)Firmenakte(ich.Lager, id)["grund"] ?? "", GesperrtVon = (string?)Firmenakte(ich.Lager, id)["von"] ?? "",
                Rollen = ich.Lager.Rollen.Where(r => r.FirmaId == id).Select(r => new Speditionsrolle { Id = r.Id, Name = r.Name, Gehalt = r.Bruttolohn, IstInhaberrolle = r.IstInhaberrolle, Reihenfolge = r.Reihenfolge }).ToArray(),
                Mitgliederliste = Mitglieder(ich.Lager, id).Select(m => new Adminmitglied
                {
                    UserId = m.NutzerId, RolleId = m.RolleId, Rolle = ich.Lager.Rollen.FirstOrDefault(r => r.Id == m.RolleId)?.Name ?? "",
                    Name = ich.Lager.NutzerMit(m.NutzerId).Name, IstInhaber = f.InhaberId == m.NutzerId,
                    Gehalt = ich.Lager.Rollen.FirstOrDefault(r => r.Id == m.RolleId)?.Bruttolohn ?? 0,
                    Zuletzt = fahrten.Where(t => t.Nutzer == m.NutzerId).Max(t => t.Ende),
                    Fahrten30 = fahrten.Count(t => t.Nutzer == m.NutzerId && t.Ende >= jetzt.AddDays(-30)),
                    Bussgelder30 = fahrten.Where(t => t.Nutzer == m.NutzerId && t.Ende >= jetzt.AddDays(-30)).Sum(t => t.Bussgelder),
                }).ToArray(),
            };
        });
        // Die Regeln schreibt der Steckbrief der Firma, den auch ihre eigene Verwaltung liest (api/spedition).
        g.MapPost("{id:int}/regeln", (int id, Speditionsregelwunsch w, Ich ich, Melder melder) =>
        {
            var f = ich.Lager.FirmaMit(id);
            var alt = Spedition.Blatt(ich.Lager, f);
            ich.Lager.Setze("speditionen", f.Id, alt with
            {
                SpesenProTag = w.SpesenProTag, MaxLkwProFahrer = w.MaxLkwProFahrer, HoechstTempoEts2 = w.HoechstTempoEts2, HoechstTempoAts = w.HoechstTempoAts,
                SchadensberichtAb = w.SchadensberichtAb, AbkuehlungProKm = w.AbkuehlungProKm, Mietpreis = w.Mietpreis, Stornogebuehr = w.Stornogebuehr,
                MautZahltFahrer = w.MautZahltFahrer, BussgeldRegel = w.BussgeldRegel, KmZeitraum = w.KmZeitraum, Lohntag = w.Lohntag,
                LkwDarlehen = w.LkwDarlehen, Darlehensaustritt = w.Darlehensaustritt, DiscordWebhook = w.WebhookBehalten ? alt.DiscordWebhook : "",
            }, f.Id);
            Zeilen.Vermerke(ich, "speditionen", id, Speditionsverlauf.Eingriff, null, "Regeln geändert");
            if (w.Lohntag != alt.Lohntag) Geld.NeuerLohntag(ich, melder, f, w.Lohntag);
            return Results.NoContent();
        });
        g.MapPost("{id:int}/mitglieder/{userId:int}/rolle", (int id, int userId, Adminrollenwahl w, Ich ich, Melder melder) =>
        {
            var rolle = ich.Lager.RolleMit(id, w.RolleId);
            ich.Lager.MitgliedMit(id, userId).RolleId = rolle.Id;
            Zeilen.Vermerke(ich, "speditionen", id, Speditionsverlauf.Eingriff, null, $"{ich.Lager.NutzerMit(userId).Name} hat jetzt die Rolle {rolle.Name}", userId);
            melder.AnNutzer(userId, "RechteGeaendert");
            melder.FahrerGeaendert(id);
            return Results.NoContent();
        });
        g.MapPost("{id:int}/mitglieder/{userId:int}/entfernen", (int id, int userId, Speditionsgrund w, Ich ich, Melder melder) =>
        {
            if (ich.Lager.FirmaMit(id).InhaberId == userId) throw MibeNix.Stubs.Dienst.Fehler.Verboten();
            ich.Lager.Mitglieder.Remove(ich.Lager.MitgliedMit(id, userId));
            // Wer geht, verliert die Fahrzeuge, die ihm zugewiesen waren.
            foreach (var (zeile, _) in Fahrzeuge(ich.Lager).Where(z => z.Fahrzeug.CompanyId == id && (int?)z.Zeile["fahrerId"] == userId).ToList())
                zeile.Setze(new { fahrerId = (int?)null, fahrer = (string?)null });
            Zeilen.Vermerke(ich, "speditionen", id, Speditionsverlauf.Eingriff, null, $"{ich.Lager.NutzerMit(userId).Name} entfernt: {w.Grund}", userId);
            melder.AnNutzer(userId, "Entlassen", w.Grund);
            melder.FahrerGeaendert(id);
            return Results.NoContent();
        });
        g.MapPost("{id:int}/inhaber", (int id, Inhaberwahl w, Ich ich, Melder melder) =>
        {
            var f = ich.Lager.FirmaMit(id);
            // Der neue Inhaber bekommt die Rolle des alten (alle Rechte), der alte seine bisherige.
            var neu = ich.Lager.MitgliedMit(id, w.UserId);
            if (Mitglieder(ich.Lager, id).FirstOrDefault(m => m.NutzerId == f.InhaberId) is { } alt) (alt.RolleId, neu.RolleId) = (neu.RolleId, alt.RolleId);
            Zeilen.Vermerke(ich, "speditionen", id, Speditionsverlauf.Eingriff, null, $"{ich.Lager.NutzerMit(w.UserId).Name} ist jetzt Inhaber", w.UserId);
            f.InhaberId = w.UserId;
            melder.AnFirma(id, "RechteGeaendert");
            return Results.NoContent();
        });
        g.MapPost("{id:int}/aufloesen", (int id, Aufloesewunsch w, Ich ich, Melder melder) =>
        {
            var f = ich.Lager.FirmaMit(id);
            if (!Speditionseingriffe.AufloesenBestaetigt(f.Name, w.Name)) throw MibeNix.Stubs.Dienst.Fehler.Ungueltig("name_falsch", "Der Name stimmt nicht.");
            foreach (var m in Mitglieder(ich.Lager, id).ToList())
            {
                ich.Lager.Mitglieder.Remove(m);
                melder.AnNutzer(m.NutzerId, "Entlassen", w.Grund);
            }
            ich.Lager.Firmen.Remove(f);
            ich.Lager.Rollen.RemoveAll(r => r.FirmaId == id);
            ich.Lager.Bewerbungen.RemoveAll(b => b.FirmaId == id);
            // Niederlassungen mit ihren Fahrzeugen und alles andere der Firma sind weg, wie beim Auflösen durch den Inhaber.
            foreach (var liste in ich.Lager.Sammlungen.Values) liste.RemoveAll(o => (int?)o[Lager.Firmenfeld] == id);
            Partner.Aufgeloest(ich.Lager, melder, id);
            Zeilen.Vermerke(ich, "speditionen", id, Speditionsverlauf.Eingriff, null, $"{f.Name} aufgelöst: {w.Grund}");
            return Results.NoContent();
        });
        g.MapGet("{id:int}/xp", (int id, Ich ich) => Xp(ich.Lager, id));
        // Vergeben und abziehen schreiben einen Eintrag in die XP der Firma ("xp", Quelle Team), freischalten und sperren
        // eine Freischaltung je Belohnung ("xpfreischaltungen"); beides liest auch die Firma selbst.
        g.MapPost("{id:int}/xp", (int id, Xpeingriff w, Ich ich) =>
        {
            var f = ich.Lager.FirmaMit(id);
            if (Xpregeln.Eingriffsfehler(w) is { } fehler) throw MibeNix.Stubs.Dienst.Fehler.Ungueltig("xp", fehler);
            if (w.Aktion is Xpregeln.AktionVergeben or Xpregeln.AktionAbziehen)
                ich.Lager.Neu("xp", new Xpeintrag(DateTime.UtcNow, Xpregeln.QuelleTeam, 0, w.Aktion == Xpregeln.AktionAbziehen ? -w.Xp : w.Xp, w.Grund, ich.Nutzer.Name), f.Id);
            else
            {
                ich.Lager.Sammlung("xpfreischaltungen").RemoveAll(o => (int?)o[Lager.Firmenfeld] == f.Id && (string?)o["schluessel"] == w.Schluessel);
                ich.Lager.Neu("xpfreischaltungen", new Xpfreischaltung(w.Schluessel,
                    w.Aktion == Xpregeln.AktionFreischalten ? Xpregeln.FreischaltungGeschenk : Xpregeln.FreischaltungSperre, w.Grund), f.Id);
            }
            Zeilen.Vermerke(ich, "speditionen", id, Speditionsverlauf.Eingriff, null,
                $"XP {w.Aktion}: {(w.Schluessel is { Length: > 0 } ? w.Schluessel : w.Xp)} ({w.Grund})");
            return Xp(ich.Lager, id);
        });
    }

    /// <summary>Der XP-Stand einer Firma; das höchste Level ist das, das ihre XP je erreicht haben.</summary>
    private static Xpstand Xp(Lager l, int id)
    {
        var f = l.FirmaMit(id);
        var eintraege = l.Liste<Xpeintrag>("xp", f.Id);
        var frei = l.Liste<Xpfreischaltung>("xpfreischaltungen", f.Id);
        long xp = 0, hoechste = 0;
        foreach (var e in eintraege.OrderBy(e => e.Zeitpunkt)) hoechste = Math.Max(hoechste, xp += e.Xp);
        int level = Xpregeln.LevelAusXp(xp), oben = Xpregeln.LevelAusXp(hoechste);
        return new Xpstand(true, f.Art == Firmenart.Busunternehmen, true, xp, level, oben, Xpregeln.Schwelle(level), Xpregeln.Schwelle(level + 1),
            Xpregeln.XpBisNaechstesLevel(xp), l.Eintrag<Aussehenwunsch>("aussehen", f.Id, f.Id) ?? new Aussehenwunsch(), [.. eintraege.OrderByDescending(e => e.Zeitpunkt).Take(Xpregeln.LetzteEintraegeAdmin)],
            frei, Xpregeln.Freigeschaltetes(oben, frei), [.. Xpregeln.Katalog]);
    }

    private static JsonObject Firmenakte(Lager l, int firma) => l.Zeile("speditionsakten", "_firma", firma, neu: true)!;

    private static IEnumerable<Mitglied> Mitglieder(Lager l, int firma) => l.Mitglieder.Where(m => m.FirmaId == l.FirmaMit(firma).Id);

    private static IResult Firmenaenderung(Ich ich, int id, object felder, params (string Spalte, string Text)[] verlauf)
    {
        ich.Lager.FirmaMit(id);
        Firmenakte(ich.Lager, id).Setze(felder);
        foreach (var (spalte, text) in verlauf) Zeilen.Vermerke(ich, "speditionen", id, spalte, null, text);
        return Results.NoContent();
    }

    /// <summary>Eine Buchung vom Team (Art Speditionseingriffe.Teamart), mit Betrag und Zweck im Verlauf.</summary>
    private static MibeNix.Contracts.Finanzen.Buchung Buche(Ich ich, Melder melder, int id, long cents, bool ats, string zweck)
    {
        Zeilen.Vermerke(ich, "speditionen", id, Speditionsverlauf.Eingriff, null, $"Kasse {(ats ? "ATS" : "ETS2")}: {(cents / 100m).ToString("N2", System.Globalization.CultureInfo.GetCultureInfo("de-DE"))} ({zweck})");
        return Geld.BucheFirma(ich.Lager, melder, ich.Lager.FirmaMit(id).Id, ats ? "ATS" : "ETS2", cents, zweck, Speditionseingriffe.Teamart, Speditionseingriffe.Teamart);
    }

    /// <summary>Die Art einer Buchung, wie Geld.Buche sie unter "_art" ablegt (Kassenarten nennt sie).</summary>
    private static string Art(Lager l, MibeNix.Contracts.Finanzen.Buchung b) => (string?)l.Zeile(Geld.Buchungen, b.Id)["_art"] ?? "";

    /// <summary>Der Fahrer, von dem oder an den eine Buchung geht: wer unter ihrem Absender ein Konto hat.</summary>
    private static string? Fahrer(Lager l, MibeNix.Contracts.Finanzen.Buchung b) => l.Nutzer.Any(n => n.Name == b.FromLabel) ? b.FromLabel : null;

    private static Speditionsadminzeile Speditionszeile(Lager l, Firma f)
    {
        var konto = Geld.Firmenkonto(f.Id);
        long ets = Geld.Stand(l, konto, "ETS2"), ats = Geld.Stand(l, konto, "ATS");
        var fahrzeuge = Fahrzeuge(l).Where(z => z.Fahrzeug.CompanyId == f.Id).Select(z => z.Fahrzeug).ToList();
        // Der Stand je Fahrzeug wie auf der Firmenseite (Firmenfahrzeug): Werkstatt vor Panne vor Miete.
        var stand = l.Liste<Niederlassungszeile>("niederlassungen", f.Id).SelectMany(n => (n.Lkws ?? []).Concat(n.Anhaengerliste ?? []))
            .Select(z => z.InWerkstatt ? "werkstatt" : z.StehtStill ? "panne" : z.IstMiete ? "miete" : "").ToList();
        var fahrten = l.Sammlung("fahrten").Where(o => (int?)o[Lager.Firmenfeld] == f.Id && o["_geloescht"] is null).Select(o => o.Als<JobRow>()).ToList();
        return new Speditionsadminzeile
        {
            Id = f.Id, Name = f.Name, Tag = f.Tag, Besitzer = l.Nutzer.FirstOrDefault(n => n.Id == f.InhaberId)?.Name ?? "",
            MemberCount = l.Mitglieder.Count(m => m.FirmaId == f.Id), KasseCents = ets + ats, KasseEts2Cents = ets, KasseAtsCents = ats,
            AcceptsApplications = f.NimmtBewerbungen, OffeneBewerbungen = l.Bewerbungen.Count(b => b.FirmaId == f.Id && b.Stand == ApplicationState.Pending),
            Locked = (bool?)Firmenakte(l, f.Id)["gesperrt"] ?? false,
            Lkw = fahrzeuge.Count(z => !z.IstAnhaenger), Anhaenger = fahrzeuge.Count(z => z.IstAnhaenger),
            MitFahrer = fahrzeuge.Count(z => z.FahrerId is not null), OhneFahrer = fahrzeuge.Count(z => z.FahrerId is null),
            Werkstatt = stand.Count(z => z == "werkstatt"), Panne = stand.Count(z => z == "panne"), Miete = stand.Count(z => z == "miete"),
            CreatedAt = Spedition.Blatt(l, f).Gegruendet, SteuerOffen = Steuer(l, f) is { Monat: not null, Abgegeben: false } ? 1 : 0,
            FahrtenWoche = fahrten.Count(j => j.StartedAt >= DateTime.UtcNow.AddDays(-7)),
            ZuletztAktiv = fahrten.Select(j => (DateTime?)(j.FinishedAt ?? j.StartedAt)).Max(),
        };
    }

    /// <summary>
    /// Der Steuermonat, dessen Erklärung gerade fällig ist (Steuerregeln.OffenerMonat), wenn die Firma da schon bestand; ob ein
    /// Bescheid dafür vorliegt (api/steuer/erklaerung) und seine Steuer.
    /// </summary>
    private static (DateTime? Monat, bool Abgegeben, long? SteuerCents) Steuer(Lager l, Firma f)
    {
        if (Steuerregeln.OffenerMonat(DateTime.UtcNow) is not { } monat || Spedition.Blatt(l, f).Gegruendet >= monat.AddMonths(1)) return (null, false, null);
        var bescheid = l.Liste<Steuerbescheidzeile>("steuerbescheide", f.Id).LastOrDefault(b => b.Monat == monat);
        return (monat, bescheid is not null, bescheid is null ? null : Geld.Cents(bescheid.EchteSteuer));
    }

    // — Niederlassungen und Fahrzeuge (Sammlung "niederlassungen", Fahrzeuge in "lkws" und "anhaengerliste") —

    private static JsonObject Zweig(Lager l, int firma, int id) =>
        l.Sammlung("niederlassungen").FirstOrDefault(o => (int?)o["id"] == id && (int?)o[Lager.Firmenfeld] == firma) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa();

    /// <summary>Die Firmen der Stadt einer Niederlassung, aus den Kaufstädten desselben Spiels.</summary>
    private static Kauffirma[] Stadtfirmen(Lager l, JsonObject zweig) => [.. l.Sammlung("kaufstaedte")
        .Where(s => (string?)s["stadt"] == (string?)zweig["stadt"] && (int?)s["spiel"] == (int?)zweig["spiel"])
        .SelectMany(s => s["firmen"].Deserialize<Kauffirma[]>(Lager.Json) ?? [])];

    private static IResult Niederlassung(Ich ich, int firma, JsonObject zweig, string spalte, string? vorher, string nachher, object felder)
    {
        zweig.Setze(felder);
        Zeilen.Vermerke(ich, "speditionen", firma, spalte, vorher, nachher);
        return Results.Json(ich.Lager.Liste<Niederlassungszeile>("niederlassungen", firma), Lager.Json);
    }

    private static IEnumerable<(JsonObject Zeile, Adminfahrzeug Fahrzeug)> Fahrzeuge(Lager l) =>
        l.Sammlung("niederlassungen").SelectMany(n => new[] { ("lkws", false), ("anhaengerliste", true) }
            .SelectMany(liste => (n[liste.Item1] as JsonArray ?? []).OfType<JsonObject>().Select(z =>
            {
                var firma = (int?)n[Lager.Firmenfeld];
                var kopie = z.DeepClone().AsObject().Setze(new
                {
                    istAnhaenger = liste.Item2, companyId = firma, spedition = l.Firmen.FirstOrDefault(f => f.Id == firma)?.Name,
                    standort = (string?)n["stadt"], stadt = (string?)n["stadt"], bezeichnung = $"{z["marke"] ?? z["brand"]} {z["modell"] ?? z["name"]}".Trim(),
                });
                return (z, kopie.Als<Adminfahrzeug>());
            })));

    private static IResult Fahrzeugaenderung(Ich ich, int? firma, int id, bool anhaenger, string grund, object felder)
    {
        var (zeile, fahrzeug) = Fahrzeuge(ich.Lager).FirstOrDefault(z => z.Fahrzeug.Id == id && z.Fahrzeug.IstAnhaenger == anhaenger
            && (firma is null || z.Fahrzeug.CompanyId == firma));
        if (zeile is null) throw MibeNix.Stubs.Dienst.Fehler.NichtDa();
        zeile.Setze(felder);
        Zeilen.Vermerke(ich, "fuhrpark", id, grund, null, JsonSerializer.Serialize(felder, Lager.Json));
        return firma is { } f ? Results.Json(ich.Lager.Liste<Niederlassungszeile>("niederlassungen", f), Lager.Json) : Results.NoContent();
    }

    private static void Fahrzeugroute<T>(RouteGroupBuilder g, string pfad, Func<T, bool> anhaenger, Func<T, object> felder) =>
        g.MapPost("{id:int}/" + pfad, (int id, T wunsch, Ich ich) => Fahrzeugaenderung(ich, null, id, anhaenger(wunsch), pfad, felder(wunsch)));

    // — Fahrten (Sammlung "fahrten" als JobRow; gelöschte tragen "_geloescht") —

    private static void Fahrten(RouteGroupBuilder g)
    {
        // Der Filter kommt als Wort (Fahrtenregeln.Filterwort); ein anderes Wort oder keines heißt alle.
        g.MapGet("", (string? suche, int? zustand, string? filter, Ich ich) => Adminfahrten(ich.Lager, suche)
            .Where(f => f.GeloeschtAm is null && (zustand is null || f.Status == zustand)
                && Passt(ich.Lager, f, Enum.GetValues<Fahrtenfilter>().FirstOrDefault(a => Fahrtenregeln.Filterwort(a) == filter))));
        g.MapGet("papierkorb", (string? suche, Ich ich) => Adminfahrten(ich.Lager, suche).Where(f => f.GeloeschtAm is not null));
        g.MapGet("zahlen", (string? suche, Ich ich) =>
        {
            var alle = Adminfahrten(ich.Lager, suche).ToList();
            int Zahl(Fahrtenfilter f) => alle.Count(a => (f == Fahrtenfilter.Papierkorb) == (a.GeloeschtAm is not null) && Passt(ich.Lager, a, f));
            return new Fahrtenzahlen
            {
                Alle = Zahl(Fahrtenfilter.Alle), Laufend = Zahl(Fahrtenfilter.Laufend), Liegt = Zahl(Fahrtenfilter.Liegt), Abgeliefert = Zahl(Fahrtenfilter.Abgeliefert),
                Abgebrochen = Zahl(Fahrtenfilter.Abgebrochen), Auffaellig = Zahl(Fahrtenfilter.Auffaellig), Papierkorb = Zahl(Fahrtenfilter.Papierkorb),
            };
        });
        // Die Spielereignisse, die api/fahrtereignisse an die laufende Fahrt gehängt hat ("_fahrt"), mit der Meldung ("_meldung") und der Antwort.
        g.MapGet("{id:int}/ereignisse", (int id, Ich ich) =>
        {
            var fahrt = ich.Lager.Zeile("fahrten", id).Als<JobRow>();
            return ich.Lager.Sammlung("fahrtereignisse").Where(o => (int?)o["_fahrt"] == id).Take(Fahrtenregeln.EreignisseHoechstens).Select(o =>
            {
                var m = o["_meldung"].Deserialize<Fahrtereignismeldung>(Lager.Json)!;
                var antwort = o["antwort"].Deserialize<Fahrtereignisantwort>(Lager.Json)!;
                var ereignis = new Spielereignis(m.Folge, (Spielereignisart)m.Art, m.Betrag, m.Wert, m.Ganz1, m.Ganz2, m.WeltX, m.WeltZ, m.Spielminuten, m.Text1 ?? "", m.Text2 ?? "");
                return new Fahrtereigniszeile
                {
                    Zeitpunkt = m.Entstanden ?? fahrt.StartedAt, Text = ereignis.Beschreibung, Ton = Fahrtenregeln.Ereignston(ereignis.Art),
                    Ort = antwort.Stadt is { Length: > 0 } stadt ? stadt : null, BetragCents = antwort.Gebucht ? Geld.Cents(antwort.Betrag) : 0,
                    Spiel = fahrt.Game == SpielArt.Ats ? 1 : 2,
                };
            });
        });
        g.MapGet("{id:int}/verlauf", (int id, Ich ich) => ich.Lager.Alle<Protokolleintrag>("adminprotokoll",
            o => (string?)o["tabelle"] == "fahrten" && (int?)o["eintragId"] == id).Reverse()
            .Select(e => new Fahrtverlaufzeile { Id = e.Id, Spalte = e.Spalte, Vorher = e.Vorher, Nachher = e.Nachher, Von = e.Wer ?? "", Zeitpunkt = e.Zeitpunkt }));
        g.MapPost("{id:int}/aendern", (int id, Fahrtaenderung w, Ich ich, Melder melder) =>
        {
            // Stellt die Richtigstellung nichts anders, sagt der Dienst es (nichts_geaendert), statt nur ihren Grund zu vermerken.
            var j = ich.Lager.Zeile("fahrten", id).Als<JobRow>();
            if ((int)j.Status == w.Status && j.ActualDistanceKm == w.StreckeKm && (j.CargoName ?? "") == w.Fracht && (j.SourceCity ?? "") == w.VonStadt
                && (j.DestinationCity ?? "") == w.NachStadt && j.CargoMassKg == w.GewichtKg && j.CargoDamagePercent == w.FrachtSchadenProzent
                && j.TrailerDamagePercent == w.AnhaengerSchadenProzent) throw MibeNix.Stubs.Dienst.Fehler.Ungueltig("nichts_geaendert");
            return Fahrtaenderung(ich, melder, id, w.Grund, new
            {
                status = w.Status, actualDistanceKm = w.StreckeKm, cargoName = w.Fracht, sourceCity = w.VonStadt, destinationCity = w.NachStadt,
                cargoMassKg = w.GewichtKg, cargoDamagePercent = w.FrachtSchadenProzent, trailerDamagePercent = w.AnhaengerSchadenProzent,
            });
        });
        g.MapPost("{id:int}/loeschen", (int id, Fahrtloeschung w, Ich ich, Melder melder) =>
            Fahrtaenderung(ich, melder, id, w.Grund, new { _geloescht = DateTime.UtcNow, _grund = w.Grund, _von = ich.Nutzer.Name }));
        g.MapPost("{id:int}/abbrechen", async (int id, HttpRequest anfrage, Ich ich, Melder melder) =>
        {
            var grund = anfrage.ContentLength > 0 ? (await anfrage.ReadFromJsonAsync<Fahrtloeschung>(Lager.Json))?.Grund : null;
            return Fahrtaenderung(ich, melder, id, grund ?? "", new { status = JobStatus.Abgebrochen, finishedAt = DateTime.UtcNow });
        });
        g.MapPost("papierkorb/{id:int}/zurueckholen", (int id, Ich ich, Melder melder) =>
            Fahrtaenderung(ich, melder, id, "zurückgeholt", new { _geloescht = (DateTime?)null }));
    }

    private static IResult Fahrtaenderung(Ich ich, Melder melder, int id, string grund, object felder)
    {
        var fahrt = ich.Lager.Zeile("fahrten", id);
        // Der Verlauf nennt die Spalten, wie Fahrtverlaufzeile sie kennt (CargoName, Status ...), und den Grund in einer eigenen Zeile;
        // die eigenen Felder des Dienstes (_geloescht, _grund, _von) nicht, der Papierkorb steht als eine Zeile da.
        foreach (var (name, wert) in JsonSerializer.SerializeToNode(felder, Lager.Json)!.AsObject())
            if (name == "_geloescht")
                Zeilen.Vermerke(ich, "fahrten", id, "Papierkorb", null, wert is null ? "zurückgeholt" : "hineingelegt", (int?)fahrt["userId"]);
            else if (!name.StartsWith('_') && fahrt[name]?.ToJsonString() != wert?.ToJsonString())
                Zeilen.Vermerke(ich, "fahrten", id, char.ToUpperInvariant(name[0]) + name[1..], fahrt[name]?.ToString(), wert?.ToString(), (int?)fahrt["userId"]);
        Zeilen.Vermerke(ich, "fahrten", id, "Korrekturgrund", null, grund, (int?)fahrt["userId"]);
        fahrt.Setze(felder);
        melder.AnFirma((int?)fahrt[Lager.Firmenfeld], "AuftragGeaendert");
        return Results.NoContent();
    }

    private static bool Passt(Lager l, Adminfahrt f, Fahrtenfilter filter) => filter switch
    {
        Fahrtenfilter.Laufend => f.Status == (int)JobStatus.Laeuft,
        // Über 1 Tag offen: noch laufend, länger als Fahrtenregeln.OffenTage.
        Fahrtenfilter.Liegt => f.Laeuft && DateTime.UtcNow - f.Gestartet > TimeSpan.FromDays(Fahrtenregeln.OffenTage),
        Fahrtenfilter.Abgeliefert => f.Status == (int)JobStatus.Abgeschlossen,
        Fahrtenfilter.Abgebrochen => f.Status == (int)JobStatus.Abgebrochen,
        // Auffällig ist, was die Ablieferung als Fall geführt hat (Auffaelliges.Pruefe).
        Fahrtenfilter.Auffaellig => l.Sammlung("auffaellig").Any(o => (int?)o["id"] == f.Id),
        _ => true,
    };

    private static IEnumerable<Adminfahrt> Adminfahrten(Lager l, string? suche) => l.Sammlung("fahrten").Select(o => (o, j: o.Als<JobRow>()))
        .Where(x => string.IsNullOrWhiteSpace(suche) || $"{x.j.Id} {x.j.DriverName} {x.j.CargoName} {x.j.SourceCity} {x.j.DestinationCity}".Contains(suche.Trim(), StringComparison.OrdinalIgnoreCase))
        .Select(x => new Adminfahrt
        {
            Id = x.j.Id, UserId = x.j.UserId, Fahrer = x.j.DriverName ?? "", Spedition = l.Firmen.FirstOrDefault(f => f.Id == (int?)x.o[Lager.Firmenfeld])?.Name!,
            Status = (int)x.j.Status, Abgerechnet = x.j.IsSettled, StreckeKm = (float)x.j.ActualDistanceKm, GefahrenKm = (float)x.j.ActualDistanceKm,
            Gestartet = x.j.StartedAt, Beendet = x.j.FinishedAt, Fracht = x.j.CargoName, VonStadt = x.j.SourceCity, NachStadt = x.j.DestinationCity,
            PlanKm = (float)x.j.PlannedDistanceKm, GewichtKg = (float)x.j.CargoMassKg, FrachtSchadenProzent = (float)x.j.CargoDamagePercent,
            AnhaengerSchadenProzent = (float)x.j.TrailerDamagePercent,
            Erloes = x.j.GrossIncome, Lkw = $"{x.j.TruckBrand} {x.j.TruckName}".Trim(), Spiel = (int)x.j.Game,
            // Aus dem Fuhrpark, wenn die Firma dem Fahrer einen LKW dieser Marke und dieses Modells zugewiesen hat.
            LkwImFuhrpark = Fahrzeuge(l).Any(z => !z.Fahrzeug.IstAnhaenger && z.Fahrzeug.CompanyId == (int?)x.o[Lager.Firmenfeld]
                && z.Fahrzeug.FahrerId == x.j.UserId && z.Fahrzeug.Bezeichnung == $"{x.j.TruckBrand} {x.j.TruckName}".Trim()),
            GeloeschtAm = (DateTime?)x.o["_geloescht"], Loeschgrund = (string?)x.o["_grund"]!, GeloeschtVon = (string?)x.o["_von"]!,
            AbgerechnetAm = (DateTime?)x.o["_abgerechnetAm"], AbgerechnetVon = (string?)x.o["_abgerechnetVon"]!,
        });

    // — Beta-Tester —

    private static void Betatester(RouteGroupBuilder g)
    {
        g.MapGet("bewerbungen", (int? status, Ich ich) => ich.Lager.Alle<Betabewerbungszeile>("betabewerbungen", o => status is null || (int?)o["status"] == status).Reverse());
        g.MapPost("bewerbungen/{id:int}/annehmen", (int id, Ich ich, Melder melder) => Bewerbung(ich, melder, id, 1, null, null));
        g.MapPost("bewerbungen/{id:int}/ablehnen", (int id, Ablehnungswunsch w, Ich ich, Melder melder) => Bewerbung(ich, melder, id, 2, w.Kategorie, w.Text));
        g.MapPost("bewerbungen/sammelablehnen", (Sammelablehnungwunsch w, Ich ich, Melder melder) =>
        {
            foreach (var id in w.BewerbungIds) Bewerbung(ich, melder, id, 2, w.Kategorie, w.Text);
            return new { Abgelehnt = w.BewerbungIds.Count };
        });
        g.MapGet("", (Ich ich) => ich.Lager.Sammlung("betatester").Select(o => Testerzeile(ich.Lager, o)));
        foreach (var (pfad, status) in new[] { ("entziehen", 0), ("deaktivieren", 2), ("loeschen", -1) })
            g.MapPost("{id:int}/" + pfad, (int id, Entzugswunsch w, Ich ich, Melder melder) => Testerstatus(ich, melder, id, status, w.Text));
        g.MapPost("{id:int}/reaktivieren", (int id, Ich ich, Melder melder) => Testerstatus(ich, melder, id, 1, "Reaktiviert"));
        g.MapGet("feedbacks", (Ich ich) => ich.Lager.Alle<Sternebewertungszeile>("sternebewertungen").Reverse());
        g.MapPost("feedbacks/{id:int}/gelesen", (int id, Ich ich) => Admin.Ok(ich.Lager.Zeile("sternebewertungen", id)["gelesen"] = true));
        g.MapPost("feedbacks/{id:int}/antworten", (int id, Sternantwortwunsch w, Ich ich, Melder melder) => Admin.Ok(() =>
        {
            var o = ich.Lager.Zeile("sternebewertungen", id).Setze(new { antwortText = w.Text, antwortVon = ich.Nutzer.Name, antwortAm = DateTime.UtcNow, gelesen = true });
            Zeilen.Post(ich.Lager, melder, (int)o["userId"]!, "Beta", "Antwort auf deine Bewertung", w.Text);
        }));
        g.MapGet("{id:int}/profil", (int id, Ich ich) =>
        {
            var o = ich.Lager.Zeile("betatester", "userId", id) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa();
            var z = Testerzeile(ich.Lager, o);
            var bewerbungen = ich.Lager.Alle<Betabewerbungszeile>("betabewerbungen", b => (int?)b["userId"] == id);
            return new Betatesterprofil
            {
                UserId = id, Wer = z.Wer, Status = z.Status, SeitAm = z.SeitAm, Notiz = z.Notiz, NotizVon = (string?)o["notizVon"], NotizAm = (DateTime?)o["notizAm"],
                LetzteBewerbung = bewerbungen.LastOrDefault(), AlleBewerbungen = bewerbungen,
                Sterne = ich.Lager.Alle<Sternebewertungszeile>("sternebewertungen", s => (int?)s["userId"] == id),
                Rollenverlauf = ich.Lager.Alle<Betarollenzeile>("betarollen", r => (int?)r["_nutzer"] == id),
                TageOhneBewertung = z.TageOhneBewertung, KurzVorEntzug = z.KurzVorEntzug, DiscordId = z.DiscordId, DiscordName = z.DiscordName,
                // Bewerbungen mit ihrer Entscheidung und die Statuswechsel aus dem Adminprotokoll, das Neueste zuerst.
                Verlauf = [.. bewerbungen.SelectMany(b => (b.EntschiedenAm is { } am && b.Status is 1 or 2
                        ? new[] { new Betaverlaufzeile { Zeitpunkt = am, Art = b.Status == 1 ? "Angenommen" : "Abgelehnt", Text = b.Status == 1 ? "" : "Grund: " + (b.AblehnungsgrundText ?? b.AblehnungsgrundKategorie) } }
                        : []).Append(new Betaverlaufzeile { Zeitpunkt = b.ErstelltAm, Art = "Bewerbung", Text = "Bewerbung eingereicht" }))
                    .Concat(ich.Lager.Alle<Protokolleintrag>("adminprotokoll", p => (string?)p["tabelle"] == "betatester" && (string?)p["spalte"] == "status" && (int?)p["eintragId"] == id)
                        .Select(e => new Betaverlaufzeile { Zeitpunkt = e.Zeitpunkt, Art = "Status", Text = $"Status {e.Vorher} -> {e.Nachher}" }))
                    .OrderByDescending(v => v.Zeitpunkt)],
            };
        });
        g.MapPost("{id:int}/notiz", (int id, Betanotizwunsch w, Ich ich) => Admin.Ok((ich.Lager.Zeile("betatester", "userId", id)
            ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa()).Setze(new { notiz = w.Text, notizVon = ich.Nutzer.Name, notizAm = DateTime.UtcNow })));
        g.MapGet("statistik", (Ich ich) => new Betatesterstatistik());
        g.MapGet("einstellungen", (Ich ich) => Postfach.Betaregeln(ich.Lager));
        g.MapPost("einstellungen", (Betatestereinstellungenwunsch w, Ich ich) =>
        {
            var neu = Postfach.Betaregeln(ich.Lager) with
            {
                MindestAuftraege = w.MindestAuftraege, MindestKontoTage = w.MindestKontoTage, SperreNachAblehnungTage = w.SperreNachAblehnungTage,
                EntzugNachTagenOhneBewertung = w.EntzugNachTagenOhneBewertung, WarnungAbTagen = w.WarnungAbTagen,
            };
            ich.Lager.Sammlung("betaeinstellungen").Clear();
            ich.Lager.Neu("betaeinstellungen", neu);
            Zeilen.Vermerke(ich, "betatester", 0, "einstellungen", null, JsonSerializer.Serialize(w, Lager.Json));
            return neu;
        });
        g.MapGet("entzugsvorschau", (Ich ich) => Array.Empty<Betaentzugsvorschauzeile>());
        g.MapPost("erinnerung", (Sammelerinnerungwunsch w, Ich ich, Melder melder) =>
        {
            foreach (var id in w.UserIds) Zeilen.Post(ich.Lager, melder, id, "Beta", "Erinnerung", "Bitte bewerte die Beta in der App.");
            return new { Versendet = w.UserIds.Count };
        });
        g.MapGet("{id:int}/rollenverlauf", (int id, Ich ich) => ich.Lager.Alle<Betarollenzeile>("betarollen", r => (int?)r["_nutzer"] == id));
        g.MapPost("{id:int}/rolle-anstossen", (int id, Rolleanstosswunsch w, Ich ich) =>
            Admin.Ok(ich.Lager.Neu("betarollen", new Betarollenzeile { SollRolle = w.SollRolle, ErstelltAm = DateTime.UtcNow })["_nutzer"] = id));
    }

    private static Betatesterzeile Testerzeile(Lager l, JsonObject o)
    {
        var id = (int)o["userId"]!;
        var bewerbung = l.Sammlung("betabewerbungen").LastOrDefault(b => (int?)b["userId"] == id);
        // Die Tage seit der letzten Sternebewertung, ohne eine seit dem Beginn des Tests; ab der Warnschwelle der Einstellungen steht
        // ein aktiver Tester kurz vor dem Entzug.
        var letzte = l.Sammlung("sternebewertungen").Where(s => (int?)s["userId"] == id).Select(s => (DateTime?)s["erstelltAm"]).Max();
        var tage = Math.Max(0, (int)(DateTime.UtcNow - (letzte ?? (DateTime?)o["seitAm"] ?? DateTime.UtcNow)).TotalDays);
        return o.DeepClone().AsObject().Setze(new
        {
            wer = l.Nutzer.FirstOrDefault(n => n.Id == id)?.Name ?? "", bewerbungId = (int?)bewerbung?["id"] ?? 0, bewerbungStatus = (int?)bewerbung?["status"] ?? 0,
            motivation = (string?)bewerbung?["motivation"] ?? "", neueSterne = l.Sammlung("sternebewertungen").Count(s => (int?)s["userId"] == id && (bool?)s["gelesen"] != true),
            letzteBewertungAm = letzte, tageOhneBewertung = tage, kurzVorEntzug = (int?)o["status"] == 1 && tage >= Postfach.Betaregeln(l).WarnungAbTagen,
            discordId = (string?)l.Akte(id)["discordId"], discordName = (string?)l.Akte(id)["discordName"],
        }).Als<Betatesterzeile>();
    }

    private static IResult Bewerbung(Ich ich, Melder melder, int id, int status, string? kategorie, string? text)
    {
        var b = ich.Lager.Zeile("betabewerbungen", id).Setze(new
            { status, ablehnungsgrundKategorie = kategorie, ablehnungsgrundText = text, entschiedenAm = DateTime.UtcNow });
        var nutzer = (int)b["userId"]!;
        if (status == 1) ich.Lager.Zeile("betatester", "userId", nutzer, neu: true)!.Setze(new { status = 1, seitAm = DateTime.UtcNow });
        Zeilen.Vermerke(ich, "betatester", id, "bewerbung", null, status, nutzer);
        Zeilen.Post(ich.Lager, melder, nutzer, "Beta", status == 1 ? "Willkommen als Beta-Tester" : "Beta-Bewerbung abgelehnt", text ?? "");
        melder.AnNutzer(nutzer, "OverlaystandGeaendert");
        return Results.NoContent();
    }

    private static IResult Testerstatus(Ich ich, Melder melder, int id, int status, string text)
    {
        var o = ich.Lager.Zeile("betatester", "userId", id) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa();
        var vorher = (int?)o["status"] ?? 0;
        if (status < 0) ich.Lager.Sammlung("betatester").Remove(o);
        else o["status"] = status;
        Zeilen.Vermerke(ich, "betatester", id, "status", vorher, status, id);
        melder.AnNutzer(id, "OverlaystandGeaendert");
        return Results.NoContent();
    }

    // — Funktionen und Handyfreigabe —

    private static void Funktionen(RouteGroupBuilder g, RouteGroupBuilder handy)
    {
        g.MapGet("", (Ich ich) => ich.Lager.Funktionen);
        // Wie viele Fahrer eine Funktion sähen (Funktionsregeln.Sehen): alle Nutzer, die auf der Open Beta (api/overlay/kanal).
        g.MapGet("lage", (Ich ich) => new Funktionslage(ich.Lager.Nutzer.Count, ich.Lager.Sammlung("akten").Count(o => (bool?)o["openBeta"] == true),
            ich.Lager.Funktionen.Where(f => f.IsStable()).Select(f => f.Schluessel).ToArray()));
        g.MapPost("{schluessel}/umschalten", (string schluessel, Ich ich, Melder melder) =>
            Stufe(ich, melder, schluessel, Funktion(ich, schluessel).IstStable ? Funktionsstufe.Beta : Funktionsstufe.Alle));
        g.MapPost("{schluessel}/abschalten", (string schluessel, Ich ich, Melder melder) => Stufe(ich, melder, schluessel, Funktionsstufe.Aus));
        g.MapPost("{schluessel}/stufe", (string schluessel, Funktionsstufewunsch w, Ich ich, Melder melder) => Stufe(ich, melder, schluessel, w.Stufe));
        g.MapGet("{schluessel}/verlauf", (string schluessel, Ich ich) => ich.Lager.Alle<Protokolleintrag>("adminprotokoll",
                o => (string?)o["tabelle"] == "funktionen" && (string?)o["spalte"] == schluessel).Reverse()
            .Select(e => new Funktionsverlaufzeile { Am = e.Zeitpunkt, Vorher = e.Vorher ?? "", Nachher = e.Nachher ?? "", Wer = e.Wer ?? "" }));
        g.MapPost("{schluessel}/plan", (string schluessel, Funktionsplanwunsch w, Ich ich, Melder melder) =>
        {
            Plane(ich, melder, schluessel, w);
            return Ersetze(ich, schluessel, new { planZiel = w.Ziel, planAm = w.Am, planVon = ich.Nutzer.Name });
        });
        g.MapPost("{schluessel}/plan/loeschen", (string schluessel, Ich ich) =>
            Ersetze(ich, schluessel, new { planZiel = (Funktionsstufe?)null, planAm = (DateTime?)null, planVon = (string?)null }));

        handy.MapGet("", (Ich ich) => Handyfreigabe(ich.Lager));
        handy.MapPost("stufe", (Handystufewunsch w, Ich ich) =>
        {
            Zeilen.Vermerke(ich, "funktionen", 0, "handy", null, w.Stufe);
            ich.Lager.Akte(0)["handystufe"] = (int)w.Stufe;
            return Handyfreigabe(ich.Lager);
        });
        handy.MapPost("freigaben", (Handyfreigabewunsch w, Ich ich) =>
        {
            var nutzer = ich.Lager.Nutzer.FirstOrDefault(n => n.Name.Equals(w.Konto.Trim(), StringComparison.OrdinalIgnoreCase) || n.SteamId == w.Konto.Trim())
                         ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa();
            nutzer.HandyFreigegeben = true;
            ich.Lager.Akte(nutzer.Id)["handyFreigabeAm"] = DateTime.UtcNow;
            return Handyfreigabe(ich.Lager);
        });
        handy.MapPost("freigaben/{id:int}/entfernen", (int id, Ich ich) =>
        {
            ich.Lager.NutzerMit(id).HandyFreigegeben = false;
            return Handyfreigabe(ich.Lager);
        });
    }

    private static bool IsStable(this Funktionszeile f) => f.IstStable && !f.IstAus;

    private static Handyfreigabestand Handyfreigabe(Lager l) => new((Handystufe)((int?)l.Akte(0)["handystufe"] ?? 0),
        l.Nutzer.Where(n => n.HandyFreigegeben).Select(n => new Handyfreigabezeile { UserId = n.Id, Name = n.Name, Am = (DateTime?)l.Akte(n.Id)["handyFreigabeAm"] ?? default }).ToArray());

    private static Funktionszeile Funktion(Ich ich, string schluessel) =>
        ich.Lager.Funktionen.FirstOrDefault(f => f.Schluessel == schluessel) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa();

    private static IResult Ersetze(Ich ich, string schluessel, object felder)
    {
        var i = ich.Lager.Funktionen.IndexOf(Funktion(ich, schluessel));
        ich.Lager.Funktionen[i] = JsonSerializer.SerializeToNode(ich.Lager.Funktionen[i], Lager.Json)!.AsObject().Setze(felder).Als<Funktionszeile>();
        return Results.NoContent();
    }

    /// <summary>
    /// Zum Zeitpunkt des Plans schaltet die Funktion von selbst, wie Stufe es tut, wenn der Plan dann noch so steht; Task.Delay
    /// wartet höchstens gut 24 Tage, ein späterer Plan wartet danach weiter.
    /// </summary>
    private static void Plane(Ich ich, Melder melder, string schluessel, Funktionsplanwunsch w) =>
        _ = Task.Delay(TimeSpan.FromMilliseconds(Math.Clamp((w.Am - DateTime.UtcNow).TotalMilliseconds, 0, int.MaxValue))).ContinueWith(_ => ich.Lager.Unter(() =>
        {
            if (ich.Lager.Funktionen.FirstOrDefault(f => f.Schluessel == schluessel) is not { PlanZiel: { } ziel, PlanAm: { } am } || ziel != w.Ziel || am != w.Am) return 0;
            if (am > DateTime.UtcNow) Plane(ich, melder, schluessel, w);
            else
            {
                Stufe(ich, melder, schluessel, ziel);
                Ersetze(ich, schluessel, new { planZiel = (Funktionsstufe?)null, planAm = (DateTime?)null, planVon = (string?)null });
            }
            return 0;
        }));

    private static IResult Stufe(Ich ich, Melder melder, string schluessel, Funktionsstufe stufe)
    {
        var alt = Funktion(ich, schluessel);
        var vorher = alt.IstAus ? Funktionsstufe.Aus : alt.IstStable ? Funktionsstufe.Alle : Funktionsstufe.Beta;
        Ersetze(ich, schluessel, new { istAus = stufe == Funktionsstufe.Aus, istStable = stufe == Funktionsstufe.Alle, umgeschaltetVon = ich.Nutzer.Name, umgeschaltetAm = DateTime.UtcNow });
        Zeilen.Vermerke(ich, "funktionen", 0, schluessel, vorher, stufe);
        melder.AnAlle("OverlaystandGeaendert");
        return Results.NoContent();
    }

    // — Betrieb: Wartung, Steam-Sperren, Namensfilter —

    private static void Betrieb(RouteGroupBuilder g)
    {
        g.MapGet("wartung", (Ich ich) => Wartung(ich.Lager).Als<Wartungsstand>());
        g.MapPost("wartung", (Wartungswunsch w, Ich ich) => Wartung(ich, new { an = w.An, grund = w.Grund, seit = w.An ? DateTime.UtcNow : (DateTime?)null, von = ich.Nutzer.Name, ausPlan = false, bis = (DateTime?)null }));
        g.MapPost("wartung/plan", (Wartungsplanwunsch w, Ich ich) => Wartung(ich, new { planAb = w.Beginn, planMinuten = w.Minuten, planVorwarnung = w.Vorwarnung, planText = w.Text, planVon = ich.Nutzer.Name }));
        g.MapPost("wartung/plan/absagen", (object _, Ich ich) => Wartung(ich, new { planAb = (DateTime?)null, planMinuten = 0, planVorwarnung = 0, planText = "", planVon = (string?)null }));
        g.MapGet("steamname/{steamId}", (string steamId, Ich ich) =>
        {
            var konto = ich.Lager.Nutzer.FirstOrDefault(n => n.SteamId == steamId);
            return new Steamvorschau { SteamId = steamId, SteamName = konto?.Name ?? "", KontoName = konto?.Name ?? "", SchonGesperrt = ich.Lager.Zeile("steamsperren", "steamId", steamId) is not null };
        });
        g.MapGet("steamsperren", (Ich ich) => ich.Lager.Alle<Steamsperre>("steamsperren"));
        g.MapPost("steamsperren", (Steamsperrwunsch w, Ich ich) =>
        {
            ich.Lager.Zeile("steamsperren", "steamId", w.SteamId, neu: true)!.Setze(new
                { name = ich.Lager.Nutzer.FirstOrDefault(n => n.SteamId == w.SteamId)?.Name ?? "", grund = w.Grund, gesperrt = DateTime.UtcNow, von = ich.Nutzer.Name });
            Zeilen.Vermerke(ich, "betrieb", 0, "steamsperre", null, w.SteamId);
            return Results.NoContent();
        });
        g.MapPost("steamsperren/{steamId}/aufheben", (string steamId, Ich ich) =>
        {
            ich.Lager.Sammlung("steamsperren").Remove(ich.Lager.Zeile("steamsperren", "steamId", steamId) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa());
            Zeilen.Vermerke(ich, "betrieb", 0, "steamsperre", steamId, null);
            return Results.NoContent();
        });
        g.MapGet("filter", (Ich ich) => ich.Lager.Alle<Filterwort>("filterwoerter"));
        g.MapPost("filter", (Filterwunsch w, Ich ich) =>
        {
            ich.Lager.Zeile("filterwoerter", "wort", w.Wort.Trim(), neu: true)!.Setze(new { angelegt = DateTime.UtcNow, von = ich.Nutzer.Name });
            Zeilen.Vermerke(ich, "betrieb", 0, "filter", null, w.Wort);
            return new Filterergebnis(ich.Lager.Nutzer.Count(n => n.Name.Contains(w.Wort.Trim(), StringComparison.OrdinalIgnoreCase)));
        });
        g.MapPost("filter/entfernen", (Filterwunsch w, Ich ich) =>
        {
            ich.Lager.Sammlung("filterwoerter").Remove(ich.Lager.Zeile("filterwoerter", "wort", w.Wort.Trim()) ?? throw MibeNix.Stubs.Dienst.Fehler.NichtDa());
            Zeilen.Vermerke(ich, "betrieb", 0, "filter", w.Wort, null);
            return Results.NoContent();
        });
    }

    /// <summary>Der Wartungsstand; eine geplante Wartung läuft ab ihrem Beginn von selbst (AusPlan) ihre Minuten lang und endet dann (Bis) von selbst.</summary>
    internal static JsonObject Wartung(Lager l)
    {
        var o = l.Sammlung("wartung").FirstOrDefault() ?? l.Neu("wartung", new Wartungsstand());
        if (o.Als<Wartungsstand>() is { PlanAb: { } ab } plan && ab <= DateTime.UtcNow)
            o.Setze(new { an = true, seit = ab, von = plan.PlanVon, grund = plan.PlanText, ausPlan = true, bis = ab.AddMinutes(plan.PlanMinuten),
                planAb = (DateTime?)null, planMinuten = 0, planVorwarnung = 0, planText = "", planVon = (string?)null });
        if (o.Als<Wartungsstand>() is { An: true, AusPlan: true, Bis: { } bis } && bis <= DateTime.UtcNow)
            o.Setze(new { an = false, seit = (DateTime?)null, ausPlan = false, bis = (DateTime?)null });
        return o;
    }

    private static Wartungsstand Wartung(Ich ich, object felder)
    {
        Zeilen.Vermerke(ich, "betrieb", 0, "wartung", null, JsonSerializer.Serialize(felder, Lager.Json));
        return Wartung(ich.Lager).Setze(felder).Als<Wartungsstand>();
    }

    // — Ereignislogs: die Fehlermeldungen der Apps (Sammlung "fehlermeldungen", api/protokoll) —

    public static Fehlerzeile[] Fehlerzeilen(Lager l) => l.Sammlung("fehlermeldungen").Select(o => o.DeepClone().AsObject().Setze(new
    {
        userId = (int?)o["_nutzer"] ?? 0, wer = l.Nutzer.FirstOrDefault(n => n.Id == (int?)o["_nutzer"])?.Name ?? "",
        zustand = (int?)o["_zustand"] ?? 0, notiz = (string?)o["_notiz"] ?? "", zeitpunkt = (DateTime?)o["_am"] ?? DateTime.UtcNow.Date,
        art = (string?)o["art"] ?? "Fehler",
    }).Als<Fehlerzeile>()).ToArray();

    private static string Regel(Fehlerzeile f) => $"{f.Bereich}/{f.Aktion}";

    private static void Fehler(RouteGroupBuilder g)
    {
        g.MapGet("", (int? userId, int? zustand, Ich ich) =>
        {
            var alle = Fehlerzeilen(ich.Lager).Where(f => (userId is null || f.UserId == userId) && (zustand is null || f.Zustand == zustand)).ToList();
            return new Fehlerbild
            {
                Tag = alle.Count(f => f.Zeitpunkt >= DateTime.UtcNow.AddDays(-1)), Woche = alle.Count(f => f.Zeitpunkt >= DateTime.UtcNow.AddDays(-7)),
                Neueste = alle.AsEnumerable().Reverse().Take(50).ToArray(),
                Haeufigste = alle.GroupBy(f => (f.Bereich, f.Aktion, f.Art)).Select(h => new Fehlergruppe
                    { Bereich = h.Key.Bereich, Aktion = h.Key.Aktion, Art = h.Key.Art, Anzahl = h.Count(), Betroffene = h.Select(f => f.UserId).Distinct().Count(), Zuletzt = h.Max(f => f.Zeitpunkt) }).ToArray(),
            };
        });
        g.MapGet("lage", (Ich ich) => Ereignislage(ich.Lager));
        g.MapGet("gruppe", (string regel, Ich ich) => Gruppen(ich.Lager).FirstOrDefault(r => r.Regel == regel) is not { } gruppe ? throw MibeNix.Stubs.Dienst.Fehler.NichtDa() : new Ereignisdetail
        {
            // Auf gefixt setzen darf nach Ereigniswissen.DarfGefixt, wer es darf (Server und App erst ein Superadmin); sonst sagt Gefixtsperre, warum nicht.
            Gruppe = gruppe, DarfGefixt = Ereigniswissen.DarfGefixt(ich.Nutzer.Systemrolle, gruppe.Ursache),
            Gefixtsperre = Ereigniswissen.DarfGefixt(ich.Nutzer.Systemrolle, gruppe.Ursache) ? "" : Ereigniswissen.Gefixtsperre(gruppe.Ursache),
            // Erklärung und Schritte aus der Regel der Gruppe, wie Gruppen sie einordnet.
            Erklaerung = Einordnen(Fehlerzeilen(ich.Lager).Last(f => Regel(f) == regel)).Erklaerung, Schritte = Einordnen(Fehlerzeilen(ich.Lager).Last(f => Regel(f) == regel)).Schritte,
            Roh = string.Join("\n", Fehlerzeilen(ich.Lager).Where(f => Regel(f) == regel).Select(f => f.Meldung)),
            Leute = Fehlerzeilen(ich.Lager).Where(f => Regel(f) == regel && f.UserId > 0).GroupBy(f => f.UserId).Select(h => new Ereignisperson
                { UserId = h.Key, Name = h.First().Wer, Zeile = $"{h.Count()}-mal gemeldet", Fassung = (string?)ich.Lager.Akte(h.Key)["fassung"] ?? "" }).ToArray(),
        });
        g.MapPut("gruppe/zustand", (Ereignisgruppenwunsch w, Ich ich) => Fehlerzustand(ich, f => Regel(f) == $"{w.Bereich}/{w.Aktion}", w.Zustand, w.Notiz));
        g.MapPost("gruppe/gefixt", (Ereignisgruppenwunsch w, Ich ich) => Fehlerzustand(ich, f => Regel(f) == $"{w.Bereich}/{w.Aktion}", 2, w.Notiz));
        g.MapPut("{id:int}/zustand", (int id, Fehlerzustandswunsch w, Ich ich) => Fehlerzustand(ich, f => f.Id == id, w.Zustand, w.Notiz));
        g.MapPost("gefixt", (Fehlerbuendel w, Ich ich) => Fehlerzustand(ich, f => w.Ids.Contains(f.Id), 2, null));
        g.MapDelete("{id:int}", (int id, Ich ich) => Fehlerzustand(ich, f => f.Id == id, 2, null));
    }

    private static IEnumerable<Ereignisgruppe> Gruppen(Lager l) => Fehlerzeilen(l).GroupBy(Regel).Select(h => new Ereignisgruppe
    {
        Regel = h.Key, Bereich = h.First().Bereich, Aktion = h.First().Aktion, Art = h.First().Art, Titel = h.First().Meldung, Anzahl = h.Count(),
        Fahrer = h.Select(f => f.UserId).Distinct().Count(), Zustand = h.Min(f => f.Zustand), Zuletzt = h.Max(f => f.Zeitpunkt), Notiz = h.Last().Notiz,
        Ampelbereich = Einordnen(h.Last()).Ampelbereich, Ursache = Einordnen(h.Last()).Ursache,
    });

    private static Ereignisregel Einordnen(Fehlerzeile f) => Ereigniswissen.Einordnen(f.Bereich, f.Aktion, f.Art, f.Meldung);

    /// <summary>
    /// Die Lage der letzten 24 Stunden: je Ampelbereich eine Ampel nach Ereigniswissen.Ampel (der Schnitt je Tag über sieben Tage),
    /// die Meldungen je Stunde, die Marken (abgelegte Fassungen, auf gefixt gesetzte Meldungen) und die Fassungen der Meldenden.
    /// </summary>
    private static Ereignislage Ereignislage(Lager l)
    {
        var jetzt = DateTime.UtcNow;
        var alle = Fehlerzeilen(l).Select(f => (Zeile: f, Regel: Einordnen(f))).ToList();
        var tag = alle.Where(z => z.Zeile.Zeitpunkt > jetzt.AddDays(-1)).ToList();
        // Stunde 0 beginnt 24 Stunden vor dem Stand, Stunde 23 ist die laufende; die Marken stehen anteilig auf derselben Leiste.
        var stunden = Enumerable.Range(0, 24).Select(i => tag.Count(z => 23 - (int)(jetzt - z.Zeile.Zeitpunkt).TotalHours == i)).ToArray();
        double Stelle(DateTime wann) => 1 - (jetzt - wann).TotalHours / 24;
        return new Ereignislage
        {
            // Nur Gruppen mit Meldungen, die noch nicht gefixt (Zustand 2) sind.
            Stand = jetzt, Gruppen = Gruppen(l).Where(g => g.Zustand < 2).ToArray(),
            Ampeln = [.. Ereignisbereiche.Alle.Select(bereich =>
            {
                var hier = tag.Where(z => z.Regel.Ampelbereich == bereich).ToList();
                var (schild, ton) = Ereigniswissen.Ampel(hier.Count, hier.Select(z => z.Zeile.UserId).Distinct().Count(), hier.Any(z => z.Regel.Ursache == "Server"),
                    hier.Count > 0 && hier.All(z => z.Regel.Ursache == "Internet"),
                    alle.Count(z => z.Regel.Ampelbereich == bereich && z.Zeile.Zeitpunkt > jetzt.AddDays(-7)) / 7.0);
                return new Ereignisampel { Bereich = bereich, Anzahl = hier.Count, Schild = schild, Ton = ton };
            })],
            Stunden = [.. stunden.Select(n => new Ereignisstunde { Anzahl = n, Hoehe = n / (double)Math.Max(1, stunden.Max()), Hoch = Ereigniswissen.Auffaellig(n, stunden) })],
            Marken = [.. new[] { (Am: l.UpdateAbgelegt, l.Update?.Version), (Am: l.VorabupdateAbgelegt, l.Vorabupdate?.Version) }
                    .Where(m => m.Am > jetzt.AddDays(-1) && m.Version is not null).Select(m => new Ereignismarke { Stelle = Stelle(m.Am!.Value), Text = "Fassung " + m.Version })
                .Concat(l.Alle<Protokolleintrag>("adminprotokoll", o => (string?)o["tabelle"] == "fehlerberichte")
                    .Where(e => e.Zeitpunkt > jetzt.AddDays(-1) && e.Nachher?.EndsWith("→ 2") == true).Select(e => new Ereignismarke { Stelle = Stelle(e.Zeitpunkt), Text = "gefixt" }))],
            Fassungen = [.. tag.GroupBy(z => z.Zeile.Fassung).Select(h => new Fassungsverteilung { Fassung = h.Key, Anzahl = h.Select(z => z.Zeile.UserId).Distinct().Count() })],
        };
    }

    private static IResult Fehlerzustand(Ich ich, Func<Fehlerzeile, bool> welche, int zustand, string? notiz)
    {
        var zeilen = Fehlerzeilen(ich.Lager).Where(welche).ToList();
        // Gefixt setzt nur, wer es nach Ereigniswissen.DarfGefixt für die Ursache jeder Meldung darf; die Absage nennt Gefixtsperre.
        if (zustand == 2 && zeilen.Select(f => Einordnen(f).Ursache).FirstOrDefault(u => !Ereigniswissen.DarfGefixt(ich.Nutzer.Systemrolle, u)) is { } ursache)
            throw new MibeNix.Stubs.Dienst.Fehler(StatusCodes.Status403Forbidden, "forbidden", Ereigniswissen.Gefixtsperre(ursache));
        var ids = zeilen.Select(f => f.Id).ToHashSet();
        foreach (var o in ich.Lager.Sammlung("fehlermeldungen").Where(o => ids.Contains((int)o["id"]!)))
            o.Setze(new { _zustand = zustand, _notiz = notiz ?? (string?)o["_notiz"] });
        Zeilen.Vermerke(ich, "fehlerberichte", 0, "zustand", null, $"{ids.Count} → {zustand}");
        return Results.NoContent();
    }

    // — Anträge, Abos —

    /// <summary>
    /// Die Anträge mit dem, was Antragspruefung an ihnen liest: Aenderungen zählt die angenommenen Anträge derselben Art für
    /// denselben Nutzer (Benutzername) oder dieselbe Spedition (Name, Logo), entschieden in den letzten Antragsregeln.Aenderungstage
    /// Tagen; NameVergeben, ob eine andere Spedition den erbetenen Speditionsnamen trägt oder ein anderer offener Antrag ihn erbittet.
    /// </summary>
    private static Namensantrag[] Antraege(Lager l)
    {
        var alle = l.Alle<Namensantrag>("antraege");
        bool Gleich(string a, string b) => string.Equals(Antragsregeln.Bereinigt(a), Antragsregeln.Bereinigt(b), StringComparison.OrdinalIgnoreCase);
        return l.Sammlung("antraege").Zip(alle, (o, antrag) => o.DeepClone().AsObject().Setze(new
        {
            aenderungen = antrag.IstAcademy ? 0 : alle.Count(a => a.Id != antrag.Id && a.Art == antrag.Art && a.IstAngenommen
                && (antrag.Art == Antragsart.Benutzer ? a.UserId == antrag.UserId : a.CompanyId == antrag.CompanyId)
                && a.Entschieden >= DateTime.UtcNow.AddDays(-Antragsregeln.Aenderungstage)),
            nameVergeben = antrag.Art == Antragsart.Speditionsname && (l.Firmen.Any(f => f.Id != antrag.CompanyId && Gleich(f.Name, antrag.NeuerName))
                || alle.Any(a => a.Id != antrag.Id && a.Art == Antragsart.Speditionsname && a.IstOffen && Gleich(a.NeuerName, antrag.NeuerName))),
        }).Als<Namensantrag>()).ToArray();
    }

    private static IResult Entscheide(Ich ich, Melder melder, int id, Antragszustand zustand, string? grund)
    {
        var o = ich.Lager.Zeile("antraege", id);
        var antrag = o.Als<Namensantrag>();
        var name = zustand == Antragszustand.Angenommen ? antrag.NeuerName : antrag.AlterName;
        if (antrag.Art == Antragsart.Benutzer) ich.Lager.NutzerMit(antrag.UserId).Name = name;
        if (antrag.Art == Antragsart.Speditionsname && antrag.CompanyId is { } f) ich.Lager.FirmaMit(f).Name = name;
        if (antrag.Art == Antragsart.Speditionslogo && antrag.CompanyId is { } mitLogo)
        {
            var firma = ich.Lager.FirmaMit(mitLogo);
            var alt = firma.LogoUrl ?? "";
            firma.LogoUrl = name.Length > 0 ? name : null;
            melder.AnAlle("LogoGeaendert", mitLogo, name, alt);
        }
        o.Setze(new { zustand, grund, entschieden = zustand == Antragszustand.Offen ? (DateTime?)null : DateTime.UtcNow, entschiedenVon = ich.Nutzer.Name });
        Zeilen.Vermerke(ich, "antraege", id, "zustand", antrag.Zustand, zustand, antrag.UserId);
        if (zustand != Antragszustand.Offen)
            Zeilen.Post(ich.Lager, melder, antrag.UserId, "Antrag", zustand == Antragszustand.Angenommen ? "Antrag angenommen" : "Antrag abgelehnt", grund ?? "");
        // Der laufende Client des Antragstellers liest seinen Nutzer (Name) und damit seinen Antrag neu, wie nach einer neuen Rolle.
        melder.AnNutzer(antrag.UserId, "RechteGeaendert");
        Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Antraege, "EingangGeaendert");
        return Results.NoContent();
    }

    /// <summary>Eine Zeile der Aboliste in der Form, die ApiClient.Abozeile liest; Handykauf und Zahlungen kennt nur der echte Laden.</summary>
    private static Abolistenzeile Abozeile(Lager l, Nutzer n)
    {
        var stand = Postfach.Overlaystand(l, n.Id);
        return new Abolistenzeile(n.Id, stand.Status, stand.ProbeBisAm, stand.GueltigBisAm, null, n.HandyProbeBisAm, null, (DateTime?)l.Akte(n.Id)["zuletztDa"],
            n.Name, "", "");
    }

    private sealed record Abolistenzeile(int UserId, int OverlayStatus, DateTime? OverlayProbeBisAm, DateTime? OverlayGueltigBisAm,
        DateTime? HandyGekauftAm, DateTime? HandyProbeBisAm, int? HandyZahlstatus, DateTime? Zuletzt, string Wer, string HandyWeg,
        string Zahlungsids);

    private sealed record Abowunsch(int Tage, string Grund);
}
