/*
 * Sort keys for the leaderboard; Km and Erloes only rename Kilometer and Geld.
 */
namespace MibeNix.Contracts.Statistik;

/// <summary>Wonach die Bestenliste sortiert.</summary>
public enum Sortierart
{
    Kilometer,
    Geld,
    Fahrten,
    Schaden,
    Name,

    Km = Kilometer,
    Erloes = Geld,
}
