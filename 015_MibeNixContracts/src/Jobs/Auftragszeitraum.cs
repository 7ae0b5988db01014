using System;

namespace MibeNix.Contracts.Jobs;

/// <summary>
/// Welche Aufträge die Job-Suche abdeckt. Der Spieler wählt einen Zeitraum;
/// gezeigt werden die Aufträge darin.
///
/// Standard: die letzten 7 Tage bis heute.
/// </summary>
public static class Auftragszeitraum
{
    /// <summary>Aufträge je Seite.</summary>
    public const int SeitenGroesse = 40;

    /// <summary>Standard: die letzten sieben Tage einschließlich heute.</summary>
    public const int StandardTage = 7;

    /// <summary>
    /// Subtracting StandardTage - 1 makes the range seven days counting today. For example, 15.07
    /// gives 09.07. The time of day is dropped.
    /// </summary>
    public static DateTime StandardVon(DateTime heute) => heute.Date.AddDays(-(StandardTage - 1));
    /// <summary>
    /// Only the date is kept, so FolgtDemTag can compare with von and bis, whose times are also
    /// dropped.
    /// </summary>
    public static DateTime StandardBis(DateTime heute) => heute.Date;

    /// <summary>
    /// Läuft der Zeitraum mit dem Kalender (<c>von</c> und <c>bis</c> noch
    /// der Standard)?
    /// </summary>
    public static bool FolgtDemTag(DateTime von, DateTime bis, DateTime heute) =>
        von.Date == StandardVon(heute) && bis.Date == StandardBis(heute);

    /// <summary>
    /// <c>von</c> ≤ <c>bis</c> — ein Zeitraum kann nicht anders hinein.
    /// </summary>
    public static (DateTime Von, DateTime Bis) Ordne(DateTime von, DateTime bis) =>
        von.Date <= bis.Date ? (von.Date, bis.Date) : (bis.Date, von.Date);

    /// <summary>Tage im Zeitraum (einschließlich Anfang und Ende).</summary>
    public static int Tage(DateTime von, DateTime bis)
    {
        // Ordering first means reversed input gives the same count, which is never below 1.
        var (a, b) = Ordne(von, bis);
        // The + 1 counts both ends. For example, 09.07 to 15.07 gives 6 + 1 = 7, and a single day
        // gives 1.
        return (b - a).Days + 1;
    }

    /// <summary>
    /// Der Zeitraum als Text: <c>09.07.2026 bis 15.07.2026</c>.
    /// </summary>
    public static string Klartext(DateTime von, DateTime bis)
    {
        // Reversed input still prints the earlier date first.
        var (a, b) = Ordne(von, bis);
        return $"{a:dd.MM.yyyy} bis {b:dd.MM.yyyy}";
    }

    /// <summary>
    /// Wie lange es bis zum nächsten Kalendertag dauert — zwei Sekunden
    /// dahinter, damit der Lauf nach dem Wechsel auf dem neuen Tag ankommt.
    /// </summary>
    public static TimeSpan BisMitternacht(DateTime jetzt)
    {
        // AddDays(1) statt +24h: gerechnet wird bis 00:00 des nächsten Kalendertags.
        var naechster = jetzt.Date.AddDays(1) - jetzt;
        // A wait of zero or less is never returned. For example, 23:59:30 gives 30 s + 2 s = 32 s.
        return naechster <= TimeSpan.Zero
            ? TimeSpan.FromMinutes(1) // Rückfall: nach einer Minute erneut
            : naechster + TimeSpan.FromSeconds(2);
    }

    /// <summary>
    /// Begrenzt eine Seitengröße auf 10 bis 100.
    /// </summary>
    public static int GesundeGroesse(int roh) => Math.Clamp(roh, 10, 100);
}
