using System;
using System.IO;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Wo ein heruntergeladenes Paket vor dem Einspielen im Temp-Ordner liegt: als Vorrat, im
/// Hintergrund geladen, und als Packung, aus der die kurze Kopie läuft.
/// </summary>
public static class Zwischenlager
{
    /// <summary>Vorsatz der Packungsordner im Temp-Ordner.</summary>
    public const string Vorsatz = "MibeNix_paket_";

    /// <summary>Vorsatz des Vorrats, im Hintergrund geladen.</summary>
    public const string Vorratsvorsatz = "MibeNix_vorrat_";

    /// <summary>Der Ordnername zu einer geladenen Fassung, eine angefangene Ladung ist daran erkennbar.</summary>
    public static string Vorratsname(string fassung, string stand)
        => Vorratsvorsatz + fassung + "_" + Marke(stand);

    /// <summary>Dazu, wie <see cref="Vorratsname"/>, aufbauend auf dem Temp-Ordner.</summary>
    public static string Vorrat(string fassung, string stand)
        => Path.Combine(Path.GetTempPath(), Vorratsname(fassung, stand));

    /// <summary>Die Marke ist der Anfang der Prüfsumme.</summary>
    private static string Marke(string? stand)
        => stand is { Length: >= 8 } ? stand[..8].ToLowerInvariant() : "ohne";

    /// <summary>
    /// Ein Vorrat ist erledigt, wenn er älter als die eigene Fassung ist oder genau dem
    /// installierten Stand entspricht. Unlesbare Namen gelten ebenfalls als erledigt.
    /// </summary>
    public static bool VorratIstErledigt(string name, Version eigene, string? installierterStand)
    {
        // Foreign folders are never counted as finished, so cleanup only touches preload folders.
        if (!name.StartsWith(Vorratsvorsatz, StringComparison.OrdinalIgnoreCase)) return false;

        var rest = name[Vorratsvorsatz.Length..].Split('_');
        // Names with a different number of parts or an unreadable version count as finished and
        // are deleted, so broken leftovers do not pile up.
        if (rest.Length != 2 || !Version.TryParse(rest[0], out var version)) return true;

        // Dreistellig verglichen, 3.11 gilt gleich 3.11.0.
        var vergleich = Contracts.Updates.Updateregeln.Dreistellig(version)
            .CompareTo(Contracts.Updates.Updateregeln.Dreistellig(eigene));
        // Older than the own version is always finished; at the same three-part version only the
        // preload whose mark matches the installed checksum is finished, another build of the same
        // version is kept.
        return vergleich < 0 || (vergleich == 0 && rest[1] == Marke(installierterStand));
    }

    /// <summary>Räumt die erledigten Vorräte unter dem Namenssatz <c>MibeNix_vorrat_</c> im Temp-Ordner ab.</summary>
    /// <remarks>Fehler beim Löschen werden übergangen.</remarks>
    public static void RaeumeVorratAuf(Version eigene, string? installierterStand)
    {
        try
        {
            foreach (var ordner in Directory.EnumerateDirectories(Path.GetTempPath(), Vorratsvorsatz + "*"))
                if (VorratIstErledigt(Path.GetFileName(ordner), eigene, installierterStand)) Loesche(ordner);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>Legt einen neuen Packungsordner an und gibt seinen Pfad zurück.</summary>
    public static string Neu()
    {
        var ordner = Path.Combine(
            Path.GetTempPath(),
            Vorsatz + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(ordner);
        return ordner;
    }

    /// <summary>Räumt die Packungen unter dem Namenssatz <c>MibeNix_paket_</c> im Temp-Ordner ab.</summary>
    /// <remarks>Fehler beim Löschen werden übergangen, eine gesperrte Datei bleibt eben liegen.
    /// Der Ordner, aus dem der laufende Prozess startet, bleibt stehen.</remarks>
    public static void RaeumeAuf()
    {
        try
        {
            var eigene = Path.GetDirectoryName(Environment.ProcessPath) ?? "";
            foreach (var ordner in Directory.EnumerateDirectories(Path.GetTempPath(), Vorsatz + "*"))
            {
                // Skips the folder the running helper copy started from, since its files are in
                // use; trailing backslashes are trimmed so that both spellings compare equal.
                if (string.Equals(ordner.TrimEnd('\\'), eigene.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase)) continue;
                Loesche(ordner);
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>Löscht rekursiv, toleriert gesperrte Dateien (noch laufende Helferprozesse).</summary>
    private static void Loesche(string ordner)
    {
        // Locked files from still-running helpers make the delete fail; the folder then stays and
        // is tried again on the next cleanup.
        try { Directory.Delete(ordner, recursive: true); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
