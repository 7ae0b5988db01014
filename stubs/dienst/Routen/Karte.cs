// Stand-in for the program's web service: the map files under MIBENIX_KARTEN_URL (= http://127.0.0.1:port/karte).
namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Jedes Bild unter karte/ ist eine leere, durchsichtige Kachel (256×256 PNG); {ordner}/ebenen.json
/// (Kartenquelle) ist ein Aufbau ohne Erweiterungen und Ebenen. Anderes gibt es nicht.
/// </summary>
public static class Karte
{
    private static readonly byte[] Kachel = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAQAAAAEACAQAAAD2e2DtAAAAlUlEQVR42u3BAQ0AAADCoPdP7ewBFAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA3AR4AAY/4QuAAAAAASUVORK5CYII=");

    private static readonly string[] Bildendungen = [".png", ".jpg", ".jpeg", ".webp"];

    public static void Melde(WebApplication app)
    {
        app.MapGet("karte/{**pfad}", (string pfad) =>
            Bildendungen.Any(e => pfad.EndsWith(e, StringComparison.OrdinalIgnoreCase)) ? Results.Bytes(Kachel, "image/png")
            : pfad.EndsWith("ebenen.json", StringComparison.Ordinal) ? Results.Json(new { erweiterungen = Array.Empty<object>(), ebenen = Array.Empty<object>(), voll = (string?)null })
            : Results.NotFound());
    }
}
