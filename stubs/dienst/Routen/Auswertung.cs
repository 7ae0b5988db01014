// Stand-in for the program's web service: statistics (api/statistik/*) and company goals (api/ziel/*), both counted
// from the delivered jobs in the collection "fahrten".
using System.Globalization;
using System.Text.Json;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Statistik;
using MibeNix.Contracts.Ziele;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Auswertung
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("api/statistik/speditionen", (int spiel, string? saison, Ich ich) => Speditionen(ich.Lager, spiel, Saison(saison)));

        app.MapGet("api/statistik/fahrer", (int spiel, string? saison, Ich ich) =>
            Spieler(ich.Lager, Geliefert(ich.Lager, spiel, Saison(saison)).Where(f => f.Firma == ich.MeineFirma.Id)));

        app.MapGet("api/statistik/spieler", (int spiel, string? saison, Ich ich) =>
            Spieler(ich.Lager, Geliefert(ich.Lager, spiel, Saison(saison))));

        app.MapGet("api/statistik/speditionsblatt", (int spiel, string? saison, Ich ich) =>
        {
            var firma = ich.MeineFirma;
            var s = Saison(saison);
            var eigene = Geliefert(ich.Lager, spiel, s).Where(f => f.Firma == firma.Id).ToArray();
            var rang = Speditionen(ich.Lager, spiel, s);
            var platz = Array.FindIndex(rang, z => z.Id == firma.Id) + 1;
            // Alle Mitglieder stehen in der Liste, wer in der Saison nicht gefahren ist mit leerer Zeile (Bestenliste stellt sie nach hinten).
            var fahrer = Spieler(ich.Lager, eigene);
            return new Speditionsstatistik([.. fahrer, .. ich.Lager.Mitglieder.Where(m => m.FirmaId == firma.Id && fahrer.All(z => z.Id != m.NutzerId))
                    .Select(m => Zeile(ich.Lager, m.NutzerId, []))],
                Summe(Vorsaison(ich.Lager, spiel, s).Where(f => f.Firma == firma.Id).ToArray()),
                Wochen(s, eigene), platz == 0 ? rang.Length + 1 : platz, Math.Max(rang.Length, ich.Lager.Firmen.Count));
        });

        app.MapGet("api/statistik/spieler/{id:int}", (int id, int? spiel, string? saison, Ich ich) =>
        {
            var nutzer = ich.Lager.NutzerMit(id);
            var s = Saison(saison);
            var alle = Geliefert(ich.Lager, spiel, s).ToArray();
            var eigene = alle.Where(f => f.Zeile.UserId == id).ToArray();
            var firma = ich.Lager.AktiveFirma(nutzer);
            var kopf = Spieler(ich.Lager, eigene).FirstOrDefault() ?? Zeile(ich.Lager, id, []);
            var rangAlle = Spieler(ich.Lager, alle);
            var rangFirma = Spieler(ich.Lager, alle.Where(f => f.Firma == firma?.Id));
            return new Spielerblatt(kopf,
                eigene.OrderByDescending(f => f.Zeile.FinishedAt).Take(15).Select(f => new Fahrtzeile(f.Zeile.Id, f.Zeile.CargoName,
                    f.Zeile.SourceCity, f.Zeile.DestinationCity, f.Zeile.StreckenKm, f.Zeile.Nettoerloes, f.Zeile.CargoDamagePercent,
                    (int)f.Zeile.Game, f.Zeile.FinishedAt, f.Zeile.Busfahrt)).ToArray(),
                new Spielerextra(Summe(Vorsaison(ich.Lager, spiel, s).Where(f => f.Zeile.UserId == id).ToArray()),
                    Wochen(s, eigene), Platz(rangFirma, id), rangFirma.Length, Platz(rangAlle, id), rangAlle.Length));
        });

        // — Ziele der Firma je Spiel (Sammlung "ziele", Speditionsziel) —

        app.MapGet("api/ziel", (Ich ich) => Ansicht(ich));

        app.MapPost("api/ziel", (Zielanlage anlage, Ich ich) =>
        {
            var firma = ich.MeineFirma.Id;
            var jetzt = DateTime.UtcNow;
            Darf(ich, Recht.ZielVerwalten);
            // Einen Bonus gibt nur mit, wer Bonuszahlungen verwalten darf (ZielViewModel.DarfBonus).
            if (anlage.Bonusart != Bonusart.Keiner) Darf(ich, Recht.GeldwechselnRecht);
            if (!Zielregeln.ZielGeht(anlage.Ziel)) throw Fehler.Ungueltig("ziel_ungueltig");
            if (!Zielregeln.FristGeht(anlage.LaeuftBis, jetzt)) throw Fehler.Ungueltig("frist_ungueltig");
            if (!Zielregeln.BonuswertGeht(anlage.Bonusart, anlage.Bonuswert)) throw Fehler.Ungueltig("bonus_ungueltig");
            if (Ziele(ich).Any(z => z.BeendetAm is null && Zielregeln.PasstZumSpiel(z.Spiel, anlage.Spiel)))
                throw Fehler.Ungueltig("laeuft_schon", "Für dieses Spiel läuft schon ein Ziel.");
            var spiel = Waehrung.Normalisiere(anlage.Spiel);
            ich.Lager.Neu("ziele", new Speditionsziel(0, anlage.Art == Zielart.Kilometer
                    ? $"{anlage.Ziel:N0} km" : $"{anlage.Ziel:N0} {Waehrung.Zeichen(spiel)}",
                Zielregeln.AlsCents(anlage.Ziel), 0, spiel, Zielzustand.Laeuft, anlage.Bonusart, anlage.Bonuswert,
                anlage.NurOhneFrachtschaden, anlage.HoechstSchaden, jetzt, anlage.LaeuftBis, null, anlage.Art), firma);
            return Ansicht(ich);
        });

        app.MapDelete("api/ziel/{spiel}", (string spiel, Ich ich) =>
        {
            Darf(ich, Recht.ZielVerwalten);
            var ziel = Laufendes(ich, spiel);
            ich.Lager.Setze("ziele", ziel.Id, ziel with { Zustand = Zielzustand.Abgelaufen, BeendetAm = DateTime.UtcNow }, ich.FirmaId);
            return Ansicht(ich);
        });

        app.MapPut("api/ziel/{spiel}/ziel", (string spiel, Zielerhoehung erhoehung, Ich ich) =>
        {
            Darf(ich, Recht.ZielVerwalten);
            var ziel = Laufendes(ich, spiel);
            if (!Zielregeln.ErhoehungGeht(ziel.ZielCents, erhoehung.Ziel)) throw Fehler.Ungueltig("ziel_ungueltig");
            ich.Lager.Setze("ziele", ziel.Id, ziel with { ZielCents = Zielregeln.AlsCents(erhoehung.Ziel) }, ich.FirmaId);
            return Ansicht(ich);
        });
    }

    private sealed record Gelieferte(int? Firma, JobRow Zeile);

    /// <summary>Die Saison der Kennung; ohne Kennung (null) die Gesamtwertung seit Start, wie StatistikViewModel sie anfragt.</summary>
    private static Saison? Saison(string? kennung) => Saisonregeln.AusKennung(kennung ?? "");

    /// <summary>Die abgelieferten Fahrten eines Spiels (ohne Spiel: aller) in der Saison (ohne Saison: alle), mit ihrer Firma.</summary>
    private static IEnumerable<Gelieferte> Geliefert(Lager l, int? spiel, Saison? saison) =>
        l.Sammlung(Auftraege.Fahrten).Select(o => new Gelieferte((int?)o[Lager.Firmenfeld], o.Deserialize<JobRow>(Lager.Json)!))
            .Where(f => f.Zeile.Status == JobStatus.Abgeschlossen && (spiel is null || (int)f.Zeile.Game == spiel)
                        && (saison is null || f.Zeile.FinishedAt >= saison.Beginn && f.Zeile.FinishedAt < saison.Ende));

    /// <summary>Die Fahrten der Saison davor; die Gesamtwertung hat keine.</summary>
    private static IEnumerable<Gelieferte> Vorsaison(Lager l, int? spiel, Saison? saison) =>
        saison is null ? [] : Geliefert(l, spiel, saison.Vorige);

    /// <summary>
    /// Die Firmen mit ihren Fahrten; der Platz der Vorwoche ist ihr Platz nach Kilometern (Bestenliste.Sortiere) unter den Fahrten,
    /// die vor einer Woche schon abgeliefert waren. Level und Aussehen aus ihren XP und ihrer Wahl (Sammlungen "xp", "aussehen").
    /// </summary>
    private static Speditionszeile[] Speditionen(Lager l, int spiel, Saison? saison)
    {
        var vorwoche = Bestenliste.Sortiere(Firmenzeilen(Geliefert(l, spiel, saison).Where(f => f.Zeile.FinishedAt <= DateTime.UtcNow.AddDays(-7))),
            Sortierart.Kilometer).Select(z => z.Id).ToList();
        return Firmenzeilen(Geliefert(l, spiel, saison)).Select(z =>
        {
            var aussehen = l.Eintrag<Aussehenwunsch>("aussehen", z.Id, z.Id) ?? new Aussehenwunsch();
            return z with
            {
                PlatzVorwoche = vorwoche.IndexOf(z.Id) + 1, Level = Xpregeln.LevelAusXp(l.Liste<Xpeintrag>("xp", z.Id).Sum(e => (long)e.Xp)),
                Rahmen = aussehen.Rahmen, Namensfarbe = aussehen.Namensfarbe, Symbol = aussehen.Symbol,
            };
        }).OrderByDescending(z => z.Erloes).ToArray();

        IEnumerable<Speditionszeile> Firmenzeilen(IEnumerable<Gelieferte> fahrten) => fahrten.Where(f => f.Firma is not null).GroupBy(f => f.Firma!.Value)
            .Select(g => new Speditionszeile(g.Key, l.Firmen.FirstOrDefault(f => f.Id == g.Key)?.Name ?? "", g.Count(),
                g.Sum(f => (double)f.Zeile.StreckenKm), g.Sum(f => f.Zeile.Nettoerloes), g.Select(f => f.Zeile.UserId).Distinct().Count(),
                g.Average(f => (double)f.Zeile.CargoDamagePercent)));
    }

    private static Spielerzeile[] Spieler(Lager l, IEnumerable<Gelieferte> fahrten) =>
        fahrten.GroupBy(f => f.Zeile.UserId).Select(g => Zeile(l, g.Key, g.Select(f => f.Zeile).ToArray()))
            .OrderByDescending(z => z.Erloes).ToArray();

    private static Spielerzeile Zeile(Lager l, int nutzerId, JobRow[] fahrten)
    {
        var nutzer = l.Nutzer.FirstOrDefault(n => n.Id == nutzerId);
        var firma = nutzer is null ? null : l.AktiveFirma(nutzer);
        var mitglied = firma is null ? null : l.Mitglieder.FirstOrDefault(m => m.FirmaId == firma.Id && m.NutzerId == nutzerId);
        var rolle = l.Rollen.FirstOrDefault(r => r.Id == mitglied?.RolleId);
        return new Spielerzeile(nutzerId, nutzer?.Name ?? fahrten.FirstOrDefault()?.DriverName ?? "", firma?.Name ?? "", fahrten.Length,
            fahrten.Sum(f => (double)f.StreckenKm), fahrten.Sum(f => f.Nettoerloes),
            fahrten.Length == 0 ? 0 : fahrten.Average(f => (double)f.CargoDamagePercent), rolle?.Name ?? "", rolle?.Farbe ?? "",
            fahrten.Max(f => f.FinishedAt));
    }

    private static int Platz(Spielerzeile[] rang, int id) => Array.FindIndex(rang, z => z.Id == id) + 1;

    private static Statistiksumme Summe(Gelieferte[] fahrten) =>
        new(fahrten.Length, fahrten.Sum(f => (double)f.Zeile.StreckenKm), fahrten.Sum(f => f.Zeile.Nettoerloes),
            fahrten.Length == 0 ? 0 : fahrten.Average(f => (double)f.Zeile.CargoDamagePercent),
            fahrten.Select(f => f.Zeile.UserId).Distinct().Count());

    /// <summary>Die Kalenderwochen der Saison mit ihren Fahrten; kommende Wochen als Zukunft. Die Gesamtwertung hat keine.</summary>
    private static Statistikwoche[] Wochen(Saison? saison, Gelieferte[] fahrten)
    {
        if (saison is null) return [];
        var wochen = new List<Statistikwoche>();
        for (var tag = saison.Beginn; tag < saison.Ende; tag = tag.AddDays(7 - ((int)tag.DayOfWeek + 6) % 7))
        {
            int jahr = ISOWeek.GetYear(tag), kw = ISOWeek.GetWeekOfYear(tag);
            var diese = fahrten.Where(f => f.Zeile.FinishedAt is { } e && ISOWeek.GetYear(e) == jahr && ISOWeek.GetWeekOfYear(e) == kw).ToArray();
            wochen.Add(new Statistikwoche(jahr, kw, diese.Sum(f => (double)f.Zeile.StreckenKm), diese.Sum(f => f.Zeile.Nettoerloes),
                diese.Length, tag > DateTime.UtcNow));
        }
        return wochen.ToArray();
    }

    /// <summary>Ziele stellt nur ein, beendet und erhöht nur, wer das Recht hat (ZielViewModel.DarfVerwalten); sonst forbidden.</summary>
    private static void Darf(Ich ich, Recht recht)
    {
        if (!Rechtekatalog.Erlaubt(ich.SessionUser.Permissions, recht)) throw Fehler.Verboten();
    }

    private static Speditionsziel[] Ziele(Ich ich) => ich.Lager.Liste<Speditionsziel>("ziele", ich.MeineFirma.Id);

    /// <summary>Das laufende Ziel des Spiels; ohne eines die Absage, die ZielViewModel kennt (kein_ziel).</summary>
    private static Speditionsziel Laufendes(Ich ich, string spiel) =>
        Ziele(ich).FirstOrDefault(z => z.BeendetAm is null && Zielregeln.PasstZumSpiel(z.Spiel, spiel)) ?? throw Fehler.Ungueltig("kein_ziel");

    /// <summary>Die Ziele der Firma mit dem Erreichten aus den Fahrten seit dem Start; ein erreichtes oder abgelaufenes endet
    /// und steht danach noch Zielregeln.NachleseTage Tage.</summary>
    private static Zielansicht Ansicht(Ich ich)
    {
        var jetzt = DateTime.UtcNow;
        var firma = ich.MeineFirma.Id;
        var tafeln = new List<Zieltafel>();
        foreach (var ziel in Ziele(ich).Where(z => z.BeendetAm is null || z.BeendetAm > jetzt.AddDays(-Zielregeln.NachleseTage))
                     .OrderByDescending(z => z.StartAt))
        {
            var bis = ziel.BeendetAm ?? ziel.LaeuftBis;
            var fahrten = ich.Lager.Liste<JobRow>(Auftraege.Fahrten, firma).Where(j => j.Status == JobStatus.Abgeschlossen
                && j.FinishedAt >= ziel.StartAt && j.FinishedAt <= bis && Zielregeln.PasstZumSpiel(Auftraege.Spiel(j.Game), ziel.Spiel)
                && Zielregeln.Zaehlt((decimal)j.CargoDamagePercent, ziel.NurOhneFrachtschaden, ziel.HoechstSchaden)).ToArray();
            long Wert(JobRow j) => ziel.Art == Zielart.Kilometer ? Zielregeln.AlsCents((decimal)j.StreckenKm) : Geld.Cents(j.Nettoerloes);
            var beitraege = fahrten.GroupBy(j => j.UserId).Select(g => new Zielbeitrag(g.Key,
                ich.Lager.Nutzer.FirstOrDefault(n => n.Id == g.Key)?.Name ?? g.First().DriverName,
                ich.Lager.Nutzer.FirstOrDefault(n => n.Id == g.Key)?.AvatarUrl ?? "", g.Sum(Wert), g.Count(), g.Sum(j => (decimal)j.StreckenKm)))
                .OrderByDescending(b => b.Cents).ToArray();
            var erreicht = beitraege.Sum(b => b.Cents);
            var stand = ziel with { ErreichtCents = erreicht };
            if (ziel.BeendetAm is null && (erreicht >= ziel.ZielCents || jetzt > ziel.LaeuftBis))
            {
                stand = stand with
                {
                    Zustand = erreicht >= ziel.ZielCents ? Zielzustand.Erreicht : Zielzustand.Abgelaufen,
                    BeendetAm = erreicht >= ziel.ZielCents ? jetzt : ziel.LaeuftBis,
                };
                ich.Lager.Setze("ziele", ziel.Id, stand, firma);
                // Ist das Ziel voll, bekommt die Firma Xpregeln.ZielXp und der Bonus wird sofort aus der Kasse ausgezahlt (Zielregeln.Verteile);
                // abgelaufen gibt es keinen.
                if (stand.Zustand == Zielzustand.Erreicht)
                {
                    ich.Lager.Neu("xp", new Xpeintrag(jetzt, Xpregeln.QuelleZiel, ziel.Id, Xpregeln.ZielXp, $"{Zielregeln.Titel} {ziel.Titel}", ich.MeineFirma.Name), firma);
                    foreach (var (nutzer, cents) in Zielregeln.Verteile(ziel.Bonusart, ziel.Bonuswert, beitraege, ziel.Art))
                    {
                        Geld.Buche(ich.Lager, Geld.Firmenkonto(firma), ziel.Spiel, -cents, $"Zielbonus {ziel.Titel}", beitraege.First(b => b.UserId == nutzer).Name);
                        Geld.Buche(ich.Lager, Geld.Privatkonto(nutzer), ziel.Spiel, cents, $"Zielbonus {ziel.Titel}", ich.MeineFirma.Name);
                    }
                }
            }
            tafeln.Add(new Zieltafel(stand, beitraege, beitraege.FirstOrDefault(b => b.UserId == ich.Nutzer.Id)?.Cents ?? 0));
        }
        return new Zielansicht(tafeln);
    }
}
