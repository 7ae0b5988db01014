namespace MibeNix.Contracts.Updates;

/// <summary>
/// Eine einzelne Datei der Paketliste: Der Pfad ist relativ zum Install-Root und im
/// Manifest in Schraegstrichen angegeben.
/// </summary>
public sealed record Paketdatei(string Pfad, string Sha256, long Groesse);
