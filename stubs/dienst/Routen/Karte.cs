// Stand-in for the program's web service: the map files under MIBENIX_KARTEN_URL (= http://127.0.0.1:port/karte).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Karte;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Jedes Bild unter karte/ ist eine leere, durchsichtige Kachel (256×256 PNG); {ordner}/karte.json
/// (Kartendienst) sind die Städte des Spiels aus dem Lager ("kaufstaedte") mit ihren Firmen, je in der Mitte ihrer Plätze,
/// und die Grenzen um sie (ohne Stadt im Lager gibt es kein Blatt), {ordner}/ebenen.json
/// (Kartenquelle, Kartendienst) ist ein Aufbau mit zwei Erweiterungen (die Kartenwahl der Dispo schaltet sie) und ohne
/// Ebenen. Anderes gibt es nicht.
/// </summary>
public static class Karte
{
    private static readonly byte[] Kachel = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAQAAAAEACAQAAAD2e2DtAAAAlUlEQVR42u3BAQ0AAADCoPdP7ewBFAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA3AR4AAY/4QuAAAAAASUVORK5CYII=");

    /// <summary>Wie weit die Grenzen des Blatts über die äußersten Firmen hinausreichen.</summary>
    private const double Rand = 4000;

    /// <summary>Bis zu diesem Abstand von ihrer Mitte liegt ein Ort in einer Stadt (wie Kartenblatt.HoechsterAbstand).</summary>
    private const double Stadtradius = 2500;

    private static readonly object[] Erweiterungen =
    [
        new { schluessel = "east", name = "Going East!" },
        new { schluessel = "north", name = "Scandinavia" },
    ];

    private static readonly string[] Bildendungen = [".png", ".jpg", ".jpeg", ".webp"];

    public static void Melde(WebApplication app)
    {
        app.MapGet("karte/{**pfad}", (string pfad, Lager l) =>
            Bildendungen.Any(e => pfad.EndsWith(e, StringComparison.OrdinalIgnoreCase)) ? Results.Bytes(Kachel, "image/png")
            : pfad.EndsWith("/karte.json", StringComparison.Ordinal) ? Blatt(l, pfad[..^"/karte.json".Length])
            : pfad.EndsWith("ebenen.json", StringComparison.Ordinal) ? Results.Json(new { erweiterungen = Erweiterungen, ebenen = Array.Empty<object>(), voll = (string?)null })
            : Results.NotFound());
    }

    /// <summary>Eine Firma einer Stadt, in der Mitte ihrer Lade- und Abladeplätze.</summary>
    public sealed record Firmenlage(string Kennung, string Name, double X, double Z);

    /// <summary>Eine Stadt des Spiels, in der Mitte ihrer Firmen.</summary>
    public sealed record Stadtlage(string Name, string Land, double X, double Z, Firmenlage[] Firmen);

    /// <summary>Die Städte des Spiels aus dem Lager, die Plätze haben; ohne <paramref name="proMods"/> nur die der Grundkarte.</summary>
    public static Stadtlage[] Staedte(Lager l, int spiel, bool proMods = true) => [.. l.Sammlung("kaufstaedte")
        .Where(o => (int?)o["spiel"] == spiel && (proMods || (bool?)o["istProMods"] != true))
        .Select(o => (Stadt: o, Firmen: (o["firmen"]?.AsArray() ?? []).OfType<JsonObject>()
            .Select(f => (Firma: f, Plaetze: f["plaetze"]?.Deserialize<Firmenplatz[]>(Lager.Json) ?? [])).Where(f => f.Plaetze.Length > 0)
            .Select(f => new Firmenlage((string?)f.Firma["kennung"] ?? "", (string?)f.Firma["name"] ?? "",
                f.Plaetze.Average(p => p.Platz.X), f.Plaetze.Average(p => p.Platz.Z))).ToArray()))
        .Where(s => s.Firmen.Length > 0)
        .Select(s => new Stadtlage((string?)s.Stadt["stadt"] ?? "", (string?)s.Stadt["land"] ?? "",
            s.Firmen.Average(f => f.X), s.Firmen.Average(f => f.Z), s.Firmen))];

    /// <summary>Wo im Spiel eine Stadt liegt, bei einer ihrer Firmen (Name oder Kennung) deren Platz; unbekannt null.</summary>
    public static (double X, double Z)? Lage(Lager l, int spiel, string? stadt, string? firma)
    {
        var ort = Staedte(l, spiel).FirstOrDefault(s => string.Equals(s.Name, stadt, StringComparison.OrdinalIgnoreCase));
        if (ort is null) return null;
        var bei = ort.Firmen.FirstOrDefault(f => string.Equals(f.Name, firma, StringComparison.OrdinalIgnoreCase)
                                                 || string.Equals(f.Kennung, firma, StringComparison.OrdinalIgnoreCase));
        return bei is null ? (ort.X, ort.Z) : (bei.X, bei.Z);
    }

    /// <summary>Die Stadt, in der ein Ort des Spiels liegt; außerhalb jeder Stadt null.</summary>
    public static string? Stadt(Lager l, int spiel, double x, double z) => Staedte(l, spiel)
        .Select(s => (s.Name, Abstand: Math.Sqrt((s.X - x) * (s.X - x) + (s.Z - z) * (s.Z - z))))
        .Where(s => s.Abstand <= Stadtradius).OrderBy(s => s.Abstand).Select(s => s.Name).FirstOrDefault();

    /// <summary>Das Blatt eines Kartenordners: die Städte des Spiels mit ihren Firmen (Spielort, Firmenort) und die Grenzen um sie.</summary>
    private static IResult Blatt(Lager l, string ordner)
    {
        var staedte = l.Unter(() => Staedte(l, ordner == Kartenwahl.Ats ? 1 : 0, ordner != Kartenwahl.Ets2Standard));
        var firmen = staedte.SelectMany(s => s.Firmen).ToArray();
        if (firmen.Length == 0) return Results.NotFound();
        return Results.Json(new
        {
            grenzen = new
            {
                x1 = firmen.Min(f => f.X) - Rand, x2 = firmen.Max(f => f.X) + Rand,
                y1 = firmen.Min(f => f.Z) - Rand, y2 = firmen.Max(f => f.Z) + Rand, minZoom = 0, maxZoom = 6,
            },
            orte = staedte.Select(s => new { name = s.Name, land = s.Land, x = s.X, z = s.Z }),
            firmen = firmen.Select(f => new { name = f.Kennung, bild = "", x = f.X, z = f.Z, anzeige = f.Name }),
        });
    }
}
