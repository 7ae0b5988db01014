namespace MibeNix.Contracts.Updates;

/// <summary>Eine einzelne Änderung im Bau-Baum.</summary>
public sealed record Neuerungspunkt(
    string Bereich,
    string War,
    string Jetzt,
    bool IstNeu)
{
    /// <summary>Ob eine frühere Fassung zum Vergleich vorliegt.</summary>
    public bool HatWar => War.Length > 0;

    /// <summary>
    /// Die fertige Zeile: die frühere Fassung, falls vorhanden, gefolgt von der jetzigen.
    /// </summary>
    public string Text => HatWar ? War + " " + Jetzt : Jetzt;
}
