namespace MibeNix.Contracts.Companies;

/// <summary>Was der Shop verkauft.</summary>
public enum Shopprodukt
{
    OverlayEinMonat,
    OverlaySechsMonate,
    OverlayZwoelfMonate,
    HandyApp,

    Handy = HandyApp,
}
