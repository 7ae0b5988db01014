namespace MibeNix.Contracts.Diagnose;

/// <summary>
/// Welche Meldungen der Software nur Hinweise sind: Meldungen der Bereiche «Auftrag» und «Fahrt»,
/// deren Art eine der Hinweisarten ist.
/// </summary>
public static class Meldungsregeln
{
    /// <summary>
    /// Case is ignored, so "sperre" counts as "Sperre"; the area check in NurHinweis is
    /// case-sensitive.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> Hinweisarten = new(System.StringComparer.OrdinalIgnoreCase)
    {
        "Sperre", "Pause", "Abbruch", "Fahrzeug",
    };

    /// <summary>
    /// Both conditions must hold: an area other than "Auftrag" or "Fahrt" is never a notice,
    /// whatever its kind.
    /// </summary>
    public static bool NurHinweis(Fehlermeldung meldung) =>
        meldung.Bereich is "Auftrag" or "Fahrt" && Hinweisarten.Contains(meldung.Art);
}

/// <summary>
/// Die technische Oberfläche unter der Spielsoftware, als lesbarer Text beschrieben.
/// </summary>
public static class Plattform
{
    /// <summary>Der Name des Kopfes, in dem die Plattform mitgesendet wird.</summary>
    public const string Kopf = "X-App-Plattform";

    /// <summary>
    /// Applies to the trimmed text, so surrounding spaces do not count towards the limit.
    /// </summary>
    public const int Hoechstlaenge = 40;

    /// <summary>Der erste Bau von Windows 11; Windows 10 und 11 tragen beide die Hauptversion 10.</summary>
    private const int ErsterWindows11Bau = 22000;

    /// <summary>Liefert den Text für den aktuellen Rechner.</summary>
    public static string Jetzt() => Beschreibe(
        System.Environment.OSVersion.Version,
        System.OperatingSystem.IsWindows(),
        System.OperatingSystem.IsMacOS());

    /// <summary>
    /// Beschreibt die Plattform. Unter Windows folgt dem Namen der Bau in Klammern, sofern er bekannt ist;
    /// bei Hauptversion 10 entscheidet der Bau zwischen Windows 10 und Windows 11.
    /// </summary>
    public static string Beschreibe(System.Version version, bool windows, bool macOs)
    {
        if (windows)
        {
            // Windows 10 and 11 both report major version 10, so the build decides: build 22000
            // gives "Windows 11", build 19045 gives "Windows 10". Other majors are shown as
            // major.minor.
            var name = version.Major != 10
                ? $"Windows {version.Major}.{version.Minor}"
                : version.Build >= ErsterWindows11Bau ? "Windows 11" : "Windows 10";
            // A build of 0 or less adds no parentheses, for example "Windows 11" alone rather than
            // "Windows 11 (0)".
            return version.Build > 0 ? $"{name} ({version.Build})" : name;
        }
        if (macOs) return $"macOS {version.Major}.{version.Minor}";
        // Every platform that is neither Windows nor macOS is described as "Linux".
        return "Linux";
    }

    /// <summary>
    /// Entnimmt dem Kopf den getrimmten Text, oder <c>null</c>, wenn er fehlt, leer ist, länger als
    /// <see cref="Hoechstlaenge"/> Zeichen ist oder Steuerzeichen enthält.
    /// </summary>
    public static string? Bereinige(string? roh)
    {
        if (roh == null) return null;
        var sauber = roh.Trim();
        // Text made only of white space trims to empty and is rejected.
        if (sauber.Length == 0 || sauber.Length > Hoechstlaenge) return null;
        // Keine Steuerzeichen, etwa Zeilenwechsel, im Kopf.
        if (sauber.Any(char.IsControl)) return null;
        return sauber;
    }
}
