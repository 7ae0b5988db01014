/*
 * Turns one stored history entry into a display line. The kind picks the formatter, and status
 * changes and rejections are parsed from their stored text; when parsing fails, the raw text is
 * used instead.
 */
namespace MibeNix.Contracts.Companies;

/// <summary>Eine Zeile im Verlauf eines Betatesters: Bewerbung, Status, Annahme, Ablehnung.</summary>
public sealed class Betaverlaufzeile
{
    public DateTime Zeitpunkt { get; init; }
    public string Art { get; init; } = "";
    public string Text { get; init; } = "";

    /// <summary>Der Zeitpunkt in der Ortszeit des Aufrufers.</summary>
    public DateTime ZeitpunktOrt => DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime();

    public string Anzeige => Art switch
    {
        "Status" => Statuszeile(Text),
        "Angenommen" => "Bewerbung angenommen",
        "Abgelehnt" => Ablehnungszeile(Text),
        _ => Text.Length > 0 ? Text : Art,
    };

    private static string Statuszeile(string text)
    {
        // Expects text like "Status 0 -> 1": removing "Status" and splitting on the arrow with
        // trimming gives "0" and "1". Any other shape is returned unchanged.
        var teile = text.Replace("Status", "").Split("->", StringSplitOptions.TrimEntries);
        if (teile.Length != 2 || !int.TryParse(teile[0], out var alt) || !int.TryParse(teile[1], out var neu))
        {
            return text;
        }
        return $"Status: {Statusname(alt)} wird {Statusname(neu)}";
    }

    private static string Statusname(int wert) => (BetaTesterStatus)wert switch
    {
        BetaTesterStatus.Aktiv => "aktiv",
        BetaTesterStatus.Deaktiviert => "deaktiviert",
        _ => "kein Tester",
    };

    private static string Ablehnungszeile(string text)
    {
        // "Grund: zu spät" yields "zu spät"; a blank reason leaves only the short line.
        var grund = text.StartsWith("Grund:", StringComparison.Ordinal) ? text["Grund:".Length..].Trim() : text.Trim();
        return grund.Length > 0 ? $"Bewerbung abgelehnt, Grund: {grund}" : "Bewerbung abgelehnt";
    }
}
