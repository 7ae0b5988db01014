namespace MibeNix.Contracts.Companies;

/// <summary>Für wen eine Funktion freigegeben ist.</summary>
public enum Funktionsstufe
{
    Aus,
    Beta,
    Alle,
    Rot = Aus,
    Gelb = Beta,
    Gruen = Alle,
}
