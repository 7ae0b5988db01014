namespace MibeNix.Contracts.Statistik;

/// <summary>Kennzahlen einer Statistik-Sparte.</summary>
public sealed record Statistiksumme(long Fahrten, double Km, decimal Erloes, double Schaden, long Fahrer = 0L);
