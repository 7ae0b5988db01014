/*
 * Immutable value record for one entry, whose Eigene flag Kartenhaus reads.
 */
namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public sealed record Hauseintrag(string Kuerzel, string Ort, string Besitzer, bool Eigene);
