/*
 * Sorts member cards into rank columns. Every rank step except Mitspieler gets one column, ordered
 * from highest to lowest role. Verteile fills each column with the Mannschaft cards of matching
 * role, so Mitspieler cards land in no column.
 */
using System.Collections.ObjectModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Teil die Karten auf die Stufen.
/// </summary>
public sealed class Systemrangteil
{
    public ObservableCollection<Systemrangkarte> Mannschaft { get; } = [];
    public ObservableCollection<Systemrangkarte> Treffer { get; } = [];

    public IReadOnlyList<Rangspalte> Spalten { get; }
    public IReadOnlyList<Rangstufe> Leiter { get; } = Rangleiter.Alle();
    public IReadOnlyList<Systemrolle> Raenge { get; } = Systemrollen.Vergebbar;

    public Systemrangteil()
    {
        var spalten = new List<Rangspalte>();

        // OrderByDescending sorts by the Rolle enum value, so higher values come first.
        spalten.AddRange(Leiter
            .Where(stufe => stufe.Rolle != Systemrolle.Mitspieler)
            .OrderByDescending(stufe => stufe.Rolle)
            .Select(stufe => new Rangspalte { Stufe = stufe }));

        Spalten = spalten;
    }

    /// <summary>
    /// Legt jede Karte auf ihre heutige Stufe.
    /// </summary>
    public void Verteile()
    {
        // Must be called again after Mannschaft changes, because columns receive a snapshot filter
        // rather than a live view.
        foreach (var spalte in Spalten)
            spalte.Fuelle(Mannschaft.Where(karte => karte.Rolle == spalte.Stufe.Rolle));
    }
}
