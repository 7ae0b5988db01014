/*
 * Draws a fuel gauge as an arc dial. The fill share Liter/Groesse, clamped to 0…1, is mapped
 * linearly onto the angle range Beginn…Ende and drives both the coloured fill arc and the needle.
 * Render scales a fixed 300×236 layout block uniformly into the bounds and paints back to front:
 * band, reserve arc, fill, marks, pump icon, needle, then the text. The fill colour is chosen from
 * the reserve and low thresholds taken from Tankregeln. Brushes, fonts and shape helpers come from
 * the Zeigerinstrument base class.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public sealed class Tankuhr : Zeigerinstrument
{
    /// <summary>
    /// Registered through Melde, so every change of these four values triggers a redraw.
    /// </summary>
    public static readonly StyledProperty<double> LiterProperty = Melde<Tankuhr, double>(nameof(Liter), 0.0);
    public static readonly StyledProperty<double> GroesseProperty = Melde<Tankuhr, double>(nameof(Groesse), 0.0);
    public static readonly StyledProperty<double> BeginnProperty = Melde<Tankuhr, double>(nameof(Beginn), -70.0);
    public static readonly StyledProperty<double> EndeProperty = Melde<Tankuhr, double>(nameof(Ende), 70.0);

    public double Liter { get => GetValue(LiterProperty); set => SetValue(LiterProperty, value); }

    public double Groesse { get => GetValue(GroesseProperty); set => SetValue(GroesseProperty, value); }
    public double Beginn { get => GetValue(BeginnProperty); set => SetValue(BeginnProperty, value); }
    public double Ende { get => GetValue(EndeProperty); set => SetValue(EndeProperty, value); }

    /// <summary>0…1, nie über 1.</summary>
    private double Anteil => Groesse > 0 ? Math.Clamp(Liter / Groesse, 0, 1) : 0;
    /// <summary>
    /// Linear map from share to dial angle. For example, 45 l of 60 l gives a share of 0.75, and
    /// with the default range -70…70 that becomes -70 + 140 × 0.75 = 35°.
    /// </summary>
    private double Winkel(double anteil) => Beginn + (Ende - Beginn) * anteil;

    /// <summary>Reserve rot, knapp gelb, sonst der Akzent.</summary>
    private IBrush Fuellfarbe => Anteil switch
    {
        <= Reserveanteil => Gefahr,
        < Knappanteil => Warnung,
        _ => Akzent,
    };

    /// <summary>
    /// Kept const because the relational patterns in Fuellfarbe only accept constants. The switch
    /// tests the reserve arm first, so a share exactly equal to Reserveanteil is drawn in the
    /// danger colour, not the warning colour.
    /// </summary>
    public const double Reserveanteil = MibeNix.Fahrt.Tankregeln.Reserveanteil;
    public const double Knappanteil = MibeNix.Fahrt.Tankregeln.Knappanteil;
    private const double Blattbreite = 300;
    private const double Blatthoehe = 236;

    private static readonly (double Anteil, string Wort)[] Marken =
    [
        (0, "E"), (0.25, "¼"), (0.5, "½"), (0.75, "¾"), (1, "F"),
    ];

    public override void Render(DrawingContext malen)
    {
        double breite = Bounds.Width, hoehe = Bounds.Height;
        if (breite <= 0 || hoehe <= 0) { return; }

        // Uniform scale factor that fits the whole design block into the bounds. For example,
        // bounds of 600×236 give min(2, 1) = 1, so the block is centred horizontally, and every
        // later size is multiplied by this factor.
        double mass = Math.Min(breite / Blattbreite, hoehe / Blatthoehe);
        if (mass <= 0) { return; }

        // Centres the scaled block vertically, then places the dial centre 150 design units below
        // the block's top edge.
        Point mitte = new(breite / 2, (hoehe - Blatthoehe * mass) / 2 + 150 * mass);
        double radius = 112 * mass;
        IBrush fuellung = Fuellfarbe;
        double hub = 7 * mass;

        MaleBand(malen, mitte, radius, Beginn, Ende, 36 * mass, mass);

        // Ganze Reserve, gedämpft
        malen.DrawGeometry(null, Rund(Verduennt(Gefahr, 0.55), hub), Bogen(mitte, radius, Beginn, Winkel(Reserveanteil)));

        // Skipped when empty, so nothing is stroked at Beginn while the dimmed reserve arc stays
        // visible underneath.
        if (Anteil > 0)
        {
            malen.DrawGeometry(null, Rund(fuellung, hub), Bogen(mitte, radius, Beginn, Winkel(Anteil)));
        }

        foreach ((double anteil, string wort) in Marken)
        {
            double winkel = Winkel(anteil);
            MaleStrich(malen, mitte, radius + 12 * mass, radius + 2 * mass, winkel, Ruhig, 2.5 * mass);
            // Only the E label at share 0 gets the dimmed danger colour; all other labels use the
            // quiet text brush.
            FormattedText text = Text(wort, 15 * mass, anteil == 0 ? Verduennt(Gefahr, 0.75) : Ruhig, Schwer);
            Point lage = Punkt(mitte, radius - 32 * mass, winkel);
            malen.DrawText(text, new Point(lage.X - text.Width / 2, lage.Y - text.Height / 2));
        }

        // Minor ticks start at the reserve share and step by 0.25 while still below 1. This marks
        // the reserve boundary and its quarter-step successors rather than the labelled quarter
        // marks.
        for (double anteil = Reserveanteil; anteil < 1; anteil += 0.25)
        {
            MaleStrich(malen, mitte, radius + 8 * mass, radius + 2 * mass, Winkel(anteil), Verduennt(Ruhig, 0.45), 1.5 * mass);
        }

        // The pump icon and the needle share the fill colour. The needle is drawn after the icon
        // so it lies on top.
        MaleZapfsaeule(malen, mitte, mass, fuellung);
        MaleNadel(malen, mitte, radius - 6 * mass, Winkel(Anteil), fuellung, mass);

        Grundlinie(malen, Text(Uebersetzung.Text("INHALT"), 11 * mass, Ruhig, Normal), mitte.X, mitte.Y + 42 * mass);

        // Liter is printed as given, unclamped, while the arc and needle use the clamped share.
        FormattedText zahl = Text(Liter.ToString("N0", System.Globalization.CultureInfo.CurrentCulture) + " l", 34 * mass, Haupt, Schwer);
        FormattedText gesamt = Text("/ " + Groesse.ToString("N0", System.Globalization.CultureInfo.CurrentCulture) + " l", 22 * mass, Ruhig, Fett);
        double luecke = 6 * mass;
        // Centres number, gap and total as one group around mitte.X. Both texts are then set on a
        // common baseline by subtracting each one's own Baseline.
        double startX = mitte.X - (zahl.Width + luecke + gesamt.Width) / 2;
        double grundlinie = mitte.Y + 72 * mass;
        malen.DrawText(zahl, new Point(startX, grundlinie - zahl.Baseline));
        malen.DrawText(gesamt, new Point(startX + zahl.Width + luecke, grundlinie - gesamt.Baseline));
    }

    /// <summary>Die Zapfsäule. Ohne das Zeichen tut sie nichts.</summary>
    private void MaleZapfsaeule(DrawingContext malen, Point mitte, double mass, IBrush farbe)
    {
        // Without a Geometry resource under this key, the gauge is simply drawn without the icon.
        if (!this.TryFindResource("PsIconTank", out object? quelle) || quelle is not Geometry gestalt)
        {
            return;
        }

        Rect umfang = gestalt.Bounds;
        if (umfang.Width <= 0 || umfang.Height <= 0) { return; }

        // Scales the icon so that its longer side becomes 20 design units.
        double skalar = 20 * mass / Math.Max(umfang.Width, umfang.Height);
        // Scaling is applied before translation. The offset cancels the geometry's own origin
        // (umfang.X/Y), centres the icon horizontally on mitte.X and puts its top edge 64 units
        // above the dial centre.
        Matrix lage = Matrix.CreateScale(skalar, skalar)
                    * Matrix.CreateTranslation(mitte.X - umfang.Width * skalar / 2 - umfang.X * skalar,
                                               mitte.Y - 64 * mass - umfang.Y * skalar);

        using (malen.PushTransform(lage))
        {
            // The transform scales the stroke as well, so dividing by skalar yields an on-screen
            // line width of 2 × mass.
            malen.DrawGeometry(null, new Pen(farbe, 2 / skalar * mass, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round), gestalt);
        }
    }
}
