using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MibeNix.Fahrt;

/// <summary>
/// Gemeinsame Grundlage der Zeigerinstrumente: Registrierung der Eigenschaften, Schriften und
/// Farben aus den Designressourcen mit Ersatzwerten sowie Zeichenhilfen für Bögen, Bänder,
/// Teilstriche und Zeiger.
/// </summary>
public abstract class Zeigerinstrument : FrameworkElement
{
    private static readonly FontFamily Ersatzschrift = new("Segoe UI");
    /// <summary>
    /// Built once per instance on first use, from whatever font is found at that moment.
    /// </summary>
    private Typeface? _normal, _fett, _schwer;

    /// <summary>Registriert eine Eigenschaft; Änderungen zeichnen das Instrument neu.</summary>
    protected static DependencyProperty Melde<T>(string name, T standard, Type besitzer) =>
        DependencyProperty.Register(name, typeof(T), besitzer, new FrameworkPropertyMetadata(standard,
            FrameworkPropertyMetadataOptions.AffectsRender));

    private FontFamily Schriftfamilie =>
        TryFindResource("PsFontDisplay") as FontFamily ?? Ersatzschrift;

    protected Typeface Normal => _normal ??= new Typeface(Schriftfamilie, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
    protected Typeface Fett => _fett ??= new Typeface(Schriftfamilie, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal);
    protected Typeface Schwer => _schwer ??= new Typeface(Schriftfamilie, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);

    /// <summary>Friert einen Pinsel ein und gibt ihn zurück.</summary>
    protected static Brush Gefroren(Brush pinsel)
    {
        // A frozen brush cannot be modified afterwards and may be shared, which the static brushes
        // rely on.
        pinsel.Freeze();
        return pinsel;
    }

    /// <summary>Benannter Designpinsel mit Ersatzfarbe.</summary>
    protected Brush Pinsel(string name, Color ersatz) =>
        TryFindResource(name) as Brush ?? Gefroren(new SolidColorBrush(ersatz));

    /// <summary>Benannter Designfarbton als Farbwert mit Ersatzfarbe.</summary>
    protected Color Ton(string name, Color ersatz) => TryFindResource(name) is Color farbe ? farbe : ersatz;

    /// <summary>Pinsel derselben Farbe wie <paramref name="pinsel"/> mit anderer Deckkraft; andere
    /// Pinselarten bleiben unverändert.</summary>
    protected static Brush Verduennt(Brush pinsel, double deckung)
    {
        if (pinsel is not SolidColorBrush farbig) return pinsel;
        // Fades via the brush's Opacity and leaves the colour itself untouched.
        return Gefroren(new SolidColorBrush(farbig.Color) { Opacity = deckung });
    }

    protected Brush Akzent => Pinsel("PsBrushAccent", Color.FromRgb(0x32, 0xc8, 0xc8));
    protected Brush Gefahr => Pinsel("PsBrushDanger", Color.FromRgb(0xff, 0x6b, 0x6b));
    protected Brush Warnung => Pinsel("PsBrushPause", Color.FromRgb(0xff, 0xd9, 0x3d));
    protected Brush Haupt => Pinsel("PsBrushTextPrimary", Color.FromRgb(0xed, 0xf4, 0xf7));
    protected Brush Ruhig => Pinsel("PsBrushTextQuiet", Color.FromRgb(0xc9, 0xd8, 0xdf));
    protected Brush Grund => Pinsel("PsBrushSurfaceDicht", Color.FromRgb(0x0f, 0x28, 0x36));

    /// <summary>Pinsel des Bandes — linearer Verlauf von oben nach unten.</summary>
    protected Brush Band => Gefroren(new LinearGradientBrush(
        Ton("PsColorNavyDeep", Color.FromRgb(0x10, 0x33, 0x49)),
        Ton("PsColorCanvas", Color.FromRgb(0x0a, 0x1a, 0x23)), 90));

    /// <summary>Stift mit runden Enden.</summary>
    protected static Pen Rund(Brush pinsel, double dicke) =>
        new(pinsel, dicke) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };

    protected FormattedText Text(string inhalt, double groesse, Brush farbe, Typeface art) =>
        new(inhalt, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, art,
            Math.Max(1, groesse), farbe, VisualTreeHelper.GetDpi(this).PixelsPerDip);

