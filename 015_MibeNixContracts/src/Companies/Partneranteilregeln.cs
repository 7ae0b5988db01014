using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was eine Anteilsregel auszahlen will: das Ziel und der Betrag in Cents.
/// </summary>
public sealed record Anteilsabgabe(Anteilsziel Ziel, long Cents);

/// <summary>
/// Die Kette des Partneranteils: was bleibt, was geht raus. Reines Rechnen, ohne Konto und Datenbank,
/// damit der Mittelteil einzeln am synthetischen Kassenbuch geprüft wird.
/// </summary>
public sealed record Anteilsteilung(long RestCents, IReadOnlyList<Anteilsabgabe> Abgaben)
{
    public long AbgabenCents => Abgaben.Sum(abgabe => abgabe.Cents);
}

/// <summary>
/// Grenzen und Rechenregeln des Partneranteils, in Prozent und in Cents.
/// </summary>
public static class Partneranteilregeln
{
    public const int KleinsterSatz = 1;
    public const int GroessterSatz = 10;
    /// <summary>
    /// This caps the sum across all partners. Two shares of 10 still leave room for one of 5.
    /// </summary>
    public const int HoechsteSumme = 25;

    /// <summary>
    /// Länger ist der Verwendungszweck nicht; was darüber hinausgeht, wird abgeschnitten.
    /// </summary>
    public const int HoechstlaengeZweck = 200;

    /// <summary>
    /// Every booking text starts with this word.
    /// </summary>
    public const string Buchungsart = "Partneranteil";

    /// <summary>Ein Satz zwischen 1 und 10 Prozent, was darüber ist, ist keine Zusammenarbeit mehr, sondern ein Eigentümer.</summary>
    public static bool SatzTaugt(int prozent) => prozent is >= KleinsterSatz and <= GroessterSatz;

    /// <summary>Darf ein weiterer Satz zu den vorhandenen dazu, ohne dass die Summe <see cref="HoechsteSumme"/> übersteigt?</summary>
    public static bool SummePasst(int andereSaetze, int neuerSatz) => andereSaetze + neuerSatz <= HoechsteSumme;

    /// <summary>
    /// Löst eine Fahrt die Regel aus? Nicht für KI-Fahrer, nicht für geteilte Fahrten
    /// und nur bei positivem Netto.
    /// </summary>
    public static bool FahrtZaehlt(bool kiFahrer, decimal netto, bool geteilt) => !kiFahrer && !geteilt && netto > 0;

    /// <summary>
    /// Auf den Cent gerundet, in Euro und Cent, wie Geld sie hat. Mathematisch, nicht nach
    /// Banker-Rundung: die richtet sich am geraden Cent aus, und ein Cent mehr oder weniger als
    /// der Partner erwartet, ist der Satz, der nicht stimmt.
    /// </summary>
    public static long Cents(decimal betrag) => (long)decimal.Round(betrag * 100m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Der Anteil an einem Feld, in Cents, mathematisch gerundet wie <see cref="Cents"/>.
    /// Was nicht taugt, tut auch keinen Pfennig.
    /// </summary>
    public static long Abgabe(long nettoCents, int prozent)
    {
        // A non-positive net or an invalid rate pays nothing instead of throwing.
        if (nettoCents <= 0 || !SatzTaugt(prozent)) return 0;
        // Each share is rounded on its own, so 12345 cents at 7 % gives 864.15, which becomes 864.
        // A midpoint such as 250 cents at 1 % (2.5) rounds up to 3.
        return (long)decimal.Round((decimal)nettoCents * prozent / 100m, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Rechnet für jedes Ziel die Abgabe aus, lässt Abgaben ohne Betrag weg
    /// und gibt zurück, was danach vom Netto bleibt.
    /// </summary>
    public static Anteilsteilung Verteile(long nettoCents, IEnumerable<Anteilsziel> ziele)
    {
        // A net of zero or less, or a rate outside 1 to 10, gives a share of 0, and such targets
        // are dropped. With no targets, the list is empty and the rest equals the net.
        var abgaben = ziele
            .Select(ziel => new Anteilsabgabe(ziel, Abgabe(nettoCents, ziel.Prozent)))
            .Where(abgabe => abgabe.Cents > 0)
            .ToList();
        // The rest is the net minus the shares after rounding. Any rounding difference stays with
        // the rest, so the rest plus AbgabenCents always equals nettoCents.
        return new Anteilsteilung(nettoCents - abgaben.Sum(abgabe => abgabe.Cents), abgaben);
    }

    /// <summary>
    /// Was ins Feld Verwendungszweck geht, Name und Prozent stehen drin, die Strecke wenn es eine gibt:
    /// der Partner sieht in seiner Bank, wofür was kam. Gekürzt auf <see cref="HoechstlaengeZweck"/> Zeichen.
    /// </summary>
    public static string Zweck(string name, int prozent, string strecke = "")
    {
        // With an empty route, the separator and route are left out entirely.
        string zweck = strecke.Length > 0
            ? $"{Buchungsart} {name} {prozent} % · {strecke}"
            : $"{Buchungsart} {name} {prozent} %";
        // The text is cut at 200 UTF-16 characters, so a long name can push out the rate and
        // route.
        return zweck.Length <= HoechstlaengeZweck ? zweck : zweck[..HoechstlaengeZweck];
    }
}
