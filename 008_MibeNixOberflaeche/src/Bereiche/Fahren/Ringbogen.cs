/*
 * Builds an open arc that covers a fraction of a circle and is rebuilt whenever the fraction,
 * start angle, bounds or stroke width change. The fraction selects one of three results: an empty
 * geometry, a full ellipse, or one clockwise arc segment between two polar points around the
 * centre of the bounds.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Ein Kreisbogen, der den Anteil seines vollständigen Kreises malt, vom
/// Startwinkel im Uhrzeigersinn. Größe und Strichstärke bestimmen den Radius.
/// </summary>
public sealed class Ringbogen : Shape
{
    public static readonly StyledProperty<double> AnteilProperty =
        AvaloniaProperty.Register<Ringbogen, double>(nameof(Anteil));

    public static readonly StyledProperty<double> StartwinkelProperty =
        AvaloniaProperty.Register<Ringbogen, double>(nameof(Startwinkel), -90);

    static Ringbogen()
    {
        // The radius is derived from the bounds and the stroke width, so both are listed here;
        // without them a resized or restroked ring would keep its old geometry.
        AffectsGeometry<Ringbogen>(
            AnteilProperty, StartwinkelProperty, BoundsProperty, StrokeThicknessProperty);
    }

    /// <summary>Der Anteil des vollständigen Kreises, 0 bis 1.</summary>
    public double Anteil
    {
        get => GetValue(AnteilProperty);
        set => SetValue(AnteilProperty, value);
    }

    /// <summary>Der Beginn im Zeiger-Winkel, -90 Grad ist oben.</summary>
    public double Startwinkel
    {
        get => GetValue(StartwinkelProperty);
        set => SetValue(StartwinkelProperty, value);
    }

    /// <summary>
    /// Asks only for a stroke-sized square, so the real size is set by the layout.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
        => new(StrokeThickness, StrokeThickness);

    protected override Geometry CreateDefiningGeometry()
    {
        var anteil = Math.Clamp(Anteil, 0, 1);
        var breite = Bounds.Width;
        var hoehe = Bounds.Height;
        var halb = StrokeThickness / 2;
        // Pulling the radius in by half the stroke keeps the line inside the bounds. For example,
        // 100 by 80 with a stroke of 10 gives 40 - 5 = 35.
        var radius = Math.Min(breite, hoehe) / 2 - halb;

        if (anteil <= 0 || radius <= 0)
        {
            return new StreamGeometry();
        }

        var mitte = new Point(breite / 2, hoehe / 2);

        // A full turn would end exactly on its start point, so a closed ellipse is drawn instead
        // of an arc.
        if (anteil >= 1)
        {
            return new EllipseGeometry(
                new Rect(mitte.X - radius, mitte.Y - radius, radius * 2, radius * 2));
        }

        // This is the swept angle in degrees, and above 180 the large-arc flag must be set. For
        // example, Anteil 0.75 sweeps 270 degrees from -90 at the top round to 180 at the left.
        var umfang = anteil * 360;
        var figur = new PathFigure
        {
            StartPoint = Punkt(mitte, radius, Startwinkel),
            IsClosed = false,
            IsFilled = false,
            Segments = new PathSegments
            {
                new ArcSegment
                {
                    Point = Punkt(mitte, radius, Startwinkel + umfang),
                    Size = new Size(radius, radius),
                    SweepDirection = SweepDirection.Clockwise,
                    IsLargeArc = umfang > 180
                }
            }
        };

        return new PathGeometry { Figures = new PathFigures { figur } };
    }

    private static Point Punkt(Point mitte, double radius, double winkel)
    {
        // Screen y grows downward, so rising angles run clockwise and -90 lands straight above the
        // centre.
        var rad = winkel * Math.PI / 180;
        return new Point(mitte.X + radius * Math.Cos(rad), mitte.Y + radius * Math.Sin(rad));
    }
}
