/*
 * Names the settings keys for the company promotion, decides which roles may set it and checks its
 * factor and title. Each check is a pure function of its argument.
 */
using System;

namespace MibeNix.Contracts.Companies;

/// <summary>Die Speditions-Aktion, eingestellt von den oberen Rollen.</summary>
public static class Aktionsregeln
{
    public const string SchluesselAn = "aktion.an";
    public const string SchluesselTitel = "aktion.titel";
    public const string SchluesselFaktor = "aktion.faktor";
    public const string SchluesselAb = "aktion.ab";
    public const string SchluesselBis = "aktion.bis";

    /// <summary>Nur die oberen Rollen dürfen die Aktion setzen.</summary>
    public static bool DarfSetzen(Systemrolle rolle) => rolle >= Systemrolle.Mitnahmeleiter;

    public const decimal KleinsterFaktor = 1m;
    public const decimal GroessterFaktor = 5m;

    /// <summary>
    /// Both bounds are inclusive, so 1 and 5 pass.
    /// </summary>
    public static bool FaktorTaugt(decimal faktor) => faktor >= KleinsterFaktor && faktor <= GroessterFaktor;

    public static bool TitelTaugt(string? titel)
    {
        // Null counts as empty and surrounding whitespace is ignored. A blank title therefore
        // fails, and the trimmed length must be 1 to 140.
        int n = (titel ?? "").Trim().Length;
        return n is > 0 and <= 140;
    }
}
