/*
 * Holds the thresholds and weights of the driving-style score and computes a Fahrerbewertung from
 * a collection of rated trips. Berechne sums the per-trip counters, turns them into rates per time
 * or distance, subtracts capped penalties from 100 and rounds the result. Stufe maps a score to
 * its tier text, and Fahrerbewertung reuses it together with these constants for its rows.
 */
namespace MibeNix.Contracts.Jobs;

public static class Fahrstilregeln
{
    public const int MindestFahrten = 3;

    /// <summary>Nur die letzten Fahrten zählen.</summary>
    public const int Fahrtenfenster = 30;
    public const int UeberLimitKmh = 10;
    public const double ZuSchnellFrei = 0.1;
    public const int VollbremsungKmh = 25;
    public const int VollbremsungAbKmh = 40;
    public const double Sparverbrauch = 40;

    public static readonly DateTime ZaehltAb = new(2026, 10, 25, 20, 15, 0, DateTimeKind.Utc);

    public static readonly TimeSpan Bremsfenster = TimeSpan.FromSeconds(1);
    public static readonly TimeSpan Bremssperre = TimeSpan.FromSeconds(3);

    public static string Stufe(int punkte) => punkte switch
    {
        >= 90 => Anzeigetext.Text("sehr sauber"),
        >= 75 => Anzeigetext.Text("sauber"),
        >= 55 => Anzeigetext.Text("durchwachsen"),
        _ => Anzeigetext.Text("ruppig")
    };

    public static Fahrerbewertung Berechne(IReadOnlyCollection<Bewertungsfahrt> fahrten)
    {
        // With no trips every figure is 0 and consumption is unknown, so the rating counts as not
        // meaningful.
        if (fahrten.Count == 0)
            return new Fahrerbewertung(0, 0, 0, 0, null, 0, 0, 0, 0, 0);

        // Negative per-trip values are treated as 0 before summing, here and in the sums below.
        var gesamtKm = fahrten.Sum(f => Math.Max(0, (double)f.Km));
        var fahrzeit = fahrten.Sum(f => (double)Math.Max(0, f.FahrSekunden));
        var zuSchnellzeit = fahrten.Sum(f => (double)Math.Max(0, f.ZuSchnellSekunden));
        var zuSchnellAnteil = fahrzeit > 0 ? zuSchnellzeit / fahrzeit : 0;
        var vollbremsungen = fahrten.Sum(f => (double)Math.Max(0, f.Vollbremsungen));
        var vollbremsungenJe100Km = gesamtKm > 0 ? vollbremsungen / gesamtKm * 100 : 0;
        // Consumption only uses trips with a liter reading and positive distance and divides by
        // their own distance, not by all kilometres; without any such trip it stays null.
        var mitVerbrauch = fahrten.Where(f => f.Liter is not null && f.Km > 0).ToList();
        var gesamtVerbrauchsKm = mitVerbrauch.Sum(f => (double)f.Km);
        var liter = gesamtVerbrauchsKm > 0
            ? mitVerbrauch.Sum(f => Math.Max(0, (double)f.Liter!.Value)) / gesamtVerbrauchsKm * 100
            : (double?)null;
        // Cargo damage is averaged per trip rather than weighted by distance, each value clamped
        // to 0–100.
        var ladungsschaden = fahrten.Average(f => Math.Clamp((double)f.Ladungsschaden, 0, 100));
        var bussgelderJe1000Km = gesamtKm > 0
            ? fahrten.Sum(f => (double)Math.Max(0, f.Bussgelder)) / gesamtKm * 1000
            : 0;
        var ohneLichtJe1000Km = gesamtKm > 0
            ? fahrten.Sum(f => (double)Math.Max(0, f.OhneLicht)) / gesamtKm * 1000
            : 0;
        var autopark = Anteil(fahrten.Select(f => f.Autopark));
        var autoload = Anteil(fahrten.Select(f => f.Autoload));
        // Each term has its own cap: too fast 40, full brakings 20, damage 20, fines 15, driving
        // without light 10, and autopark and autoload up to 5 each, taken from their percentages.
        var abzug = Math.Min(Sparverbrauch, Math.Max(0, zuSchnellAnteil - ZuSchnellFrei) * 100)
            + Math.Min(20, vollbremsungenJe100Km * 3)
            + Math.Min(20, ladungsschaden * 1.5)
            + Math.Min(15, bussgelderJe1000Km * 5)
            + Math.Min(10, ohneLichtJe1000Km * 5)
            + autopark / 100.0 * 5
            + autoload / 100.0 * 5;
        // Consumption only costs points above Sparverbrauch, one point per litre and at most 10;
        // for example 43 l per 100 km costs 3.
        var sparabzug = liter is { } verbrauch && verbrauch > Sparverbrauch
            ? Math.Min(10, verbrauch - Sparverbrauch)
            : 0;
        // The score is clamped to 0–100 before rounding, so heavy penalties end at 0 instead of
        // going negative.
        var punkte = (int)Math.Round(Math.Clamp(100 - abzug - sparabzug, 0, 100));

        // Rates are rounded to one decimal, and Gesamtkm and Gesamtfahrten keep their defaults.
        return new Fahrerbewertung(
            punkte,
            fahrten.Count,
            Math.Round(zuSchnellAnteil * 100, 1),
            Math.Round(vollbremsungenJe100Km, 1),
            liter is { } austestloserVerbrauch ? Math.Round(austestloserVerbrauch, 1) : null,
            Math.Round(ladungsschaden, 1),
            Math.Round(bussgelderJe1000Km, 1),
            Math.Round(ohneLichtJe1000Km, 1),
            autopark,
            autoload);
    }

    /// <summary>
    /// Gives the rounded percentage of true among the non-null values, ignoring unknowns; all
    /// unknown or empty gives 0. Example: true, false, null gives 50.
    /// </summary>
    private static int Anteil(IEnumerable<bool?> werte)
    {
        var bekannt = werte.Where(wert => wert.HasValue).ToList();
        return bekannt.Count == 0 ? 0 : (int)Math.Round(100.0 * bekannt.Count(wert => wert!.Value) / bekannt.Count);
    }
}
