// Stand-in for the program's web service: branches and their fleet (api/niederlassungen/*, api/wartung/*,
// api/werkstatt/*, api/lager/*).
using System.Text.Json;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Sammlungen: "niederlassungen" (Niederlassungszeile, die Fahrzeuge darin), "kaufstaedte" (Kaufstadt, ihre Firmen
/// unter "firmen" als Kauffirma[]), "fahrzeugmarkt" (Kauffahrzeug), "werkstattauftraege", "teilebestellungen".
/// </summary>
public static class Niederlassungen
{
    private const string Zweige = "niederlassungen";

    public static void Melde(WebApplication app)
    {
        app.MapGet("api/niederlassungen", (int spiel, Ich ich) =>
        {
            Werkstattstand(ich);
            Lagerstand(ich);
            return new Niederlassungsblatt(
                Meine(ich).Where(n => n.Spiel == spiel).ToArray(),
                ich.Lager.Liste<Kaufstadt>("kaufstaedte", null).Where(s => s.Spiel == spiel).ToArray(),
                Guthaben(ich.Lager, ich.MeineFirma.Id, spiel));
        });

        app.MapGet("api/niederlassungen/firmen", (int spiel, string stadt, Ich ich) =>
            ich.Lager.Sammlung("kaufstaedte").FirstOrDefault(o => (int?)o["spiel"] == spiel
                                                                  && string.Equals((string?)o["stadt"], stadt, StringComparison.OrdinalIgnoreCase))
                ?["firmen"]?.Deserialize<Kauffirma[]>(Lager.Json) ?? []);

        app.MapGet("api/niederlassungen/markt", (int spiel, Ich ich) =>
        {
            var markt = ich.Lager.Liste<Kauffahrzeug>("fahrzeugmarkt", null).Where(f => f.Spiel == spiel).ToArray();
            return new Fahrzeugmarkt(markt.Where(f => !f.IstAnhaenger).ToArray(), markt.Where(f => f.IstAnhaenger).ToArray(),
                Guthaben(ich.Lager, ich.MeineFirma.Id, spiel));
        });

        app.MapGet("api/niederlassungen/fahrer", (Ich ich) =>
            Personal.Mitglieder(ich).Select(m => new Fahrerwahl(m.UserId, m.Name)).ToArray());

        app.MapPost("api/niederlassungen", (Niederlassungkauf kauf, Ich ich, Melder melder) =>
        {
            var stadt = ich.Lager.Eintrag<Kaufstadt>("kaufstaedte", kauf.StadtId, null) ?? throw Fehler.NichtDa();
            var firma = kauf.Firma is null ? "" : Firmenname(ich, stadt.Spiel, stadt.Stadt, kauf.Firma);
            if (Niederlassungsregeln.SchonDa(Meine(ich), stadt, firma)) throw Fehler.Ungueltig("schon_da", Niederlassungsregeln.Belegthinweis);
            // Die erste Niederlassung der Firma in einem Spiel ist geschenkt, wie der Kaufzauber sagt (ErsteIstGeschenkt).
            if (Meine(ich).Any(n => n.Spiel == stadt.Spiel)) Zahle(ich, melder, stadt.Spiel, stadt.PreisCents, "Niederlassung " + stadt.Stadt);
            // Sie kommt mit den Plätzen und Stufen, die eine Niederlassung ohne Ausbau schon hat (Ausbauregeln).
            ich.Lager.Neu(Zweige, new Niederlassungszeile(0, stadt.Stadt, stadt.Land, stadt.Spiel, firma, Ausbauregeln.Grundplaetze,
                Ausbauregeln.Grundplaetze, Ausbauregeln.GrundplaetzeWerkstatt, 0, 0, DateTime.UtcNow, [], [], Ausbauregeln.Grundstufen, []), ich.MeineFirma.Id);
            melder.AnFirma(ich.FirmaId, "DispoGeaendert");
            return Meine(ich);
        });

        app.MapPost("api/niederlassungen/firma", (Firmennachtrag nachtrag, Ich ich) => Aendere(ich, nachtrag.Id, n => n with
        {
            Firma = Firmenname(ich, n.Spiel, n.Stadt, nachtrag.Firma),
        }));

        app.MapDelete("api/niederlassungen/{id:int}", (int id, Ich ich, Melder melder) =>
        {
            // Zurück kommen 60 % vom Kaufpreis der Stadt, wie die Frage des Clients es ansagt.
            var zweig = Zweig(ich, id);
            var stadt = ich.Lager.Liste<Kaufstadt>("kaufstaedte", null)
                .FirstOrDefault(s => s.Spiel == zweig.Spiel && string.Equals(s.Stadt, zweig.Stadt, StringComparison.OrdinalIgnoreCase));
            var zurueck = stadt is null ? 0 : Niederlassungsregeln.RueckgabeCents(stadt.PreisCents);
            if (zurueck > 0) Zahle(ich, melder, zweig.Spiel, -zurueck, "Niederlassung aufgelöst " + zweig.Stadt);
            ich.Lager.Entferne(Zweige, id, ich.MeineFirma.Id);
            melder.AnFirma(ich.FirmaId, "DispoGeaendert");
            return Meine(ich);
        });

        app.MapPost("api/niederlassungen/ausbauen", (Ausbauwunsch w, Ich ich, Melder melder) => Aendere(ich, w.NiederlassungId, n =>
        {
            // Der Preis nach dem Stand vor dem Ausbau, wie der Client ihn zeigt und abzieht.
            var vorhanden = w.Art switch
            {
                Ausbauart.Lkwplatz => n.Lkwplaetze,
                Ausbauart.Anhaengerplatz => n.Anhaengerplaetze,
                Ausbauart.Werkstattplatz => n.Werkstattplaetze,
                Ausbauart.Tankstelle => n.HatTankstelle ? 1 : 0,
                _ => n.Lagerstufen,
            };
            Zahle(ich, melder, n.Spiel, Ausbauregeln.PreisCents(w.Art, vorhanden), Ausbauregeln.Name(w.Art) + " " + n.Stadt);
            return w.Art switch
            {
                Ausbauart.Lagerplatz => n with { Lagerstufen = n.Lagerstufen + 1 },
                Ausbauart.Lkwplatz => n with { Lkwplaetze = n.Lkwplaetze + 1 },
                Ausbauart.Anhaengerplatz => n with { Anhaengerplaetze = n.Anhaengerplaetze + 1 },
                Ausbauart.Werkstattplatz => n with { Werkstattplaetze = n.Werkstattplaetze + 1 },
                _ => n with { TankGroesseLiter = Tankstellenregeln.TankGroesseLiter },
            };
        }));

        app.MapPost("api/niederlassungen/diesel", (Dieselbestellung b, Ich ich, Melder melder) => Aendere(ich, b.NiederlassungId, n =>
        {
            var liter = Tankstellenregeln.Bestellbar(n.TankGroesseLiter, n.TankLiter, b.Liter);
            // Der Preis des Tages, wie der Client ihn zeigt und abzieht.
            Zahle(ich, melder, n.Spiel, (long)(Tankstellenregeln.Bestellpreis(liter, n.Spiel == 1, DateOnly.FromDateTime(DateTime.UtcNow)) * 100), "Diesel " + n.Stadt);
            return n with { TankLiter = n.TankLiter + liter };
        }));

        app.MapGet("api/niederlassungen/karte", (Ich ich) =>
        {
            var l = ich.Lager;
            var firma = ich.MeineFirma;
            var freie = Partner.Partnerschaften(l, firma.Id).Where(p => p.KartePartnerFrei).Select(p => p.SpeditionId).Append(firma.Id);
            return freie.SelectMany(f => l.Liste<Niederlassungszeile>(Zweige, f).Select(n => new Kartenniederlassung(n.Id, n.Spiel,
                n.Stadt, n.Firma, l.FirmaMit(f).Name, l.FirmaMit(f).Tag, f == firma.Id))).ToArray();
        });

        // — Fahrzeuge —

        app.MapGet("api/niederlassungen/schilder", (Ich ich) => Meine(ich).SelectMany(n => n.AlleFahrzeuge)
            .Where(f => !string.IsNullOrEmpty(f.Kennzeichen))
            .Select(f => new Fuhrparkschild(f.Spiel, f.Marke, f.Modell, f.Kennzeichen!, f.Land ?? "")).ToArray());

        app.MapPost("api/niederlassungen/fahrzeug", (Fahrzeugkauf kauf, Ich ich, Melder melder) =>
        {
            var modell = ich.Lager.Eintrag<Kauffahrzeug>("fahrzeugmarkt", kauf.DefinitionId, null) ?? throw Fehler.NichtDa();
            var zweig = Zweig(ich, kauf.NiederlassungId);
            // Gemietet wird die erste Wochenmiete fällig, gekauft der Preis.
            Zahle(ich, melder, zweig.Spiel, kauf.AlsMiete ? (long)(Mietregeln.Wochenmiete(modell.Preis) * 100) : modell.PreisCents,
                (kauf.AlsMiete ? "Miete " : "") + $"{modell.Marke} {modell.Modell}");
            // Ein Mietfahrzeug hat schon 300.000 bis 700.000 km auf der Uhr (Mietregeln).
            var fahrzeug = new Fahrzeugzeile(ich.Lager.NeueId(), modell.Marke, modell.Modell, kauf.Eigenname ?? "",
                kauf.FuerMich ? ich.Nutzer.Name : "", kauf.AlsMiete ? Mietregeln.Kilometerstand(Random.Shared) : 0, DateTime.UtcNow, kauf.Anhaenger, kauf.Kennzeichen, zweig.Spiel, zweig.Land,
                modell.PreisCents, IstMiete: kauf.AlsMiete, NiederlassungId: zweig.Id, FahrerId: kauf.FuerMich ? ich.Nutzer.Id : null);
            if (kauf.AlsMiete) ich.Lager.Sammlung(Geld.Buchungen).Last()[Mietfeld] = fahrzeug.Id;
            return Fahrzeugwechsel(ich, melder, kauf.Anhaenger, () => Setze(ich, Mit(zweig, fahrzeug, hinzu: true)));
        });

        app.MapPost("api/niederlassungen/fahrzeug/aufnehmen", (Fahrzeugaufnahme a, Ich ich) =>
            ich.Lager.Liste<Kauffahrzeug>("fahrzeugmarkt", null).FirstOrDefault(f => f.Spiel == a.Spiel && !f.IstAnhaenger
                && string.Equals(f.Marke, a.Marke, StringComparison.OrdinalIgnoreCase) && string.Equals(f.Modell, a.Modell, StringComparison.OrdinalIgnoreCase))
            ?? ich.Lager.Neu("fahrzeugmarkt", new Kauffahrzeug(0, a.Spiel, a.Marke, a.Modell, "", 0, false, IstMod: true), null));

        app.MapPost("api/niederlassungen/fahrzeug/verschieben", (Fahrzeugumzug u, Ich ich, Melder melder) =>
            Fahrzeugwechsel(ich, melder, u.Anhaenger, () =>
            {
                var (zweig, fahrzeug) = Fahrzeug(ich, u.FahrzeugId, u.Anhaenger);
                Setze(ich, Mit(zweig, fahrzeug, hinzu: false));
                return Setze(ich, Mit(Zweig(ich, u.NiederlassungId), fahrzeug with { NiederlassungId = u.NiederlassungId }, hinzu: true));
            }));

        app.MapPost("api/niederlassungen/fahrzeug/verkaufen", (Fahrzeugverkauf v, Ich ich, Melder melder) =>
            Fahrzeugwechsel(ich, melder, v.Anhaenger, () =>
            {
                var (zweig, fahrzeug) = Fahrzeug(ich, v.FahrzeugId, v.Anhaenger);
                // Verkauft kommt der Erlös in die Kasse, wie der Client ihn gutschreibt; eine Miete geht ohne Geld zurück.
                if (!fahrzeug.IstMiete && fahrzeug.Verkaufserloes > 0)
                    Zahle(ich, melder, zweig.Spiel, -Geld.Cents(fahrzeug.Verkaufserloes), $"Verkauf {fahrzeug.Marke} {fahrzeug.Modell}");
                return Setze(ich, Mit(zweig, fahrzeug, hinzu: false));
            }));

        app.MapPost("api/niederlassungen/fahrzeug/abloesen", (Mietabloese a, Ich ich, Melder melder) =>
        {
            // Die Ablöse kostet den Preis, den der Client nennt und abzieht; sie ist fortan der Kaufpreis, der LKW bleibt, wie er ist.
            var (zweig, fahrzeug) = Fahrzeug(ich, a.FahrzeugId, null);
            Zahle(ich, melder, zweig.Spiel, Geld.Cents(fahrzeug.Abloesepreis), $"Ablöse {fahrzeug.Marke} {fahrzeug.Modell}");
            return AendereFahrzeug(ich, a.FahrzeugId, null, f => f with { IstMiete = false, KaufpreisCents = Geld.Cents(f.Abloesepreis) });
        });

        app.MapPost("api/niederlassungen/fahrzeug/zuweisen", (Fahrzeugzuweisung z, Ich ich, Melder melder) =>
            Fahrzeugwechsel(ich, melder, z.Anhaenger, () => AendereFahrzeug(ich, z.FahrzeugId, z.Anhaenger, f => f with
            {
                FahrerId = z.FahrerId, Fahrer = z.FahrerId is { } id ? ich.Lager.NutzerMit(id).Name : "",
                Kennzeichen = z.Kennzeichen ?? f.Kennzeichen, Eigenname = z.Eigenname ?? f.Eigenname,
            })));

        // Der Anhänger steht auf der Karte bei der Firma, bei der er abgestellt ist, sonst in der Mitte der Stadt (Karte.Lage).
        app.MapGet("api/niederlassungen/abgestellt", (int spiel, Ich ich) => Meine(ich).Where(n => n.Spiel == spiel)
            .SelectMany(n => n.Anhaengerliste ?? []).Where(f => f.Abstellstadt is not null)
            .Select(f => (Anhaenger: f, Lage: Karte.Lage(ich.Lager, spiel, f.Abstellstadt, f.Abstellfirma) ?? (0, 0)))
            .Select(a => new Kartenanhaenger(a.Anhaenger.Id, a.Anhaenger.Kennzeichen ?? "", a.Anhaenger.Eigenname, a.Lage.X, a.Lage.Z,
                a.Anhaenger.Abstellstadt, a.Anhaenger.Abstellfirma, a.Anhaenger.AbgestelltAm ?? a.Anhaenger.Gekauft)).ToArray());

        app.MapPost("api/niederlassungen/fahrzeug/werkstatt", (Werkstattwunsch w, Ich ich) =>
            AendereFahrzeug(ich, w.FahrzeugId, w.IstAnhaenger, f => f with { InWerkstattSeit = w.Hinein ? DateTime.UtcNow : null }));

        // — Wartung —

        app.MapPost("api/wartung/reparieren", (Reparaturwunsch w, Ich ich) =>
        {
            var fahrzeug = Meine(ich).SelectMany(n => n.AlleFahrzeuge)
                .FirstOrDefault(f => f.Schadensliste?.Any(s => s.Id == w.SchadenId) == true) ?? throw Fehler.NichtDa();
            return AendereFahrzeug(ich, fahrzeug.Id, fahrzeug.IstAnhaenger, f => f with
            {
                Schadensliste = f.Schadensliste!.Select(s => s.Id == w.SchadenId ? s with { Behoben = DateTime.UtcNow } : s).ToArray(),
            });
        });

        app.MapPost("api/wartung/alle-reparieren", (Sammelreparaturwunsch w, Ich ich) =>
            AendereFahrzeug(ich, w.FahrzeugId, w.IstAnhaenger, f => f with
            {
                Schadensliste = (f.Schadensliste ?? []).Select(s => s with { Behoben = s.Behoben ?? DateTime.UtcNow }).ToArray(),
            }));

        app.MapPost("api/wartung/pruefen", (Pruefwunsch w, Ich ich) => AendereFahrzeug(ich, w.FahrzeugId, w.IstAnhaenger,
            f => w.Art == Pruefart.Hauptuntersuchung ? f with { HuGeprueftAm = DateTime.UtcNow } : f with { SpGeprueftAm = DateTime.UtcNow }));

        // — Werkstattaufträge —

        app.MapGet("api/werkstatt/auftraege", (Ich ich) => { Werkstattstand(ich); return ich.Lager.Liste<Werkstattauftrag>("werkstattauftraege", ich.FirmaId); });

        app.MapPost("api/werkstatt/auftraege", (Werkstattauftragswunsch w, Ich ich, Melder melder) =>
        {
            var (zweig, fahrzeug) = Fahrzeug(ich, w.FahrzeugId, w.IstAnhaenger);
            // Name, Dauer und Preis je Posten nach den Vorschlägen, aus denen der Client ihn gewählt hat.
            var vorschlaege = Werkstattauftragsregeln.Vorschlaege(fahrzeug, DateTime.UtcNow);
            var posten = w.Posten.Select((p, i) => vorschlaege.FirstOrDefault(v => v.Art == p.Art && v.SchadenId == p.SchadenId) is { } v
                ? new Werkstattposten(i + 1, p.Art, v.Name, w.Extern ? Werkstattauftragsregeln.ExternDauer(v.Stunden) : v.Stunden,
                    w.Extern ? v.PreisExtern : v.PreisIntern, false, v.Teil, p.SchadenId, v.Anteil)
                : new Werkstattposten(i + 1, p.Art, Werkstattauftragsregeln.Name(p.Art), 1, 0, false, SchadenId: p.SchadenId)).ToArray();
            var kosten = posten.Sum(p => p.Kosten);
            if (kosten > 0) Zahle(ich, melder, zweig.Spiel, (long)(kosten * 100), "Werkstatt " + fahrzeug.Marke + " " + fahrzeug.Modell);
            // Die fremde Werkstatt fängt gleich an, die eigene wartet auf einen Mechaniker.
            var jetzt = DateTime.UtcNow;
            var stunden = posten.Sum(p => p.Stunden);
            var auftrag = ich.Lager.Neu("werkstattauftraege", new Werkstattauftrag(0, zweig.Id, zweig.Ort,
                w.IstAnhaenger ? Fahrzeugart.Anhaenger : Fahrzeugart.Lkw, fahrzeug.Id, fahrzeug.Marke + " " + fahrzeug.Modell,
                fahrzeug.Kennzeichen ?? "", w.Extern, w.Extern ? Werkstattzustand.InArbeit : Werkstattzustand.Offen, ich.Nutzer.Name, jetzt, "",
                w.Extern ? jetzt : null, w.Extern ? jetzt + Werkstattauftragsregeln.Echtzeit(stunden) : null, null,
                stunden, kosten, zweig.Spiel, posten), ich.MeineFirma.Id);
            return AendereFahrzeug(ich, fahrzeug.Id, w.IstAnhaenger, f => f with { InWerkstattSeit = jetzt, Werkstattauftrag = auftrag });
        });

        app.MapPost("api/werkstatt/auftraege/{id:int}/uebernehmen", (int id, Ich ich) =>
        {
            var auftrag = ich.Lager.Eintrag<Werkstattauftrag>("werkstattauftraege", id, ich.MeineFirma.Id) ?? throw Fehler.NichtDa();
            var jetzt = DateTime.UtcNow;
            SetzeAuftrag(ich, auftrag with
            {
                Zustand = Werkstattzustand.InArbeit, Mechaniker = ich.Nutzer.Name, UebernommenAm = jetzt,
                FertigAm = jetzt + Werkstattauftragsregeln.Echtzeit(auftrag.Stunden),
            });
            return ich.Lager.Liste<Werkstattauftrag>("werkstattauftraege", ich.FirmaId);
        });

        app.MapDelete("api/werkstatt/auftraege/{id:int}", (int id, Ich ich, Melder melder) =>
        {
            var auftrag = ich.Lager.Eintrag<Werkstattauftrag>("werkstattauftraege", id, ich.MeineFirma.Id) ?? throw Fehler.NichtDa();
            ich.Lager.Entferne("werkstattauftraege", id, ich.FirmaId);
            // Abgebrochen kommt der Preis zurück in die Kasse, wie der Client es ansagt („Geld und Teile sind zurück").
            if (auftrag.Kosten > 0) Zahle(ich, melder, auftrag.Spiel, -Geld.Cents(auftrag.Kosten), "Werkstattauftrag abgebrochen: " + auftrag.Fahrzeug);
            AendereFahrzeug(ich, auftrag.FahrzeugId, auftrag.Fahrzeugart == Fahrzeugart.Anhaenger,
                f => f with { InWerkstattSeit = null, Werkstattauftrag = null });
            return ich.Lager.Liste<Werkstattauftrag>("werkstattauftraege", ich.FirmaId);
        });

        // — Teilelager —

        app.MapGet("api/lager/{niederlassung:int}", (int niederlassung, Ich ich) => { Lagerstand(ich); return Zweig(ich, niederlassung).Lager; });

        app.MapGet("api/lager/bestellungen", (Ich ich) =>
        {
            Lagerstand(ich);
            return ich.Lager.Liste<Teilebestellung>("teilebestellungen", ich.FirmaId);
        });

        app.MapPost("api/lager/bestellen", (Bestellwunsch w, Ich ich, Melder melder) =>
        {
            if (w.Menge <= 0) throw Fehler.Ungueltig("menge");
            var zweig = Zweig(ich, w.NiederlassungId);
            // Der Preis nach dem Weg, wie der Client ihn ansagt und abzieht.
            var kosten = Lagerregeln.Kosten(w.Teil, w.Menge, w.Weg);
            Zahle(ich, melder, zweig.Spiel, Geld.Cents(kosten), $"Ersatzteile: {w.Menge} × {Ersatzteilkatalog.Name(w.Teil)}");
            // Selbst geholt steht der Fahrauftrag von der Abholfirma zur Niederlassung in der Dispo.
            // Zusammengestellt ist die Bestellung nach der Rüstzeit ihres Wegs.
            var jetzt = DateTime.UtcNow;
            var bestellung = ich.Lager.Neu("teilebestellungen", new Teilebestellung(0, zweig.Id, zweig.Ort, w.Teil, w.Menge, w.Weg,
                Bestellzustand.WirdZusammengestellt, kosten, jetzt, jetzt + Lagerregeln.RuestzeitFuer(w.Weg, w.Teil, w.Menge),
                w.VonStadt ?? "", w.VonFirma ?? "", zweig.Spiel == 1, InDispo: w.Weg == Bestellweg.Selbstholen), ich.FirmaId);
            if (bestellung.InDispo) Dispo.Teilefahrt(ich, melder, bestellung, zweig);
            return ich.Lager.Liste<Teilebestellung>("teilebestellungen", ich.FirmaId);
        });

        app.MapPost("api/lager/umlagern", (Umlagerwunsch w, Ich ich, Melder melder) =>
        {
            var von = Zweig(ich, w.VonNiederlassungId);
            var nach = Zweig(ich, w.NachNiederlassungId);
            var karte = von.Lager.FirstOrDefault(k => k.Teil == w.Teil);
            if (w.Menge <= 0 || karte is null || karte.Bestand < w.Menge) throw Fehler.Ungueltig("menge", "So viele Teile liegen dort nicht.");
            // Geliefert kostet die Umlagerung den Lieferaufschlag, selbst gefahren nichts.
            var kosten = Lagerregeln.Umlagerkosten(w.Teil, w.Menge, w.Weg);
            if (kosten > 0) Zahle(ich, melder, nach.Spiel, Geld.Cents(kosten), $"Umlagerung: {w.Menge} × {Ersatzteilkatalog.Name(w.Teil)}");
            Setze(ich, von with { Lager = von.Lager.Select(k => k.Teil == w.Teil ? k with { Bestand = k.Bestand - w.Menge } : k).Where(k => k.Bestand > 0).ToArray() });
            // Selbst gefahren steht der Fahrauftrag von der einen Niederlassung zur anderen in der Dispo.
            // Zusammengestellt ist die Bestellung nach der Rüstzeit ihres Wegs.
            var jetzt = DateTime.UtcNow;
            var bestellung = ich.Lager.Neu("teilebestellungen", new Teilebestellung(0, nach.Id, nach.Ort, w.Teil, w.Menge, w.Weg,
                Bestellzustand.WirdZusammengestellt, kosten, jetzt, jetzt + Lagerregeln.RuestzeitFuer(w.Weg, w.Teil, w.Menge),
                von.Stadt, von.Firma, nach.Spiel == 1, Umlagerung: true, InDispo: w.Weg == Bestellweg.Selbstholen), ich.FirmaId);
            if (bestellung.InDispo) Dispo.Teilefahrt(ich, melder, bestellung, nach);
            return ich.Lager.Liste<Teilebestellung>("teilebestellungen", ich.FirmaId);
        });

        // Abgebrochen kommt das Geld zurück in die Kasse, wie der Client es zurückrechnet.
        app.MapDelete("api/lager/bestellungen/{id:int}", (int id, Ich ich, Melder melder) =>
        {
            var bestellung = ich.Lager.Eintrag<Teilebestellung>("teilebestellungen", id, ich.FirmaId) ?? throw Fehler.NichtDa();
            ich.Lager.Entferne("teilebestellungen", id, ich.FirmaId);
            if (bestellung.InDispo) Dispo.OhneTeilefahrt(ich, melder, bestellung);
            // Eine abgebrochene Umlagerung legt die Teile zurück in die Niederlassung, aus der sie kamen.
            if (bestellung.Umlagerung && Meine(ich).FirstOrDefault(n => n.Spiel == (bestellung.Ats ? 1 : 0)
                    && n.Stadt == bestellung.VonStadt && n.Firma == bestellung.VonFirma) is { } von)
                LegeEin(ich, von, bestellung.Teil, bestellung.Menge);
            if (bestellung.Kosten > 0)
                Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, bestellung.Ats ? Waehrung.Ats : Waehrung.Ets2, Geld.Cents(bestellung.Kosten),
                    $"Bestellung abgebrochen: {bestellung.Mengentext}", ich.Nutzer.Name);
            return ich.Lager.Liste<Teilebestellung>("teilebestellungen", ich.FirmaId);
        });
    }

    /// <summary>Das Mietfahrzeug, dessen Wochenmiete eine Buchung ist.</summary>
    private const string Mietfeld = "_fahrzeug";

    /// <summary>
    /// Die Wochenmiete jedes Mietfahrzeugs (Mietregeln.Hinweis: je Woche, die erste sofort): jede seit dem Mieten angebrochene Woche,
    /// deren Miete noch nicht gebucht ist, aus der Kasse seines Spiels.
    /// </summary>
    public static void Mieten(Lager l, Melder melder)
    {
        foreach (var firma in l.Firmen.ToArray())
            foreach (var f in l.Liste<Niederlassungszeile>(Zweige, firma.Id).SelectMany(n => n.AlleFahrzeuge).Where(f => f.IstMiete).ToArray())
                for (var woche = l.Sammlung(Geld.Buchungen).Count(o => (int?)o[Mietfeld] == f.Id); woche <= (DateTime.UtcNow - f.Gekauft).Days / 7; woche++)
                {
                    Geld.BucheFirma(l, melder, firma.Id, f.Spiel == 1 ? Waehrung.Ats : Waehrung.Ets2,
                        -(long)(Mietregeln.Wochenmiete(f.KaufpreisCents / 100m) * 100), $"Miete {f.Marke} {f.Modell}", "Vermietung");
                    l.Sammlung(Geld.Buchungen).Last()[Mietfeld] = f.Id;
                }
    }

    /// <summary>
    /// Was die Werkstatt inzwischen fertig hat: ein Auftrag in Arbeit, dessen Zeit um ist, wird fertig, seine Schäden
    /// und Prüfungen sind erledigt; das Fahrzeug steht bis „Auf den Hof" noch in der Werkstatt.
    /// </summary>
    private static void Werkstattstand(Ich ich)
    {
        var jetzt = DateTime.UtcNow;
        foreach (var auftrag in ich.Lager.Liste<Werkstattauftrag>("werkstattauftraege", ich.FirmaId)
                     .Where(a => a.InArbeit && a.FertigAm <= jetzt).ToArray())
        {
            var posten = auftrag.Posten.Select(p => p with { Erledigt = true }).ToArray();
            SetzeAuftrag(ich, auftrag with { Zustand = Werkstattzustand.Fertig, AbgeschlossenAm = auftrag.FertigAm, Posten = posten }, f => f with
            {
                Schadensliste = f.Schadensliste?.Select(s => posten.Any(p => p.SchadenId == s.Id) ? s with { Behoben = jetzt } : s).ToArray(),
                SpGeprueftAm = posten.Any(p => p.Art == Werkstattpostenart.Sicherheitspruefung) ? jetzt : f.SpGeprueftAm,
                HuGeprueftAm = posten.Any(p => p.Art == Werkstattpostenart.Hauptuntersuchung) ? jetzt : f.HuGeprueftAm,
            });
        }
    }

    /// <summary>
    /// Was das Lager inzwischen geschafft hat: eine zusammengestellte Bestellung, die selbst geholt oder umgelagert wird, liegt bereit und
    /// trägt den Fahrer ihres Fahrauftrags in der Dispo; sie kommt an, wenn der Fahrauftrag erledigt ist, eine gelieferte nach der Lieferzeit
    /// (Teilebestellung.FertigUm). Angekommen liegen die Teile im Lager der Niederlassung, die sie bestellt hat.
    /// </summary>
    internal static void Lagerstand(Ich ich)
    {
        foreach (var bestellung in ich.Lager.Liste<Teilebestellung>("teilebestellungen", ich.FirmaId).Where(b => b.Offen))
        {
            var fahrt = ich.Lager.Eintraege("dispo", ich.FirmaId).FirstOrDefault(o => (int?)o["teilebestellung"] == bestellung.Id)
                ?.Deserialize<Fahrauftrag>(Dispo.Genau);
            var da = bestellung.InDispo ? fahrt?.Zustand == Fahrauftragszustand.Erledigt : bestellung.FertigUm <= DateTime.UtcNow;
            var neu = bestellung with
            {
                Zustand = da ? Bestellzustand.Angekommen : bestellung.InDispo && bestellung.Verpackt ? Bestellzustand.Bereit : bestellung.Zustand,
                Dispofahrer = fahrt?.Zuteilungen.FirstOrDefault()?.Fahrer ?? "",
            };
            if (neu == bestellung) continue;
            ich.Lager.Setze("teilebestellungen", bestellung.Id, neu, ich.FirmaId);
            if (neu.Zustand == Bestellzustand.Angekommen && Meine(ich).FirstOrDefault(n => n.Id == bestellung.NiederlassungId) is { } zweig)
                LegeEin(ich, zweig, bestellung.Teil, bestellung.Menge);
        }
    }

    /// <summary>Legt Teile ins Lager der Niederlassung.</summary>
    private static void LegeEin(Ich ich, Niederlassungszeile zweig, Ersatzteil teil, int menge) =>
        Setze(ich, zweig with
        {
            Lager = zweig.Lager.Any(k => k.Teil == teil)
                ? zweig.Lager.Select(k => k.Teil == teil ? k with { Bestand = k.Bestand + menge } : k).ToArray()
                : [.. zweig.Lager, new Lagerkarte(teil, menge)],
        });

    /// <summary>Speichert den Auftrag und seine Abschrift am Fahrzeug, damit Fahrzeugkarte und Werkstattplätze ihm folgen.</summary>
    private static void SetzeAuftrag(Ich ich, Werkstattauftrag auftrag, Func<Fahrzeugzeile, Fahrzeugzeile>? fahrzeug = null)
    {
        ich.Lager.Setze("werkstattauftraege", auftrag.Id, auftrag, ich.FirmaId);
        if (Meine(ich).SelectMany(n => n.AlleFahrzeuge).Any(f => f.Id == auftrag.FahrzeugId && f.IstAnhaenger == auftrag.IstAnhaenger))
            AendereFahrzeug(ich, auftrag.FahrzeugId, auftrag.IstAnhaenger, f => (fahrzeug?.Invoke(f) ?? f) with { Werkstattauftrag = auftrag });
    }

    /// <summary>
    /// Beim Kauf wie beim Nachtragen schickt der Client die Kennung der Firma (Kauffirma.Kennung); die Niederlassung trägt
    /// ihren Namen aus den Firmen der Stadt, sonst die Kennung selbst.
    /// </summary>
    private static string Firmenname(Ich ich, int spiel, string stadt, string kennung) => ich.Lager.Sammlung("kaufstaedte")
        .Where(o => (int?)o["spiel"] == spiel && string.Equals((string?)o["stadt"], stadt, StringComparison.OrdinalIgnoreCase))
        .SelectMany(o => o["firmen"]?.Deserialize<Kauffirma[]>(Lager.Json) ?? []).FirstOrDefault(f => f.Kennung == kennung.Trim())?.Name ?? kennung.Trim();

    public static Niederlassungszeile[] Meine(Ich ich) => ich.Lager.Liste<Niederlassungszeile>(Zweige, ich.MeineFirma.Id)
        .Select(n => n with { Lkw = (n.Lkws ?? []).Length, Anhaenger = (n.Anhaengerliste ?? []).Length }).ToArray();

    /// <summary>Die Kasse der Firma in der Währung des Spiels.</summary>
    public static decimal Guthaben(Lager l, int firma, int spiel) =>
        Geld.Stand(l, Geld.Firmenkonto(firma), spiel == 1 ? Waehrung.Ats : Waehrung.Ets2) / 100m;

    /// <summary>Bucht einen Kauf mit Spielgeld von der Kasse der Firma ab; ein negativer Betrag (Erlös, Rückgabe) kommt hinzu.</summary>
    private static void Zahle(Ich ich, Melder melder, int spiel, long cents, string zweck)
    {
        Geld.Deckt(ich.Lager, Geld.Firmenkonto(ich.MeineFirma.Id), spiel == 1 ? Waehrung.Ats : Waehrung.Ets2, cents);
        Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, spiel == 1 ? Waehrung.Ats : Waehrung.Ets2, -cents, zweck, ich.Nutzer.Name);
    }

    private static Niederlassungszeile Zweig(Ich ich, int id) => Meine(ich).FirstOrDefault(n => n.Id == id) ?? throw Fehler.NichtDa();

    private static Niederlassungszeile[] Setze(Ich ich, Niederlassungszeile zweig)
    {
        ich.Lager.Setze(Zweige, zweig.Id, zweig with { Lkw = (zweig.Lkws ?? []).Length, Anhaenger = (zweig.Anhaengerliste ?? []).Length }, ich.FirmaId);
        return Meine(ich);
    }

    private static Niederlassungszeile[] Aendere(Ich ich, int id, Func<Niederlassungszeile, Niederlassungszeile> wie) => Setze(ich, wie(Zweig(ich, id)));

    /// <summary>Der Zweig mit dem Fahrzeug und das Fahrzeug; ohne Art (null) zählt die Nummer allein.</summary>
    private static (Niederlassungszeile, Fahrzeugzeile) Fahrzeug(Ich ich, int id, bool? anhaenger) =>
        Meine(ich).SelectMany(n => n.AlleFahrzeuge.Select(f => (n, f)))
            .FirstOrDefault(p => p.f.Id == id && (anhaenger is null || p.f.IstAnhaenger == anhaenger)) is { f: not null } paar
            ? paar
            : throw Fehler.NichtDa();

    private static Niederlassungszeile Mit(Niederlassungszeile zweig, Fahrzeugzeile fahrzeug, bool hinzu)
    {
        Fahrzeugzeile[] Neu(Fahrzeugzeile[]? liste) => hinzu ? [.. liste ?? [], fahrzeug] : (liste ?? []).Where(f => f.Id != fahrzeug.Id).ToArray();
        return fahrzeug.IstAnhaenger ? zweig with { Anhaengerliste = Neu(zweig.Anhaengerliste) } : zweig with { Lkws = Neu(zweig.Lkws) };
    }

    private static Niederlassungszeile[] AendereFahrzeug(Ich ich, int id, bool? anhaenger, Func<Fahrzeugzeile, Fahrzeugzeile> wie)
    {
        var (zweig, fahrzeug) = Fahrzeug(ich, id, anhaenger);
        var neu = wie(fahrzeug);
        return Setze(ich, fahrzeug.IstAnhaenger
            ? zweig with { Anhaengerliste = zweig.Anhaengerliste!.Select(f => f.Id == id ? neu : f).ToArray() }
            : zweig with { Lkws = zweig.Lkws!.Select(f => f.Id == id ? neu : f).ToArray() });
    }

    /// <summary>Fuhrpark geändert: die Dispo der Firma, bei Anhängern auch die Karten.</summary>
    private static Niederlassungszeile[] Fahrzeugwechsel(Ich ich, Melder melder, bool anhaenger, Func<Niederlassungszeile[]> tun)
    {
        var zeilen = tun();
        melder.AnFirma(ich.FirmaId, "DispoGeaendert");
        if (anhaenger) melder.AnFirma(ich.FirmaId, "AnhaengerGeaendert");
        return zeilen;
    }
}
