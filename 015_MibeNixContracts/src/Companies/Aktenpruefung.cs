/*
 * Holds one check box with a traffic-light rating, title and line, exposing one flag per rating.
 */
namespace MibeNix.Contracts.Companies;

/// <summary>Ein Kasten im Prüfungs-Streifen.</summary>
public sealed record Aktenpruefung(Aktenampel Ampel, string Titel, string Zeile)
{
    public bool IstGut => Ampel == Aktenampel.Gut;

    public bool IstWarnung => Ampel == Aktenampel.Warnung;

    /// <summary>
    /// Any Ampel value other than these three leaves all three flags false.
    /// </summary>
    public bool IstSchlecht => Ampel == Aktenampel.Schlecht;
}
