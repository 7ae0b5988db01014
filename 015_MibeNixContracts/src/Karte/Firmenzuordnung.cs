/*
 * Decides whether a company name from the map and one from an order refer to the same firm,
 * comparing both after normalizing them with Stadtnamen.Schlicht. PasstGenau needs equal keys,
 * while Passt also accepts a prefix or an underscore stem.
 */
using System;

namespace MibeNix.Contracts.Karte;

/// <summary>Gleicht Firmennamen der Karte mit denen eines Auftrags ab.</summary>
public static partial class Firmenzuordnung
{
    public static bool PasstGenau(string anzeigename, string auftragsname)
    {
        string a = Schluessel(anzeigename), b = Schluessel(auftragsname);
        // Keys shorter than two characters never match, so two empty names don't count as equal.
        return a.Length >= 2 && a == b;
    }

    public static bool Passt(string? kartenname, string auftragsname)
    {
        string a = Schluessel(kartenname), b = Schluessel(auftragsname);
        if (a.Length < 2 || b.Length < 2)
            return false;
        if (a == b || b.StartsWith(a, StringComparison.Ordinal) || a.StartsWith(b, StringComparison.Ordinal))
            return true;
        string stamm = Stamm(kartenname);
        // The fallback takes the key of the text before the first underscore of the map name,
        // which must be at least three characters and begin the order key.
        return stamm.Length >= 3 && b.StartsWith(stamm, StringComparison.Ordinal);

        static string Stamm(string? kartenname)
        {
            if (string.IsNullOrWhiteSpace(kartenname))
                return "";
            int unterstrich = kartenname.IndexOf('_');
            // With no underscore, or one at position 0, the whole name is used.
            return Schluessel(unterstrich > 0 ? kartenname[..unterstrich] : kartenname);
        }
    }

    /// <summary>Der Name in vergleichbarer Form, wie <see cref="Stadtnamen.Schlicht"/> ihn bildet.</summary>
    private static string Schluessel(string? name) => Stadtnamen.Schlicht(name);
}
