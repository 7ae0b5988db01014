using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Karte;

/// <summary>Die Spielnummer der Karte, wie ein Auftrag sie führt.</summary>
public static class Zielkarten
{
    public const int Ets2 = (int)SpielArt.Ets2;
    public const int Ats = (int)SpielArt.Ats;
}
