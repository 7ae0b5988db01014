namespace MibeNix.Contracts.Dispo;

/// <summary>Wann ein Frachtangebot abläuft.</summary>
public enum Marktablauf
{
    Heute,
    Morgen,
    Spaeter,
}
