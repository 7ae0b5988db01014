/*
 * Maps each placement to a display name by its position in a seven-entry list, answers whether a
 * placement lies at the top, left or centre, and turns numbers and names back into placements.
 * Name and Nummer both index that same list, so its order must match the numeric values of
 * Einblendplatz.
 */
using System.Collections.Generic;

namespace MibeNix.Overlay;

public static class Einblendplaetze
{
    /// <summary>
    /// A new list is built on every read, and the position of each entry is the number it maps to.
    /// </summary>
    public static IReadOnlyList<string> Namen =>
    [
        Uebersetzung.Text("Aus"),
        Uebersetzung.Text("Links oben"),
        Uebersetzung.Text("Mitte oben"),
        Uebersetzung.Text("Rechts oben"),
        Uebersetzung.Text("Links unten"),
        Uebersetzung.Text("Mitte unten"),
        Uebersetzung.Text("Rechts unten"),
    ];

    public const int Standard = 3;

    public static string Name(this Einblendplatz platz) => Namen[(int)platz];

    public static bool Oben(this Einblendplatz platz)
        => platz is Einblendplatz.ObenLinks or Einblendplatz.ObenMitte or Einblendplatz.ObenRechts;

    public static bool Links(this Einblendplatz platz)
        => platz is Einblendplatz.ObenLinks or Einblendplatz.UntenLinks;

    public static bool Mitte(this Einblendplatz platz)
        => platz is Einblendplatz.ObenMitte or Einblendplatz.UntenMitte;

    /// <summary>
    /// Numbers outside the list are clamped, so 9 becomes 6 and -1 becomes 0.
    /// </summary>
    public static Einblendplatz AusNummer(int nummer) => (Einblendplatz)Math.Clamp(nummer, 0, 6);

    /// <summary>
    /// Names are compared ordinally; an unknown name returns Standard, 3, the fourth entry.
    /// </summary>
    public static int Nummer(string name)
    {
        for (var i = 0; i < Namen.Count; i++)
            if (string.Equals(Namen[i], name, StringComparison.Ordinal)) return i;
        return Standard;
    }
}
