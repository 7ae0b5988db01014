using System.Collections.Generic;

namespace MibeNix.Contracts.Karte;

/// <summary>
/// Übersetzt deutsche Ländernamen ins Englische.
/// </summary>
public static class Laendernamen
{
    /// <remarks>Kleingeschrieben — verglichen wird ohne Rücksicht auf Großschreibung.</remarks>
    private static readonly Dictionary<string, string> NachEnglisch = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["belgien"] = "belgium", ["bulgarien"] = "bulgaria", ["dänemark"] = "denmark", ["daenemark"] = "denmark",
        ["deutschland"] = "germany", ["estland"] = "estonia", ["finnland"] = "finland", ["frankreich"] = "france",
        ["griechenland"] = "greece", ["irland"] = "ireland", ["island"] = "iceland", ["italien"] = "italy",
        ["kanada"] = "canada", ["kroatien"] = "croatia", ["lettland"] = "latvia", ["litauen"] = "lithuania",
        ["luxemburg"] = "luxembourg", ["niederlande"] = "netherlands", ["norwegen"] = "norway",
        ["österreich"] = "austria", ["oesterreich"] = "austria", ["polen"] = "poland", ["portugal"] = "portugal",
        ["rumänien"] = "romania", ["rumaenien"] = "romania", ["russland"] = "russia", ["schweden"] = "sweden",
        ["schweiz"] = "switzerland", ["serbien"] = "serbia", ["slowakei"] = "slovakia",
        ["slowenien"] = "slovenia", ["spanien"] = "spain", ["tschechien"] = "czech",
        ["tschechische republik"] = "czech", ["türkei"] = "turkey", ["tuerkei"] = "turkey",
        ["ukraine"] = "ukraine", ["ungarn"] = "hungary", ["vereinigtes königreich"] = "uk",
        ["vereinigtes koenigreich"] = "uk", ["vereinigte staaten"] = "united states",
    };

    /// <summary>
    /// Der englische Name des Landes. Unbekannte Namen bleiben (ohne Leerraum am Rand) unverändert,
    /// leere ergeben null.
    /// </summary>
    public static string? Englisch(string? land)
        => (land ?? "").Trim() is { Length: > 0 } a
            ? NachEnglisch.TryGetValue(a, out string? b) ? b : a
            : null;
}
