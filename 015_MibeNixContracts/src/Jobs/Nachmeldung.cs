namespace MibeNix.Contracts.Jobs;

using System;
using System.Globalization;
using MibeNix.Contracts.Karte;

/// <summary>
/// Die Regeln für verspätet eintreffende Meldungen: wann eine Meldung als nachgemeldet gilt und wie ihr Entstehungszeitpunkt bestimmt wird.
/// </summary>
public static class Nachmeldung
{
    /// <summary>Ab diesem Abstand zwischen Entstehung und Ankunft gilt eine Meldung als nachgemeldet.</summary>
    public static readonly TimeSpan Schwelle = TimeSpan.FromMinutes(2);

    /// <summary>So weit darf ein gemeldeter Entstehungszeitpunkt höchstens zurückliegen.</summary>
    public static readonly TimeSpan HoechstAlter = TimeSpan.FromDays(8);

    /// <summary>Der Entstehungszeitpunkt in UTC: der gemeldete, begrenzt auf die Spanne von <see cref="HoechstAlter"/> vor <paramref name="jetzt"/> bis <paramref name="jetzt"/>, oder ohne Meldung <paramref name="jetzt"/>.</summary>
    public static DateTime Entstehung(DateTime? gemeldet, DateTime jetzt)
    {
        // Without a reported time, the entry counts as arriving exactly now, so it is never
        // treated as reported late.
        if (gemeldet is not { } wert) return jetzt;
        // Unspecified times are taken as UTC without conversion; only Local values are shifted.
        DateTime utc = wert.Kind == DateTimeKind.Local ? wert.ToUniversalTime() : DateTime.SpecifyKind(wert, DateTimeKind.Utc);
        // A time later than now is clamped to now, so a meldung never appears to come from the
        // future.
        if (utc > jetzt) return jetzt;
        // Older times are clamped to the limit: with now at day 10, 12:00, a meldung from day 1
        // becomes day 2, 12:00.
        DateTime frueh = jetzt - HoechstAlter;
        return utc < frueh ? frueh : utc;
    }

    /// <summary>Ob zwischen Entstehung und Ankunft mehr als <see cref="Schwelle"/> liegt.</summary>
    public static bool IstNachgemeldet(DateTime entstanden, DateTime angekommen) => angekommen - entstanden > Schwelle;

    /// <summary>Die Uhrzeit der Ankunft als „HH:mm“ in der angegebenen oder der lokalen Zeitzone.</summary>
    public static string Uhrzeit(DateTime angekommenUtc, TimeZoneInfo? zone = null) =>
        TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(angekommenUtc, DateTimeKind.Utc), zone ?? TimeZoneInfo.Local).ToString("HH:mm", CultureInfo.InvariantCulture);

    /// <summary>Der Vermerk ‹nachgemeldet um …› für eine nachgemeldete Aufzeichnung, ohne Ankunftszeit leer.</summary>
    public static string Vermerk(DateTime? angekommenUtc, TimeZoneInfo? zone = null) =>
        angekommenUtc is not { } wert ? "" : Anzeigetext.Text("nachgemeldet um {0}", Uhrzeit(wert, zone));
}
