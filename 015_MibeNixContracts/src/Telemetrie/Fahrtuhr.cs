using System;
using System.Globalization;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Die Uhr auf dem Cockpitfenster: Stunden und Minuten, so wie sie auf dem Armaturenbrett
/// des LKW stehen (HH:MM, das Datum gibt es dort nicht).
/// </summary>
public static class Fahrtuhr
{
    /// <summary>
    /// InvariantCulture with HH keeps a 24-hour clock whatever the system culture.
    /// </summary>
    public static string Text(DateTime jetzt) => jetzt.ToString("HH:mm", CultureInfo.InvariantCulture);

    /// <summary>
    /// Wie lange es bis zur nächsten vollen Minute dauert, mit etwas Zugabe, damit die Anzeige
    /// sicher schon umgesprungen ist, wenn sie neu gezeichnet wird.
    /// </summary>
    public static TimeSpan BisNaechsteMinute(DateTime jetzt)
    {
        // Part of the current minute already passed. Example: at 12:34:50.3 this is 50.3 s, so the
        // wait is 9.7 s plus 0.2 s.
        long restTicks = jetzt.Ticks % TimeSpan.TicksPerMinute;
        return TimeSpan.FromMinutes(1) - TimeSpan.FromTicks(restTicks) + TimeSpan.FromMilliseconds(200);
    }
}
