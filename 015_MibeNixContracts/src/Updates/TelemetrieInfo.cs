namespace MibeNix.Contracts.Updates;

/// <summary>
/// REQ-UPD-016: Ein angebotener Download mit Version, Adresse, Groesse und
/// Pruefsumme.
/// </summary>
public sealed record TelemetrieInfo(string Version, string Url, long Size, string Sha256);
