namespace MibeNix.Statistik;

/// <summary>Eine wählbare Saison: ihre Kennung und ihr Anzeigetext.</summary>
public sealed record Saisonwahl(string Kennung, string Anzeige);
