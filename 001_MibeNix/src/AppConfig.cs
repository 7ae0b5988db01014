namespace MibeNix;

/// <summary>Die Adressen des Dienstes; eine Umgebungsvariable ersetzt die eingebaute.</summary>
public static class AppConfig
{
    /// <summary>
    /// Read on every access, so a changed environment variable takes effect without a restart. Only
    /// an unset variable falls back to the built-in address.
    /// </summary>
    public static string ApiBaseUrl =>
        Environment.GetEnvironmentVariable("MIBENIX_API_URL") ?? "https://api.kartendienst.example/v3";

    public static string KartenBaseUrl =>
        Environment.GetEnvironmentVariable("MIBENIX_KARTEN_URL") ?? "https://kartendienst.example/app/karte";

    /// <summary>Die Liste der Mac-Fassungen, die Macupdate liest.</summary>
    public static string MacupdateUrl =>
        Environment.GetEnvironmentVariable("MIBENIX_MACUPDATE_URL") ?? "https://app.updates.example/downloads/mac/mac.json";
}
