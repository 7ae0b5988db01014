namespace MibeNix.Contracts.Telemetrie;

/// <summary>Was der Fahrer an einer Stelle der Route tut.</summary>
public enum Manoeverart
{
    Rechts,
    Links,
    RechtsHalten,
    LinksHalten,
    Wenden,
    Ziel,
    Kreisverkehr,
    LeichtRechts,
    LeichtLinks,
    GeradeAus,
}
