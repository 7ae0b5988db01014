namespace MibeNix.Contracts.Statistik;

/// <summary>Vorsaison, Wochen und vier Plätze gebündelt.</summary>
public sealed record Spielerextra(Statistiksumme Vorsaison, Statistikwoche[] Wochen, int PlatzSpedition, int FahrerSpedition, int PlatzAlle, int SpielerAlle);
