using System;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Wann das Fahren ohne Licht in der Nacht eine Verwarnung gibt, mit der eine Strafe abgeht.
/// </summary>
public static class Lichtregeln
{
    /// <summary>Wie lange nach Einbruch der Nacht das Licht ausbleiben darf, ehe es zählt.</summary>
    public static readonly TimeSpan Schonfrist = TimeSpan.FromSeconds(30);

    /// <summary>Abstand zwischen zwei Verwarnungen.</summary>
    public static readonly TimeSpan Ruhe = TimeSpan.FromMinutes(10);

    /// <summary>
    /// The fine taken off with each warning, as a decimal so the amount stays exact.
    /// </summary>
    public static readonly decimal Strafe = 250m;

    /// <summary>
    /// Speed below this, in the unit of TelemetrieStand.Tempo, never counts as a violation.
    /// </summary>
    public const int Mindesttempo = 20;

    /// <summary>
    /// Ab wann es in der Spielzeit dunkel ist: von 19 Uhr bis 7 Uhr.
    /// </summary>
    public const int NachtAbMinute = 19 * 60;

    /// <summary>
    /// Exclusive: minute 420, 07:00, is already day, while minute 1140, 19:00, is already night.
    /// </summary>
    public const int NachtBisMinute = 7 * 60;

    /// <summary>Ob es zu dieser Spielminute dunkel ist, gerechnet auf 1440 Minuten am Tag.</summary>
    public static bool IstNacht(int spielMinuten)
    {
        // Double modulo so negative minutes also land in 0 to 1439; e.g. -60 gives 1380, which is
        // night.
        int minute = ((spielMinuten % 1440) + 1440) % 1440;
        return minute >= NachtAbMinute || minute < NachtBisMinute;
    }

    /// <summary>
    /// Ob dieser Stand ein Verstoß ist: verbunden, mindestens im Mindesttempo, nachts und ohne
    /// Licht. Kein Verstoß, solange der Zustand der Lichter nicht bekannt ist.
    /// </summary>
    public static bool Verstoss(TelemetrieStand stand, bool lichterBekannt) =>
        lichterBekannt && stand.Zustand == TelemetrieZustand.Verbunden
        && stand.Tempo >= Mindesttempo && IstNacht(stand.SpielMinuten) && !stand.LichtAn;
}
