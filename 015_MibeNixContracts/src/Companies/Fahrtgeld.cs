namespace MibeNix.Contracts.Companies;

/// <summary>
/// Wie aus dem Fracht- und dem Mietpreis einer beendeten Fahrt ihre beiden Buchungen
/// werden.
/// </summary>
public static class Fahrtgeld
{
    /// <summary>
    /// Der Betrag in Cent, auf volle Cent gerundet (0,5 rundet weg von null).
    /// </summary>
    public static long Cents(decimal betrag) =>
        (long)Math.Round(betrag * 100m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Die beiden Buchungen in Cent: der Betrag für das Unternehmen und die Miete beim
    /// Fahrer mit umgekehrtem Vorzeichen. Eine Miete von null oder weniger bucht nichts.
    /// </summary>
    public static (long UnternehmenCents, long FahrerCents) Buchungen(decimal netto, decimal miete, bool zurueck)
    {
        // zurueck reverses an earlier booking, so all signs flip compared with the normal booking.
        var vorzeichen = zurueck ? 1 : -1;
        var unternehmen = vorzeichen * Cents(netto);
        // For example, netto 100,005 and miete 20 without zurueck gives −10001 for the company and
        // +2000 for the driver.
        var fahrer = miete > 0 ? -vorzeichen * Cents(miete) : 0L;

        return (unternehmen, fahrer);
    }

    /// <summary>
    /// Der Unterschied zwischen dem Betrag und der Miete, mit dem Vorzeichen der Buchung.
    /// </summary>
    public static decimal Unterschied(decimal netto, decimal miete, bool zurueck) =>
        (zurueck ? 1m : -1m) * (netto - (miete > 0 ? miete : 0m));
}
