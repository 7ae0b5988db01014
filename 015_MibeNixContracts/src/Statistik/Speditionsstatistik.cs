using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Statistik;

/// <summary>Statistik einer ganzen Spedition - die Fahrer, die Summen und der Platz in der Rangliste.</summary>
public sealed record Speditionsstatistik(
    Spielerzeile[] Fahrer,
    Statistiksumme Vorsaison,
    Statistikwoche[] Wochen,
    int Platz,
    int Speditionen,
    Speditionsaussehen? Aussehen = null
);
