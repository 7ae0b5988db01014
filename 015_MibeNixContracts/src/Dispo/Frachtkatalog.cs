/*
 * Holds a fixed catalogue of freight kinds, each with a load type and a tonnage range, and the
 * rules for building a freight market from it. Names are looked up in the catalogue
 * case-insensitively, and unknown names fall back to the tarpaulin load type. Frachtmarktregeln
 * turns a catalogue entry and random values in 0..1 into tonnages and deadlines, and prices an
 * offer in cents from distance, weight and load type. The pricing depends on
 * Disporegeln.AnzahlFahrten for the number of trips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static MibeNix.Contracts.Dispo.Ladungsart;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// MinTonnen and MaxTonnen bound the tonnage that Tonnen draws for this kind.
/// </summary>
public sealed record Frachtart(string Name, Ladungsart Ladung, decimal MinTonnen, decimal MaxTonnen);

public static class Frachtkatalog
{
    /// <summary>
    /// Trims the query and compares case-insensitively, returning the first entry with that name;
    /// blank or unknown names give null.
    /// </summary>
    public static Frachtart? Finde(string name) =>
        string.IsNullOrWhiteSpace(name)
            ? null
            : Alle.FirstOrDefault(art => string.Equals(art.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unknown or blank names are treated as Plane, so callers always get a load type.
    /// </summary>
    public static Ladungsart Ladung(string name) =>
        Finde(name)?.Ladung ?? Ladungsart.Plane;

    public static readonly IReadOnlyList<Frachtart> Alle =
    [
        new Frachtart("Bauholz", Plane, 6m, 24m),
        new Frachtart("Holzbalken", Plane, 8m, 24m),
        new Frachtart("Möbel", Plane, 3m, 16m),
        new Frachtart("Flach verpackte Möbel", Plane, 4m, 18m),
        new Frachtart("Papier", Plane, 8m, 24m),
        new Frachtart("Büropapier", Plane, 6m, 22m),
        new Frachtart("Bücher", Plane, 5m, 20m),
        new Frachtart("Getränke", Plane, 8m, 24m),
        new Frachtart("Bier", Plane, 8m, 24m),
        new Frachtart("Mineralwasser", Plane, 10m, 24m),
        new Frachtart("Elektronik", Plane, 3m, 14m),
        new Frachtart("Computer", Plane, 3m, 12m),
        new Frachtart("Fernsehgeräte", Plane, 3m, 12m),
        new Frachtart("Haushaltsgeräte", Plane, 5m, 18m),
        new Frachtart("Autoteile", Plane, 5m, 20m),
        new Frachtart("Reifen", Plane, 4m, 16m),
        new Frachtart("LKW-Reifen", Plane, 6m, 18m),
        new Frachtart("Kleidung", Plane, 3m, 12m),
        new Frachtart("Arbeitskleidung", Plane, 3m, 12m),
        new Frachtart("Dämmplatten", Plane, 3m, 10m),
        new Frachtart("Dachziegel", Plane, 10m, 24m),
        new Frachtart("Glasscheiben", Plane, 8m, 22m),
        new Frachtart("Metallspulen", Plane, 12m, 26m),
        new Frachtart("Bewehrungsstahl", Plane, 12m, 26m),
        new Frachtart("Eisenrohre", Plane, 10m, 24m),
        new Frachtart("Kunststoffrohre", Plane, 4m, 14m),
        new Frachtart("Maschinenteile", Plane, 6m, 20m),
        new Frachtart("Postpakete", Plane, 3m, 14m),
        new Frachtart("Leere Paletten", Plane, 3m, 10m),
        new Frachtart("Düngemittel", Plane, 10m, 24m),
        new Frachtart("Saatgut-Bigbags", Plane, 8m, 22m),
        new Frachtart("Kartoffeln", Plane, 8m, 24m),
        new Frachtart("Getreide", Plane, 10m, 25m),
        new Frachtart("Kies", Plane, 12m, 26m),
        new Frachtart("Zement", Plane, 12m, 26m),
        new Frachtart("Fleisch", Kuehl, 6m, 20m),
        new Frachtart("Hühnerfleisch", Kuehl, 6m, 20m),
        new Frachtart("Rindfleisch", Kuehl, 6m, 20m),
        new Frachtart("Käse", Kuehl, 4m, 18m),
        new Frachtart("Milchprodukte", Kuehl, 6m, 20m),
        new Frachtart("Joghurt", Kuehl, 4m, 18m),
        new Frachtart("Butter", Kuehl, 4m, 16m),
        new Frachtart("Frischer Fisch", Kuehl, 4m, 16m),
        new Frachtart("Meeresfrüchte", Kuehl, 3m, 14m),
        new Frachtart("Gemüse", Kuehl, 6m, 22m),
        new Frachtart("Früchte", Kuehl, 6m, 22m),
        new Frachtart("Äpfel", Kuehl, 8m, 22m),
        new Frachtart("Medizinische Impfstoffe", Kuehl, 2m, 8m),
        new Frachtart("Diesel", Tank, 10m, 26m),
        new Frachtart("Benzin", Tank, 10m, 26m),
        new Frachtart("Heizöl", Tank, 10m, 26m),
        new Frachtart("Milch", Tank, 10m, 24m),
        new Frachtart("Fruchtsaft", Tank, 8m, 22m),
        new Frachtart("Chemikalien", Tank, 8m, 24m),
        new Frachtart("Motoröl", Tank, 8m, 22m),
        new Frachtart("Rohöl", Tank, 12m, 26m),
        new Frachtart("Lauge", Tank, 8m, 22m),
        new Frachtart("LPG", Tank, 8m, 20m),
        new Frachtart("Bagger JCB 245XR", Tieflader, 24m, 26m),
        new Frachtart("Radlader", Tieflader, 14m, 20m),
        new Frachtart("Planierraupe", Tieflader, 18m, 26m),
        new Frachtart("Mobilkran", Tieflader, 30m, 48m),
        new Frachtart("Raupenbagger", Tieflader, 22m, 36m),
        new Frachtart("Betonträger", Tieflader, 20m, 40m),
        new Frachtart("Generator", Tieflader, 10m, 22m),
        new Frachtart("Kipplaster", Tieflader, 16m, 28m),
        new Frachtart("Gabelstapler", Tieflader, 4m, 12m),
        new Frachtart("Industriekondensator", Tieflader, 20m, 45m),
    ];

    /// <summary>
    /// Refers to the same list instance as Alle, so every catalogue entry can appear on the market.
    /// </summary>
    public static readonly IReadOnlyList<Frachtart> Marktfaehig = Alle;
}

public static class Frachtmarktregeln
{
    public const int Zielgroesse = 150;

    public const int AnschlussMindestens = 4;

    public const int DlcMindestens = 50;

    /// <summary>Kürzeste Strecke mit Angebot, in Kilometern.</summary>
    public const int MindestKm = 50;

    /// <summary>Längste Strecke mit Angebot, in Kilometern.</summary>
    public const int HoechstKm = 3500;

    public const int FristTageMindestens = 1;

    /// <summary>
    /// GueltigBis yields 1 to 3 days, which matches these two bounds.
    /// </summary>
    public const int FristTageHoechstens = 3;

    private const long VolleCentsJeKm = 9000L;

    private const long RueckCentsJeKm = 3000L;

    public const int Preisart = 1;

    private const long CentsJeTonneUndKm = 60L;

    private const long AnfahrtCents = 15000L;

    public const decimal MarktTonnenMindestens = 5m;

    public const decimal MarktTonnenHoechstens = 300m;

    /// <summary>
    /// Die Anzahl der Angebote, die eine Firma in einer Stadt bereit hält.
    /// </summary>
    public static int AngeboteAb(IEnumerable<Frachtangebot> markt, int spiel, string stadt, string firma,
        Ladungsart ladung) =>
        markt.Count(angebot => angebot.Spiel == spiel && angebot.Ladung == ladung
            && string.Equals(angebot.VonStadt, stadt, StringComparison.OrdinalIgnoreCase)
            && string.Equals(angebot.VonFirma, firma, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Unlike the overload over offers, this adds up each matching stelle's Anzahl instead of
    /// counting entries, with the same case-insensitive town and company match.
    /// </summary>
    public static int AngeboteAb(
        IEnumerable<Angebotsstelle> stellen, int spiel, string stadt, string firma, Ladungsart ladung) =>
        stellen.Where(stelle => stelle.Spiel == spiel && stelle.Ladung == ladung
            && string.Equals(stelle.Stadt, stadt, StringComparison.OrdinalIgnoreCase)
            && string.Equals(stelle.Firma, firma, StringComparison.OrdinalIgnoreCase))
            .Sum(stelle => stelle.Anzahl);

    /// <summary>
    /// Taking everything always works; otherwise both the part taken and the remainder must be at
    /// least 5 t. With 12 t in total, 6 t passes, while 8 t fails because only 4 t would be left.
    /// </summary>
    public static bool TeilmengeTaugt(decimal gesamt, decimal teil) =>
        teil == gesamt || (teil >= 5m && gesamt - teil >= 5m);

    /// <summary>
    /// Scales the price by the share taken and rounds half away from zero; with 975000 cents, 24 t
    /// and 6 t taken this gives 243750. A non-positive total or a share at or above the total
    /// returns the full price.
    /// </summary>
    public static long Teilpreis(long preisCents, decimal gesamt, decimal teil) =>
        gesamt <= 0m || teil >= gesamt
            ? preisCents
            : (long)Math.Round(preisCents * teil / gesamt, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Preis des Angebots in Cent, auf volle 10 Euro abgerundet. Volle Fahrten
    /// zum vollen Satz samt Anfahrt, jede weitere zum Rückfahrsatz, dazu das
    /// Gewicht je Tonne und Kilometer und ein Aufschlag je Ladungsart.
    /// </summary>
    public static long PreisCents(int km, decimal tonnen, Ladungsart ladung)
    {
        // The trip count is computed for a vehicle capacity of 27 t.
        var fahrten = Disporegeln.AnzahlFahrten(tonnen, 27m);
        // Negative distances are priced as zero kilometres, so only the approach fee per trip
        // remains.
        var strecke = Math.Max(km, 0);
        var volle = VolleCentsJeKm * strecke + AnfahrtCents;
        var rueck = Math.Max(0, fahrten - 1) * RueckCentsJeKm * strecke;
        // With a single trip, 100 km and 10 t: 915000 + 0 + 600 × 100 = 975000 cents.
        var cents = fahrten * volle + rueck + (long)Math.Round(CentsJeTonneUndKm * tonnen) * strecke;
        var faktor = ladung switch
        {
            Tank => 1.10m,
            Tieflader => 1.30m,
            Kuehl => 1.15m,
            _ => 1m,
        };
        // Kuehl turns 975000 into 1121250; the next line drops the remainder modulo 1000 cents,
        // giving 1121000.
        var gesamt = (long)Math.Round(cents * faktor);
        return gesamt - gesamt % 1000L;
    }

    public static decimal Tonnen(Frachtart art, double zufall)
    {
        var spanne = art.MaxTonnen - art.MinTonnen;
        // Picks a point in the range and rounds to the nearest half tonne. For Möbel (3–16 t) and
        // zufall 0.5: 3 + 13 × 0.5 = 9.5 t. The clamp keeps the result within MinTonnen and
        // MaxTonnen.
        return Math.Round((art.MinTonnen + spanne * (decimal)Math.Clamp(zufall, 0d, 1d)) * 2m,
            MidpointRounding.AwayFromZero) / 2m;
    }

    public static decimal Markttonnen(Frachtart art, double zufall)
    {
        // Squaring the random value pushes most results toward the lower end of the market range.
        var anteil = (decimal)Math.Pow(Math.Clamp(zufall, 0d, 1d), 2d);
        // For zufall 0.5: 5 + 295 × 0.25 = 78.75, doubled 157.5, rounded away from zero to 158,
        // halved to 79 t.
        return Math.Round((MarktTonnenMindestens + (MarktTonnenHoechstens - MarktTonnenMindestens) * anteil) * 2m,
            MidpointRounding.AwayFromZero) / 2m;
    }

    public static decimal Anschlusstonnen(decimal kapazitaet, double zufall)
    {
        // Capacities below 5 t are replaced by 27 t.
        var voll = kapazitaet >= 5m ? kapazitaet : 27m;
        var mindest = Math.Max(5m, voll / 2m);
        var menge = mindest + (voll - mindest) * (decimal)Math.Clamp(zufall, 0d, 1d);
        // Rounds down to a half tonne and never exceeds the capacity. For 24 t and zufall 0.3: 12
        // + 12 × 0.3 = 15.6, floored to 15.5 t.
        return Math.Min(voll, Math.Floor(menge * 2m) / 2m);
    }

    /// <summary>
    /// Anything heavier than the 27 t used as trip capacity in PreisCents counts as a large order.
    /// </summary>
    public static bool IstGrossauftrag(decimal tonnen) => tonnen > 27m;

    public static DateTime GueltigBis(DateTime jetztUtc, double zufall)
    {
        // Clamping to 0.999 keeps the day count between 1 and 3; zufall 0.5 gives 1 + 1 = 2 days.
        var tage = 1 + (int)Math.Floor(Math.Clamp(zufall, 0d, 0.999) * 3d);
        // The deadline is 22:00 on that day, counted from midnight of the given date.
        return jetztUtc.Date.AddDays(tage).AddHours(22d);
    }

    /// <summary>
    /// Large orders get four more days than the normal deadline for the same random value.
    /// </summary>
    public static DateTime GrossauftragGueltigBis(DateTime jetztUtc, double zufall) =>
        GueltigBis(jetztUtc, zufall).AddDays(4d);

    /// <summary>
    /// Both bounds are inclusive, so exactly 50 km and exactly 3500 km both qualify.
    /// </summary>
    public static bool StreckeTaugt(double km) => km >= MindestKm && km <= HoechstKm;
}
