namespace MibeNix.Contracts.Wartung;

/// <summary>Wie schlimm ein Schaden ist.</summary>
public enum Schadensschwere
{
    Leicht,
    Mittel,
    Schwer,
}
