using System;
using System.Linq;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Die Regeln der Warnlampen: welche gelten, welche neu sind und was zu ihnen gesagt wird.
/// </summary>
public static class Warnlampenregeln
{
    /// <summary>
    /// Two minutes, presumably between repeats of a warning; this file does not use it itself.
    /// </summary>
    public static readonly TimeSpan Ruhe = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Wie lange es nach dem Anlassen dauert, bis die Lampen etwas bedeuten.
    /// </summary>
    public static readonly TimeSpan Anlaufzeit = TimeSpan.FromSeconds(10);

    /// <summary>
    /// One bit per lamp, in the order Neu reports them; Text has a sentence for each, and anything
    /// else gives an empty string.
    /// </summary>
    public static readonly uint[] Lampen = [1u, 2u, 4u, 8u, 16u, 32u, 64u];

    /// <summary>
    /// Öldruck und Batterieladung, die erst bei laufendem Motor etwas bedeuten.
    /// </summary>
    public const uint NurBeiLaufendemMotor = 2u | 8u;

    /// <summary>
    /// Die Lampenmaske, die wirklich gilt. Läuft der Motor noch nicht, fallen genau die Warnungen
    /// weg, die davon abhängen, und die anderen bleiben stehen.
    /// </summary>
    public static uint Wirksam(uint lampen, bool motorLaeuftSchon) =>
        motorLaeuftSchon ? lampen : lampen & ~NurBeiLaufendemMotor;

    /// <summary>
    /// Takes a single lamp bit; a mask with several bits set yields the empty string.
    /// </summary>
    public static string Text(uint lampe) => lampe switch
    {
        1u => "Der Tank ist fast leer. Fahr die nächste Tankstelle an, sonst bleibst du liegen.",
        2u => "Der Öldruck ist zu niedrig. Halte an, bevor der Motor Schaden nimmt.",
        4u => "Der Motor wird zu heiß.",
        8u => "Die Batterie lädt nicht.",
        16u => "Zu wenig Luftdruck in der Bremsanlage.",
        32u => "Der Bremsdruck ist fast weg, gleich greift die Notbremse.",
        64u => "Das AdBlue ist fast leer.",
        _ => ""
    };

    /// <summary>
    /// Die Lampen, die jetzt brennen und vorher aus waren.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<uint> Neu(uint vorher, uint jetzt) =>
        Lampen.Where(lampe => (jetzt & lampe) != 0 && (vorher & lampe) == 0);
}
