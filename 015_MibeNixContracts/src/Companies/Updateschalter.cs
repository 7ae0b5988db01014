using System;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Entscheidungen, die der Supervisor trifft. Getrennt von den Fassungen:
/// Fassungen sind die Lage, diese Sätze das Verhalten darauf.
/// </summary>
public sealed record Kanalwunsch(string Version, bool Stabil, bool Beta);
public sealed record Notizenwunsch(string Version, string Notizen);

public static class Updateschalterregeln
{
    /// <summary>Nur die, die den Strom in der Hand haben.</summary>
    public static bool DarfSchalten(Systemrolle rolle) => rolle == Systemrolle.Supervisor;

    /// <summary>
    /// Die Beta zieht mit, wenn keine da ist oder die neue Stabile höher ist
    /// als sie. Liegt sie schon darüber, bleibt sie stehen.
    /// </summary>
    public static bool BetaMitziehen(string neueStabile, string jetzigeBeta)
        => jetzigeBeta.Length == 0 || Vergleiche(jetzigeBeta, neueStabile) < 0;

    /// <summary>
    /// Ob eine eingetippte Version taugt: höchstens zwanzig Zeichen, nur
    /// Ziffern und Punkte, keine zwei Punkte nacheinander, vorn eine Ziffer.
    /// </summary>
    public static bool VersionTaugt(string version)
    {
        string test = (version ?? "").Trim();
        // Whitespace is trimmed before the length check, so padding never counts toward the twenty
        // characters.
        if (test.Length is > 20 or 0) return false;
        // A trailing dot still passes, since only a leading digit and no double dot are required.
        return test.All(z => char.IsAsciiDigit(z) || z == '.')
            && !test.Contains("..")
            && char.IsAsciiDigit(test[0]);
    }

    /// <summary>
    /// An Stellen, nicht an Text.
    /// </summary>
    public static int Vergleiche(string links, string rechts)
    {
        // Non-numeric or empty parts count as 0, so "1.x" equals "1.0" and null equals "0".
        static int[] teile(string version) => (version ?? "").Split('.')
            .Select(teil => int.TryParse(teil, out int zahl) ? zahl : 0).ToArray();

        int[] a = teile(links), b = teile(rechts);
        // Missing trailing parts count as 0, so "1.2" equals "1.2.0" and "1.10" is above "1.9".
        for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
        {
            int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
            if (x != y) return x.CompareTo(y);
        }
        return 0;
    }
}
