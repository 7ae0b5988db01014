namespace MibeNix.Contracts.Companies;

/// <summary>
/// Der Weg der Felder im Adventskalender. Er schlängelt sich durch vier Reihen: links hinein,
/// rechts zurück, und so fort, verbunden durch Halbkreise.
///
/// Jedes Feld sitzt auf einer festen Station des Weges. Die Stationen und die
/// Fortschrittsanzeige entlang des Weges nehmen dieselbe Arithmetik.
///
/// Der Bogen hat den Radius 65, den halben Reihenabstand.
/// </summary>
public static class Adventsstrasse
{
    public const double Breite = 900;
    public const double Hoehe = 640;
    public const double Radius = 65;

    public const double Anfang = 80;
    public const double Ende = 810;
    public const double Gerade = Ende - Anfang;
    public const string Weg = "M80,195 H810 A65,65 0 0 1 810,325 H80 A65,65 0 0 0 80,455 H810 A65,65 0 0 1 810,585 H80";
    static readonly double[] Reihen = [195, 325, 455, 585];

    static double Bogen => System.Math.PI * Radius;

    /// <summary>Gesamtlänge des Weges.</summary>
    public static double Laenge => 4 * Gerade + 3 * Bogen;

    /// <summary>Reihen 0 und 2 laufen vom Anfang bis zum Ende nach rechts, die dazwischen zurück.</summary>
    static bool NachRechts(int reihe) => reihe % 2 == 0;

    /// <summary>
    /// Die feste Station des Tages. In Reihe 0 liegen die Felder 1 bis 6 links nach rechts, in
    /// Reihe 1 danach von rechts nach links, und so fort, damit die Nummern ohne Sprung an die
    /// Bögen grenzen.
    /// </summary>
    public static Adventsort Station(int tag)
    {
        // Six fields per row: day 7 gives row 1, slot 0. Days outside 1 to 24 index past Reihen
        // and throw.
        int i = (tag - 1) / 6;
        int s = (tag - 1) % 6;
        // Odd rows are mirrored, so day 7 lands in column 5 on the right, next to the first arc.
        double spalte = NachRechts(i) ? s : 5 - s;
        // Column step 138.8 over five gaps runs from x 108 to 802, inside the straight from 80 to
        // 810.
        return new(108 + spalte * 138.8, Reihen[i]);
    }

    /// <summary>Wie weit in den Weg hinein das Feld liegt, vom ersten bis zum letzten.</summary>
    public static double Strecke(int tag)
    {
        int i = (tag - 1) / 6;
        double x = Station(tag).X;
        // Each earlier row adds one straight and one arc. Day 7 gives 730 + π·65 ≈ 934.2, plus 810
        // − 802 = 8.
        double vorher = i * (Gerade + Bogen);
        return vorher + (NachRechts(i) ? x - Anfang : Ende - x);
    }

    /// <summary>
    /// Ort und Blickrichtung einer Strecke. Jede Reihe ist ein fester Abschnitt des Weges.
    /// </summary>
    public static Adventsort Punkt(double strecke, out bool nachLinks)
    {
        // Clamping means negative or overlong values land on the start or end of the path instead
        // of falling off it.
        double s = System.Math.Clamp(strecke, 0, Laenge);
        for (int i = 0; i < Reihen.Length; i++)
        {
            if (s <= Gerade || i == Reihen.Length - 1)
            {
                // In der letzten Reihe folgt kein Bogen mehr, dort endet der Weg mit der Geraden.
                double missing = System.Math.Min(s, Gerade);
                nachLinks = !NachRechts(i);
                return new(NachRechts(i) ? Anfang + missing : Ende - missing, Reihen[i]);
            }
            s -= Gerade;
            if (s <= Bogen)
            {
                // This is the angle along the arc in radians, from 0 to π. It is measured from the
                // top point of the half circle, whose centre lies halfway between the two rows.
                double x = s / Radius;
                double y = (Reihen[i] + Reihen[i + 1]) / 2;
                bool rechts = NachRechts(i);
                // Facing flips halfway round the arc, at π/2, when the turn starts heading back.
                nachLinks = rechts ? x > System.Math.PI / 2 : x < System.Math.PI / 2;
                return new(rechts ? Ende + Radius * System.Math.Sin(x) : Anfang - Radius * System.Math.Sin(x), y - Radius * System.Math.Cos(x));
            }
            s -= Bogen;
        }
        nachLinks = true;
        return new(Anfang, Reihen[^1]);
    }

    /// <summary>
    /// Das Feld eines Tages, um seine Station gelegt. Große Türchen bekommen ein größeres Feld.
    /// </summary>
    public static Adventsfeld Feld(int tag)
    {
        var o = Station(tag);
        int groesse = Adventsregeln.IstGross(tag) ? 92 : 66;
        int breite = Adventsregeln.IstGross(tag) ? 66 : 60;
        // The box is centred on the station horizontally and raised above it by the post height;
        // the last value is what remains of the post below the box, less 12.
        return new(tag, o.X - groesse / 2.0, o.Y - breite - groesse / 2.0, groesse, breite - groesse / 2.0 - 12);
    }
}
