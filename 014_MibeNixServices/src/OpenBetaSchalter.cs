using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MibeNix.Services;

/// <summary>
/// Der Schalter 'OpenBeta' in der geteilten Einstellungsdatei
/// '%LOCALAPPDATA%\HorizonStateV2\settings.json'.
/// </summary>
public static class OpenBetaSchalter
{
    const string Feld = "OpenBeta";

    /// <summary>
    /// This file also belongs to another program, so it is only read and rewritten, never created
    /// here.
    /// </summary>
    static readonly string Pfad = Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
        "HorizonStateV2",
        "settings.json");

    /// <summary>Gibt es die geteilte Einstellungsdatei?</summary>
    public static bool Vorhanden => File.Exists(Pfad);

    /// <summary>Die eingetragene Antwort; <c>null</c>, wo die Datei fehlt oder bislang nichts vermerkt hat.</summary>
    public static bool? IstAn => Lies()?[Feld] switch
    {
        { } k when k.GetValueKind() == JsonValueKind.True  => true,
        { } k when k.GetValueKind() == JsonValueKind.False => false,
        _ => null,
    };

    /// <summary>
    /// Setzt den Schalter, behält aber jedes andere Feld der Datei. Fehlt die Datei, bleibt alles, wie es ist.
    /// </summary>
    public static void Setze(bool an)
    {
        // The whole tree is read so other fields survive the rewrite. A missing, unreadable or
        // non-object file gives null, and nothing is written.
        var baum = Lies();
        if (baum is null) return;
        baum[Feld] = an;
        // Write errors are swallowed, and the old value stays in the file. The file is always
        // rewritten indented.
        try { File.WriteAllText(Pfad, baum.ToJsonString(new JsonSerializerOptions { WriteIndented = true })); }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException) { }
    }

    static JsonObject? Lies()
    {
        try
        {
            // A top-level value that is not an object counts like a missing file.
            return File.Exists(Pfad) ? JsonNode.Parse(File.ReadAllText(Pfad)) as JsonObject : null;
        }
        catch (Exception ausnahme) when (ausnahme is IOException or JsonException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
