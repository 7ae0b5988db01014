namespace MibeNix.Contracts.Companies;

/// <summary>Warum ein Overlay-Paket verschenkt wird.</summary>
public enum Geschenkanlass { Kulanz, Dank, Partnerschaft, Sonstiges }
