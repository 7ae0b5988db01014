namespace MibeNix.Contracts.Statistik;

/// <summary>Wohin ein Wert gegenüber dem Vergleich geht: 1 in die gute, 2 in die schlechte Richtung.</summary>
public enum Vergleichsrichtung
{
    Gleich,
    Besser,
    Schlechter,

    Unveraendert = Gleich,
}
