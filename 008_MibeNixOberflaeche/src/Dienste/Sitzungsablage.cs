/*
 * Keeps the login between starts as a JSON file under the user's application data folder, or under
 * a zweitkonto subfolder when the second-account switch is on. Lade reads it back and deletes an
 * unreadable file instead of failing. Speichere writes it, and Loesche removes it. IO and
 * permission errors are swallowed in all three, so callers only ever see null or nothing.
 */
using System.IO;
using System.Text.Json;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Dienste;

/// <summary>
/// Wo die Anmeldung zwischen zwei Starts liegt.
/// </summary>
public sealed class Sitzungsablage
{
    private static readonly JsonSerializerOptions JsonOptionen = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// The path is fixed when the instance is built, so Zweitkonto.LiesAus must have run before
    /// construction, or both accounts share one file.
    /// </summary>
    private readonly string _pfad = Path.Combine(Ordner(), "sitzung.json");

    public static string Ordner()
    {
        var ordner = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MibeNix");
        // The second account gets its own subfolder, e.g. MibeNix/zweitkonto/sitzung.json.
        return Zweitkonto.An ? Path.Combine(ordner, "zweitkonto") : ordner;
    }

    public StoredSession? Lade()
    {
        try
        {
            return File.Exists(_pfad)
                ? JsonSerializer.Deserialize<StoredSession>(File.ReadAllText(_pfad), JsonOptionen)
                : null;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // Eine unlesbare Ablage ist keine Anmeldung; keinen Startversuch wegen ihr verlieren.
            Loesche();
            return null;
        }
    }

    public void Speichere(StoredSession sitzung)
    {
        try
        {
            // Creates the folder on first save, and does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_pfad)!);
            File.WriteAllText(_pfad, JsonSerializer.Serialize(sitzung, JsonOptionen));
            if (!OperatingSystem.IsWindows())
            {
                // Outside Windows, only the owner may read or write the session file.
                File.SetUnixFileMode(_pfad, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    public void Loesche()
    {
        try
        {
            if (File.Exists(_pfad))
            {
                File.Delete(_pfad);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
