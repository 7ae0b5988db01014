namespace MibeNix.Ansage;

/// <summary>
/// Stimme der Ansage.
/// </summary>
public enum Ansagestimme
{
    /// <summary>
    /// The order of the members fixes their numeric values.
    /// </summary>
    Weiblich,
    Maennlich,
}
