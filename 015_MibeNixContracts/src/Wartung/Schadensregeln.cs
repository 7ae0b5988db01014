using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Zufällige Teileschäden unterwegs, nach Kilometerstand und Verschleiß.
/// </summary>
public static class Schadensregeln
{
    /// <summary>Bis zu diesem Kilometerstand gilt ein Fahrzeug als neu.</summary>
    public const double NeuBis = 100_000;

    /// <summary>Bis zu diesem Kilometerstand gilt ein Fahrzeug als gebraucht.</summary>
    public const double MittelBis = 300_000;

    /// <summary>Bis zu diesem Kilometerstand gilt ein Fahrzeug als alt, darüber als Schrott.</summary>
    public const double AltBis = 700_000;

    /// <summary>
    /// Base chance per trip for each mileage band, split at NeuBis, MittelBis and AltBis.
    /// </summary>
    public const double ChanceNeu = 0.05;
    public const double ChanceGebraucht = 0.15;
    public const double ChanceAlt = 0.25;
    public const double ChanceSchrott = 0.50;

    /// <summary>Aufschlag auf die Grundchance bei vollem Verschleiß.</summary>
    public const double VerschleissAufschlag = 0.5;

    /// <summary>Höchste Chance auf einen Schaden je Fahrt.</summary>
    public const double Hoechstchance = 0.65;

    /// <summary>Kürzere Fahrten bleiben ohne Schaden.</summary>
    public const float MindeststreckeKm = 25f;

    /// <summary>Zieht für eine Fahrt einen Schaden oder keinen.</summary>
    public static Ersatzteil? Ziehe(float streckeKm, double kilometerstand, double verschleissProzent, Random wuerfel, bool anhaenger = false)
    {
        // The distance is checked before any roll, so short trips never use up a random draw.
        if (streckeKm < MindeststreckeKm) { return null; }
        // The value always stays within 0 to 0.65, so this roll alone decides whether damage
        // happens.
        double chance = Chance(kilometerstand, verschleissProzent);
        return wuerfel.NextDouble() < chance ? Teil(wuerfel, anhaenger) : null;
    }

    /// <summary>
    /// Zieht ein Teil nach seinem Losgewicht im Katalog.
    /// </summary>
    public static Ersatzteil Teil(Random wuerfel, bool anhaenger = false)
    {
        // Trailers draw from their own part list.
        List<Teileart> lose = [.. Ersatzteilkatalog.Fuer(anhaenger)];
        int gesamt = lose.Sum(l => l.Losgewicht);
        // Next(gesamt) throws on a negative total and always gives 0 on zero; it needs a positive
        // sum of weights.
        int wurf = wuerfel.Next(gesamt);
        foreach (Teileart los in lose)
        {
            // Each part takes a band as wide as its lot weight, so heavier entries are drawn
            // proportionally more often.
            if (wurf < los.Losgewicht) { return los.Teil; }
            wurf -= los.Losgewicht;
        }
        // This is reached only if the bands do not use up the roll.
        return lose[^1].Teil;
    }

    /// <summary>
    /// Würfel je Auftrag und Fahrzeug, in einem Programmlauf für dieselben Werte gleich. Der Anhänger bekommt einen eigenen Wurf.
    /// </summary>
    public static Random Wuerfel(int auftrag, int fahrzeug, bool anhaenger)
        => new(HashCode.Combine(auftrag, fahrzeug, anhaenger));

    /// <summary>
    /// Chance auf einen Schaden, Grundchance mit Verschleißaufschlag, höchstens <see cref="Hoechstchance"/>.
    /// </summary>
    public static double Chance(double kilometerstand, double verschleissProzent)
    {
        double grund = Grundchance(kilometerstand);
        // Wear is held to 0–100 %; full wear multiplies the chance by 1.5.
        double aufschlag = 1 + Math.Clamp(verschleissProzent, 0d, 100d) / 100d * VerschleissAufschlag;
        // Scrap at full wear would give 0.5 × 1.5 = 0.75, so the cap of 0.65 applies.
        return Math.Min(grund * aufschlag, Hoechstchance);
    }

    /// <summary>
    /// Chance nach Kilometerstand, ohne Aufschlag.
    /// </summary>
    public static double Grundchance(double kilometerstand) => kilometerstand switch
    {
        < NeuBis => ChanceNeu,
        < MittelBis => ChanceGebraucht,
        < AltBis => ChanceAlt,
        _ => ChanceSchrott
    };
}
