// Stand-in for the program's web service: the own company (api/spedition/*, api/antraege/*, api/logo/*,
// api/applications/{id}/nachrichten).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Sammlungen: "speditionen" (SpeditionRow, Nummer = Firma), "aussehen" (Aussehenwunsch, Nummer = Firma),
/// "xp" (Xpeintrag), "inhaberwechsel", "uebertragungen" (Uebertragungsanfrage, Auswahl unter "_auswahl"),
/// "mitteilungen", "antraege" (Namensantrag), "logos" (Datei unter "_inhalt"), "bewerbungsnachrichten".
/// </summary>
public static class Spedition
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("api/spedition", (Ich ich) => Blatt(ich.Lager, ich.MeineFirma));

        app.MapPut("api/spedition", (SpeditionAendernRequest w, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            if (w.Name.Trim().Length == 0 || w.Tag.Trim().Length == 0) throw Fehler.Ungueltig("invalid_name");
            (firma.Name, firma.Tag, firma.Beschreibung, firma.NimmtBewerbungen) = (w.Name.Trim(), w.Tag.Trim(), w.Beschreibung, w.NimmtBewerbungen);
            var alt = Blatt(ich.Lager, firma);
            var blatt = ich.Lager.Setze("speditionen", firma.Id, alt with
            {
                Name = firma.Name, Tag = firma.Tag, Beschreibung = firma.Beschreibung, NimmtBewerbungen = firma.NimmtBewerbungen,
                DiscordWebhook = w.DiscordWebhook, DiscordBewerbungsWebhook = w.DiscordBewerbungsWebhook ?? alt.DiscordBewerbungsWebhook,
                SpesenProTag = w.SpesenProTag, MaxLkwProFahrer = w.MaxLkwProFahrer, HoechstTempoEts2 = w.HoechstTempoEts2,
                HoechstTempoAts = w.HoechstTempoAts, SchadensberichtAb = w.SchadensberichtAb, AbkuehlungProKm = w.AbkuehlungProKm,
                Mietpreis = w.Mietpreis, Stornogebuehr = w.Stornogebuehr, MautZahltFahrer = w.MautZahltFahrer, BussgeldRegel = w.BussgeldRegel,
                KmZeitraum = w.KmZeitraum ?? alt.KmZeitraum, Lohntag = w.Lohntag ?? alt.Lohntag, LkwDarlehen = w.LkwDarlehen ?? alt.LkwDarlehen,
                Darlehensaustritt = w.Darlehensaustritt ?? alt.Darlehensaustritt,
            }, firma.Id);
            // Der Lohntag ist der Zahltag fürs Gehalt, den auch die Finanzen setzen (Geld.NeuerLohntag).
            if (blatt.Lohntag != alt.Lohntag) Geld.NeuerLohntag(ich, melder, firma, blatt.Lohntag);
            return blatt;
        });

        app.MapDelete("api/spedition", (string? name, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            var firma = ich.MeineFirma;
            if (firma.InhaberId != ich.Nutzer.Id) throw Fehler.Verboten();
            if (name?.Trim() != firma.Name) throw Fehler.Ungueltig("name_falsch", "Der Name stimmt nicht.");
            Aufloesen(l, melder, firma, ich.Nutzer.Id, "Die Spedition wurde aufgelöst.");
            return l.Sitzungsnutzer(ich.Nutzer);
        });

        app.MapPost("api/spedition/mitteilung", (Speditionsmitteilung m, Ich ich, Melder melder) =>
        {
            if (m.Titel.Trim().Length == 0 || m.Text.Trim().Length == 0) throw Fehler.Ungueltig("leer");
            // Höchstens eine je Mitteilungsregeln.Pause; sie geht jedem Mitglied der Firma ins Postfach.
            var firma = ich.MeineFirma.Id;
            if (Mitteilungsregeln.ZuOft(ich.Lager.Eintraege("mitteilungen", firma).Select(o => (DateTime?)o["am"]).Max(), DateTime.UtcNow))
                throw Fehler.Ungueltig("zu_oft", $"Höchstens eine Mitteilung alle {Mitteilungsregeln.Pause.TotalMinutes} Minuten.");
            ich.Lager.Neu("mitteilungen", m, firma);
            ich.Lager.Sammlung("mitteilungen").Last().Setze(new { von = ich.Nutzer.Name, am = DateTime.UtcNow });
            foreach (var mitglied in ich.Lager.Mitglieder.Where(x => x.FirmaId == firma).ToArray())
                Zeilen.Post(ich.Lager, melder, mitglied.NutzerId, "Spedition", m.Titel.Trim(), m.Text.Trim());
            return Results.NoContent();
        });

        // — Inhaberwechsel: einer je Firma —

        app.MapGet("api/spedition/inhaberwechsel", (Ich ich) => Rahmen.Optional(Wechsel(ich)));

        app.MapPost("api/spedition/inhaberwechsel", (Inhaberwechselwunsch w, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            if (firma.InhaberId != ich.Nutzer.Id) throw Fehler.Verboten();
            ich.Lager.MitgliedMit(firma.Id, w.AnUserId);
            ich.Lager.Sammlung("inhaberwechsel").RemoveAll(o => (int?)o[Lager.Firmenfeld] == firma.Id);
            melder.AnNutzer(w.AnUserId, "PostfachGeaendert");
            return ich.Lager.Neu("inhaberwechsel", new Inhaberwechsel(ich.Nutzer.Id, ich.Nutzer.Name, w.AnUserId,
                ich.Lager.NutzerMit(w.AnUserId).Name, DateTime.UtcNow), firma.Id);
        });

        app.MapPost("api/spedition/inhaberwechsel/annehmen", (Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            var firma = ich.MeineFirma;
            var wechsel = Wechsel(ich);
            if (wechsel is null || wechsel.AnUserId != ich.Nutzer.Id) throw Fehler.NichtDa();
            var leitung = l.Rollen.First(r => r.FirmaId == firma.Id && r.IstInhaberrolle);
            var start = l.Rollen.Where(r => r.FirmaId == firma.Id).OrderBy(r => !r.IstStandard).First(r => !r.IstInhaberrolle);
            if (l.Mitglieder.FirstOrDefault(m => m.FirmaId == firma.Id && m.NutzerId == firma.InhaberId) is { } alt) alt.RolleId = start.Id;
            l.MitgliedMit(firma.Id, ich.Nutzer.Id).RolleId = leitung.Id;
            melder.AnNutzer(firma.InhaberId, "RechteGeaendert");
            firma.InhaberId = ich.Nutzer.Id;
            l.Sammlung("inhaberwechsel").RemoveAll(o => (int?)o[Lager.Firmenfeld] == firma.Id);
            melder.FahrerGeaendert(firma.Id);
            return l.Sitzungsnutzer(ich.Nutzer, ich.Art);
        });

        app.MapDelete("api/spedition/inhaberwechsel", (Ich ich) =>
        {
            ich.Lager.Sammlung("inhaberwechsel").RemoveAll(o => (int?)o[Lager.Firmenfeld] == ich.MeineFirma.Id);
            return Results.NoContent();
        });

        // — Übertragung an eine andere Firma derselben Art —

        app.MapGet("api/spedition/uebertragung/angebot", (Ich ich) => Angebot(ich));
        Uebertragungsangebot Angebot(Ich ich)
        {
            var l = ich.Lager;
            var firma = ich.MeineFirma;
            var jetzt = DateTime.UtcNow;
            var zweige = l.Liste<MibeNix.Contracts.Niederlassungen.Niederlassungszeile>("niederlassungen", firma.Id);
            var fahrten = l.Liste<MibeNix.Contracts.Jobs.JobRow>(Auftraege.Fahrten, firma.Id);
            var hindernisse = Hindernislisten(l, firma);
            int Anzahl(string art) => hindernisse[art].Length;
            // Die Monate der abgelieferten Fahrten; der laufende (und ein noch nicht abgerechneter Vormonat) gehen immer mit.
            var pflicht = Uebertragungsregeln.PflichtMonate(jetzt, false);
            var monate = fahrten.Where(j => j.Status == MibeNix.Contracts.Jobs.JobStatus.Abgeschlossen && j.FinishedAt is not null)
                .GroupBy(j => Uebertragungsregeln.Monatsschluessel(j.FinishedAt!.Value)).OrderByDescending(g => g.Key)
                .Select(g => new Uebertragungsmonat(g.Key, g.Count(), pflicht.Contains(g.Key))).ToArray();
            return new Uebertragungsangebot
            {
                Art = (int)firma.Art, Name = firma.Name,
                KasseEts2Cents = Geld.Stand(l, Geld.Firmenkonto(firma.Id), "ETS2"), KasseAtsCents = Geld.Stand(l, Geld.Firmenkonto(firma.Id), "ATS"),
                Hindernisse = Uebertragungsregeln.Hindernisse(new Uebertragungslage
                {
                    LaufendeFahrten = Anzahl("laufende-fahrten"), NichtAbgerechneteFahrten = Anzahl("nicht-abgerechnete-fahrten"),
                    FahrzeugeInWerkstatt = Anzahl("fahrzeuge-in-werkstatt"), OffeneWerkstattauftraege = Anzahl("werkstattauftraege"),
                    OffeneFahrauftraege = Anzahl("fahrauftraege"), OffeneTeilebestellungen = Anzahl("teilebestellungen"),
                    OffeneLeerfahrten = Anzahl("leerfahrten"), OffeneBuslinien = Anzahl("buslinien"),
                }, hindernisse),
                Niederlassungen = zweige.Select(n => new Uebertragungsposten(n.Id, n.Ort, n.Firma, Spiel: n.SpielKurz)).ToArray(),
                Lkw = zweige.SelectMany(n => n.Lkws ?? []).Select(f => new Uebertragungsposten(f.Id, f.Marke + " " + f.Modell, f.Kennzeichen ?? "", Bezug: f.NiederlassungId)).ToArray(),
                Anhaenger = zweige.SelectMany(n => n.Anhaengerliste ?? []).Select(f => new Uebertragungsposten(f.Id, f.Eigenname, f.Kennzeichen ?? "", Bezug: f.NiederlassungId, Anhaenger: true)).ToArray(),
                Mitglieder = Personal.Mitglieder(ich).Where(m => !m.IstInhaber).Select(m => new Uebertragungsposten(m.UserId, m.Name, m.Rolle)).ToArray(),
                Rollen = Personal.Rollen(ich).Where(r => !r.IstInhaberrolle).Select(r => new Uebertragungsposten(r.Id, r.Name)).ToArray(),
                Partnerschaften = Partner.Partnerschaften(l, firma.Id).Select(p => new Uebertragungsposten(p.Id, p.Name, p.Tag)).ToArray(),
                Fahrtmonate = monate,
                // Schulden: die laufenden Kredite mit ihrem Rest.
                Schulden = l.Liste<Kreditzeile>("kredite", firma.Id).Where(k => k.Laeuft && k.Rest > 0)
                    .Select(k => new Uebertragungsschuld($"Kredit #{k.Id}", Geld.Cents(k.Rest), Steuerregeln.Spiel(k.Ats))).ToArray(),
                Steuer = [.. Steuer(l, firma, false, jetzt), .. Steuer(l, firma, true, jetzt)],
                SteuerKasseEts2Cents = Geld.Cents(Geld.Ruecklage(l, firma.Id, false)), SteuerKasseAtsCents = Geld.Cents(Geld.Ruecklage(l, firma.Id, true)),
                HatApiZugang = firma.Zugang is not null,
                HatWebhooks = Blatt(l, firma) is { } blatt && (!string.IsNullOrEmpty(blatt.DiscordWebhook) || !string.IsNullOrEmpty(blatt.DiscordBewerbungsWebhook)),
                Sperren = Uebertragungsregeln.Sperren(Sperrlage(l, firma), new Uebertragungslage()),
            };
        }

        app.MapGet("api/spedition/uebertragung/ziele", (string? suche, Ich ich) =>
        {
            var firma = ich.MeineFirma;
            return ich.Lager.Firmen.Where(f => f.Id != firma.Id && f.Art == firma.Art
                                               && (f.Name.Contains(suche ?? "", StringComparison.OrdinalIgnoreCase) || f.Tag.Contains(suche ?? "", StringComparison.OrdinalIgnoreCase)))
                .Select(f => new Uebertragungsziel(f.Id, f.Name, f.Tag)).ToArray();
        });

        app.MapGet("api/spedition/uebertragung", (Ich ich) => Uebertragungen(ich).Select(Als).ToArray());

        app.MapPost("api/spedition/uebertragung", (Uebertragungswunsch w, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            var ziel = ich.Lager.FirmaMit(w.ZielId);
            if (firma.InhaberId != ich.Nutzer.Id || ziel.Art != firma.Art) throw Fehler.Verboten();
            if (w.Name.Trim() != firma.Name) throw Fehler.Ungueltig("name_falsch", "Der Name stimmt nicht.");
            if (Uebertragungsregeln.Sperren(Sperrlage(ich.Lager, firma), Sperrlage(ich.Lager, ziel)) is [var sperre, ..]) throw Fehler.Ungueltig("gesperrt", sperre);
            // Was mitgeht, was gelöscht wird und welche Schulden mitkommen, nach dem Angebot (Uebertragungsregeln.Vorschau).
            var angebot = Angebot(ich);
            var vorschau = Uebertragungsregeln.Vorschau(angebot, w.Auswahl);
            // Gewählte Fahrzeuge, deren Niederlassung nicht mitgeht, brauchen einen Platz in einer Niederlassung des Ziels im selben Spiel.
            var brauchen = Uebertragungsregeln.OhneStandort(angebot, w.Auswahl)
                .Select(f => f with { Spiel = angebot.Niederlassungen.First(n => n.Id == f.Bezug).Spiel }).ToArray();
            var anfrage = ich.Lager.Neu("uebertragungen", new Uebertragungsanfrage
            {
                GehtMit = vorschau.GehtMit, WirdGeloescht = vorschau.WirdGeloescht, Schulden = vorschau.Schulden, BrauchenPlatz = brauchen,
                Zielstandorte = ich.Lager.Liste<MibeNix.Contracts.Niederlassungen.Niederlassungszeile>("niederlassungen", ziel.Id)
                    .Select(n => new Uebertragungsstandort(n.Id, n.Stadt, n.SpielKurz, n.Lkwplaetze - (n.Lkws ?? []).Length,
                        n.Anhaengerplaetze - (n.Anhaengerliste ?? []).Length)).ToArray(),
                VonId = firma.Id, VonName = firma.Name, NachId = ziel.Id, NachName = ziel.Name, Starter = ich.Nutzer.Name,
                Zustand = Uebertragungszustand.Wartet, Erstellt = DateTime.UtcNow, Verfaellt = DateTime.UtcNow.AddDays(7),
                Pruefwert = Lager.Zufall(8),
            }, null);
            ich.Lager.Sammlung("uebertragungen").Last()["_auswahl"] = JsonSerializer.SerializeToNode(w.Auswahl, Lager.Json);
            // Die Anfrage, ihre Ablehnung und ihr Rückzug kommen der anderen Seite ins Postfach, mit den Texten der Uebertragungsregeln.
            Zeilen.Post(ich.Lager, melder, ziel.InhaberId, "Spedition", Uebertragungsregeln.Anfragetitel(firma.Name),
                Uebertragungsregeln.Anfragetext(firma.Name, ich.Nutzer.Name));
            return anfrage;
        });

        app.MapPost("api/spedition/uebertragung/{id:int}/zusage", (int id, Uebertragungszusage zusage, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            var o = Uebertragung(ich, id, eingehend: true);
            var anfrage = Als(o);
            if (zusage.Pruefwert != anfrage.Pruefwert) throw Fehler.Ungueltig("pruefwert", "Die Übertragung hat sich geändert.");
            var von = l.FirmaMit(anfrage.VonId);
            var jetzt = DateTime.UtcNow;
            var auswahl = Uebertragungsregeln.Bereinigt(o["_auswahl"]?.Deserialize<Uebertragungsauswahl>(Lager.Json) ?? new Uebertragungsauswahl());
            // Das Geld je Spiel, wie die Vorschau es rechnet: vom Guthaben nach der Steuerkasse die Auswahl, ein Minus voll
            // (Uebertragungsregeln.Aenderung); die Steuer deckt die Rücklage, den Rest trägt die Zielfirma (VerrechneSteuer).
            foreach (var ats in new[] { false, true })
            {
                var spiel = Steuerregeln.Spiel(ats);
                var ruecklage = Geld.Cents(Geld.Ruecklage(l, von.Id, ats));
                var saldo = Uebertragungsregeln.Effektiv(Geld.Stand(l, Geld.Firmenkonto(von.Id), spiel), ruecklage);
                var aenderung = Uebertragungsregeln.Aenderung(saldo, ats ? auswahl.AtsGanz : auswahl.Ets2Ganz, ats ? auswahl.AtsCents : auswahl.Ets2Cents);
                if (aenderung != 0) Geld.BucheFirma(l, melder, anfrage.NachId, spiel, aenderung, Uebertragungsregeln.Anfragetitel(von.Name), von.Name,
                    Uebertragungsregeln.ArtBuchung);
                var steuer = Steuer(l, von, ats, jetzt).ToArray();
                var (_, nachgefordert) = Uebertragungsregeln.VerrechneSteuer(ruecklage, steuer.Select(s => s.Cents).ToArray());
                for (var i = 0; i < steuer.Length; i++)
                    if (nachgefordert[i] > 0) Geld.BucheFirma(l, melder, anfrage.NachId, spiel, -nachgefordert[i], steuer[i].Titel, von.Name, Steuerregeln.ArtSteuer);
            }
            // Je Fahrzeug ohne mitgehende Niederlassung ein Platz (Uebertragungsregeln.PruefePlaetze) in einer Niederlassung des Ziels
            // im Spiel des Fahrzeugs, mit so vielen freien Plätzen, wie dorthin gehen; dann zieht es dorthin um.
            var brauchen = anfrage.BrauchenPlatz;
            var plaetze = zusage.Plaetze ?? [];
            if (Uebertragungsregeln.PruefePlaetze(new Uebertragungsangebot { Lkw = brauchen.Where(f => !f.Anhaenger).ToArray(), Anhaenger = brauchen.Where(f => f.Anhaenger).ToArray() },
                    new Uebertragungsauswahl { Lkw = brauchen.Where(f => !f.Anhaenger).Select(f => f.Id).ToArray(), Anhaenger = brauchen.Where(f => f.Anhaenger).Select(f => f.Id).ToArray() },
                    plaetze) is { } platzfehler) throw Fehler.Ungueltig("platz", platzfehler);
            var zielzweige = l.Eintraege("niederlassungen", anfrage.NachId).ToArray();
            foreach (var gruppe in plaetze.GroupBy(p => (p.NiederlassungId, p.Anhaenger)))
            {
                var zweig = zielzweige.FirstOrDefault(n => (int?)n["id"] == gruppe.Key.NiederlassungId)?.Deserialize<MibeNix.Contracts.Niederlassungen.Niederlassungszeile>(Lager.Json);
                if (zweig is null || gruppe.Any(p => brauchen.First(f => f.Id == p.FahrzeugId && f.Anhaenger == p.Anhaenger).Spiel != zweig.SpielKurz))
                    throw Fehler.Ungueltig("platz", Uebertragungsregeln.PlatzFremd);
                if (gruppe.Count() > (gruppe.Key.Anhaenger ? zweig.Anhaengerplaetze - (zweig.Anhaengerliste ?? []).Length : zweig.Lkwplaetze - (zweig.Lkws ?? []).Length))
                    throw Fehler.Ungueltig("platz", Uebertragungsregeln.PlatzVoll);
            }
            foreach (var platz in plaetze)
            {
                var feld = platz.Anhaenger ? "anhaengerliste" : "lkws";
                var liste = l.Eintraege("niederlassungen", von.Id).Select(n => n[feld] as JsonArray)
                    .FirstOrDefault(a => a?.Any(f => (int?)f?["id"] == platz.FahrzeugId) == true);
                if (liste?.First(f => (int?)f?["id"] == platz.FahrzeugId) is not JsonObject fahrzeug) continue;
                liste.Remove(fahrzeug);
                fahrzeug["niederlassungId"] = platz.NiederlassungId;
                var zweig = zielzweige.First(n => (int?)n["id"] == platz.NiederlassungId);
                ((zweig[feld] ??= new JsonArray()) as JsonArray)!.Add(fahrzeug);
            }
            // Die gewählten Niederlassungen mit ihren gewählten Fahrzeugen; die übrigen Fahrzeuge gehen mit der Firma.
            foreach (var zweig in l.Sammlung("niederlassungen").Where(n => (int?)n[Lager.Firmenfeld] == von.Id
                                                                            && auswahl.Niederlassungen.Contains((int?)n["id"] ?? 0)))
            {
                zweig[Lager.Firmenfeld] = anfrage.NachId;
                (zweig["lkws"] as JsonArray)?.RemoveAll(f => !auswahl.Lkw.Contains((int?)f?["id"] ?? 0));
                (zweig["anhaengerliste"] as JsonArray)?.RemoveAll(f => !auswahl.Anhaenger.Contains((int?)f?["id"] ?? 0));
            }
            var start = l.Rollen.Where(r => r.FirmaId == anfrage.NachId).OrderBy(r => !r.IstStandard).First();
            // Die gewählten Rollen (mit dem ersten freien Namen), die abgeschlossenen Fahrten der gewählten und der Pflichtmonate,
            // die Kredite (Schulden kommen immer mit) und die gewählten Partnerschaften, wo die Zielfirma mit der anderen noch keine hat.
            foreach (var r in l.Rollen.Where(r => r.FirmaId == von.Id && auswahl.Rollen.Contains(r.Id)))
                (r.FirmaId, r.IstStandard, r.Name) = (anfrage.NachId, false,
                    Rollenregeln.FreierName(r.Name, l.Rollen.Where(x => x.FirmaId == anfrage.NachId).Select(x => x.Name).ToArray()));
            var monate = auswahl.Fahrtmonate.Concat(Uebertragungsregeln.PflichtMonate(jetzt, false)).ToHashSet();
            foreach (var fahrt in l.Eintraege(Auftraege.Fahrten, von.Id).ToArray())
                if (fahrt.Deserialize<MibeNix.Contracts.Jobs.JobRow>(Lager.Json) is { Status: MibeNix.Contracts.Jobs.JobStatus.Abgeschlossen, FinishedAt: { } am }
                    && monate.Contains(Uebertragungsregeln.Monatsschluessel(am))) fahrt[Lager.Firmenfeld] = anfrage.NachId;
            foreach (var kredit in l.Eintraege("kredite", von.Id).ToArray()) kredit[Lager.Firmenfeld] = anfrage.NachId;
            var partner = Partner.Partnerschaften(l, anfrage.NachId).Select(p => p.SpeditionId).Append(anfrage.NachId).ToHashSet();
            foreach (var bund in l.Sammlung("partnerschaften").Where(b => auswahl.Partnerschaften.Contains((int?)b["id"] ?? 0)))
            {
                var seite = (int?)bund["a"] == von.Id ? "a" : "b";
                if (partner.Add((int?)bund[seite == "a" ? "b" : "a"] ?? 0)) bund[seite] = anfrage.NachId;
            }
            // API-Zugang und Discord-Webhooks, wenn gewählt, nur wo die Zielfirma keinen hat (wie die Vorschau sagt).
            var ziel = ich.MeineFirma;
            if (auswahl.ApiZugang) ziel.Zugang ??= von.Zugang;
            if (auswahl.Webhooks && (Blatt(l, von), Blatt(l, ziel)) is var (alt, neu))
                l.Setze("speditionen", ziel.Id, neu with
                {
                    DiscordWebhook = string.IsNullOrEmpty(neu.DiscordWebhook) ? alt.DiscordWebhook : neu.DiscordWebhook,
                    DiscordBewerbungsWebhook = string.IsNullOrEmpty(neu.DiscordBewerbungsWebhook) ? alt.DiscordBewerbungsWebhook : neu.DiscordBewerbungsWebhook,
                }, ziel.Id);
            // Die gewählten Mitglieder bekommen die Startrolle des Ziels, alle erfahren es mit den Texten der Uebertragungsregeln.
            foreach (var m in l.Mitglieder.Where(m => m.FirmaId == von.Id && m.NutzerId != von.InhaberId).ToArray())
            {
                var mit = auswahl.Mitglieder.Contains(m.NutzerId);
                if (mit) (m.FirmaId, m.RolleId) = (anfrage.NachId, start.Id);
                Zeilen.Post(l, melder, m.NutzerId, "Spedition", Uebertragungsregeln.Mitgliedertitel(von.Name, anfrage.NachName),
                    mit ? Uebertragungsregeln.MitgliedMit(von.Name, anfrage.NachName) : Uebertragungsregeln.MitgliedOhne(von.Name, anfrage.NachName));
                if (mit) melder.AnNutzer(m.NutzerId, "RechteGeaendert");
            }
            // Was mit der Quelle abgebrochen oder gelöscht wird, steht in der Nachricht an beide Inhaber (Bereinigungsnotizen);
            // wer eine laufende Fahrt hatte, erfährt ihren Abbruch.
            var weg = Hindernislisten(l, von);
            var notizen = Uebertragungsregeln.Bereinigungsnotizen(new Uebertragungsbereinigung(weg["laufende-fahrten"].Length,
                weg["nicht-abgerechnete-fahrten"].Length, weg["werkstattauftraege"].Length, weg["fahrzeuge-in-werkstatt"].Length,
                weg["fahrauftraege"].Length, weg["teilebestellungen"].Length, weg["leerfahrten"].Length, weg["buslinien"].Length));
            foreach (var j in l.Liste<MibeNix.Contracts.Jobs.JobRow>(Auftraege.Fahrten, von.Id).Where(j => j.Status == MibeNix.Contracts.Jobs.JobStatus.Laeuft))
                Zeilen.Post(l, melder, j.UserId, "Spedition", Uebertragungsregeln.Fahrtabbruchtitel,
                    Uebertragungsregeln.Fahrtabbruchtext(j.CargoName ?? "", $"{j.SourceCity} – {j.DestinationCity}".Trim(' ', '–')));
            foreach (var inhaber in new[] { von.InhaberId, ich.Nutzer.Id })
                Zeilen.Post(l, melder, inhaber, "Spedition", Uebertragungsregeln.Fertigtitel(von.Name, anfrage.NachName),
                    Uebertragungsregeln.Fertigtext(von.Name, anfrage.NachName, notizen));
            l.Sammlung("uebertragungen").Remove(o);
            // Danach ist die Quelle aufgelöst, wie beim Auflösen durch den Inhaber.
            Aufloesen(l, melder, von, 0, Uebertragungsregeln.MitgliedOhne(von.Name, anfrage.NachName));
            melder.FahrerGeaendert(anfrage.VonId);
            melder.FahrerGeaendert(anfrage.NachId);
            return anfrage;
        });

        app.MapPost("api/spedition/uebertragung/{id:int}/ablehnen", (int id, Ich ich, Melder melder) =>
        {
            var o = Uebertragung(ich, id, eingehend: true);
            ich.Lager.Sammlung("uebertragungen").Remove(o);
            var anfrage = Als(o);
            Zeilen.Post(ich.Lager, melder, ich.Lager.FirmaMit(anfrage.VonId).InhaberId, "Spedition", Uebertragungsregeln.Anfragetitel(anfrage.VonName),
                Uebertragungsregeln.Abgelehnttext(anfrage.NachName, ich.Nutzer.Name));
            return Results.NoContent();
        });

        app.MapPost("api/spedition/uebertragung/{id:int}/zurueckziehen", (int id, Ich ich, Melder melder) =>
        {
            var o = Uebertragung(ich, id, eingehend: false);
            ich.Lager.Sammlung("uebertragungen").Remove(o);
            var anfrage = Als(o);
            if (ich.Lager.Firmen.FirstOrDefault(f => f.Id == anfrage.NachId) is { } ziel)
                Zeilen.Post(ich.Lager, melder, ziel.InhaberId, "Spedition", Uebertragungsregeln.Anfragetitel(anfrage.VonName),
                    Uebertragungsregeln.Zurueckgezogentext(anfrage.VonName));
            return Results.NoContent();
        });

        // — Werte und Aussehen —

        app.MapGet("api/spedition/xp", (Ich ich) => Xp(ich));

        app.MapPost("api/spedition/aussehen", (Aussehenwunsch w, Ich ich) =>
        {
            var firma = ich.MeineFirma;
            var stand = Xp(ich);
            if (!stand.DarfAendern) throw Fehler.Verboten();
            if (Xpregeln.Aussehenfehler(w, stand.HoechstesLevel, stand.Freischaltungen ?? []) is { } fehler) throw Fehler.Ungueltig("aussehen", fehler);
            ich.Lager.Sammlung("aussehen").RemoveAll(o => (int?)o["id"] == firma.Id);
            var o = JsonSerializer.SerializeToNode(Xpregeln.Bereinigt(w), Lager.Json)!.AsObject();
            o["id"] = firma.Id;
            o[Lager.Firmenfeld] = firma.Id;
            ich.Lager.Sammlung("aussehen").Add(o);
            return Xp(ich);
        });

        // — Anträge: Namen und Logo —

        app.MapGet("api/antraege/eigene", (Ich ich) => Antraege(ich, a => a.Art != Antragsart.Speditionslogo));

        app.MapPost("api/antraege/benutzername", (Antragswunsch w, Ich ich, Melder melder) =>
            Beantrage(ich, melder, Antragsart.Benutzer, ich.Nutzer.Name, w.Name, null));

        app.MapPost("api/antraege/spedition", (Antragswunsch w, Ich ich, Melder melder) =>
            Beantrage(ich, melder, Antragsart.Speditionsname, ich.MeineFirma.Name, w.Name, ich.FirmaId));

        app.MapGet("api/antraege/logo", (Ich ich) => Logo(ich));

        app.MapPost("api/antraege/logo", async (HttpRequest anfrage, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            var form = await anfrage.ReadFormAsync();
            var datei = form.Files.GetFile("datei") ?? throw Fehler.Ungueltig("datei_fehlt");
            // Abgewiesen mit den Wörtern, die die Seite kennt: zu groß, oder kein PNG/JPEG in tauglichen Maßen (Logoregeln).
            if (datei.Length > Logoregeln.HoechstensBytes) throw Fehler.Ungueltig("bild_zu_gross", "Das Bild ist zu groß.");
            using var puffer = new MemoryStream();
            await datei.CopyToAsync(puffer);
            var endung = Logoregeln.Endung(puffer.ToArray()) ?? throw Fehler.Ungueltig("bild_falscher_typ", "Nur PNG oder JPEG.");
            var name = Lager.Zufall(16) + endung;
            ich.Lager.Sammlung("logos").Add(new JsonObject { ["id"] = ich.Lager.NeueId(), ["datei"] = name, ["_inhalt"] = Convert.ToBase64String(puffer.ToArray()) });
            ich.Lager.Sammlung("antraege").RemoveAll(o => (int?)o["art"] == (int)Antragsart.Speditionslogo && (int?)o["companyId"] == firma.Id
                                                         && (int?)o["zustand"] == (int)Antragszustand.Offen);
            Beantrage(ich, melder, Antragsart.Speditionslogo, firma.LogoUrl ?? "", Logoregeln.Adresse(name), firma.Id);
            return Logo(ich);
        });

        app.MapPost("api/spedition/logo/entfernen", (Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            var alt = firma.LogoUrl ?? "";
            firma.LogoUrl = null;
            melder.AnAlle("LogoGeaendert", firma.Id, "", alt);
            return Logo(ich);
        });

        app.MapGet("api/logo/{datei}", (string datei, Lager l) =>
            l.Sammlung("logos").FirstOrDefault(o => (string?)o["datei"] == datei) is { } o
                ? Results.Bytes(Convert.FromBase64String((string)o["_inhalt"]!), datei.EndsWith(".png") ? "image/png" : "image/jpeg")
                : Results.NotFound());

        // — Briefverkehr einer Bewerbung —

        app.MapGet("api/applications/{id:int}/nachrichten", (int id, Ich ich) => Briefe(ich, Bewerbung(ich, id)));

        app.MapPost("api/applications/{id:int}/nachrichten", (int id, Bewerbungsnachrichtwunsch w, Ich ich, Melder melder) =>
        {
            var bewerbung = Bewerbung(ich, id);
            if (w.Text.Trim().Length == 0) throw Fehler.Ungueltig("leer");
            var vonSpedition = bewerbung.NutzerId != ich.Nutzer.Id;
            ich.Lager.Neu("bewerbungsnachrichten", new Bewerbungsnachricht(0, id, ich.Nutzer.Id, ich.Nutzer.Name,
                ich.Nutzer.AvatarUrl, vonSpedition, w.Text.Trim(), DateTime.UtcNow), null);
            melder.AnNutzer(bewerbung.NutzerId, "BewerbungsgespraechGeaendert", id);
            melder.AnFirma(bewerbung.FirmaId, "BewerbungsgespraechGeaendert", id);
            return Briefe(ich, bewerbung);
        });
    }

    /// <summary>Der Steckbrief der Firma; beim ersten Lesen aus der Firma angelegt.</summary>
    public static SpeditionRow Blatt(Lager l, Firma firma)
    {
        var zeile = l.Eintrag<SpeditionRow>("speditionen", firma.Id, firma.Id) ?? l.Neu("speditionen", new SpeditionRow(firma.Id,
            firma.Name, firma.Tag, firma.Beschreibung, "", "DE00MNXS" + firma.Id.ToString("D10"), 0,
            l.Mitglieder.Where(m => m.FirmaId == firma.Id).Select(m => m.DabeiSeit).DefaultIfEmpty(DateTime.UtcNow).Min(),
            "", "", 0, 1, 90, 65, 5, 0, 0, 0, firma.NimmtBewerbungen), firma.Id);
        return zeile with
        {
            Name = firma.Name, Tag = firma.Tag, Beschreibung = firma.Beschreibung, LogoUrl = firma.LogoUrl ?? "",
            NimmtBewerbungen = firma.NimmtBewerbungen, Mitglieder = l.Mitglieder.Count(m => m.FirmaId == firma.Id),
        };
    }

    /// <summary>
    /// Was an der Firma eine Übertragung sperrt (Uebertragungsregeln.Sperren): die Sperre des Teams, offene Rollenwechsel, Anträge
    /// der Firma und Inhaberwechsel, angenommene oder fahrende geteilte Touren und Übertragungen, an denen sie schon hängt.
    /// </summary>
    private static Uebertragungslage Sperrlage(Lager l, Firma firma) => new()
    {
        Gesperrt = (bool?)l.Zeile("speditionsakten", Lager.Firmenfeld, firma.Id)?["gesperrt"] ?? false,
        OffeneRollenwechsel = l.Rollenwechsel.Count(w => w.FirmaId == firma.Id),
        OffeneNamensantraege = l.Liste<Namensantrag>("antraege", null).Count(a => a.CompanyId == firma.Id && a.Zustand == Antragszustand.Offen),
        OffeneGeteilteTouren = l.Liste<GeteilteTour>("geteilt", null).Count(t => (t.VonCompanyId == firma.Id || t.AnCompanyId == firma.Id)
                                                                              && t.Stand is Teilstand.Angenommen or Teilstand.Unterwegs),
        OffeneInhaberwechsel = l.Liste<Inhaberwechsel>("inhaberwechsel", firma.Id).Count(),
        AndereAnfragen = Offene(l).Count(o => (int?)o["vonId"] == firma.Id || (int?)o["nachId"] == firma.Id),
    };

    /// <summary>Löst die Firma auf: ihre Mitglieder (außer dem, der es tut) erfahren es mit dem Grund, alles von ihr ist weg.</summary>
    private static void Aufloesen(Lager l, Melder melder, Firma firma, int ohne, string grund)
    {
        foreach (var m in l.Mitglieder.Where(m => m.FirmaId == firma.Id && m.NutzerId != ohne))
            melder.AnNutzer(m.NutzerId, "Entlassen", grund);
        l.Mitglieder.RemoveAll(m => m.FirmaId == firma.Id);
        l.Rollen.RemoveAll(r => r.FirmaId == firma.Id);
        l.Bewerbungen.RemoveAll(b => b.FirmaId == firma.Id);
        l.Firmen.Remove(firma);
        foreach (var liste in l.Sammlungen.Values) liste.RemoveAll(o => (int?)o[Lager.Firmenfeld] == firma.Id);
        Partner.Aufgeloest(l, melder, firma.Id);
    }

    /// <summary>Was bei der Übertragung abgebrochen oder gelöscht wird (Uebertragungsregeln.Hindernisse), je Art mit seinen Zeilen.</summary>
    private static Dictionary<string, string[]> Hindernislisten(Lager l, Firma firma)
    {
        var zweige = l.Liste<MibeNix.Contracts.Niederlassungen.Niederlassungszeile>("niederlassungen", firma.Id);
        var fahrten = l.Liste<MibeNix.Contracts.Jobs.JobRow>(Auftraege.Fahrten, firma.Id);
        return new Dictionary<string, string[]>
        {
            ["laufende-fahrten"] = fahrten.Where(j => j.Status == MibeNix.Contracts.Jobs.JobStatus.Laeuft).Select(Fahrtzeile).ToArray(),
            ["nicht-abgerechnete-fahrten"] = fahrten.Where(j => j.Abrechenbar).Select(Fahrtzeile).ToArray(),
            ["fahrzeuge-in-werkstatt"] = zweige.SelectMany(n => n.AlleFahrzeuge).Where(f => f.InWerkstattSeit is not null)
                .Select(f => $"{f.Marke} {f.Modell} {f.Kennzeichen}".Trim()).ToArray(),
            ["werkstattauftraege"] = l.Liste<Werkstattauftrag>("werkstattauftraege", firma.Id)
                .Where(a => a.Zustand != Werkstattzustand.Fertig).Select(a => $"{a.Fahrzeug}, {a.Niederlassung}").ToArray(),
            ["fahrauftraege"] = Dispo.Liste(l, firma.Id).Where(a => a.Zustand is Fahrauftragszustand.Offen
                or Fahrauftragszustand.Uebernommen).Select(a => $"{a.Fracht}, {a.VonStadt} – {a.NachStadt}").ToArray(),
            ["teilebestellungen"] = l.Liste<Teilebestellung>("teilebestellungen", firma.Id).Where(b => b.Offen)
                .Select(b => $"{b.Mengentext}, {b.Niederlassung}").ToArray(),
            ["leerfahrten"] = l.Liste<Dispoleerfahrt>("leerfahrten", firma.Id)
                .Select(e => $"{e.VonStadt} – {e.NachStadt} ({e.Fahrer})").ToArray(),
            ["buslinien"] = l.Liste<Buslinienplan>("buslinien", firma.Id).Where(b => b.Status is
                Buslinienstatus.Offen or Buslinienstatus.Unterwegs)
                .Select(b => $"{b.VonStadt} – {b.NachStadt} ({b.Fahrer})").ToArray(),
        };
    }

    private static Inhaberwechsel? Wechsel(Ich ich) => ich.Lager.Liste<Inhaberwechsel>("inhaberwechsel", ich.MeineFirma.Id).FirstOrDefault();

    private static IEnumerable<JsonObject> Uebertragungen(Ich ich)
    {
        var firma = ich.MeineFirma.Id;
        return Offene(ich.Lager).Where(o => (int?)o["vonId"] == firma || (int?)o["nachId"] == firma);
    }

    /// <summary>Die Übertragungen, die noch gelten: eine verfällt nach Uebertragungsregeln.Gueltigkeitstage ohne Antwort.</summary>
    private static List<JsonObject> Offene(Lager l)
    {
        l.Sammlung("uebertragungen").RemoveAll(o => Uebertragungsregeln.Abgelaufen((DateTime)o["verfaellt"]!, DateTime.UtcNow));
        return l.Sammlung("uebertragungen");
    }

    private static JsonObject Uebertragung(Ich ich, int id, bool eingehend) =>
        Uebertragungen(ich).FirstOrDefault(o => (int?)o["id"] == id
                                                && (int?)o[eingehend ? "nachId" : "vonId"] == ich.FirmaId) ?? throw Fehler.NichtDa();

    private static string Fahrtzeile(MibeNix.Contracts.Jobs.JobRow j) => $"{j.CargoName}, {j.SourceCity} – {j.DestinationCity} ({j.DriverName})";

    private static Uebertragungsanfrage Als(JsonObject o) => o.Deserialize<Uebertragungsanfrage>(Lager.Json)!;

    /// <summary>
    /// Die Steuer, die bei der Übertragung fällig wird: je Steuermonat ohne Bescheid (der offene Vormonat und der laufende),
    /// der kein Probemonat ist, nach den Buchungen der Kasse in dem Monat (Steuerregeln.Zaehle, Rechne).
    /// </summary>
    private static IEnumerable<Uebertragungsschuld> Steuer(Lager l, Firma firma, bool ats, DateTime jetzt)
    {
        var spiel = Steuerregeln.Spiel(ats);
        var gegruendet = Blatt(l, firma).Gegruendet;
        var erklaert = l.Liste<Steuerbescheidzeile>("steuerbescheide", firma.Id).Where(b => b.Ats == ats).Select(b => b.Monat).ToArray();
        foreach (var monat in new[] { Steuerregeln.OffenerMonat(jetzt), Steuerregeln.Monatsanfang(jetzt) })
        {
            if (monat is not { } m || m < Steuerregeln.Stichtag || erklaert.Contains(m)
                || Steuerregeln.IstProbemonat(m, gegruendet)) continue;
            var (einnahmen, ausgaben) = Geld.Steuersummen(l, firma.Id, ats, am => Steuerregeln.Monatsanfang(am) == m);
            var steuer = Steuerregeln.Rechne(einnahmen, ausgaben, ats ? 1 : 0).SteuerCents;
            if (steuer > 0) yield return new Uebertragungsschuld("Steuer " + Steuerregeln.Monatsname(m), steuer, spiel);
        }
    }

    private static Xpstand Xp(Ich ich)
    {
        var firma = ich.MeineFirma;
        var eintraege = ich.Lager.Liste<Xpeintrag>("xp", firma.Id);
        var xp = eintraege.Sum(e => (long)e.Xp);
        var level = Xpregeln.LevelAusXp(xp);
        var auswahl = ich.Lager.Eintrag<Aussehenwunsch>("aussehen", firma.Id, firma.Id) ?? new Aussehenwunsch();
        var rechte = ich.SessionUser.Permissions;
        var frei = ich.Lager.Liste<Xpfreischaltung>("xpfreischaltungen", firma.Id);
        // Ändern dürfen der Inhaber und wer das Recht „Einstellungen bearbeiten“ hat, wie die Seite sagt.
        return new Xpstand(true, firma.Art == Firmenart.Busunternehmen,
            firma.InhaberId == ich.Nutzer.Id || Rechtekatalog.Erlaubt(rechte, Recht.EinstellungenBearbeiten),
            xp, level, level, Xpregeln.Schwelle(level), Xpregeln.Schwelle(level + 1), Xpregeln.XpBisNaechstesLevel(xp), auswahl,
            eintraege.OrderByDescending(e => e.Zeitpunkt).Take(20).ToArray(), frei, Xpregeln.Freigeschaltetes(level, frei),
            Xpregeln.Katalog.ToArray());
    }

    private static IResult Beantrage(Ich ich, Melder melder, Antragsart art, string alt, string neu, int? firma)
    {
        var name = neu.Trim();
        if (name.Length == 0) throw Fehler.Ungueltig("invalid_name");
        // Ein Name taugt nach Antragsregeln, ist nicht der bisherige, trägt kein Wort des Namensfilters (Betriebsregeln) und ist,
        // als Speditionsname, keiner anderen Spedition ihrer; ein Logo kommt hier mit seiner Adresse.
        if (art != Antragsart.Speditionslogo)
        {
            if (!(art == Antragsart.Benutzer ? Antragsregeln.BenutzernameTaugt(name) : Antragsregeln.SpeditionsnameTaugt(name)))
                throw Fehler.Ungueltig("name_taugt_nicht");
            if (Antragsregeln.Bereinigt(name) == Antragsregeln.Bereinigt(alt)) throw Fehler.Ungueltig("gleicher_name");
            if (Betriebsregeln.ErstesVerbotenesWort(name, ich.Lager.Alle<Filterwort>("filterwoerter").Select(w => w.Wort)) is not null)
                throw Fehler.Ungueltig("wort_verboten");
            if (art == Antragsart.Speditionsname && ich.Lager.Firmen.Any(f => f.Id != firma && string.Equals(Antragsregeln.Bereinigt(f.Name),
                    Antragsregeln.Bereinigt(name), StringComparison.OrdinalIgnoreCase)))
                throw Fehler.Ungueltig("name_vergeben");
        }
        if (Antraege(ich, a => a.Art == art).Offener is not null) throw Fehler.Ungueltig("antrag_laeuft", "Es läuft schon ein Antrag.");
        ich.Lager.Neu("antraege", new Namensantrag
        {
            Antragsteller = ich.Nutzer.Name, UserId = ich.Nutzer.Id, CompanyId = firma,
            Firma = firma is null ? ich.Firma?.Name : ich.Lager.FirmaMit(firma.Value).Name, Art = art, AlterName = alt, NeuerName = name,
            Zustand = Antragszustand.Offen, Eingereicht = DateTime.UtcNow,
        }, null);
        melder.AnAlle("EingangGeaendert");
        return Results.NoContent();
    }

    private static Antragsstand Antraege(Ich ich, Func<Namensantrag, bool> welche)
    {
        var eigene = ich.Lager.Liste<Namensantrag>("antraege", null).Where(welche)
            .Where(a => a.UserId == ich.Nutzer.Id || (a.CompanyId is { } f && f == ich.FirmaId)).OrderBy(a => a.Eingereicht).ToList();
        return new Antragsstand
        {
            Offener = eigene.LastOrDefault(a => a.Zustand == Antragszustand.Offen),
            Letzter = eigene.LastOrDefault(a => a.Zustand != Antragszustand.Offen),
        };
    }

    private static Logostand Logo(Ich ich) => new(ich.MeineFirma.LogoUrl,
        Antraege(ich, a => a.Art == Antragsart.Speditionslogo).Offener?.NeuerName);

    private static Bewerbung Bewerbung(Ich ich, int id) =>
        ich.Lager.Bewerbungen.FirstOrDefault(b => b.Id == id && (b.NutzerId == ich.Nutzer.Id || b.FirmaId == ich.FirmaId))
        ?? throw Fehler.NichtDa();

    private static Bewerbungsnachricht[] Briefe(Ich ich, Bewerbung bewerbung) =>
        ich.Lager.Liste<Bewerbungsnachricht>("bewerbungsnachrichten", null).Where(n => n.BewerbungId == bewerbung.Id)
            .OrderBy(n => n.Geschrieben).ToArray();
}
