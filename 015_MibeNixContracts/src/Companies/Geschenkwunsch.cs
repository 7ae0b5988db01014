namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Overlay-Paket, das jemand für jemand anderen kauft, mit dem Anlass des Geschenks.
/// </summary>
public sealed record Geschenkwunsch(OverlayPaket Paket, string Fuer, Geschenkanlass Anlass);
