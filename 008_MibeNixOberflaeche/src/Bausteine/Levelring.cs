/*
 * Draws a level ring: a faint full-circle track, an accent-coloured arc for the clamped fraction
 * Anteil, a filled inner disc, and then the translated word LEVEL above the Level number, both
 * centred. All colours are looked up through Xpfarben with this control. Akzent and Bus together
 * choose the accent colour.
 */
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>Der Levelring der Kunden-App: ein großer Ring, der den Anteil des
/// laufenden Level-Abschnitts als Bogen von oben im Uhrzeigersinn zeichnet,
/// darin oben ein kleines LEVEL, in der Mitte die große Ziffer. Die
/// Akzentfarbe färbt den Bogen.</summary>
public sealed class Levelring : TemplatedControl
{
    public static readonly StyledProperty<double> AnteilProperty =
        AvaloniaProperty.Register<Levelring, double>(nameof(Anteil));

    public static readonly StyledProperty<int> LevelProperty =
        AvaloniaProperty.Register<Levelring, int>(nameof(Level), 1);

    public static readonly StyledProperty<string> AkzentProperty =
        AvaloniaProperty.Register<Levelring, string>(nameof(Akzent), "");

    /// <summary>Der Busmodus, der in die Wahl der Akzentfarbe eingeht.</summary>
    public static readonly StyledProperty<bool> BusProperty =
        AvaloniaProperty.Register<Levelring, bool>(nameof(Bus));

    static Levelring()
    {
        // Render reads these four properties directly, so each change has to request a repaint.
        // Without these handlers a new value would only appear on some unrelated redraw.
        AnteilProperty.Changed.AddClassHandler<Levelring>((ring, _) => ring.InvalidateVisual());
        LevelProperty.Changed.AddClassHandler<Levelring>((ring, _) => ring.InvalidateVisual());
        AkzentProperty.Changed.AddClassHandler<Levelring>((ring, _) => ring.InvalidateVisual());
        BusProperty.Changed.AddClassHandler<Levelring>((ring, _) => ring.InvalidateVisual());
    }

    public double Anteil
    {
        get => GetValue(AnteilProperty);
        set => SetValue(AnteilProperty, value);
    }

    public int Level
    {
        get => GetValue(LevelProperty);
        set => SetValue(LevelProperty, value);
    }

    public string Akzent
    {
        get => GetValue(AkzentProperty);
        set => SetValue(AkzentProperty, value);
    }

    public bool Bus
    {
        get => GetValue(BusProperty);
        set => SetValue(BusProperty, value);
    }

    /// <summary>
    /// availableSize is ignored and the control always asks for 86×86. Render still works from the
    /// smaller side of the Bounds it actually receives.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) => new Size(86, 86);

    private FormattedText Schrift(string text, double groesse, FontWeight gewicht, Color farbe)
        => new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle.Normal, gewicht), groesse, new SolidColorBrush(farbe));

    public override void Render(DrawingContext context)
    {
        var seite = System.Math.Min(Bounds.Width, Bounds.Height);
        if (seite < 1) return;
        var mitte = new Point(Bounds.Width / 2, Bounds.Height / 2);
        // The stroke width is about 9.3% of the side, and the radius is pulled in by half a stroke
        // so the outer edge just touches the bounds. With a side of 86, breit is about 8.0 and
        // radius is 43 − 4.0 = 39.0.
        var breit = seite * 0.093;
        var radius = (seite / 2) - breit / 2;
        var akzent = Xpfarben.Akzent(this, Akzent, Bus);
        context.DrawEllipse(null, new Pen(new SolidColorBrush(Xpfarben.Thema(this, "PsColorInk"), 0.14), breit), mitte, radius, radius);
        var anteil = System.Math.Clamp(Anteil, 0, 1);
        // Near-complete values draw a whole circle, because an arc that ends where it starts would
        // not render as a full ring.
        if (anteil >= 0.999)
        {
            context.DrawEllipse(null, new Pen(new SolidColorBrush(akzent), breit), mitte, radius, radius);
        }
        else if (anteil > 0)
        {
            // Der Bogen läuft von oben her im Uhrzeigersinn.
            var winkel = anteil * 2 * System.Math.PI;
            var anfang = new Point(mitte.X, mitte.Y - radius);
            // The angle is measured clockwise from the top, and y is subtracted because screen y
            // grows downward. At anteil 0.25 the angle is π/2 and the end lands at (mitte.X +
            // radius, mitte.Y), on the right.
            var ende = new Point(mitte.X + (radius * System.Math.Sin(winkel)), mitte.Y - (radius * System.Math.Cos(winkel)));
            var pfad = new StreamGeometry();
            using (var geo = pfad.Open())
            {
                geo.BeginFigure(anfang, false);
                // Past half a turn the large-arc flag must be set, or the shorter way round would
                // be drawn.
                geo.ArcTo(ende, new Size(radius, radius), 0, anteil > 0.5, SweepDirection.Clockwise);
                geo.EndFigure(false);
            }
            context.DrawGeometry(null, new Pen(new SolidColorBrush(akzent), breit), pfad);
        }
        // The disc reaches the inner edge of the stroke, for example 39 − 4 = 35, and it covers
        // only the centre.
        var innen = radius - (breit / 2);
        context.DrawEllipse(new SolidColorBrush(Xpfarben.Thema(this, "PsColorSurface")), null, mitte, innen, innen);
        // «LEVEL» klein knapp über der großen Ziffer, beide im Block zentriert
        var wort = Schrift(Uebersetzung.Text("LEVEL"), seite * 0.11, FontWeight.Normal, Xpfarben.Thema(this, "PsColorSilver"));
        var ziffer = Schrift($"{Level}", seite * 0.325, FontWeight.Bold, Xpfarben.Thema(this, "PsColorInk"));
        // The block height counts the digit at 90%, and the digit starts at 0.9 of the word
        // height, so the two lines sit tightly together and the pair is centred vertically.
        var hoehe = wort.Height + (ziffer.Height * 0.9);
        var oben = mitte.Y - hoehe / 2;
        context.DrawText(wort, new Point(mitte.X - wort.Width / 2, oben));
        context.DrawText(ziffer, new Point(mitte.X - ziffer.Width / 2, oben + wort.Height * 0.9));
    }
}
