using System.IO;
using System.Text.Json;
using MibeNix.Fahrt;
using MibeNix.Oberflaeche.Dienste;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Merkt sich die Lage des Fahrtfensters zwischen zwei Öffnungen. Fest, nicht
/// abschaltbar – was der Spieler einmal anordnet, behält es.
/// </summary>
public sealed class MacFahrtfensterlage : IFahrtfensterlage
{
    private readonly string _pfad = Path.Combine(Sitzungsablage.Ordner(), "fahrtfenster.json");
    private Stand _stand;

    public MacFahrtfensterlage() => _stand = Lade();

    /// <summary>Eine nie gesehene oder leere Lage meldet keine.</summary>
    public Fensterlage? Lies()
    {
        var lage = _stand.Lage;
        // Width and height are tested as "not greater than 0", so a stored NaN size also reads as
        // no position.
        return lage is null || !(lage.Breite > 0) || !(lage.Hoehe > 0) ? null : lage;
    }

    public void Merke(Fensterlage lage) => Speichere(_stand with { Lage = lage });

    public string Navilage() => _stand.Navilage;

    public void MerkeNavilage(string lage) => Speichere(_stand with { Navilage = lage });

    private Stand Lade()
    {
        try
        {
            // A missing file, a literal JSON null, unreadable text or a denied read all start from
            // an empty state instead of failing construction.
            return File.Exists(_pfad)
                ? JsonSerializer.Deserialize<Stand>(File.ReadAllText(_pfad)) ?? new Stand(null)
                : new Stand(null);
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
            return new Stand(null);
        }
    }

    private void Speichere(Stand stand)
    {
        // The memory copy is updated before writing, so a failed write still keeps the new
        // position for this run.
        _stand = stand;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_pfad)!);
            File.WriteAllText(_pfad, JsonSerializer.Serialize(stand));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Die Lage ist Komfort, keine Sitzungssache.
        }
    }

    /// <summary>
    /// Navilage is optional so that files written without it still deserialize.
    /// </summary>
    private sealed record Stand(Fensterlage? Lage, string? Navilage = null);
}
