/*
 * Immutable record holding eight integer counts that all default to zero.
 */
namespace MibeNix.Contracts.Companies
{
    /// <summary>
    /// Any count left out when constructing stays zero, so a bare constructor call reports nothing.
    /// </summary>
    public sealed record Uebertragungsbereinigung(int LaufendeFahrten = 0,
        int NichtAbgerechneteFahrten = 0,
        int Werkstattauftraege = 0,
        int FreigegebeneFahrzeuge = 0,
        int Fahrauftraege = 0,
        int Teilebestellungen = 0,
        int Leerfahrten = 0,
        int Buslinien = 0);
}
