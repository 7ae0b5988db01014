using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MibeNix;

namespace MibeNix.Bausteine;

/// <summary>
/// Der Ring um die Levelzahl: wie weit man auf diesem Level ist.
/// </summary>
public sealed class Levelring : Control
{
    /// <summary>Der Anteil des Levels, der schon geschafft ist, 0 bis 1.</summary>
    public static readonly DependencyProperty AnteilProperty =
        DependencyProperty.Register(
            nameof(Anteil), typeof(double), typeof(Levelring),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Das Level, als Zahl.
    /// </summary>
    public static readonly DependencyProperty LevelProperty =
        DependencyProperty.Register(
            nameof(Level), typeof(int), typeof(Levelring),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Der Akzentton dieses Rings.
    /// </summary>
    public static readonly DependencyProperty AkzentProperty =
        DependencyProperty.Register(
            nameof(Akzent), typeof(string), typeof(Levelring),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Wird mit dem Akzent an die Farbwahl weitergereicht.
    /// </summary>
    public static readonly DependencyProperty BusProperty =
        DependencyProperty.Register(
            nameof(Bus), typeof(bool), typeof(Levelring),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Turns off focus for all Levelring instances through metadata, so Tab skips over them.
    /// </summary>
    static Levelring()
    {
        // Ein Ring tut nichts: aus dem Tastaturweg.
        FocusableProperty.OverrideMetadata(
            typeof(Levelring), new FrameworkPropertyMetadata(false));
    }

    /// <summary>
    /// Wie weit man auf diesem Level ist, 0 bis 1.
    /// </summary>
    public double Anteil
    {
        get => (double)GetValue(AnteilProperty);
        set => SetValue(AnteilProperty, value);
    }

    /// <summary>Das Level, das der Ring zeigt.</summary>
    public int Level
    {
        get => (int)GetValue(LevelProperty);
        set => SetValue(LevelProperty, value);
    }

    /// <summary>Der Akzentton dieses Rings. Siehe <see cref="AkzentProperty"/>.</summary>
    public string Akzent
    {
        get => (string)GetValue(AkzentProperty);
        set => SetValue(AkzentProperty, value);
    }

    /// <summary>Siehe <see cref="BusProperty"/>.</summary>
    public bool Bus
    {
        get => (bool)GetValue(BusProperty);
        set => SetValue(BusProperty, value);
    }

    /// <summary>
    /// Always asks for 86 by 86, whatever space is available; the drawing sizes itself from
    /// ActualWidth and ActualHeight.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) => new(86, 86);

    private FormattedText Schrift(string text, double groesse, FontWeight gewicht, Color farbe) => new(
        text,
        CultureInfo.CurrentCulture,
        FlowDirection.LeftToRight,
        new Typeface(FontFamily, FontStyle, gewicht, FontStretch),
        groesse, Xpfarben.Pinsel(farbe), VisualTreeHelper.GetDpi(this).PixelsPerDip);

    protected override void OnRender(DrawingContext context)
    {
        var m = Math.Min(ActualWidth, ActualHeight);
        // This skips the zero sizes seen before layout, which would otherwise give zero or
        // negative radii.
        if (m < 1)
        {
            return;
        }

        var mitte = new Point(ActualWidth / 2, ActualHeight / 2);

        // Die Strichdicke des Rings.
        var dicke = m * 0.093;
        // Der Radius der Strichmitte, so dass der Strich ganz innerhalb bleibt.
        var innen = m / 2 - dicke / 2;

        var akzent = Xpfarben.Akzent(this, Akzent, Bus);

        // Die blasse Bahn des ganzen Rings.
        context.DrawEllipse(
            null,
            new Pen(Xpfarben.Pinsel(Xpfarben.Thema(this, "PsColorInk"), 0.14), dicke),
            mitte, innen, innen);

        // Out-of-range values, for example 1.3 or -0.2, are drawn as full or empty rather than
        // wrapping.
        var anteil = Math.Clamp(Anteil, 0, 1);

        // A nearly full arc would have its start and end points coincide, and ArcTo would draw
        // nothing, so values from 0.999 up draw a closed ellipse instead.
        if (anteil >= 0.999)
        {
            // Voll: der ganze Ring im Akzentton.
            context.DrawEllipse(null, new Pen(Xpfarben.Pinsel(akzent), dicke), mitte, innen, innen);
        }
        else if (anteil > 0)
        {
            // Von oben gemessen, im Uhrzeigersinn: der erste Punkt steht oben in der Mitte.
            var winkel = anteil * 2 * Math.PI;
            // Sin for x and minus cos for y make angle 0 point to the top and turn clockwise; 0.25
            // lands at the right-hand point.
            var ende = new Point(
                mitte.X + innen * Math.Sin(winkel),
                mitte.Y - innen * Math.Cos(winkel));

            var geometrie = new StreamGeometry();
            using (var wegnis = geometrie.Open())
            {
                wegnis.BeginFigure(new Point(mitte.X, mitte.Y - innen), isFilled: false, isClosed: false);
                // isLargeArc must switch at half a circle, otherwise an anteil of 0.75 would take
                // the short 90 degree path.
                wegnis.ArcTo(ende, new Size(innen, innen), 0,
                    isLargeArc: anteil > 0.5, sweepDirection: SweepDirection.Clockwise, isStroked: true, isSmoothJoin: false);
            }
            geometrie.Freeze();

            context.DrawGeometry(null, new Pen(Xpfarben.Pinsel(akzent), dicke), geometrie);
        }

        // Die Scheibe innerhalb des Rings, ohne Rand.
        var kuppe = innen - dicke / 2;
        // Radius innen - dicke/2 matches the inner edge of the stroke, so the disc fills the ring
        // exactly without covering it.
        context.DrawEllipse(Xpfarben.Pinsel(Xpfarben.Thema(this, "PsColorSurface")), null, mitte, kuppe, kuppe);

        // LEVEL und die Zahl zusammen, damit kein Nutzer raten muss, was das Schild meint.
        var kopf = Schrift(Uebersetzung.Text("LEVEL"), m * 0.11, FontWeights.Normal,
            Xpfarben.Thema(this, "PsColorSilver"));
        // Font sizes scale with m, so at m = 86 the number is about 28 and the label about 9.5.
        var zahl = Schrift($"{Level}", m * 0.325, FontWeights.Bold,
            Xpfarben.Thema(this, "PsColorInk"));

        // Das Paar aus LEVEL und Zahl steht gemeinsam in der Mitte der Scheibe.
        var hoehe = kopf.Height + zahl.Height * 0.9;
        var oben = mitte.Y - hoehe / 2;
        context.DrawText(kopf, new Point(mitte.X - kopf.Width / 2, oben));
        // The number moves up by 10% of the label height, to match the 0.9 factor used for the
        // total height.
        context.DrawText(zahl, new Point(mitte.X - zahl.Width / 2, oben + kopf.Height * 0.9));
    }
}
