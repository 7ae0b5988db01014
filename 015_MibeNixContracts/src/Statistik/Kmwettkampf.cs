using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Statistik;

/// <summary>
/// Pure Regeln des Kilometer-Wettkampfs: Einordnung der Hitlist, Meldung von Veraenderungen,
/// Merktext. Nichts hier spricht mit einem Wirt oder der Oberflaeche.
/// </summary>
public static class Kmwettkampf
{
    /// <summary>Zehn Plaetze, mehr nicht — der Tab bleibt kurz.</summary>
    public const int Plaetze = 10;

    /// <summary>Unter diesem Abstand steht man gleichauf, nicht dahinter (Kilometerstand des Spiels).</summary>
    public const double Mindestabstand = 1;

    /// <summary>Kennung der unternehmensuebergreifenden Tabelle in der App-Konfiguration.</summary>
    public const string GesamtKennung = "gesamt";

    /// <summary>
    /// Die Liste: absteigend nach km, bei gleichem Stand alphabetisch nach Name.
    /// Nummeriert werden alle, gezeigt werden die ersten <see cref="Plaetze"/>.
    /// </summary>
    public static IReadOnlyList<Kmplatz> Nummeriere(IEnumerable<(int UserId, string Name, double Km)> zeilen) =>
        zeilen.OrderByDescending(z => z.Km)
            .ThenBy(z => z.Name, StringComparer.CurrentCulture)
            .Select((z, i) => new Kmplatz(i + 1, z.UserId, z.Name, z.Km))
            .ToList();

    /// <summary>Die Reihenfolge als Zeichenkette zum Merken ("7,12,9").</summary>
    public static string Reihenfolge(IEnumerable<Kmplatz> liste) =>
        string.Join(",", liste.Take(Plaetze).Select(p => p.UserId));

    /// <summary>Der Text, den die Meldungsseite merkt: Kennung, ein Strich, die Reihenfolge.</summary>
    public static string Merktext(string kennung, IEnumerable<Kmplatz> liste) =>
        kennung + "|" + Reihenfolge(liste);

    /// <summary>
    /// Die Reihenfolge aus einem zuvor gemerkten Text — nur wenn sie zu dieser Kennung gehoert.
    ///
    /// <para>
    /// Alter Merktext ohne Kennung gilt nur fuer die Gesamttabelle.
    /// </para>
    /// </summary>
    public static string? Merker(string? gespeichert, string kennung)
    {
        // Nothing stored means nothing to compare against; callers get null.
        if (string.IsNullOrWhiteSpace(gespeichert)) return null;
        var trenner = gespeichert.IndexOf('|');
        // Text without a separator counts as an order for the overall table only, and is returned
        // whole.
        if (trenner < 0) return kennung == GesamtKennung ? gespeichert : null;
        // Only the part after the first separator is returned, and only if the part before it
        // matches the id exactly.
        return gespeichert[..trenner] == kennung ? gespeichert[(trenner + 1)..] : null;
    }

    /// <summary>Hat sich die Reihenfolge gegenueber der gemerkten veraendert?</summary>
    public static bool HatSichGeaendert(IEnumerable<Kmplatz> jetzt, string? vorher) =>
        !string.Equals(Reihenfolge(jetzt), vorher ?? "", StringComparison.Ordinal);

    /// <summary>
    /// Wer ist seit dem letzten Stand vorbeigezogen? Jeder der ersten Plaetze, der jetzt weiter
    /// vorn steht als in der gemerkten Reihenfolge, zusammen mit dem, der jetzt direkt hinter ihm
    /// steht. Nur vorher gemerkte Fahrer zaehlen.
    /// </summary>
    public static IReadOnlyList<(Kmplatz Sieger, Kmplatz Verlierer)> Ueberholt(
        IReadOnlyList<Kmplatz> jetzt,
        string? vorher)
    {
        // Without a stored order there is no earlier place, so nobody has overtaken.
        if (string.IsNullOrWhiteSpace(vorher)) return Array.Empty<(Kmplatz, Kmplatz)>();

        // Ids map to their former place counting from 1, e.g. "7,12,9" gives 12 → 2; a repeated id
        // would make ToDictionary throw.
        var alt = vorher.Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select((kennung, i) => (Kennung: kennung, Platz: i + 1))
            .ToDictionary(p => p.Kennung, p => p.Platz, StringComparer.Ordinal);

        var treffer = new List<(Kmplatz, Kmplatz)>();
        foreach (var platz in jetzt.Take(Plaetze))
        {
            // Drivers not in the stored order, such as newcomers to the top places, are skipped.
            if (!alt.TryGetValue(platz.UserId.ToString(), out var vorherPlatz)) continue;
            // Only a strictly better place counts: from place 4 up to place 2 is 2 < 4.
            if (platz.Platz >= vorherPlatz) continue;

            // The loser is whoever stands directly behind now, not necessarily the one passed; on
            // the last place of the list nobody follows and no pair is added.
            var verlierer = jetzt.FirstOrDefault(p => p.Platz == platz.Platz + 1);
            if (verlierer != null) treffer.Add((platz, verlierer));
        }
        return treffer;
    }

    /// <summary>
    /// Der Abstand zum Platz davor. Auf dem ersten Platz gibt es keinen davor.
    /// </summary>
    public static string Abstandstext(IReadOnlyList<Kmplatz> liste, Kmplatz platz)
    {
        // Place 1 has no one before it and reads as leading.
        var davor = liste.FirstOrDefault(p => p.Platz == platz.Platz - 1);
        if (davor == null) return "führt";
        var luecke = davor.Km - platz.Km;
        // A gap under 1 km reads as level, e.g. 0.6 km; from 1 km on it is shown rounded, e.g.
        // 1234.5 as "1,235 km" in an English culture.
        return luecke < Mindestabstand ? "gleichauf" : $"{luecke:N0} km hinter {davor.Name}";
    }

    /// <summary>
    /// Wie weit der Platz davor entfernt ist — aus der eigenen Sicht. Steht man selbst nicht
    /// in der Liste, bleibt der Text leer.
    /// </summary>
    public static string Jagdtext(IReadOnlyList<Kmplatz> liste, int userId)
    {
        // Searches the whole numbered list, so a driver outside the shown places still gets a
        // text.
        var ich = liste.FirstOrDefault(p => p.UserId == userId);
        if (ich == null) return "";
        if (ich.Platz == 1) return "Du fährst vorn. Halt ihn dir vom Hals.";

        // Relies on places being numbered without gaps, so place − 1 always exists for anyone not
        // first.
        var hinter = liste.First(p => p.Platz == ich.Platz - 1);
        // Clamped at 0 so an equal or odd km value never shows a negative gap.
        var luecke = Math.Max(0, hinter.Km - ich.Km);
        return $"Auf {hinter.Name} fehlen dir {luecke:N0} km.";
    }
}

/// <summary>Ein Platz der Hitlist.</summary>
public sealed record Kmplatz(int Platz, int UserId, string Name, double Km)
{
    /// <summary>Kilometerstand als N0 mit "km".</summary>
    public string Kmtext => $"{Km:N0} km";

    /// <summary>Medaille fuer die ersten drei, sonst Ziffer mit Punkt.</summary>
    public string Platztext => Platz switch
    {
        1 => "🥇",
        2 => "🥈",
        3 => "🥉",
        _ => $"{Platz}.",
    };
}
