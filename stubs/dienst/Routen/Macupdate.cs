// Stand-in for the published list of Mac builds that Macupdate reads (MIBENIX_MACUPDATE_URL = http://127.0.0.1:port/downloads/mac/mac.json)
// and for the disk images it names, as empty placeholders.
using System.Text.Json.Nodes;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Die Liste ist der Eintrag "macupdate" der Saat, eine neuere Fassung. Ihre Abbilder stehen dort als Pfade dieses Dienstes und
/// gehen mit seiner Adresse hinaus; jedes Abbild ist leer, seine Prüfsumme in der Saat passt dazu.
/// </summary>
public static class Macupdate
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("downloads/mac/mac.json", (HttpRequest anfrage, Lager l) =>
        {
            if (l.Macupdate?.DeepClone() is not JsonObject liste) return Results.NotFound();
            foreach (var datei in new[] { liste["arm64"], liste["x64"] }.OfType<JsonObject>())
                datei["url"] = $"{anfrage.Scheme}://{anfrage.Host}/{datei["url"]}";
            return Results.Json(liste);
        });
        app.MapGet("downloads/mac/{datei}.dmg", (string datei) => Results.File(Array.Empty<byte>(), "application/x-apple-diskimage"));
    }
}
