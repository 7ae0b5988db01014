/*
 * Turns the game's own log into readable report lines about whether the extension was loaded.
 * Berichte looks for game.log.txt in each game's folder below Dokumentenordner, reads it with Lies
 * and passes the lines to Deute. A game without a readable log adds nothing, while a log without
 * the marker adds one line saying the extension wasn't loaded. Deute takes the load path, up to
 * three error lines and the line right after the load attempt, and compares the path with the
 * folders the caller already checked.
 */
using System.Diagnostics.CodeAnalysis;

namespace MibeNix.Services;

/// <summary>Was der letzte Spielstart über die Erweiterung verraten hat.</summary>
[SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Global", Justification = "Speicher zur Laufzeit setzbar")]
public static class Spielprotokoll
{
    /// <summary>Ordner der Spiele, standardmäßig [Eigene Dokumente].</summary>
    public static string? Dokumentenordner { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    /// <summary>
    /// Folder names below the documents folder; their order sets the order of the blocks in the
    /// report.
    /// </summary>
    private static readonly string[] Spiele = ["Euro Truck Simulator 2", "American Truck Simulator"];
    private const string Marke = "ps-telemetrie";

    /// <summary>Die Berichte aus allen Spielen, eigener Block pro Spiel.</summary>
    public static IReadOnlyList<string> Berichte(IReadOnlyCollection<string> geprueft)
    {
        var berichte = new List<string>();
        // Without a folder no log path can be built, so the result is an empty list and no game is
        // reported at all.
        if (string.IsNullOrWhiteSpace(Dokumentenordner)) return berichte;
        foreach (var spiel in Spiele)
        {
            var protokoll = Lies(Path.Combine(Dokumentenordner, spiel, "game.log.txt"));
            if (protokoll is not null) berichte.AddRange(Deute(spiel, protokoll, geprueft));
        }

        return berichte;
    }

    /// <summary>Deutet ein Protokoll.</summary>
    public static IReadOnlyList<string> Deute(string spiel, IReadOnlyList<string> protokoll, IReadOnlyCollection<string> geprueft)
    {
        var zeilen = protokoll.Where(zeile => zeile.Contains(Marke, StringComparison.OrdinalIgnoreCase)).ToList();
        if (zeilen.Count == 0) return [$"{spiel}: Beim letzten Start hat das Spiel die Erweiterung nicht geladen."];

        var berichte = new List<string>();
        // Only the first marker line that also says loading gives the path; if it has no quoted
        // path, Pfad returns null and the "named but not loaded" message is used.
        var ladung = zeilen.FirstOrDefault(zeile => zeile.Contains("loading", StringComparison.OrdinalIgnoreCase));
        var pfad = Pfad(ladung);
        if (pfad is null) berichte.Add($"{spiel}: Das Spiel nennt die Erweiterung, lädt sie aber nicht.");
        else
        {
            berichte.Add($"{spiel}: Das Spiel hat die Erweiterung geladen aus {pfad}");
            // GleicherPfad compares full, case-insensitive paths, so a checked folder written with
            // other case or with .. segments still matches the path from the log.
            if (!geprueft.Any(ordner => GleicherPfad(Path.Combine(ordner, "ps-telemetrie.dll"), pfad)))
                berichte.Add("Dieser Ordner wurde oben nicht geprüft. Bitte den Spielordner passend wählen.");
        }

        // At most three matching marker lines are quoted, in log order.
        foreach (var zeile in zeilen.Where(IstFehler).Take(3)) berichte.Add($"Meldung des Spiels: {Text(zeile)}");

        // Searches the whole log, not zeilen, because the reason for a failed load follows on the
        // next line and that line need not contain the marker.
        var fehlgeschlagen = protokoll.ToList().FindIndex(zeile => zeile.Contains("loading", StringComparison.OrdinalIgnoreCase) && zeile.Contains(Marke, StringComparison.OrdinalIgnoreCase));
        // The bounds check keeps a load line that is the last line of the log from reading past
        // the end.
        if (fehlgeschlagen >= 0 && fehlgeschlagen + 1 < protokoll.Count && protokoll[fehlgeschlagen + 1].Contains("unable to load", StringComparison.OrdinalIgnoreCase))
        {
            berichte.Add($"Das Spiel konnte die Erweiterung nicht starten: {Text(protokoll[fehlgeschlagen + 1])}");
            if (protokoll[fehlgeschlagen + 1].Contains("0000007E", StringComparison.OrdinalIgnoreCase))
                berichte.Add("Fehler 126: eine Datei, die die Erweiterung braucht, fehlt. Meist hilft das Visual C++ Paket (x64) von Microsoft.");
        }

        return berichte;
    }

    /// <summary>
    /// Any line with one of these words counts, ignoring case; "not " needs a trailing space, so a
    /// word such as "nothing" alone does not count.
    /// </summary>
    private static bool IstFehler(string zeile) => zeile.Contains("error", StringComparison.OrdinalIgnoreCase) || zeile.Contains("fail", StringComparison.OrdinalIgnoreCase) || zeile.Contains("cannot", StringComparison.OrdinalIgnoreCase) || zeile.Contains("unable", StringComparison.OrdinalIgnoreCase) || zeile.Contains("not ", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Keeps what follows the first " : ", e.g. "00:01.2 : &lt;ERROR&gt; no file" gives
    /// "&lt;ERROR&gt; no file"; a line without that separator is kept whole.
    /// </summary>
    private static string Text(string zeile) { var teile = zeile.Split(" : ", 2); return (teile.Length == 2 ? teile[1] : zeile).Trim(); }

    private static string? Pfad(string? zeile)
    {
        if (zeile is null) return null;
        // Needs at least four apostrophes: "a 'x' b 'C:\p\ps-telemetrie.dll' c" splits into five
        // parts, and part 3 is the path between the second pair of quotes.
        var teile = zeile.Split('\'');
        return teile.Length < 5 ? null : teile[3];
    }

    private static bool GleicherPfad(string links, string rechts)
    {
        try
        {
            // GetFullPath resolves relative parts against the current directory before the
            // comparison.
            return string.Equals(Path.GetFullPath(links), Path.GetFullPath(rechts), StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // A path that GetFullPath rejects never matches, so the "not checked" hint is added.
            return false;
        }
    }

    /// <summary>Liest die Zeilen immer teilend. FileShare.ReadWrite, weil das laufende Spiel die Datei
    /// für sich offen hält.</summary>
    private static string[]? Lies(string datei)
    {
        try
        {
            // A missing file gives null, and Berichte then skips that game without any message; a
            // file deleted after this check ends in the IOException handler below.
            if (!File.Exists(datei)) return null;
            using var strom = new FileStream(datei, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var leser = new StreamReader(strom);
            var zeilen = new List<string>();
            while (leser.ReadLine() is { } zeile) zeilen.Add(zeile);
            return zeilen.ToArray();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
