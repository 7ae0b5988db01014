/*
 * Keeps the macOS profile settings as one immutable record, held in memory and mirrored to a JSON
 * file in the session storage folder. The constructor reads the file once. Each setter builds a
 * changed copy with a with expression and passes it to Setze, which ignores unchanged values,
 * writes the whole record and raises Geaendert. Custom background images are copied into a
 * subfolder, and older files there are then deleted. Read and write errors become trace warnings,
 * and the code falls back to defaults or keeps the in-memory value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.Profil;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Die Profilwerte für macOS liegen in einer kleinen JSON-Datei neben den Ablagedaten.
/// </summary>
public sealed class MacProfileinstellungen : IProfileinstellungen
{
    /// <summary>
    /// Evaluated once when the instance is created, whereas Hintergrundordner calls
    /// Sitzungsablage.Ordner() again on every access.
    /// </summary>
    private readonly string _pfad = Path.Combine(Sitzungsablage.Ordner(), "profil.json");
    /// <summary>
    /// Always replaced as a whole and never changed in place, so Setze can detect changes by record
    /// equality.
    /// </summary>
    private Werte _werte;

    private static string Hintergrundordner => Path.Combine(Sitzungsablage.Ordner(), "Hintergrund");

    public MacProfileinstellungen() => _werte = Lade();

    public event Action? Geaendert;

    public bool AnsagenAn { get => _werte.AnsagenAn; set => Setze(_werte with { AnsagenAn = value }); }
    public int Ansagestimmenummer { get => _werte.Ansagestimme; set => Setze(_werte with { Ansagestimme = value }); }
    /// <summary>
    /// Stored clamped to 5..100: a value of 150 is saved as 100, and 0 is saved as 5.
    /// </summary>
    public int Ansagelautstaerke { get => _werte.Ansagelautstaerke; set => Setze(_werte with { Ansagelautstaerke = Math.Clamp(value, 5, 100) }); }
    public bool DiscordAn { get => _werte.DiscordAn; set => Setze(_werte with { DiscordAn = value }); }

    // Am Mac gibt es keinen Start mit Windows; der Schalter bleibt aus.
    public bool MitWindowsStarten { get => false; set { } }
    public bool AntiAfkAn { get => _werte.AntiAfkAn; set => Setze(_werte with { AntiAfkAn = value }); }
    public bool AntiAfkAuchImHintergrund { get => _werte.AntiAfkAuchImHintergrund; set => Setze(_werte with { AntiAfkAuchImHintergrund = value }); }
    /// <summary>
    /// Kept as text in the record and converted by Tastenkuerzelregeln on every read and write.
    /// </summary>
    public Tastenkuerzel AntiAfkKuerzel { get => Tastenkuerzelregeln.Lies(_werte.AntiAfkKuerzel); set => Setze(_werte with { AntiAfkKuerzel = Tastenkuerzelregeln.Schreibe(value) }); }
    public bool AntiAfkNurImStand { get => _werte.AntiAfkNurImStand; set => Setze(_werte with { AntiAfkNurImStand = value }); }
    /// <summary>
    /// Cleaned both when read and when written, so a hand-edited file value also passes through
    /// SaeubereTakt.
    /// </summary>
    public int AntiAfkTaktMinuten { get => AntiAfkRegeln.SaeubereTakt(_werte.AntiAfkTakt); set => Setze(_werte with { AntiAfkTakt = AntiAfkRegeln.SaeubereTakt(value) }); }
    public string AntiAfkText { get => _werte.AntiAfkText; set => Setze(_werte with { AntiAfkText = value }); }
    public bool AntiAfkTonAn { get => _werte.AntiAfkTon; set => Setze(_werte with { AntiAfkTon = value }); }
    public int Bildschirmnummer { get => _werte.Bildschirm; set => Setze(_werte with { Bildschirm = value }); }
    public int Einblendplatznummer { get => _werte.Einblendplatz; set => Setze(_werte with { Einblendplatz = value }); }
    public bool Eventdeko { get => _werte.Eventdeko; set => Setze(_werte with { Eventdeko = value }); }
    /// <summary>
    /// Yields the stored path only if it is non-empty and the file still exists, otherwise null.
    /// The stored value itself is left unchanged.
    /// </summary>
    public string? Hintergrundbild => _werte.Hintergrundbild is { Length: > 0 } p && File.Exists(p) ? p : null;
    /// <summary>
    /// Clamped on both sides: 0 becomes 0.05 and 1.5 becomes 1.0.
    /// </summary>
    public double Hintergrunddeckung { get => Math.Clamp(_werte.Hintergrunddeckung, 0.05, 1.0); set => Setze(_werte with { Hintergrunddeckung = Math.Clamp(value, 0.05, 1.0) }); }
    public bool ImHintergrundWeiterlaufen { get => _werte.ImHintergrundWeiterlaufen; set => Setze(_werte with { ImHintergrundWeiterlaufen = value }); }
    public string? NeuigkeitGesehen { get => _werte.NeuigkeitGesehen; set => Setze(_werte with { NeuigkeitGesehen = value }); }
    public int Schriftgroesse { get => Darstellungsregeln.SaeubereGroesse(_werte.Schriftgroesse); set => Setze(_werte with { Schriftgroesse = Darstellungsregeln.SaeubereGroesse(value) }); }
    public string? Spielordner { get => _werte.Spielordner; set => Setze(_werte with { Spielordner = value }); }
    public string? SpielordnerAts { get => _werte.SpielordnerAts; set => Setze(_werte with { SpielordnerAts = value }); }
    public string? TruckersMpLauncher { get => _werte.TruckersMpLauncher; set => Setze(_werte with { TruckersMpLauncher = value }); }
    public bool Vorabversionen { get => _werte.Vorabversionen; set => Setze(_werte with { Vorabversionen = value }); }

    /// <summary>Einen fertigen Dateipfad ohne Kopie als Hintergrundbild übernehmen.</summary>
    public void NimmHintergrundDirekt(string quelle) => Setze(_werte with { Hintergrundbild = quelle });

    /// <summary>
    /// Das eigene Hintergrundbild in die Sitzungsablage kopieren und die Kopie als Hintergrundbild merken.
    /// </summary>
    public string UebernimmHintergrund(string quelle)
    {
        Directory.CreateDirectory(Hintergrundordner);
        // The name has the form eigen_yyyyMMddHHmmss plus the source extension. Two copies taken
        // in the same UTC second get the same name, and overwrite replaces the first.
        var ziel = Path.Combine(Hintergrundordner, $"eigen_{DateTime.UtcNow:yyyyMMddHHmmss}{Path.GetExtension(quelle)}");
        File.Copy(quelle, ziel, overwrite: true);
        // Runs after the copy and is given the new path, so every other file in the folder is
        // removed while the new copy stays.
        RaeumeAuf(ziel);
        Setze(_werte with { Hintergrundbild = ziel });
        return ziel;
    }

    public void VergissHintergrund()
    {
        // The profile is cleared before the files are deleted.
        Setze(_werte with { Hintergrundbild = null });
        // Passing null keeps nothing, so the cleanup tries to delete every file in the folder.
        RaeumeAuf(null);
    }

    /// <summary>Alte Hintergrundbilder wegräumen, damit der Ordner nicht wächst.</summary>
    private static void RaeumeAuf(string? behalte)
    {
        if (!Directory.Exists(Hintergrundordner)) return;
        foreach (var datei in Directory.GetFiles(Hintergrundordner))
        {
            // The kept path and the listed paths both come from the same folder string, which lets
            // an exact ordinal comparison find it.
            if (string.Equals(datei, behalte, StringComparison.Ordinal)) continue;
            // A file that cannot be deleted is logged and skipped, and the loop continues with the
            // next file.
            try { File.Delete(datei); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { Trace.TraceWarning("Altes Hintergrundbild nicht entfernt: " + ex.Message); }
        }
    }

    private void Setze(Werte werte)
    {
        // Record value equality: assigning the current value writes nothing and raises no event.
        if (werte == _werte) return;
        // Memory is updated before saving, so the new value holds for this session even if the
        // write fails.
        _werte = werte;
        try
        {
            // The folder may not exist yet on the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(_pfad)!);
            File.WriteAllText(_pfad, JsonSerializer.Serialize(werte));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { Trace.TraceWarning("Mac-Profil nicht gespeichert: " + ex.Message); }
        // Raised after the save attempt, including when saving failed.
        Geaendert?.Invoke();
    }

    private Werte Lade()
    {
        try
        {
            // A missing file yields defaults. A file containing JSON null deserializes to null and
            // is also replaced by new Werte().
            if (File.Exists(_pfad))
                return JsonSerializer.Deserialize<Werte>(File.ReadAllText(_pfad)) ?? new Werte();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException) { Trace.TraceWarning("Mac-Profil nicht gelesen: " + ex.Message); }
        return new Werte();
    }

    /// <summary>
    /// The parameter defaults define a fresh profile, which is used whenever no file can be read.
    /// </summary>
    private sealed record Werte(
        bool AnsagenAn = true,
        int Ansagestimme = 0,
        int Ansagelautstaerke = 85,
        bool DiscordAn = true,
        bool AntiAfkAn = false,
        bool AntiAfkAuchImHintergrund = true,
        string AntiAfkKuerzel = "Strg+Alt+A",
        bool AntiAfkNurImStand = true,
        int AntiAfkTakt = 5,
        string AntiAfkText = "/players",
        bool AntiAfkTon = true,
        int Bildschirm = 0,
        int Einblendplatz = 3,
        bool Eventdeko = true,
        string? Hintergrundbild = null,
        double Hintergrunddeckung = 1.0,
        bool ImHintergrundWeiterlaufen = true,
        string? NeuigkeitGesehen = null,
        int Schriftgroesse = 100,
        string? Spielordner = null,
        string? SpielordnerAts = null,
        string? TruckersMpLauncher = null,
        bool Vorabversionen = false);
}
