/*
 * Wraps either a Steam lock or a name filter word as one list row and gives both the same display
 * fields with fallbacks. Passt then checks the row against the kind filter and the search text.
 */
using System;
using System.Linq;

using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Sperre oder ein Begriff im Namensfilter.
/// </summary>
public sealed class Sperrzeile
{
    /// <summary>
    /// Each constructor sets exactly one source, so IstSteam and IstWort never both hold.
    /// </summary>
    public Sperrzeile(Steamsperre sperre)
    {
        Steam = sperre;
    }

    public Sperrzeile(Filterwort wort)
    {
        Wort = wort;
    }

    public Steamsperre? Steam { get; }
    public Filterwort? Wort { get; }

    public bool IstSteam => Steam is not null;
    public bool IstWort => Wort is not null;
    public string Art => IstSteam ? "Steam" : "Wort";
    public string Was => Steam?.SteamId ?? Wort?.Wort ?? "";
    public string Wer => Steam?.Name ?? "";
    public bool HatWer => Wer.Length > 0;
    public string Grund => Steam?.Grund ?? "im Namensfilter";

    public string Wann
    {
        get
        {
            var von = Steam?.Von ?? Wort?.Von;
            var zeit = Steam?.GesperrtOrt ?? Wort?.AngelegtOrt;
            // Day and month only, in a fixed culture; with no author, just this date is returned.
            var tag = zeit?.ToString("dd.MM.", System.Globalization.CultureInfo.InvariantCulture) ?? "";
            return von is { Length: > 0 } ? $"{von}, {tag}" : tag;
        }
    }

    /// <summary>
    /// Filter Knopf und Suchfeld nach dem, was man aufschreibt.
    /// </summary>
    public bool Passt(string filter, string suche)
    {
        // Only Steam and Wort narrow the kind; any other filter value lets both through.
        if (filter == "Steam" && !IstSteam)
        {
            return false;
        }

        if (filter == "Wort" && !IstWort)
        {
            return false;
        }

        // An empty search matches everything. Word rows always carry Grund "im Namensfilter", so
        // searching "filter" matches every word row.
        return suche.Length == 0 || $"{Was} {Wer} {Grund}".Contains(suche, StringComparison.OrdinalIgnoreCase);
    }
}
