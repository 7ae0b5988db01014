// Stand-in for the program's web service: dispatch (api/dispo/*).
using System.Text.Json;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Sammlungen: "dispo" (Fahrauftrag; einer für Teile trägt unter "teilebestellung" die Nummer der Bestellung),
/// "frachtangebote" (Frachtangebot), "leerfahrten" (Dispoleerfahrt),
/// "buslinien" (Buslinienplan), "kartendlcs" (Kartendlc), "spielstrecken" (Spielstrecke, Spiel unter "spiel"),
/// "stadtkuerzel" (Stadtkuerzel, Spiel unter "spiel"), "etappenbeginne" (Etappenbeginn unter der Nummer der Etappe oder Leerfahrt).
/// Jede Änderung meldet DispoGeaendert an die Firma.
/// </summary>
public static class Dispo
{
    private const string Auftraege = "dispo";

    public static void Melde(WebApplication app)
    {
        app.MapGet("api/dispo", (string? markt, Ich ich) => Results.Json(Ansicht(ich, markt), Genau));

        app.MapGet("api/dispo/angebote", (int spiel, string? suche, string? von, string? vonFirma, string? nach, string? fracht,
            Ladungsart? ladung, bool? nurPassende, Ladungsart[]? passend, Marktspalte? spalte, bool? absteigend, int? heute, int? gross,
            int? weitere, Ich ich) =>
        {
            var alle = Angebote(ich, spiel).ToArray();
            var treffer = Marktsieb.Sortiere(alle.Where(a => Passt(a.VonStadt, von) && Passt(a.VonFirma, vonFirma) && Passt(a.NachStadt, nach)
                                          && Passt(a.Fracht, fracht) && (ladung is null || a.Ladung == ladung)
                                          && (nurPassende != true || (passend ?? []).Contains(a.Ladung))
                                          && (string.IsNullOrWhiteSpace(suche) || $"{a.VonStadt} {a.VonFirma} {a.NachStadt} {a.NachFirma} {a.Fracht}"
                                              .Contains(suche.Trim(), StringComparison.OrdinalIgnoreCase))),
                spalte ?? Marktspalte.Wert, absteigend ?? true);
            var bisHeute = DateTime.UtcNow.Date.AddDays(1);
            var h = treffer.Where(a => a.GueltigBis < bisHeute).ToArray();
            var g = treffer.Where(a => a.GueltigBis >= bisHeute && a.Tonnen >= 20).ToArray();
            var w = treffer.Except(h).Except(g).ToArray();
            // heute, gross, weitere: wie viele Seiten der Abschnitt zeigt, zu 24 Karten (Marktgruppe.Seitengroesse).
            return new Marktseite(h.Take((heute ?? 1) * 24).ToArray(), g.Take((gross ?? 1) * 24).ToArray(), w.Take((weitere ?? 1) * 24).ToArray(),
                h.Length, g.Length, w.Length, treffer.Length, alle.Select(a => a.VonStadt).Distinct().Order().ToArray(),
                alle.Select(a => a.NachStadt).Distinct().Order().ToArray(), alle.Select(a => a.Fracht).Distinct().Order().ToArray(),
                alle.GroupBy(a => a.Ladung).Select(x => new Marktzahl(x.Key, x.Count())).ToArray());
        });

        app.MapPost("api/dispo", (string? markt, Fahrauftragswunsch w, Ich ich, Melder melder) =>
        {
            var auftrag = NeuerAuftrag(ich, Neu(ich, w.Spiel, w.VonStadt ?? "", w.VonFirma ?? "", w.NachStadt ?? "", w.NachFirma ?? "",
                w.Fracht ?? "", w.Tonnen, Km(ich, w.Spiel, w.VonStadt ?? "", w.NachStadt ?? ""), w.Ladung)
                with { Bemerkung = w.Bemerkung ?? "", FaelligAm = w.FaelligAm }, ich.MeineFirma.Id);
            if (w.FahrerId is { } fahrer) Setze(ich, auftrag with { Zuteilungen = [Zuteilung(ich, auftrag, fahrer, null)] });
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/{id:int}/zuteilen/{fahrerId:int}/{anhaengerId:int}", (int id, int fahrerId, int anhaengerId, string? markt,
            Ich ich, Melder melder) =>
        {
            var auftrag = Auftrag(ich, id);
            Setze(ich, auftrag with
            {
                Zustand = Fahrauftragszustand.Uebernommen,
                Zuteilungen = [.. auftrag.Zuteilungen.Where(z => z.FahrerId != fahrerId), Zuteilung(ich, auftrag, fahrerId, anhaengerId)],
            });
            return Geaendert(ich, melder, markt);
        });

        app.MapDelete("api/dispo/{id:int}/zuteilung/{fahrerId:int}", (int id, int fahrerId, string? markt, Ich ich, Melder melder) =>
        {
            var auftrag = Auftrag(ich, id);
            var rest = auftrag.Zuteilungen.Where(z => z.FahrerId != fahrerId).ToArray();
            Setze(ich, auftrag with { Zuteilungen = rest, Zustand = rest.Length == 0 ? Fahrauftragszustand.Offen : auftrag.Zustand });
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/{id:int}/zuladen/{etappeId:int}", (int id, int etappeId, string? markt, Ich ich, Melder melder) =>
        {
            // Der Client schickt den offenen Auftrag, der dazukommt, und die beladene Etappe, zu der er geladen wird: er fährt auf
            // demselben Anhänger an derselben Kettenstelle mit (Sammelladung), nach den Sammelladungsregeln.
            var auftrag = Auftrag(ich, id);
            if (Liste(ich.Lager, ich.MeineFirma.Id).Where(a => a.IstUebernommen).SelectMany(a => a.Zuteilungen)
                    .SelectMany(z => z.Etappen.Select(e => (z, e))).FirstOrDefault(p => p.e.Id == etappeId) is not ({ } zuteilung, { } ladung))
                throw Fehler.NichtDa();
            var anhaenger = Anhaenger(ich).FirstOrDefault(x => x.Id == zuteilung.AnhaengerId) ?? throw Fehler.NichtDa();
            var belegt = Kette(ich, anhaenger).Where(e => e.Beladen && e.Kettenstelle == ladung.Kettenstelle).Sum(e => e.Tonnen);
            if (Sammelladungsregeln.Fehler(auftrag, anhaenger, ladung, belegt) is { } fehler)
                throw Fehler.Ungueltig(fehler, Sammelladungsregeln.Fehlertext(fehler));
            var neu = Zuteilung(ich, auftrag, zuteilung.FahrerId, anhaenger.Id);
            Setze(ich, auftrag with
            {
                Zustand = Fahrauftragszustand.Uebernommen,
                Zuteilungen = [neu with { Etappen = [neu.Etappen[0] with
                {
                    Tonnen = Sammelladungsregeln.Zuladung(auftrag, Sammelladungsregeln.Frei(anhaenger.Kapazitaet, belegt)),
                    Kettenstelle = ladung.Kettenstelle,
                }] }],
            });
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/{id:int}/etappen/{fahrerId:int}", (int id, int fahrerId, string? markt, Etappenplanwunsch plan, Ich ich,
            Melder melder) =>
        {
            var auftrag = Auftrag(ich, id);
            var zuteilung = auftrag.Zuteilungen.FirstOrDefault(z => z.FahrerId == fahrerId) ?? Zuteilung(ich, auftrag, fahrerId, null);
            // Die Strecke des Auftrags und die schon geplanten Etappen kennen ihre km, sonst die Strecken, die der Dienst kennt; der
            // Wunsch trägt keine.
            var strecken = auftrag.Zuteilungen.SelectMany(z => z.Etappen).Select(e => (e.Von, e.Nach, e.Km))
                .Prepend((Von: auftrag.VonStadt, Nach: auftrag.NachStadt, auftrag.Km)).ToArray();
            // Der Plan schickt die offenen Etappen der Reihe nach wieder mit: sie behalten ihre Kettenstelle, jede neue Etappe
            // hängt auf einer Stelle für sich hinter der Kette des Anhängers an (gleiche Stellen fahren als Sammelladung).
            var offen = zuteilung.Etappen.Where(e => !e.Erledigt).ToArray();
            var stelle = Anhaenger(ich).FirstOrDefault(x => x.Id == zuteilung.AnhaengerId) is { } a ? Naechste(ich, a) : 0;
            var etappen = plan.Etappen.Select((e, i) => new Etappe(ich.Lager.NeueId(), i + 1, e.Art, e.Von, e.Nach, e.Tonnen, false,
                e.VonFirma, e.NachFirma, strecken.FirstOrDefault(s => s.Von == e.Von && s.Nach == e.Nach && s.Km is not null).Km
                    ?? Km(ich, auftrag.Spiel, e.Von, e.Nach),
                FahrerId: e.FahrerId ?? fahrerId, Fahrer: ich.Lager.NutzerMit(e.FahrerId ?? fahrerId).Name,
                Kettenstelle: i < offen.Length && (offen[i].Art, offen[i].Von, offen[i].Nach) == (e.Art, e.Von, e.Nach) ? offen[i].Kettenstelle : stelle++))
                .ToArray();
            Setze(ich, auftrag with
            {
                Zustand = Fahrauftragszustand.Uebernommen,
                Zuteilungen = [.. auftrag.Zuteilungen.Where(z => z.FahrerId != fahrerId), zuteilung with { Etappen = etappen }],
            });
            melder.AnNutzer(fahrerId, "DispoGeaendert");
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/angebote/{id:int}/uebernehmen", (int id, decimal? tonnen, string? markt, Ich ich, Melder melder) =>
        {
            // Was der Markt nicht mehr zeigt (schon geholt oder abgelaufen), ist vergriffen.
            var a = Angebote(ich, null).FirstOrDefault(x => x.Id == id) ?? throw Fehler.Ungueltig("vergriffen");
            // Eine Teilmenge bekommt ihren Anteil am Preis; der Rest bleibt mit dem übrigen Preis im Markt (Teil und Rest je 5 t).
            var teil = tonnen is { } t && t < a.Tonnen ? t : a.Tonnen;
            if (!Frachtmarktregeln.TeilmengeTaugt(a.Tonnen, teil)) throw Fehler.Ungueltig("menge");
            var preis = Frachtmarktregeln.Teilpreis(a.PreisCents, a.Tonnen, teil);
            if (teil < a.Tonnen) ich.Lager.Setze("frachtangebote", id, a with { Tonnen = a.Tonnen - teil, PreisCents = a.PreisCents - preis }, null);
            else ich.Lager.Entferne("frachtangebote", id, null);
            NeuerAuftrag(ich, Neu(ich, a.Spiel, a.VonStadt, a.VonFirma, a.NachStadt, a.NachFirma, a.Fracht, teil,
                a.Km, a.Ladung) with { PreisCents = preis, Preisart = a.Preisart, FaelligAm = a.GueltigBis }, ich.MeineFirma.Id);
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/dlcs", (string? markt, Kartendlcwunsch w, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma.Id;
            var alt = ich.Lager.Eintraege("kartendlcs", firma).FirstOrDefault(o => (int?)o["spiel"] == w.Spiel && (string?)o["schluessel"] == w.Schluessel);
            if (alt is null) ich.Lager.Neu("kartendlcs", new Kartendlc(w.Spiel, w.Schluessel, w.Schluessel, w.An), firma);
            else alt["an"] = w.An;
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/spielstrecken", (Spielstreckenmeldung m, Ich ich) =>
        {
            var bekannt = ich.Lager.Sammlung("spielstrecken");
            var neu = 0;
            foreach (var s in m.Strecken.DistinctBy(s => (s.Von, s.Nach)))
            {
                if (bekannt.Any(o => (int?)o["spiel"] == m.Spiel && (string?)o["von"] == s.Von && (string?)o["nach"] == s.Nach)) continue;
                ich.Lager.Neu("spielstrecken", s, null);
                bekannt.Last()["spiel"] = m.Spiel;
                neu++;
            }
            return new Spielstreckenantwort(neu);
        });

        app.MapGet("api/dispo/meinplan", (Ich ich) => Plan(ich));

        app.MapGet("api/dispo/firmen", (int spiel, string stadt, Ich ich) => Firmen(ich, spiel, stadt).Order().ToArray());

        app.MapGet("api/dispo/staedte", (int spiel, Ich ich) => Orte(ich, spiel).Select(o => o.Stadt).Distinct().Order().ToArray());

        app.MapGet("api/dispo/busstaedte", (Ich ich) => Orte(ich, 0).Select(o => o.Stadt).Distinct().Order().ToArray());

        app.MapGet("api/dispo/stadtkuerzel", (int spiel, Ich ich) => ich.Lager.Sammlung("stadtkuerzel")
            .Where(o => (int?)o["spiel"] == spiel).Select(o => o.Deserialize<Stadtkuerzel>(Lager.Json)!).ToArray());

        app.MapGet("api/dispo/etappen/{id:int}/spielstand", (int id, Ich ich) =>
            Meine(ich).FirstOrDefault(p => p.Etappe.Id == id) is { Auftrag: not null } p ? Spielstand(ich, p.Auftrag, p.Etappe) : throw Fehler.NichtDa());

        app.MapGet("api/dispo/meinplan/spielstand", (Ich ich) => new Spielstandpaket(Meine(ich)
            .Where(p => !p.Etappe.Erledigt && p.Etappe.Art == Etappenart.Beladen).Select(p => Spielstand(ich, p.Auftrag, p.Etappe)).ToArray(), 0));

        app.MapPost("api/dispo/etappen/{id:int}/beginn", (int id, Etappenbeginn beginn, Ich ich, Melder melder) =>
        {
            var (auftrag, _) = Meine(ich).FirstOrDefault(p => p.Etappe.Id == id);
            if (auftrag is not null) Laden.PruefeSchein(ich.Lager, ich.Nutzer.Id, auftrag.Spiel == 1);
            AendereEtappe(ich, id, e => e with { Faehrt = true });
            Beginn(ich, id, beginn);
            melder.AnFirma(ich.FirmaId, "DispoGeaendert");
            return Results.NoContent();
        });

        app.MapPost("api/dispo/etappen/{id:int}/ankunft", (int id, Ankunftsmeldung m, Ich ich, Melder melder) =>
        {
            var (auftrag, etappe) = Meine(ich).FirstOrDefault(p => p.Etappe.Id == id);
            if (auftrag is null || etappe.Erledigt) throw Fehler.NichtDa();
            var (grund, _) = Gewertet(ich, id, m);
            Ankunft(ich, melder, auftrag, etappe, grund.Length == 0);
            return new Ankunftsergebnis(grund.Length == 0, grund);
        });

        app.MapGet("api/dispo/eigenfracht/{anhaengerId:int}", (int anhaengerId, Ich ich) =>
            Abhier(ich, Anhaenger(ich).FirstOrDefault(x => x.Id == anhaengerId) ?? throw Fehler.NichtDa()));

        app.MapPost("api/dispo/eigenfracht", (string? markt, Frachtabhierwunsch w, Ich ich, Melder melder) =>
        {
            var a = Anhaenger(ich).FirstOrDefault(x => x.Id == w.AnhaengerId) ?? throw Fehler.NichtDa();
            var ab = Abhier(ich, a);
            var ziel = Eigenfrachtregeln.Ziel(ab, w) ?? throw Fehler.Ungueltig("eigenfracht_ungueltig");
            var auftrag = NeuerAuftrag(ich, Neu(ich, a.Spiel, ab.Stadt, w.VonFirma, w.NachStadt, w.NachFirma, w.Fracht, a.Kapazitaet,
                ziel.Km, a.Ladung) with { NurAnhaengerId = a.Id, PreisCents = ziel.PreisCents }, ich.MeineFirma.Id);
            // Die Fracht hängt hinter der Kette an, auf einer Kettenstelle für sich (Zuteilung).
            Setze(ich, auftrag with { Zustand = Fahrauftragszustand.Uebernommen, Zuteilungen = [Zuteilung(ich, auftrag, w.FahrerId, a.Id)] });
            return Geaendert(ich, melder, markt);
        });

        app.MapGet("api/dispo/{id:int}/rueckfracht/{anhaengerId:int}", (int id, int anhaengerId, Ich ich) =>
            Rueckauswahl(ich, Rueckfrachthin(ich, id, anhaengerId), Anhaenger(ich).FirstOrDefault(x => x.Id == anhaengerId) ?? throw Fehler.NichtDa()));

        app.MapPost("api/dispo/{id:int}/rueckfracht", (int id, string? markt, Rueckfrachtwunsch w, Ich ich, Melder melder) =>
        {
            var hin = Rueckfrachthin(ich, id, w.AnhaengerId);
            var a = Anhaenger(ich).FirstOrDefault(x => x.Id == w.AnhaengerId) ?? throw Fehler.NichtDa();
            var auswahl = Rueckauswahl(ich, hin, a);
            if (!Rueckfrachtregeln.Passt(auswahl, w)) throw Fehler.Ungueltig("rueckfracht_ungueltig");
            NeuerAuftrag(ich, Neu(ich, hin.Spiel, hin.NachStadt, w.VonFirma, hin.VonStadt, w.NachFirma, w.Fracht, auswahl.Tonnen,
                auswahl.Km, a.Ladung) with { RueckfrachtZu = hin.Id, NurAnhaengerId = a.Id, PreisCents = auswahl.PreisCents }, ich.MeineFirma.Id);
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/{id:int}/aufschub/{tage:int}", (int id, int tage, string? markt, Ich ich, Melder melder) =>
        {
            var auftrag = Auftrag(ich, id);
            // Der Aufschub kostet den Abzug vom Preis, den der Client ansagt.
            Setze(ich, auftrag with
            {
                AufschubTage = auftrag.AufschubTage + tage, FaelligAm = auftrag.FaelligAm?.AddDays(tage),
                PreisCents = auftrag.PreisCents - auftrag.Aufschubabzug,
            });
            return Geaendert(ich, melder, markt);
        });

        app.MapDelete("api/dispo/{id:int}", (int id, string? markt, Ich ich, Melder melder) =>
        {
            Loesche(ich, melder, Auftrag(ich, id));
            return Geaendert(ich, melder, markt);
        });

        // — Leerfahrten —

        app.MapPost("api/dispo/leerfahrten", (string? markt, Leerfahrtwunsch w, Ich ich, Melder melder) =>
        {
            var a = Anhaenger(ich).FirstOrDefault(x => x.Id == w.AnhaengerId) ?? throw Fehler.NichtDa();
            if (ich.Lager.Liste<Dispoleerfahrt>("leerfahrten", ich.MeineFirma.Id).Count(l => l.AnhaengerId == a.Id) >= Leerfahrtregeln.OffenHoechstens)
                throw Fehler.Ungueltig("zu_viele_leerfahrten");
            // Die Leerfahrt fährt vom Ende der Kette los und hängt dort an (Trailerzeile.Ende, Leerfahrtregeln.Leerziele); dorthin, wo
            // die Kette schon endet, ist sie kein Leerziel (schon_da).
            var (stadt, firma) = Ende(ich, a);
            if (Leerfahrtregeln.GleicherOrt(w.NachStadt, w.NachFirma, stadt, firma)) throw Fehler.Ungueltig("schon_da");
            ich.Lager.Neu("leerfahrten", new Dispoleerfahrt(0, a.Id, w.FahrerId, ich.Lager.NutzerMit(w.FahrerId).Name, a.Spiel, Naechste(ich, a),
                stadt, firma, w.NachStadt, w.NachFirma, false), ich.MeineFirma.Id);
            melder.AnNutzer(w.FahrerId, "DispoGeaendert");
            return Geaendert(ich, melder, markt);
        });

        app.MapDelete("api/dispo/leerfahrten/{id:int}", (int id, string? markt, Ich ich, Melder melder) =>
        {
            ich.Lager.Entferne("leerfahrten", id, ich.MeineFirma.Id);
            return Geaendert(ich, melder, markt);
        });

        app.MapPost("api/dispo/leerfahrten/{id:int}/beginn", (int id, Etappenbeginn beginn, Ich ich, Melder melder) =>
        {
            var fahrt = ich.Lager.Eintrag<Dispoleerfahrt>("leerfahrten", id, ich.MeineFirma.Id) ?? throw Fehler.NichtDa();
            Laden.PruefeSchein(ich.Lager, ich.Nutzer.Id, fahrt.Spiel == 1);
            ich.Lager.Setze("leerfahrten", id, fahrt with { Begonnen = true }, ich.FirmaId);
            Beginn(ich, id, beginn);
            melder.AnFirma(ich.FirmaId, "DispoGeaendert");
            return Results.NoContent();
        });

        app.MapPost("api/dispo/leerfahrten/{id:int}/ankunft", (int id, Ankunftsmeldung m, Ich ich, Melder melder) =>
        {
            var fahrt = ich.Lager.Eintrag<Dispoleerfahrt>("leerfahrten", id, ich.MeineFirma.Id) ?? throw Fehler.NichtDa();
            ich.Lager.Entferne("leerfahrten", id, ich.FirmaId);
            Abstellen(ich, melder, fahrt.AnhaengerId, fahrt.NachStadt, fahrt.NachFirma);
            // Zählt die Ankunft, bekommt die Kasse die km seit dem Beginn bezahlt (Leerfahrtregeln.BezahlungCents).
            var (grund, km) = Gewertet(ich, id, m);
            if (grund.Length == 0 && Leerfahrtregeln.BezahlungCents(km) is var cents and > 0)
                Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, fahrt.Spiel == 1 ? Waehrung.Ats : Waehrung.Ets2, cents,
                    $"Leerfahrt #{fahrt.Id}: {fahrt.VonStadt} → {fahrt.NachStadt}", ich.Nutzer.Name, "JobIncome");
            melder.AnFirma(ich.FirmaId, "DispoGeaendert");
            return new Ankunftsergebnis(grund.Length == 0, grund);
        });

        // — Buslinien —

        app.MapGet("api/dispo/buslinien", (Ich ich) => Buslinien(ich));

        app.MapPost("api/dispo/buslinien", (Buslinienwunsch w, Ich ich, Melder melder) =>
        {
            if (Buslinienregeln.Fehler(w) is { } fehler) throw Fehler.Ungueltig("buslinie_ungueltig", fehler);
            ich.Lager.Neu("buslinien", new Buslinienplan(0, w.FahrerId, ich.Lager.NutzerMit(w.FahrerId).Name, w.VonStadt, w.NachStadt,
                DateTime.UtcNow.AddDays(Math.Max(1, w.Tage)), w.Notiz, Buslinienstatus.Offen, w.Halte) { KannEntfernen = true }, ich.MeineFirma.Id);
            melder.AnFirma(ich.FirmaId, "DispoGeaendert");
            return Buslinien(ich);
        });

        app.Entfernen<Buslinienplan>("api/dispo/buslinien/{id:int}", "buslinien");
    }

    private static Dispoansicht Ansicht(Ich ich, string? markt)
    {
        var firma = ich.MeineFirma;
        var zweige = Niederlassungen.Meine(ich);
        var anhaenger = Anhaenger(ich);
        // Jede Zuteilung trägt den festen Fahrer ihres Anhängers, wie er jetzt steht (Disporegeln.ErlaubteFahrer).
        var auftraege = Liste(ich.Lager, firma.Id).Select(a => a with { Zuteilungen = [.. a.Zuteilungen
            .Select(z => z with { FesterFahrerId = anhaenger.FirstOrDefault(x => x.Id == z.AnhaengerId)?.FahrerId })] }).ToArray();
        return new Dispoansicht(auftraege, markt == "nein" ? [] : Angebote(ich, null).ToArray(),
            Personal.Mitglieder(ich).Select(m =>
            {
                var a = anhaenger.FirstOrDefault(x => x.FahrerId == m.UserId);
                return new Dispofahrer(m.UserId, m.Name, a?.Name ?? "", a?.Kapazitaet ?? 0);
            }).ToArray(),
            anhaenger,
            Rechtekatalog.Erlaubt(ich.SessionUser.Permissions, Recht.Disposition),
            zweige.Select(n => new Disponiederlassung(n.Spiel, n.Stadt, n.Firma, n.Firma.Length > 0)).ToArray(),
            ich.Lager.Liste<Dispoleerfahrt>("leerfahrten", firma.Id),
            ich.Lager.Liste<Kartendlc>("kartendlcs", firma.Id),
            Angebote(ich, null).GroupBy(a => (a.Spiel, a.VonStadt, a.VonFirma, a.Ladung))
                .Select(g => new Angebotsstelle(g.Key.Spiel, g.Key.VonStadt, g.Key.VonFirma, g.Key.Ladung, g.Count())).ToArray());
    }

    private static IResult Geaendert(Ich ich, Melder melder, string? markt)
    {
        melder.AnFirma(ich.FirmaId, "DispoGeaendert");
        return Results.Json(Ansicht(ich, markt), Genau);
    }

    private static IEnumerable<Frachtangebot> Angebote(Ich ich, int? spiel) => ich.Lager.Liste<Frachtangebot>("frachtangebote", ich.FirmaId)
        .Where(a => (spiel is null || a.Spiel == spiel) && a.GueltigBis > DateTime.UtcNow);

    private static bool Passt(string wert, string? filter) =>
        string.IsNullOrWhiteSpace(filter) || string.Equals(wert, filter.Trim(), StringComparison.OrdinalIgnoreCase);

    private static Dispoanhaenger[] Anhaenger(Ich ich) => Niederlassungen.Meine(ich).SelectMany(n => (n.Anhaengerliste ?? [])
        .Select(f => new Dispoanhaenger(f.Id, n.Spiel, f.Eigenname, f.Kennzeichen ?? "",
            ich.Lager.Liste<Kauffahrzeug>("fahrzeugmarkt", null).FirstOrDefault(k => k.IstAnhaenger && k.Marke == f.Marke && k.Modell == f.Modell)?.Tonnage is { } t and > 0 ? (decimal)t : 24m,
            ich.Lager.Liste<Kauffahrzeug>("fahrzeugmarkt", null).Any(k => k.IstAnhaenger && k.Marke == f.Marke && k.Modell == f.Modell && k.Kuehl) ? Ladungsart.Kuehl : Ladungsart.Plane,
            f.Abstellstadt ?? n.Stadt, f.FahrerId, f.Fahrer, f.Abstellfirma ?? n.Firma, n.Land))).ToArray();

    /// <summary>
    /// Fahrauftragszuteilung trägt die Schlüssel "e" und "E" (und "h", "H"): die Aufträge gehen darum ohne
    /// PropertyNameCaseInsensitive hinein und hinaus, sonst stoßen die Namen zusammen.
    /// </summary>
    public static readonly JsonSerializerOptions Genau = new(JsonSerializerDefaults.Web) { PropertyNameCaseInsensitive = false };

    public static Fahrauftrag[] Liste(Lager l, int? firma) => l.Eintraege(Auftraege, firma).Select(o => o.Deserialize<Fahrauftrag>(Genau)!).ToArray();

    private static Fahrauftrag Auftrag(Ich ich, int id) =>
        Liste(ich.Lager, ich.MeineFirma.Id).FirstOrDefault(a => a.Id == id) ?? throw Fehler.NichtDa();

    private static Fahrauftrag NeuerAuftrag(Ich ich, Fahrauftrag auftrag, int firma)
    {
        var o = JsonSerializer.SerializeToNode(auftrag with { Id = ich.Lager.NeueId() }, Genau)!.AsObject();
        o[Lager.Firmenfeld] = firma;
        ich.Lager.Sammlung(Auftraege).Add(o);
        return o.Deserialize<Fahrauftrag>(Genau)!;
    }

    private static void Setze(Ich ich, Fahrauftrag auftrag)
    {
        var liste = ich.Lager.Sammlung(Auftraege);
        var alt = ich.Lager.Eintraege(Auftraege, ich.MeineFirma.Id).First(o => (int?)o["id"] == auftrag.Id);
        var o = JsonSerializer.SerializeToNode(auftrag, Genau)!.AsObject();
        o[Lager.Firmenfeld] = alt[Lager.Firmenfeld]?.DeepClone();
        if (alt["teilebestellung"] is { } bestellung) o["teilebestellung"] = bestellung.DeepClone();
        liste[liste.IndexOf(alt)] = o;
    }

    private static Fahrauftrag Neu(Ich ich, int spiel, string von, string vonFirma, string nach, string nachFirma, string fracht,
        decimal? tonnen, int? km, Ladungsart ladung) =>
        new(0, spiel, von, vonFirma, nach, nachFirma, fracht, tonnen, km, null, ladung, "", null, Fahrauftragszustand.Offen, 0, 0, 0, 0, [],
            ich.Nutzer.Id, ich.Nutzer.Name, DateTime.UtcNow);

    private static Fahrauftragszuteilung Zuteilung(Ich ich, Fahrauftrag auftrag, int fahrerId, int? anhaengerId)
    {
        var fahrer = ich.Lager.MitgliedMit(ich.MeineFirma.Id, fahrerId);
        var a = Anhaenger(ich).FirstOrDefault(x => x.Id == anhaengerId);
        var name = ich.Lager.NutzerMit(fahrer.NutzerId).Name;
        return new Fahrauftragszuteilung(fahrerId, name, a?.Id ?? 0, a?.Name ?? "", a?.Kapazitaet ?? 0, a?.Stadt ?? "", 0, 0,
            [new Etappe(ich.Lager.NeueId(), 1, Etappenart.Beladen, auftrag.VonStadt, auftrag.NachStadt, auftrag.Tonnen ?? a?.Kapazitaet ?? 0,
                false, auftrag.VonFirma, auftrag.NachFirma, auftrag.Km, "", fahrerId, name, Kettenstelle: a is null ? 0 : Naechste(ich, a))],
            a?.Firma ?? "", a?.Kennzeichen ?? "", ZuteilungId: ich.Lager.NeueId());
    }

    /// <summary>Die Etappen des Anrufers in den Aufträgen seiner Firma, in der Reihenfolge des Plans.</summary>
    private static IEnumerable<(Fahrauftrag Auftrag, Etappe Etappe)> Meine(Ich ich) => ich.FirmaId is null
        ? []
        : Liste(ich.Lager, ich.FirmaId).Where(a => a.Zustand != Fahrauftragszustand.Abgebrochen)
            .SelectMany(a => a.Zuteilungen.Where(z => z.FahrerId == ich.Nutzer.Id).SelectMany(z => z.Etappen).OrderBy(e => e.Nummer)
                .Select(e => (a, e)));

    private static Dispoplan Plan(Ich ich)
    {
        // Die offenen Etappen und die eigenständigen Leerfahrten des Fahrers, in der Reihenfolge, in der die Dispo die Kette legt.
        var leer = ich.FirmaId is null ? [] : ich.Lager.Liste<Dispoleerfahrt>("leerfahrten", ich.FirmaId).Where(l => l.FahrerId == ich.Nutzer.Id).ToArray();
        var offen = Meine(ich).Where(p => !p.Etappe.Erledigt).Concat(leer.Select(l => (Auftrag: (Fahrauftrag)null!, Etappe: l.AlsEtappe())))
            .OrderBy(p => p.Etappe.Kettenstelle).ToList();
        if (offen.Count == 0) return Dispoplan.Keiner;
        var (auftrag, jetzt) = offen[0];
        if (auftrag is null && leer.First(l => l.Id == jetzt.Id) is { } l)
            return new Dispoplan(0, l.Spiel, "", $"{l.VonStadt} → {l.NachStadt}", jetzt, null, 0, null, null, l.Begonnen,
                [.. Plaetze(ich, l.Spiel, l.NachStadt, l.NachFirma).Select(p => new Zielpunkt(p.Platz.X, p.Platz.Z))], Eigenstaendig: true);
        var danach = offen.Skip(1).FirstOrDefault(p => p.Auftrag?.Id == auftrag.Id).Etappe;
        // Ob der Plan zum Spiel passt: die laufende Fahrt, die der Fahrer gemeldet hat, ist die jetzige Etappe (Fracht, und die Städte wie
        // bei der Ablieferung nach Disporegeln.NaechsteBeladene); ohne laufende Fahrt in diesem Spiel gibt es nichts zu erkennen.
        var fahrt = ich.Lager.Liste<JobRow>("fahrten", null)
            .Where(j => j.UserId == ich.Nutzer.Id && j.Status == JobStatus.Laeuft && !j.Busfahrt && (int)j.Game == auftrag.Spiel).MaxBy(j => j.Id);
        var erkannt = fahrt is not null && string.Equals(fahrt.CargoName, auftrag.Fracht, StringComparison.OrdinalIgnoreCase)
            && Disporegeln.NaechsteBeladene([jetzt], fahrt.SourceCity, fahrt.DestinationCity) is not null;
        var erkennungstext = fahrt is null ? "" : erkannt ? $"Erkannt: die Fahrt im Spiel ist diese Etappe ({fahrt.CargoName}, {fahrt.SourceCity} → {fahrt.DestinationCity})."
            : $"Die Fahrt im Spiel ({fahrt.CargoName}, {fahrt.SourceCity} → {fahrt.DestinationCity}) passt nicht zum Plan.";
        return new Dispoplan(auftrag.Id, auftrag.Spiel, auftrag.Fracht, $"{auftrag.VonStadt} → {auftrag.NachStadt}", jetzt, danach,
            // Begonnen: der Beginn der jetzigen Etappe ist gemeldet (wie bei der Leerfahrt); bis dahin meldet ihn die Etappenwache.
            auftrag.TonnenGefahren, auftrag.Tonnen, auftrag.FaelligAm, jetzt.Faehrt,
            // Die Ziele: die Plätze der Firma, zu der die Etappe fährt (Kaufstädte).
            [.. Plaetze(ich, auftrag.Spiel, jetzt.Nach, jetzt.NachFirma).Select(p => new Zielpunkt(p.Platz.X, p.Platz.Z))],
            Erkennung: erkannt ? Fahrterkennungsstand.Erkannt : Fahrterkennungsstand.Keine, Erkennungstext: erkennungstext,
            Kette: offen.Where(p => p.Auftrag?.Id == auftrag.Id)
                .Select(p => new Planfahrt(p.Etappe.Art, p.Etappe.Von, p.Etappe.VonFirma, p.Etappe.Nach, p.Etappe.NachFirma, p.Etappe.Tonnen, auftrag.Fracht)).ToArray());
    }

    /// <summary>Merkt Tacho und Ort des Beginns einer Etappe oder Leerfahrt, gegen die ihre Ankunft gerechnet wird.</summary>
    private static void Beginn(Ich ich, int id, Etappenbeginn beginn)
    {
        var beginne = ich.Lager.Sammlung("etappenbeginne");
        beginne.RemoveAll(o => (int?)o["id"] == id);
        beginne.Add(JsonSerializer.SerializeToNode(beginn, Lager.Json)!.AsObject());
        beginne[^1]["id"] = id;
    }

    /// <summary>
    /// Warum die Ankunft nicht zählt ("" wenn sie zählt), nach den Ankunftsregeln: ohne Sprung und mit so vielen km auf dem Tacho seit dem
    /// Beginn, wie die Luftlinie vom Ort des Beginns verlangt; dazu die km auf dem Tacho seit dem Beginn.
    /// </summary>
    private static (string Grund, double Km) Gewertet(Ich ich, int id, Ankunftsmeldung m)
    {
        var beginn = ich.Lager.Sammlung("etappenbeginne").FirstOrDefault(o => (int?)o["id"] == id)?.Deserialize<Etappenbeginn>(Lager.Json);
        return (Ankunftsregeln.Grund(m.Sprung, beginn is null || Ankunftsregeln.KilometerReichen(m.TachoKm - beginn.TachoKm, m.FaehreKm,
            Ankunftsregeln.MindestKm(beginn.X, beginn.Z, m.X, m.Z))), beginn is null ? 0 : m.TachoKm - beginn.TachoKm);
    }

    private static void AendereEtappe(Ich ich, int id, Func<Etappe, Etappe> wie)
    {
        var (auftrag, _) = Meine(ich).FirstOrDefault(p => p.Etappe.Id == id);
        if (auftrag is null) throw Fehler.NichtDa();
        Setze(ich, auftrag with
        {
            Zuteilungen = auftrag.Zuteilungen.Select(z => z with { Etappen = z.Etappen.Select(e => e.Id == id ? wie(e) : e).ToArray() }).ToArray(),
        });
    }

    /// <summary>
    /// Die Ankunft einer Etappe des Anrufers: sie ist gefahren. Zählt sie und war sie beladen, kommen ihre Tonnen auf Auftrag und Zuteilung,
    /// und die Kasse der Firma bekommt den Anteil am Preis (Disporegeln.Auszahlung, die letzte Fahrt den Rest) ohne den Abzug für den
    /// Verzug (Strafprozent, StrafeCents). Sind alle Tonnen gefahren und alle Etappen erledigt, ist der Auftrag erledigt.
    /// </summary>
    private static void Ankunft(Ich ich, Melder melder, Fahrauftrag auftrag, Etappe etappe, bool zaehlt)
    {
        var tonnen = zaehlt && etappe.Beladen ? etappe.Tonnen : 0;
        auftrag = auftrag with
        {
            TonnenGefahren = auftrag.TonnenGefahren + tonnen,
            Zuteilungen = [.. auftrag.Zuteilungen.Select(z => z.Etappen.All(e => e.Id != etappe.Id) ? z : z with
            {
                FahrtenErledigt = z.FahrtenErledigt + (tonnen > 0 ? 1 : 0), TonnenGefahren = z.TonnenGefahren + tonnen,
                Etappen = [.. z.Etappen.Select(e => e.Id == etappe.Id ? e with { Faehrt = false, Erledigt = true } : e)],
            })],
        };
        var gefahren = auftrag.Tonnen is { } gesamt and > 0 ? auftrag.TonnenGefahren >= gesamt : auftrag.AlleEtappen.Where(e => e.Beladen).All(e => e.Erledigt);
        if (tonnen > 0 && auftrag.PreisCents is { } preis and > 0)
        {
            var auszahlung = Disporegeln.Auszahlung(preis, auftrag.Zuteilungen.Sum(z => z.FahrtenGeplant), auftrag.AusgezahltCents + auftrag.StrafeCents, gefahren);
            var strafe = Disporegeln.StrafeCents(auszahlung, Disporegeln.Strafprozent(auftrag.FaelligAm, DateTime.UtcNow));
            auftrag = auftrag with { AusgezahltCents = auftrag.AusgezahltCents + auszahlung - strafe, StrafeCents = auftrag.StrafeCents + strafe };
            if (auszahlung > strafe)
                Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, auftrag.Spiel == 1 ? Waehrung.Ats : Waehrung.Ets2, auszahlung - strafe,
                    $"Dispo-Auftrag #{auftrag.Id}: {auftrag.Fracht}, {etappe.Von} → {etappe.Nach}", ich.Nutzer.Name, "JobIncome");
        }
        if (gefahren && auftrag.AlleEtappen.All(e => e.Erledigt)) auftrag = auftrag with { Zustand = Fahrauftragszustand.Erledigt };
        Setze(ich, auftrag);
        // Ein erledigter Fahrauftrag für Teile bringt sie ins Lager der Niederlassung.
        Niederlassungen.Lagerstand(ich);
        // Der Anhänger steht danach am Ziel der Etappe.
        if (auftrag.Zuteilungen.FirstOrDefault(z => z.Etappen.Any(e => e.Id == etappe.Id)) is { AnhaengerId: > 0 } zuteilung)
            Abstellen(ich, melder, zuteilung.AnhaengerId, etappe.Nach, etappe.NachFirma);
        melder.AnFirma(ich.FirmaId, "DispoGeaendert");
    }

    /// <summary>Stellt den Anhänger in seiner Niederlassung als dort abgestellt ein und meldet AnhaengerGeaendert.</summary>
    private static void Abstellen(Ich ich, Melder melder, int anhaengerId, string stadt, string firma)
    {
        var zweige = ich.Lager.Sammlung("niederlassungen").Where(o => (int?)o[Lager.Firmenfeld] == ich.FirmaId);
        foreach (var f in zweige.SelectMany(o => o["anhaengerliste"]?.AsArray() ?? []).OfType<System.Text.Json.Nodes.JsonObject>()
                     .Where(f => (int?)f["id"] == anhaengerId))
            (f["abstellstadt"], f["abstellfirma"], f["abgestelltAm"]) = (stadt, firma, DateTime.UtcNow);
        melder.AnFirma(ich.FirmaId, "AnhaengerGeaendert");
    }

    /// <summary>
    /// Eine Ablieferung des Anrufers ist die Ankunft seiner nächsten beladenen Etappe zwischen denselben Städten
    /// (Disporegeln.NaechsteBeladene); wahr, wenn es sie gab, die Fahrt also disponiert war.
    /// </summary>
    public static bool Abgeliefert(Ich ich, Melder melder, string von, string nach)
    {
        var meine = Meine(ich).ToArray();
        if (Disporegeln.NaechsteBeladene(meine.Select(p => p.Etappe), von, nach) is not { } etappe) return false;
        Ankunft(ich, melder, meine.First(p => p.Etappe.Id == etappe.Id).Auftrag, etappe, true);
        return true;
    }

    /// <summary>
    /// Der Fahrauftrag für Teile, die die Spedition selbst holt oder umlagert: von der Abholfirma oder der Niederlassung, aus der sie kommen,
    /// zur Niederlassung, die sie bestellt hat, mit der Fracht, die das Spiel dafür lädt (Frachtvorschlag), und dem Gewicht der Teile.
    /// </summary>
    public static void Teilefahrt(Ich ich, Melder melder, Teilebestellung bestellung, Niederlassungszeile nach)
    {
        NeuerAuftrag(ich, Neu(ich, nach.Spiel, bestellung.VonStadt, bestellung.VonFirma, nach.Stadt, nach.Firma, Frachtvorschlag.FuerTeil(bestellung.Teil),
            (decimal)Lagerregeln.GewichtKg(bestellung.Teil, bestellung.Menge) / 1000m, Km(ich, nach.Spiel, bestellung.VonStadt, nach.Stadt),
            Ladungsart.Plane) with { Bemerkung = bestellung.Mengentext }, ich.MeineFirma.Id);
        ich.Lager.Sammlung(Auftraege)[^1]["teilebestellung"] = bestellung.Id;
        melder.AnFirma(ich.FirmaId, "DispoGeaendert");
    }

    /// <summary>Eine abgebrochene Teilebestellung nimmt ihren Fahrauftrag aus der Dispo, wie ihn das Löschen dort nähme.</summary>
    public static void OhneTeilefahrt(Ich ich, Melder melder, Teilebestellung bestellung)
    {
        if (ich.Lager.Eintraege(Auftraege, ich.FirmaId).FirstOrDefault(o => (int?)o["teilebestellung"] == bestellung.Id) is not { } fahrt) return;
        Loesche(ich, melder, fahrt.Deserialize<Fahrauftrag>(Genau)!);
        melder.AnFirma(ich.FirmaId, "DispoGeaendert");
    }

    /// <summary>Löscht einen Fahrauftrag und meldet es seinen Fahrern.</summary>
    private static void Loesche(Ich ich, Melder melder, Fahrauftrag auftrag)
    {
        // Ein begonnener Auftrag kostet die Strafe, die die Seite ansagt (Fahrauftrag.Loeschstrafe nach Disporegeln.Loeschstrafe).
        if (auftrag.Loeschstrafe > 0)
            Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, auftrag.Spiel == 1 ? Waehrung.Ats : Waehrung.Ets2, -auftrag.Loeschstrafe,
                $"Dispo-Auftrag #{auftrag.Id} gelöscht: {auftrag.Fracht}", ich.Nutzer.Name);
        ich.Lager.Entferne(Auftraege, auftrag.Id, ich.FirmaId);
        foreach (var z in auftrag.Zuteilungen) melder.AnNutzer(z.FahrerId, "DispoGeaendert");
    }

    /// <summary>Die Buslinien der Firma; eine offene, deren Frist um ist, ist abgelaufen (Buslinienregeln.Status).</summary>
    private static Buslinienplan[] Buslinien(Ich ich)
    {
        foreach (var linie in ich.Lager.Liste<Buslinienplan>("buslinien", ich.FirmaId))
        {
            var status = Buslinienregeln.Status(linie.Bis, linie.Status == Buslinienstatus.Unterwegs, linie.Status == Buslinienstatus.Gefahren, DateTime.UtcNow);
            if (status != linie.Status) ich.Lager.Setze("buslinien", linie.Id, linie with { Status = status }, ich.FirmaId);
        }
        return ich.Lager.Liste<Buslinienplan>("buslinien", ich.FirmaId);
    }

    /// <summary>
    /// Was der Spielstand-Schreiber braucht; die Kennungen des Spiels sind die Namen in Kleinschrift. Lade- und Abladeplatz wählt
    /// Platzwahl aus den Plätzen der Firmen, die der Dienst kennt (Kaufstädte, unter "plaetze" ihrer Firmen).
    /// </summary>
    private static Spielstandauftrag Spielstand(Ich ich, Fahrauftrag a, Etappe e)
    {
        var (laden, abladen) = (Plaetze(ich, a.Spiel, e.Von, e.VonFirma), Plaetze(ich, a.Spiel, e.Nach, e.NachFirma));
        return new(e.Id, a.Spiel, a.Ladung, a.Fracht, Kennung(a.Fracht), e.VonFirma, e.Von, Kennung(e.VonFirma), Kennung(e.Von), e.NachFirma,
            e.Nach, Kennung(e.NachFirma), Kennung(e.Nach), e.Km ?? a.Km ?? 0, Platzwahl.Ladeplatz(laden, a.Ladung), Platzwahl.Abladeplatz(abladen),
            Platzwahl.Abladeplatzmittel(abladen), Tonnen: e.Tonnen);
    }

    private static Firmenplatz[] Plaetze(Ich ich, int spiel, string stadt, string firma) => [.. ich.Lager.Sammlung("kaufstaedte")
        .Where(o => (int?)o["spiel"] == spiel && string.Equals((string?)o["stadt"], stadt, StringComparison.OrdinalIgnoreCase))
        .SelectMany(o => o["firmen"]?.AsArray() ?? []).Where(f => string.Equals((string?)f?["name"], firma, StringComparison.OrdinalIgnoreCase))
        .SelectMany(f => f?["plaetze"]?.Deserialize<Firmenplatz[]>(Lager.Json) ?? [])];

    private static string Kennung(string name) => name.Trim().ToLowerInvariant().Replace(' ', '_');

    /// <summary>Wo der Anhänger am Ende seiner Kette steht und welche Frachten dort auf ihn passen (Eigenfrachtregeln).</summary>
    private static Frachtabhier Abhier(Ich ich, Dispoanhaenger a)
    {
        var (stadt, firma) = Ende(ich, a);
        var (frachten, zuordnungen, km) = Frachtwissen(ich, a, stadt);
        return new Frachtabhier(a.Id, a.Spiel, stadt, firma, a.Kapazitaet, Eigenfrachtregeln.Baue(firma,
            Firmen(ich, a.Spiel, stadt).Select(f => new Spielfirma(f, Kennung(f))),
            Orte(ich, a.Spiel).Where(o => o.Firma.Length > 0).Distinct().Select(o => new Ortsfirma(o.Stadt, o.Firma, Kennung(o.Firma))),
            km, frachten, zuordnungen, a.Kapazitaet, a.Ladung, a.Spiel));
    }

    /// <summary>
    /// Die Hinfracht, zu der auf dem Anhänger eine Rückfracht geht (Rueckfrachtregeln.Moeglich); hat sie schon eine, rueckfracht_da,
    /// sonst keine_rueckfracht.
    /// </summary>
    private static Fahrauftrag Rueckfrachthin(Ich ich, int id, int anhaengerId)
    {
        var alle = Liste(ich.Lager, ich.MeineFirma.Id);
        var hin = alle.FirstOrDefault(a => a.Id == id) ?? throw Fehler.NichtDa();
        if (alle.Any(x => x.RueckfrachtZu == hin.Id && x.Zustand != Fahrauftragszustand.Abgebrochen)) throw Fehler.Ungueltig("rueckfracht_da");
        return Rueckfrachtregeln.Moeglich(hin, anhaengerId, alle) ? hin : throw Fehler.Ungueltig("keine_rueckfracht");
    }

    /// <summary>Die Rückfracht zur Hinfracht: von deren Ziel zu deren Start, mit den Frachten, die dort auf den Anhänger passen.</summary>
    private static Rueckfrachtauswahl Rueckauswahl(Ich ich, Fahrauftrag hin, Dispoanhaenger a)
    {
        var (frachten, zuordnungen, km) = Frachtwissen(ich, a, hin.NachStadt);
        var strecke = hin.Km ?? km.GetValueOrDefault(hin.VonStadt);
        Spielfirma[] In(string stadt) => [.. Firmen(ich, hin.Spiel, stadt).Select(f => new Spielfirma(f, Kennung(f)))];
        return new Rueckfrachtauswahl(hin.Id, hin.Spiel, hin.NachStadt, hin.VonStadt, a.Kapazitaet, strecke,
            Frachtmarktregeln.PreisCents(strecke, a.Kapazitaet, a.Ladung), Rueckfrachtregeln.Baue(In(hin.NachStadt), In(hin.VonStadt), frachten, zuordnungen));
    }

    /// <summary>Das Ende der Kette des Anhängers: das Ziel seiner letzten offenen Fahrt oder Leerfahrt, sonst sein Standort.</summary>
    private static (string Stadt, string Firma) Ende(Ich ich, Dispoanhaenger a) =>
        Kette(ich, a).Select(e => (e.Nach, e.NachFirma)).DefaultIfEmpty((a.Stadt, a.Firma)).Last();

    /// <summary>Die Kettenstelle hinter der Kette des Anhängers; gleiche Stellen fahren als Sammelladung (Trailerzeile.BaueKette).</summary>
    private static long Naechste(Ich ich, Dispoanhaenger a) => Kette(ich, a).Select(e => e.Kettenstelle).DefaultIfEmpty(-1).Max() + 1;

    /// <summary>Die offenen Fahrten und Leerfahrten des Anhängers in der Reihenfolge, in der die Dispo seine Kette legt.</summary>
    private static IEnumerable<Etappe> Kette(Ich ich, Dispoanhaenger a) =>
        Liste(ich.Lager, ich.MeineFirma.Id).Where(x => x.IstUebernommen).SelectMany(x => x.Zuteilungen).Where(z => z.AnhaengerId == a.Id)
            .OrderBy(z => z.ZuteilungId).SelectMany(z => z.Etappen.Where(e => !e.Erledigt))
            .Concat(ich.Lager.Liste<Dispoleerfahrt>("leerfahrten", ich.MeineFirma.Id).Where(l => l.AnhaengerId == a.Id).Select(l => l.AlsEtappe()))
            .OrderBy(e => e.Kettenstelle);

    /// <summary>
    /// Was der Dienst über Frachten weiß (Frachtbörse, Aufträge, gefahrene Fahrten): welche Firma welche auf den Anhänger passende
    /// Fracht verlädt oder annimmt, und die km von der Stadt zu den anderen Städten.
    /// </summary>
    private static (Dictionary<string, string> Frachten, Frachtzuordnung[] Zuordnungen, Dictionary<string, int> Km) Frachtwissen(Ich ich,
        Dispoanhaenger a, string stadt)
    {
        var bekannt = Strecken(ich, a.Spiel);
        bekannt.RemoveAll(x => Frachtkatalog.Ladung(x.Fracht) != a.Ladung);
        bool Hier(string s) => string.Equals(s, stadt, StringComparison.OrdinalIgnoreCase);
        return (bekannt.Select(x => x.Fracht).DistinctBy(Kennung).ToDictionary(Kennung),
            [.. bekannt.SelectMany(x => new[] { new Frachtzuordnung(Kennung(x.VonFirma), Kennung(x.Fracht), Rueckfrachtregeln.Verlaedt),
                new Frachtzuordnung(Kennung(x.NachFirma), Kennung(x.Fracht), Rueckfrachtregeln.NimmtAn) })],
            bekannt.Where(x => x.Km > 0 && Hier(x.VonStadt) != Hier(x.NachStadt)).GroupBy(x => Hier(x.VonStadt) ? x.NachStadt : x.VonStadt, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Min(x => x.Km), StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Die Strecken, die der Dienst kennt: Frachtbörse, Aufträge, gefahrene Fahrten.</summary>
    private static List<(string VonStadt, string VonFirma, string NachStadt, string NachFirma, string Fracht, int Km)> Strecken(Ich ich, int spiel) =>
    [
        .. Angebote(ich, spiel).Select(x => (x.VonStadt, x.VonFirma, x.NachStadt, x.NachFirma, x.Fracht, x.Km)),
        .. Liste(ich.Lager, ich.FirmaId).Where(x => x.Spiel == spiel).Select(x => (x.VonStadt, x.VonFirma, x.NachStadt, x.NachFirma, x.Fracht, x.Km ?? 0)),
        .. ich.Lager.Liste<JobRow>("fahrten", ich.FirmaId).Where(f => (int)f.Game == spiel)
            .Select(f => (f.SourceCity, f.SourceCompany, f.DestinationCity, f.DestinationCompany, f.CargoName, (int)f.PlannedDistanceKm)),
    ];

    /// <summary>Die kürzesten bekannten km zwischen zwei Städten, in der einen oder anderen Richtung; sonst keine.</summary>
    private static int? Km(Ich ich, int spiel, string von, string nach)
    {
        bool Gleich(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        return Strecken(ich, spiel).Where(x => x.Km > 0 && (Gleich(x.VonStadt, von) && Gleich(x.NachStadt, nach) || Gleich(x.VonStadt, nach) && Gleich(x.NachStadt, von)))
            .Select(x => (int?)x.Km).Min();
    }

    /// <summary>Die Firmen, die der Dienst in einer Stadt kennt.</summary>
    private static IEnumerable<string> Firmen(Ich ich, int spiel, string stadt) => Orte(ich, spiel)
        .Where(o => string.Equals(o.Stadt, stadt, StringComparison.OrdinalIgnoreCase)).Select(o => o.Firma).Where(f => f.Length > 0).Distinct();

    /// <summary>Städte und Firmen, die der Dienst kennt: Kaufstädte, Frachtbörse, Niederlassungen.</summary>
    private static IEnumerable<(string Stadt, string Firma)> Orte(Ich ich, int spiel) =>
        ich.Lager.Liste<Kaufstadt>("kaufstaedte", null).Where(s => s.Spiel == spiel)
            .SelectMany(s => (ich.Lager.Sammlung("kaufstaedte").First(o => (int?)o["id"] == s.Id)["firmen"]?.AsArray() ?? [])
                .Select(f => (s.Stadt, (string?)f?["name"] ?? "")).Append((s.Stadt, "")))
            .Concat(Angebote(ich, spiel).SelectMany(a => new[] { (a.VonStadt, a.VonFirma), (a.NachStadt, a.NachFirma) }))
            .Concat(ich.FirmaId is null ? [] : Niederlassungen.Meine(ich).Where(n => n.Spiel == spiel).Select(n => (n.Stadt, n.Firma)));
}
