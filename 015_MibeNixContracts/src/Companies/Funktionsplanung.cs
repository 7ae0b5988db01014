using System;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Wunsch, eine Funktion zum Zeitpunkt <paramref name="Am"/> auf die Stufe
/// <paramref name="Ziel"/> zu stellen.
/// </summary>
public sealed record Funktionsplanwunsch(Funktionsstufe Ziel, DateTime Am);

/// <summary>Wie viele Fahrer eine Funktion gerade sehen würden.</summary>
public sealed record Funktionslage(int Alle, int Beta, string[] Feste);

/// <summary>
/// Pure rollout rules for a feature: which stage it lands on, what that stage is called, and how
/// many drivers would see it there.
/// </summary>
public static class Funktionsregeln
{
    /// <summary>Wie viele Schlüssel gleichzeitig eingetragen werden dürfen.</summary>
    public const int SchluesselHoechstens = 64;

    /// <summary>Wie weit im Voraus ein Termin liegen darf.</summary>
    public const int PlanHoechstensTage = 366;

    public static Funktionsstufe Stufe(bool istStable, bool istAus)
    {
        // Off wins over the stable flag, so a stable feature that is switched off yields Aus, not
        // Alle.
        if (istAus)
        {
            return Funktionsstufe.Aus;
        }

        return istStable ? Funktionsstufe.Alle : Funktionsstufe.Beta;
    }

    /// <summary>
    /// Any value other than Aus or Beta, including undefined ones, is labelled "Alle".
    /// </summary>
    public static string Stufenname(Funktionsstufe stufe) => stufe switch
    {
        Funktionsstufe.Aus => "Aus",
        Funktionsstufe.Beta => "Nur Open Beta",
        _ => "Alle",
    };

    /// <summary>
    /// Wie viele Fahrer eine Funktion auf der Stufe <paramref name="stufe"/> sähen:
    /// alle, nur die Open Beta oder niemand.
    /// </summary>
    public static int Sehen(Funktionsstufe stufe, int alle, int beta) => stufe switch
    {
        Funktionsstufe.Alle => alle,
        Funktionsstufe.Beta => beta,
        _ => 0,
    };

    /// <summary>Kurz sagen, was mit einer Funktion passiert.</summary>
    public static string Folgetext(string name, Funktionsstufe alt, Funktionsstufe ziel,
        int alle, int beta)
    {
        // Only a step down from Alle to Beta names the drivers who lose it; Math.Max keeps that
        // count at zero when beta exceeds alle, e.g. alle 40 and beta 55 give 0, not -15.
        return ziel switch
        {
            Funktionsstufe.Aus =>
                "Danach sieht niemand mehr \"" + name + "\". Wer es gerade offen hat, " +
                "sieht es sofort verschwinden.",
            Funktionsstufe.Beta =>
                $"Danach sehen nur die {beta} Fahrer in der Open Beta \"{name}\"." +
                (alt == Funktionsstufe.Alle
                    ? $" Die übrigen {Math.Max(0, alle - beta)} verlieren es sofort."
                    : ""),
            _ => $"Danach sehen alle {alle} Fahrer \"{name}\". Das wirkt sofort, ohne Update.",
        };
    }
}
