namespace MibeNix.Services;

/// <summary>
/// Der Ablageort der eigenen Dateien. Läuft die App mit <c>--zweitkonto</c> als zweites Fenster,
/// bekommt sie einen eigenen Unterordner, damit sich die beiden Anmeldungen nicht überschreiben.
/// </summary>
public static class Zweitfenster
{
    public const string Schalter = "--zweitkonto";

    public static bool An { get; private set; } = Environment.GetCommandLineArgs()
        .Any(a => string.Equals(a, Schalter, StringComparison.OrdinalIgnoreCase));

    /// <summary>Liest den Schalter aus den Startargumenten; jeder Aufruf stellt ihn neu.</summary>
    public static void LiesAus(string[] argumente) =>
        An = argumente.Any(a => string.Equals(a, Schalter, StringComparison.OrdinalIgnoreCase));

    public static string Datei(string name) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MibeNix", An ? "Zweitkonto" : "", name);
}
