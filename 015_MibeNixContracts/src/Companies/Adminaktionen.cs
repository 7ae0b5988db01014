namespace MibeNix.Contracts.Companies;

/// <summary>
/// Der richtige Anlauf für die Frage, wer welche Aktion im Panel ausführen darf.
/// </summary>
public static class Adminaktionen
{
    /// <summary>
    /// Each method here only hands off to the rule class of its area. The panel asks this class so
    /// that the rules stay in one place.
    /// </summary>
    public static bool DarfAntraegeEntscheiden(Systemrolle rolle)
        => Antragsregeln.DarfEntscheiden(rolle);

    /// <summary>
    /// Needs both roles, so whether a block is allowed also depends on the target's own role.
    /// </summary>
    public static bool DarfBenutzerSperren(Systemrolle eigene, Systemrolle ziel) =>
        Benutzerregeln.DarfSperren(eigene, ziel);

    public static bool DarfFahrtenAendern(Systemrolle rolle) =>
        Fahrtenregeln.DarfAendern(rolle);

    /// <summary>
    /// Ein- und Auszahlung.
    /// </summary>
    public static bool DarfGeld(Systemrolle rolle) => Geldregeln.DarfKorrigieren(rolle);

    public static bool DarfWartung(Systemrolle rolle) => Betriebsregeln.DarfWarten(rolle);

    public static bool DarfUpdates(Systemrolle rolle) => Updateschalterregeln.DarfSchalten(rolle);

    public static bool DarfSystemrollen(Systemrolle rolle) => Systemrollen.DarfVergeben(rolle);
}
