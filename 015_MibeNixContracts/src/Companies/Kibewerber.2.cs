namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Fahrer, den die KI der Jobagentur angeboten hat: Name, Erfahrung, Neigung zu Schäden
/// und geforderter Lohn.
/// </summary>
public sealed record Kibewerber(
    int Id,
    string Name,
    int Erfahrung,
    int Schadensneigung,
    decimal Monatsbrutto)
{
    /// <summary>
    /// Die Erfahrung in klaren Worten, wie der Spieler sie braucht.
    /// </summary>
    public string Erfahrungstext => Jobagenturregeln.Erfahrungstext(Erfahrung);

    /// <summary>
    /// Die Neigung zu Schäden in klaren Worten, wie der Spieler sie braucht.
    /// </summary>
    public string Fahrstiltext => Jobagenturregeln.Fahrstiltext(Schadensneigung);

    /// <summary>
    /// Der geforderte Monatslohn in klaren Worten, wie der Spieler ihn braucht.
    /// </summary>
    public string Lohntext => Jobagenturregeln.Lohntext(Monatsbrutto);
}
