using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Nach Entfernung unterscheiden, nicht nach Tempo.
/// </summary>
public static class Ankunftsregeln
{
    /// <summary>Radius, in dem ein Punkt der Route als erreicht gilt.</summary>
    public const double RadiusMeter = 50d;

    /// <summary>Sprung: mehr als 300 Meter ohne Fähre oder Zug.</summary>
    public const double SprungMeter = 300d;

    /// <summary>Angerechnete Kilometer je Spielkilometer.</summary>
    public const double Mindestmassstab = 3d;

    /// <summary>Spielraum auf die Mindestkilometer.</summary>
    public const double Spielraum = 0.9;

    /// <summary>
    /// Plain Euclidean distance on the ground plane; height is ignored, so a point above or below
    /// the target still counts if x and z are close.
    /// </summary>
    public static double Abstand(double x1, double z1, double x2, double z2)
    {
        var dx = x1 - x2;
        var dz = z1 - z2;
        return Math.Sqrt((dx * dx) + (dz * dz));
    }

    /// <summary>
    /// An empty list of targets never counts as arrived; exactly 50 m away still counts.
    /// </summary>
    public static bool Angekommen(double x, double z, IEnumerable<Zielpunkt> ziele) =>
        ziele.Any(punkt => Abstand(x, z, punkt.X, punkt.Z) <= RadiusMeter);

    /// <summary>
    /// Mindestkilometer zwischen Start und Ziel.
    /// </summary>
    public static double MindestKm(double startX, double startZ, double zielX, double zielZ) =>
        Abstand(startX, startZ, zielX, zielZ) / 1000d * Mindestmassstab * Spielraum;

    /// <summary>
    /// Ob die geführten Kilometer reichen. Die Fähre zählt voll.
    /// </summary>
    public static bool KilometerReichen(double gefahrenKm, double faehreKm, double mindestKm) =>
        gefahrenKm >= 0d && gefahrenKm + Math.Max(0d, faehreKm) >= mindestKm;

    /// <summary>
    /// Strictly more than 300 m; a reported jump of exactly 300 m is not a jump.
    /// </summary>
    public static bool IstSprung(double meter) => meter > SprungMeter;

    /// <summary>
    /// Ob der gemeldete Sprung einer ist, den der Tacho nicht bestätigt.
    /// </summary>
    public static bool IstSprung(double meter, double tachoKm) =>
        IstSprung(meter) && tachoKm * 1000d < meter * Mindestmassstab * Spielraum;

    /// <summary>
    /// Meter einer Distanzprobe in die angerechneten Kilometer des Fahrzeugs
    /// übersetzt.
    /// </summary>
    public static double Anrechnung(double meter) => meter / 1000d * Mindestmassstab;

    /// <summary>
    /// A jump outranks missing kilometres, and an empty reason means the arrival counts.
    /// </summary>
    public static string Grund(bool sprung, bool kilometerReichen)
    {
        if (sprung)
            return "Der LKW ist ohne Fähre oder Zug gesprungen. Schnellreise, Abschleppen oder Teleport zählen nicht.";
        return kilometerReichen
            ? ""
            : "Auf dem Tacho fehlen Kilometer. Die Strecke muss wirklich gefahren werden.";
    }
}
