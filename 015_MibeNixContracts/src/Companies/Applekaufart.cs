namespace MibeNix.Contracts.Companies;

/// <summary>Was ein Kauf im App Store freischaltet.</summary>
public enum Applekaufart { Unbekannt, Probezeit, Freischaltung }
