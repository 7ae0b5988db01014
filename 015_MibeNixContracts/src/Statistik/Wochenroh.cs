namespace MibeNix.Contracts.Statistik;

/// <summary>Eine rohe Kalenderwoche aus der Datenbank.</summary>
public sealed record Wochenroh(int Jahr, int Kw, double Km, decimal Erloes, long Fahrten);
