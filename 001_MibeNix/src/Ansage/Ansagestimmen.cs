namespace MibeNix.Ansage;

/// <summary>
/// Die feste Liste der wählbaren Ansagestimmen: Weiblich und Männlich.
/// </summary>
public static class Ansagestimmen
{
    /// <summary>
    /// Die Namen in der Reihenfolge, wie sie im Einstellungsfenster stehen.
    /// Position 0 ist Weiblich, Position 1 ist Männlich.
    /// </summary>
    public static readonly IReadOnlyList<string> Namen =
    [
        "Weiblich",
        "Männlich",
    ];

    /// <summary>Die Stimme, die zu einer Stimmennummer gehört.</summary>
    public static Ansagestimme AusNummer(int nummer) =>
        nummer == 1 ? Ansagestimme.Maennlich : Ansagestimme.Weiblich;

    /// <summary>
    /// Die Stimmennummer zu einem Namen. Ein unbekannter Name fällt auf die erste
    /// Stimme zurück, hier Weiblich.
    /// </summary>
    public static int Nummer(string name) =>
        string.Equals(name, "Männlich", StringComparison.OrdinalIgnoreCase) ? 1 : 0;

    /// <summary>Gibt den Namen zurück, der im Einstellungsfenster angezeigt wird.</summary>
    public static string Name(Ansagestimme stimme) => Namen[(int)stimme];

    /// <summary>Der Ordnerteil unter Sprache im Stimmenpaket.</summary>
    public static string Ordnerteil(Ansagestimme stimme) =>
        stimme == Ansagestimme.Maennlich ? "maennlich" : "weiblich";
}
