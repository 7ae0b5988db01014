namespace MibeNix.Contracts.Statistik;

/// <summary>Antwort des Servers auf einen Spielernamen - Kopf, letzte Fahrten und optional Extra.</summary>
public sealed record Spielerblatt(Spielerzeile Kopf, Fahrtzeile[] Letzte, Spielerextra? Extra = null);
