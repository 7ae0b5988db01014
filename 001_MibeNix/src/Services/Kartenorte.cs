using System.Collections.Generic;
using System.Net.Http;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Services
{
    /// <summary>
    /// Map extent as two X and two Y coordinates plus the allowed zoom range.
    /// </summary>
    public sealed record Kartengrenzen(float X1, float X2, float Y1, float Y2, int MinZoom, int MaxZoom);
    public sealed record Spielort(string Name, string Land, float X, float Z);
    /// <summary>
    /// Anzeige defaults to empty and is set separately from the positional values.
    /// </summary>
    public sealed record Firmenort(string Name, string Bild, float X, float Z)
    {
        public string Anzeige { get; init; } = "";

        /// <summary>Ob die Firma ein Bild hat, das die Karte zeigen kann.</summary>
        public static bool HatBild(Firmenort ort) => !string.IsNullOrEmpty(ort.Bild);
    }
    public sealed record Kartenpunkt(string Typ, string Name, string Bild, float X, float Z)
    {
        /// <summary>Ob der Punkt ein Bild hat, das die Karte zeigen kann.</summary>
        public static bool HatBild(Kartenpunkt punkt) => !string.IsNullOrEmpty(punkt.Bild);
    }
    /// <summary>
    /// One branch location on the map; Eintraege lists the branches at that point.
    /// </summary>
    public sealed record Niederlassungsort(
        float X,
        float Z,
        string Stadt,
        string Firma,
        IReadOnlyList<Kartenniederlassung> Eintraege);
}
