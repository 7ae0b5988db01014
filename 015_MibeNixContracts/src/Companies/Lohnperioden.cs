namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Gehaltsperioden der Spedition: aufeinanderfolgende Blöcke von
/// fünf Kalendertagen, gezählt ab dem Nullpunkt.
/// </summary>
public static class Lohnperioden
{
    /// <summary>Der erste Tag der Zählung.</summary>
    public static readonly DateOnly Nullpunkt =
        new(2020, 1, 1);

    /// <summary>
    /// Die Periode zu diesem Tag: Nummer, erster und letzter Tag.
    /// </summary>
    public static (int Nummer, DateOnly Start, DateOnly Ende) Fuer(
        DateOnly tag)
    {
        // Integer division groups five days per number. For example, day offset 11 gives period 2,
        // which starts at offset 10 and ends at offset 14.
        int nummer = (tag.DayNumber - Nullpunkt.DayNumber) / 5;
        // The start is recomputed from the number, so every day of a block maps to the same start.
        DateOnly start = Nullpunkt.AddDays(nummer * 5);
        return (nummer, start, start.AddDays(4));
    }

    /// <summary>Die Periode zum Zeitpunkt in UTC.</summary>
    public static (int Nummer, DateOnly Start, DateOnly Ende) Aktuell(
        DateTime utc) =>
        Fuer(DateOnly.FromDateTime(utc));

    /// <summary>
    /// Der Verwendungszweck der Gehaltsauszahlung für eine Periode.
    /// </summary>
    public static string Bezug(DateOnly start, DateOnly ende) =>
        $"Gehalt · {start:dd.MM.yyyy}-{ende:dd.MM.yyyy}";
}