    protected void Grundlinie(DrawingContext malen, FormattedText text, double mitteX, double grundlinieY) =>
        malen.DrawText(text, new Point(mitteX - text.Width / 2, grundlinieY - text.Baseline));

    /// <summary>Punkt auf einem Kreis, gemessen rechtsherum von oben aus — 0° oben, 90° rechts.</summary>
    protected static Point Punkt(Point mitte, double radius, double winkel)
    {
        var bogenmass = winkel * Math.PI / 180;
        // Screen y grows downward, hence the minus. At 90° and radius 10 the point lies 10 to the
        // right of the centre at the same height.
        return new Point(mitte.X + radius * Math.Sin(bogenmass), mitte.Y - radius * Math.Cos(bogenmass));
    }

    /// <summary>Kreisbogen von einem Winkel bis zum anderen, gemessen rechtsherum.</summary>
    protected static Geometry Bogen(Point mitte, double radius, double von, double bis)
    {
        var figur = new PathFigure { StartPoint = Punkt(mitte, radius, von), IsClosed = false, IsFilled = false };
        figur.Segments.Add(new ArcSegment
        {
            Point = Punkt(mitte, radius, bis),
            Size = new Size(radius, radius),
            SweepDirection = SweepDirection.Clockwise,
            IsLargeArc = bis - von > 180
        });
        var geometrie = new PathGeometry();
        geometrie.Figures.Add(figur);
        geometrie.Freeze();
        return geometrie;
    }

    /// <summary>Breites Band entlang des Bogens mit blassen Randlinien außen und innen.</summary>
    protected void MaleBand(DrawingContext malen, Point mitte, double radius, double beginn, double ende, double dicke, double mass)
    {
        // The round caps extend the band by half its thickness beyond both ends.
        malen.DrawGeometry(null, Rund(Band, dicke), Bogen(mitte, radius, beginn, ende));
        // Blasse Randlinien außen und innen.
        var hauch = new Pen(Verduennt(Ruhig, 0.1), 1.5 * mass);
        // Edge lines at ±half the thickness trace both borders of the band.
        malen.DrawGeometry(null, hauch, Bogen(mitte, radius + dicke / 2, beginn, ende));
        malen.DrawGeometry(null, hauch, Bogen(mitte, radius - dicke / 2, beginn, ende));
    }

    /// <summary>Marke oder Teilstrich vom äußeren bis zum inneren Radius.</summary>
    protected void MaleStrich(DrawingContext malen, Point mitte, double aussen, double innen, double winkel, Brush farbe, double dicke) =>
        malen.DrawLine(Rund(farbe, dicke), Punkt(mitte, aussen, winkel), Punkt(mitte, innen, winkel));

    /// <summary>
    /// Zeiger: ein spitzes Dreieck auf voller Länge, ein kurzes Gegenstück hinter der Achse und eine
    /// Achskappe mit farbigem Ring und Mittelpunkt.
    /// </summary>
    protected void MaleNadel(DrawingContext malen, Point mitte, double laenge, double winkel, Brush farbe, double mass)
    {
        // The base is 10 units wide, perpendicular to the needle at the axle, and the tip is at
        // full length.
        var figur = new PathFigure { StartPoint = Punkt(mitte, 5 * mass, winkel - 90), IsClosed = true, IsFilled = true };
        figur.Segments.Add(new LineSegment(Punkt(mitte, laenge, winkel), true));
        figur.Segments.Add(new LineSegment(Punkt(mitte, 5 * mass, winkel + 90), true));
        var geometrie = new PathGeometry();
        geometrie.Figures.Add(figur);
        geometrie.Freeze();
        malen.DrawGeometry(farbe, null, geometrie);
        // The tail points the opposite way and is 18 % of the length.
        malen.DrawLine(Rund(Verduennt(Ruhig, 0.7), 8 * mass), mitte, Punkt(mitte, laenge * 0.18, winkel + 180));
        // The cap is drawn last so that it covers the base of the needle and the tail.
        malen.DrawEllipse(Grund, new Pen(farbe, 3 * mass), mitte, 14 * mass, 14 * mass);
        malen.DrawEllipse(farbe, null, mitte, 4.5 * mass, 4.5 * mass);
    }
}
