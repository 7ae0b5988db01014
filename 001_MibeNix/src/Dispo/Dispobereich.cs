namespace MibeNix.Dispo;

/// <summary>
/// Bereich der Disposition.
/// </summary>
public enum Dispobereich
{
    /// <summary>
    /// The order fixes the numeric values if the area is stored as a number.
    /// </summary>
    Angebote,
    Planung,
    Karte,
    Buslinien,
}
