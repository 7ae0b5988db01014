namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Filtert einen Kontoauszug auf einen Zeitraum. Die Zeiträume zählen
/// rückwärts ab heute statt nach <c>DateTime.Year ==</c>: zum Jahreswechsel
/// wäre der Bildschirm sonst leer.
/// </summary>
public static class Zeitraeume
{
    /// <summary>Der erste Tag, der noch dazugehört.</summary>
    public static DateTime? Beginn(Zeitraum zeitraum, DateTime jetzt) => zeitraum switch
    {
        Zeitraum.Heute => jetzt.Date,
        Zeitraum.Woche => jetzt.Date.AddDays(-6),
        Zeitraum.Monat => jetzt.Date.AddDays(-29),
        _ => null
    };

    /// <summary>
    /// Every unnamed value, including any that might be added later, is labelled "Alles", matching
    /// Beginn, which returns null for it.
    /// </summary>
    public static string Name(Zeitraum zeitraum) => zeitraum switch
    {
        Zeitraum.Heute => Anzeigetext.Text("Heute"),
        Zeitraum.Woche => Anzeigetext.Text("7 Tage"),
        Zeitraum.Monat => Anzeigetext.Text("30 Tage"),
        _ => Anzeigetext.Text("Alles")
    };

    /// <summary>
    /// The boundary is midnight of the local date of jetzt, minus 6 or 29 days, so "7 Tage" covers
    /// today plus six full days. CreatedAt is compared as it stands, with no time-zone conversion,
    /// so both values must share the same Kind.
    /// </summary>
    public static IEnumerable<Buchung> Filtere(IEnumerable<Buchung> buchungen, Zeitraum zeitraum, DateTime jetzt)
    {
        var grenze = Beginn(zeitraum, jetzt);
        return grenze is null ? buchungen : buchungen.Where(b => b.CreatedAt >= grenze);
    }

    /// <summary>
    /// Amounts are summed as stored, without converting currencies, so euro and dollar bookings add
    /// up together.
    /// </summary>
    public static decimal Einnahmen(IEnumerable<Buchung> buchungen) => buchungen.Where(b => b.IstEinnahme).Sum(static b => b.Betrag);

    /// <summary>Als positive Zahl.</summary>
    public static decimal Ausgaben(IEnumerable<Buchung> buchungen) => Math.Abs(buchungen.Where(b => b.IstAusgabe).Sum(static b => b.Betrag));
}
