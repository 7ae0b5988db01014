using System.Diagnostics.CodeAnalysis;
using System.IO.MemoryMappedFiles;

namespace MibeNix.Services;

/// <summary>Ein Eintrag der Spielroute.</summary>
public sealed record Routeneintrag(ulong Kennung, bool Kreuzung, float Restmeter, float Restsekunden);

/// <summary>Ein von der Erweiterung geschriebener Stand der Spielroute.</summary>
public sealed record Spielroutenstand(IReadOnlyList<Routeneintrag> Eintraege, string Hinweis)
{
    /// <summary>Noch keine Spielroute gelesen.</summary>
    public static readonly Spielroutenstand Leer = new([], "");
}
