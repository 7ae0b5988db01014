namespace MibeNix.Contracts.Companies;

/// <summary>Die Ampel eines Prüfpunkts, aufsteigend schlechter.</summary>
public enum Pruefstufe
{
    Gut,
    Warnung,
    Schlecht,
}
