using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Statistik;

/// <summary>
/// Rangliste — reine Darstellungswerte fuer die gemeinsame Liste.
/// Der Platz ist eine fortlaufende Zahl ab 1; die Plaetze 1 bis 3
/// stehen auf dem Treppchen.
/// </summary>
public sealed record Spielerplatz(
    int Platz,
    Spielerzeile Zeile,
    bool IchSelbst = false,
    string Zeichen = "€")
{
    /// <summary>
    /// Ranks 1 to 3 count as podium; the check has no lower bound, so a rank of 0 or below would
    /// also count.
    /// </summary>
    public bool AufTreppchen => Platz <= 3;
    /// <summary>
    /// N0 groups thousands without decimals using the current culture, e.g. 1234567.8 shows as
    /// "1,234,568 €" in an English culture.
    /// </summary>
    public string ErloesText => $"{Zeile.Erloes:N0} {Zeichen}";
}

/// <summary>
/// Mirrors Spielerplatz for company rows; both records must change together.
/// </summary>
public sealed record Speditionsplatz(
    int Platz,
    Speditionszeile Zeile,
    bool IchSelbst = false,
    string Zeichen = "€")
{
    public bool AufTreppchen => Platz <= 3;
    public string ErloesText => $"{Zeile.Erloes:N0} {Zeichen}";
}

/// <summary>
/// Reihenfolge bleibt, nur die Platzziffern werden ergaenzt.
/// </summary>
public static class Rangliste
{
    /// <summary>
    /// Input order is kept as given; ranks start at 1, so the third row gets rank 3 and sits on the
    /// podium.
    /// </summary>
    public static IReadOnlyList<Spielerplatz> Nummeriere(IEnumerable<Spielerzeile> zeilen)
        => zeilen.Select((zeile, i) => new Spielerplatz(i + 1, zeile)).ToList();

    public static IReadOnlyList<Speditionsplatz> Nummeriere(IEnumerable<Speditionszeile> zeilen)
        => zeilen.Select((zeile, i) => new Speditionsplatz(i + 1, zeile)).ToList();

    /// <summary>
    /// Sortiert nach Bestenliste und nummeriert. Die Sortierung kommt
    /// ausschliesslich aus Bestenliste — hier entsteht keine zweite
    /// Regel.
    /// </summary>
    public static IReadOnlyList<Spielerplatz> Nummeriere(
        IEnumerable<Spielerzeile> zeilen, Sortierart art, int ichSelbst, string zeichen = "€")
        => Bestenliste.Sortiere(zeilen, art)
            .Select((zeile, i) => new Spielerplatz(
                i + 1, zeile, zeile.Id == ichSelbst, zeichen))
            .ToList();

    /// <summary>
    /// The own company is marked by matching the row Id; with duplicate Ids every match is marked.
    /// </summary>
    public static IReadOnlyList<Speditionsplatz> Nummeriere(
        IEnumerable<Speditionszeile> zeilen, Sortierart art, int meineSpedition, string zeichen = "€")
        => Bestenliste.Sortiere(zeilen, art)
            .Select((zeile, i) => new Speditionsplatz(
                i + 1, zeile, zeile.Id == meineSpedition, zeichen))
            .ToList();
}
