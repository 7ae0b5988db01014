// Stand-in for the program's web service: the map files under MIBENIX_KARTEN_URL (= http://127.0.0.1:port/karte).
namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Jedes Bild unter karte/ ist eine leere, durchsichtige Kachel (256×256 PNG); {ordner}/karte.json
/// (Kartendienst) sind die Grenzen um die Städte der Saat mit ihren Orten, {ordner}/ebenen.json
/// (Kartenquelle, Kartendienst) ist ein Aufbau mit zwei Erweiterungen (die Kartenwahl der Dispo schaltet sie) und ohne
/// Ebenen. Anderes gibt es nicht.
/// </summary>
public static class Karte
{
    private static readonly byte[] Kachel = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAQAAAAEACAQAAAD2e2DtAAAAlUlEQVR42u3BAQ0AAADCoPdP7ewBFAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA3AR4AAY/4QuAAAAAASUVORK5CYII=");

    private static readonly object Blatt = new
    {
        grenzen = new { x1 = -4000, x2 = 22000, y1 = -4000, y2 = 28000, minZoom = 0, maxZoom = 6 },
        orte = new[]
        {
            new { name = "Hamburg", land = "Deutschland", x = 0, z = 0 },
            new { name = "Berlin", land = "Deutschland", x = 13600, z = 6900 },
            new { name = "Dresden", land = "Deutschland", x = 15000, z = 16800 },
            new { name = "Praha", land = "Tschechien", x = 17700, z = 23300 },
        },
    };

    private static readonly object[] Erweiterungen =
    [
        new { schluessel = "east", name = "Going East!" },
        new { schluessel = "north", name = "Scandinavia" },
    ];

    private static readonly string[] Bildendungen = [".png", ".jpg", ".jpeg", ".webp"];

    public static void Melde(WebApplication app)
    {
        app.MapGet("karte/{**pfad}", (string pfad) =>
            Bildendungen.Any(e => pfad.EndsWith(e, StringComparison.OrdinalIgnoreCase)) ? Results.Bytes(Kachel, "image/png")
            : pfad.EndsWith("karte.json", StringComparison.Ordinal) ? Results.Json(Blatt)
            : pfad.EndsWith("ebenen.json", StringComparison.Ordinal) ? Results.Json(new { erweiterungen = Erweiterungen, ebenen = Array.Empty<object>(), voll = (string?)null })
            : Results.NotFound());
    }
}
