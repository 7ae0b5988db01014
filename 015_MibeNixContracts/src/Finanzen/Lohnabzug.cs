using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Ein Lohnabzug: der offene Betrag samt den einzelnen Abzugsposten.
/// </summary>
public sealed record Lohnabzug(long OffenCents, Abzugsposten[] Posten)
{
    /// <summary>Der offene Betrag als für Menschen lesbare Zeichenkette.</summary>
    public string Offentext => Fahrtkostenregeln.Betrag(OffenCents);

    /// <summary>
    /// Die Abzüge zur übersichtlichen Darstellung großer Listen nach Grund gruppiert –
    /// innerhalb einer Gruppe die neuesten Posten zuerst, größte Gruppe zuerst.
    /// </summary>
    public IReadOnlyList<Abzugsgruppe> Gruppen
    {
        get
        {
            // Grouping compares reasons ordinally, so reasons that differ only in case form
            // separate groups. Groups with equal sums are ordered by reason, so the order stays
            // fixed. The list is rebuilt on every access, and no items give an empty list.
            return [.. Posten
                .GroupBy(posten => posten.Was, StringComparer.Ordinal)
                .Select(gruppe => new Abzugsgruppe(gruppe.Key, gruppe.OrderByDescending(posten => posten.Am).ToArray()))
                .OrderByDescending(gruppe => gruppe.EuroCents)
                .ThenBy(gruppe => gruppe.Grund, StringComparer.Ordinal)];
        }
    }
}
