using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace MibeNix.Fahrt;

/// <summary>
/// Ein Kreisbogen für eine Skala: im Uhrzeigersinn ab dem Startwinkel, bei „Anteil 1“ der geschlossene Kreis.
/// Der Radius ist um die halbe Strichbreite kleiner, so dass der Strich ganz in der Fläche bleibt.
/// </summary>
public sealed class Ringbogen : Shape
{
    public static readonly DependencyProperty AnteilProperty = DependencyProperty.Register(
        nameof(Anteil), typeof(double), typeof(Ringbogen),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>Welcher Teil des Kreises gezeichnet wird: 0 kein Strich, 1 der ganze Kreis.</summary>
    public double Anteil
    {
        get => (double)GetValue(AnteilProperty);
        set => SetValue(AnteilProperty, value);
    }

    public static readonly DependencyProperty StartwinkelProperty = DependencyProperty.Register(
        nameof(Startwinkel), typeof(double), typeof(Ringbogen),
        new FrameworkPropertyMetadata(-90.0, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>Wo der Bogen beginnt, in Grad von rechts aus im Uhrzeigersinn gezählt: -90 oben.</summary>
    public double Startwinkel
    {
        get => (double)GetValue(StartwinkelProperty);
        set => SetValue(StartwinkelProperty, value);
    }

    protected override Geometry DefiningGeometry
    {
        get
        {
            // Values outside 0 to 1 are clamped; 0 or less draws nothing.
            double anteil = Math.Clamp(Anteil, 0, 1);
            if (anteil <= 0)
                return Geometry.Empty;

            // Before the first layout ActualWidth is 0, so the set Width is used; if neither is
            // usable, nothing is drawn.
            double breite = ActualWidth > 0 ? ActualWidth : Width;
            double hoehe = ActualHeight > 0 ? ActualHeight : Height;
            if (double.IsNaN(breite) || double.IsNaN(hoehe) || breite <= 0 || hoehe <= 0)
                return Geometry.Empty;

            double strich = StrokeThickness / 2;
            // Example: 100 × 80 with stroke 8 gives radius 40 − 4 = 36.
            double radius = Math.Min(breite, hoehe) / 2 - strich;
            if (radius <= 0)
                return Geometry.Empty;

            var mitte = new Point(breite / 2, hoehe / 2);
            if (anteil >= 1)
                return new EllipseGeometry(mitte, radius, radius);

            double sweep = anteil * 360;
            Point start = Punkt(mitte, radius, Startwinkel);
            Point ende = Punkt(mitte, radius, Startwinkel + sweep);

            var figur = new PathFigure { StartPoint = start, IsClosed = false, IsFilled = false };
            figur.Segments.Add(new ArcSegment
            {
                Point = ende,
                Size = new Size(radius, radius),
                SweepDirection = SweepDirection.Clockwise,
                IsLargeArc = sweep > 180,
            });
            var geometrie = new PathGeometry();
            geometrie.Figures.Add(figur);
            return geometrie;
        }
    }

    /// <summary>Ein Punkt auf dem Kreis, von rechts aus im Uhrzeigersinn gezählt – in einem y-nach-unten-Koordinatensystem.</summary>
    private static Point Punkt(Point mitte, double radius, double winkel)
    {
        double grad = winkel * Math.PI / 180;
        return new Point(mitte.X + radius * Math.Cos(grad), mitte.Y + radius * Math.Sin(grad));
    }
}
