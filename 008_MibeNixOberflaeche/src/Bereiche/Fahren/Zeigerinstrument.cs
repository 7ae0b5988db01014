/*
 * Supplies the shared drawing toolkit for the pointer gauges derived from it: property
 * registration that triggers redraws, theme-aware brushes and fonts with built-in fallbacks, and
 * polar geometry helpers. Angles are in degrees, with 0° pointing up and increasing clockwise.
 * Punkt converts an angle to screen coordinates, and Bogen, MaleStrich and MaleNadel all build on
 * it. Brushes and the band gradient are looked up or created anew on every access, whereas the
 * three typefaces are built once per instance. Subclasses call these helpers from their Render
 * override, passing a scale factor that every size is multiplied by.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using AvaloniaMedia = Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Gemeinsame Zifferblatt-Gestalt der Zeigeranzeigen.
/// </summary>
public abstract class Zeigerinstrument : Control
{
    /// <summary>
    /// Registers a styled property for the concrete gauge type and marks it with AffectsRender. Any
    /// change of its value then invalidates the visual, so Render runs again.
    /// </summary>
    protected static StyledProperty<T> Melde<TBesitzer, T>(string name, T standard) where TBesitzer : Zeigerinstrument
    {
        StyledProperty<T> meldung = AvaloniaProperty.Register<TBesitzer, T>(name, standard);
        AffectsRender<TBesitzer>(meldung);
        return meldung;
    }

    private static readonly FontFamily Ersatzschrift = FontFamily.Default;

    /// <summary>
    /// Falls back to the default font family when the resource is absent or not a FontFamily.
    /// </summary>
    private FontFamily Schriftfamilie =>
        this.TryFindResource("PsFontDisplay", out object? wert) && wert is FontFamily art ? art : Ersatzschrift;

    /// <summary>
    /// Each typeface is built on first access and kept for the control's lifetime. A later change
    /// of PsFontDisplay therefore does not reach typefaces that were already built.
    /// </summary>
    private Typeface? _normal, _fett, _schwer;
    protected Typeface Normal => _normal ??= new Typeface(Schriftfamilie, weight: FontWeight.Normal);
    protected Typeface Fett => _fett ??= new Typeface(Schriftfamilie, weight: FontWeight.SemiBold);
    protected Typeface Schwer => _schwer ??= new Typeface(Schriftfamilie, weight: FontWeight.Bold);

    /// <summary>
    /// Resolves the named theme brush on each call. When the resource is missing or is not a brush,
    /// a new solid brush of the fallback colour is returned instead.
    /// </summary>
    protected IBrush Pinsel(string name, Color ersatz) =>
        this.TryFindResource(name, out object? wert) && wert is IBrush pinsel
            ? pinsel
            : new AvaloniaMedia.Immutable.ImmutableSolidColorBrush(ersatz);

    protected Color Ton(string name, Color ersatz) =>
        this.TryFindResource(name, out object? wert) && wert is Color ton ? ton : ersatz;

    /// <summary>
    /// Replaces a solid brush with one of the same colour at the given opacity; the original
    /// brush's own opacity is not carried over. Any other brush type is returned unchanged.
    /// </summary>
    protected static IBrush Verduennt(IBrush pinsel, double deckung) =>
        pinsel is ISolidColorBrush farbpinsel
            ? new AvaloniaMedia.Immutable.ImmutableSolidColorBrush(farbpinsel.Color, deckung)
            : pinsel;

    protected IBrush Akzent => Pinsel("PsBrushAccent", Color.FromRgb(50, 200, 200));
    protected IBrush Gefahr => Pinsel("PsBrushDanger", Color.FromRgb(255, 107, 107));
    protected IBrush Warnung => Pinsel("PsBrushPause", Color.FromRgb(255, 217, 61));
    protected IBrush Haupt => Pinsel("PsBrushTextPrimary", Color.FromRgb(237, 244, 247));
    protected IBrush Ruhig => Pinsel("PsBrushTextQuiet", Color.FromRgb(201, 216, 223));
    protected IBrush Grund => Pinsel("PsBrushSurfaceDicht", Color.FromRgb(15, 40, 54));

    /// <summary>
    /// Builds a new vertical gradient on every access. It runs from PsColorNavyDeep at the top of
    /// the stroked geometry's bounds to PsColorCanvas at the bottom.
    /// </summary>
    protected IBrush Band
    {
        get
        {
            LinearGradientBrush verlauf = new()
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
            };
            verlauf.GradientStops.Add(new GradientStop(Ton("PsColorNavyDeep", Color.FromRgb(16, 51, 73)), 0));
            verlauf.GradientStops.Add(new GradientStop(Ton("PsColorCanvas", Color.FromRgb(10, 26, 35)), 1));
            return verlauf;
        }
    }

    protected static Pen Rund(IBrush pinsel, double dicke) =>
        new(pinsel, dicke, lineCap: PenLineCap.Round);

    /// <summary>
    /// The font size is raised to at least 1, so a tiny or zero scale still yields a usable
    /// FormattedText.
    /// </summary>
    protected FormattedText Text(string inhalt, double groesse, IBrush farbe, Typeface art) =>
        new(inhalt, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, art, Math.Max(1, groesse), farbe);

    /// <summary>Waagrecht zentriert auf der Grundlinie.</summary>
    protected static void Grundlinie(DrawingContext malen, FormattedText text, double mitteX, double grundlinieY) =>
        malen.DrawText(text, new Point(mitteX - text.Width / 2, grundlinieY - text.Baseline));

    /// <summary>0° steht oben, Zählsinn im Uhrzeigersinn.</summary>
    protected static Point Punkt(Point mitte, double radius, double winkel)
    {
        // Screen y grows downward, hence the minus on the cosine term. For example, winkel 90
        // gives (mitte.X + radius, mitte.Y), and winkel 0 gives the point straight above the
        // centre.
        double bogenmass = winkel * Math.PI / 180.0;
        return new Point(mitte.X + radius * Math.Sin(bogenmass), mitte.Y - radius * Math.Cos(bogenmass));
    }

    /// <summary>Kreisbogen im Uhrzeigersinn.</summary>
    protected static Geometry Bogen(Point mitte, double radius, double von, double bis)
    {
        // An open, unfilled figure, so only the pen passed to DrawGeometry paints it.
        PathFigure figur = new()
        {
            StartPoint = Punkt(mitte, radius, von),
            IsClosed = false,
            IsFilled = false,
            Segments = [],
        };
        // IsLargeArc is set only when the span exceeds 180°. The default gauge span of -70…70 is
        // 140°, so it is drawn as the small arc.
        figur.Segments!.Add(new ArcSegment
        {
            Point = Punkt(mitte, radius, bis),
            Size = new Size(radius, radius),
            SweepDirection = SweepDirection.Clockwise,
            IsLargeArc = bis - von > 180,
        });
        return new PathGeometry { Figures = [figur] };
    }

    protected void MaleBand(DrawingContext malen, Point mitte, double radius, double beginn, double ende, double dicke, double mass)
    {
        // The band is a thick stroke with the gradient. Two thin, faint arcs at radius ± dicke/2
        // then outline its outer and inner edges.
        malen.DrawGeometry(null, Rund(Band, dicke), Bogen(mitte, radius, beginn, ende));
        Pen kontur = new(Verduennt(Ruhig, 0.10), 1.5 * mass);
        malen.DrawGeometry(null, kontur, Bogen(mitte, radius + dicke / 2, beginn, ende));
        malen.DrawGeometry(null, kontur, Bogen(mitte, radius - dicke / 2, beginn, ende));
    }

    protected static void MaleStrich(DrawingContext malen, Point mitte, double aussen, double innen, double winkel, IBrush farbe, double dicke)
    {
        malen.DrawLine(Rund(farbe, dicke), Punkt(mitte, aussen, winkel), Punkt(mitte, innen, winkel));
    }

    protected void MaleNadel(DrawingContext malen, Point mitte, double laenge, double winkel, IBrush farbe, double mass)
    {
        // A filled triangle whose base spans 10 × mass across the centre, at right angles to the
        // pointing direction, with its tip at laenge.
        PathFigure zeiger = new()
        {
            StartPoint = Punkt(mitte, 5 * mass, winkel - 90),
            IsClosed = true,
            IsFilled = true,
            Segments = [new LineSegment { Point = Punkt(mitte, laenge, winkel) }, new LineSegment { Point = Punkt(mitte, 5 * mass, winkel + 90) }],
        };
        malen.DrawGeometry(farbe, null, new PathGeometry { Figures = [zeiger] });
        // A short counterweight stub points the opposite way, at 18 % of the needle length.
        malen.DrawLine(Rund(Verduennt(Ruhig, 0.7), 8 * mass), mitte, Punkt(mitte, laenge * 0.18, winkel + 180));
        // The hub ring and dot are drawn last so they cover the needle's base and the start of the
        // stub.
        malen.DrawEllipse(Grund, new Pen(farbe, 3 * mass), mitte, 14 * mass, 14 * mass);
        malen.DrawEllipse(farbe, null, mitte, 4.5 * mass, 4.5 * mass);
    }
}
