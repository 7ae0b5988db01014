using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace MibeNix.Bausteine;

/// <summary>
/// Die Krone als Vektorbild.
/// </summary>
/// <remarks>
/// Aus Pfaden und Kreisen gezeichnet: scharf in jeder Groesse, die Farben kommen aus dem Thema.
/// </remarks>
public static class Kronenbild
{
    /// <summary>
    /// Crown outline in the 20 by 16 canvas units: five points run from the left one at 1.2 across
    /// to the right one at 18.8, and the base closes at height 12.4, just below the top edge of the
    /// band.
    /// </summary>
    private const string Korpus =
        "M2.2 12.4 L1.2 4.6 L3.6 8.6 L5.6 3.4 L7.8 7.6 L10 1.6 L12.2 7.6 L14.4 3.4 L16.4 8.6 L18.8 4.6 L17.8 12.4 Z";

    /// <summary>
    /// Band from y 12 down to 15.2, which overlaps the body's base at 12.4, so no gap shows between
    /// body and band.
    /// </summary>
    private static readonly Rect Band = new(1.6, 12, 16.8, 3.2);

    /// <summary>
    /// These must match the tip vertices in Korpus exactly, otherwise the balls float off the
    /// points.
    /// </summary>
    private static readonly Point[] Spitzen =
    {
        new(1.2, 4.6), new(5.6, 3.4), new(10, 1.6), new(14.4, 3.4), new(18.8, 4.6),
    };

    /// <summary>
    /// 30 Bilder in der Sekunde reichen fuer den Glanzstreifen.
    /// </summary>
    private const int Bildrate = 30;

    /// <param name="farbe">
    /// Liest die Farbe zur Laufzeit aus dem Thema.
    /// </param>
    /// <param name="hoehe">Nur die feste Hoehe. Die Breite nimmt die Kronengestalt mit.</param>
    /// <param name="abstand">
    /// Der Rand links vor der Krone.
    /// </param>
    public static FrameworkElement Baue(
        Func<string, Color> farbe, double hoehe, string tipp, double abstand)
    {
        var gold = farbe("PsColorGold");
        var hell = farbe("PsColorGoldHell");
        var tief = farbe("PsColorGoldDunkel");
        var kante = new SolidColorBrush(tief);

        // Fixed 20 by 16 design units; the Viewbox scales them to the requested height, so the
        // width follows at a 20:16 ratio, for example 20 units high gives 25 wide.
        var flaeche = new Canvas { Width = 20, Height = 16 };
        var korpus = Geometry.Parse(Korpus);
        var band = new RectangleGeometry(Band, 0.8, 0.8);

        // Order of children is drawing order: body, band, balls, jewels, then the sheen on top.
        flaeche.Children.Add(new Path
        {
            Data = korpus,
            Fill = Senkrecht(hell, gold, tief),
            Stroke = kante,
            StrokeThickness = 0.45,
            StrokeLineJoin = PenLineJoin.Round,
        });
        flaeche.Children.Add(new Path
        {
            Data = band,
            Fill = Senkrecht(gold, gold, tief),
            Stroke = kante,
            StrokeThickness = 0.45,
        });

        foreach (var spitze in Spitzen)
        {
            // Radius 1.05 centres the balls on the tips, so half of each ball reaches past the
            // outline.
            Kugel(flaeche, spitze, 1.05, hell, kante);
        }

        // Links Saphir, in der Mitte der groesste Rubin, rechts wieder Saphir.
        Kugel(flaeche, new Point(5.6, 13.6), 0.85, farbe("PsColorSaphir"), kante);
        // The middle jewel sits at x 10, under the highest point; the side ones at 5.6 and 14.4
        // line up under the inner points.
        Kugel(flaeche, new Point(10, 13.6), 1.15, farbe("PsColorRubin"), kante);
        Kugel(flaeche, new Point(14.4, 13.6), 0.85, farbe("PsColorSaphir"), kante);

        // Der Glanz zuletzt, ueber Korpus und Band.
        flaeche.Children.Add(Glanz(new CombinedGeometry(GeometryCombineMode.Union, korpus, band)));

        // The top margin is zero and the bottom margin is 1, which lifts the crown slightly
        // against centred text.
        return new Viewbox
        {
            Height = hoehe,
            Stretch = Stretch.Uniform,
            Child = flaeche,
            Margin = new Thickness(abstand, 0, 0, 1),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = tipp,
            Effect = new DropShadowEffect
            {
                Color = gold,
                ShadowDepth = 0,
                BlurRadius = 5,
                Opacity = 0.55,
            },
        };
    }

    private static LinearGradientBrush Senkrecht(Color oben, Color mitte, Color unten)
    {
        var pinsel = new LinearGradientBrush(
            new GradientStopCollection
            {
                new GradientStop(oben, 0),
                new GradientStop(mitte, 0.55),
                new GradientStop(unten, 1),
            },
            new Point(0, 0),
            new Point(0, 1));
        // Frozen brushes can be shared and need no change tracking; this one is never changed
        // after it is built.
        pinsel.Freeze();
        return pinsel;
    }

    private static void Kugel(Canvas flaeche, Point mitte, double radius, Color farbe, Brush kante)
    {
        var kugel = new Ellipse
        {
            Width = radius * 2,
            Height = radius * 2,
            Fill = new SolidColorBrush(farbe),
            Stroke = kante,
            StrokeThickness = 0.3,
        };
        Canvas.SetLeft(kugel, mitte.X - radius);
        Canvas.SetTop(kugel, mitte.Y - radius);
        flaeche.Children.Add(kugel);

        // Ein weisser Glanzpunkt links oben auf der Kugel.
        var punkt = new Ellipse
        {
            Width = radius * 0.7,
            Height = radius * 0.7,
            Fill = new SolidColorBrush(Color.FromArgb(208, 255, 255, 255)),
        };
        // Offsets 0.55 and 0.6 of the radius put the highlight, with its diameter of 0.7 times the
        // radius, in the upper left of the ball.
        Canvas.SetLeft(punkt, mitte.X - radius * 0.55);
        Canvas.SetTop(punkt, mitte.Y - radius * 0.6);
        flaeche.Children.Add(punkt);
    }

    /// <summary>
    /// Ein schmales Aufblitzen, das ueber die Krone gleitet und dann laenger wartet als es
    /// blitzt.
    /// </summary>
    private static Path Glanz(Geometry form)
    {
        // Die Farbpunkte sind relativ zur Flaeche des Pinsels; der Streifen wandert ueber
        // die RelativeTransform.
        var zug = new TranslateTransform();
        // The stripe takes up only 0.38 to 0.62 of the brush width; outside that it is fully
        // transparent.
        var pinsel = new LinearGradientBrush(
            new GradientStopCollection
            {
                new GradientStop(Color.FromArgb(0, 255, 255, 255), 0.38),
                new GradientStop(Color.FromArgb(200, 255, 255, 255), 0.50),
                new GradientStop(Color.FromArgb(0, 255, 255, 255), 0.62),
            },
            new Point(0, 0),
            new Point(1, 0))
        {
            // RelativeTransform works in brush units, so X = -1 shifts the stripe one full shape
            // width to the left, and X = 1 shifts it the same distance to the right.
            RelativeTransform = zug,
        };

        // The 3.4 second cycle is 1 second of sweep followed by 2.4 seconds of pause.
        var lauf = new DoubleAnimationUsingKeyFrames
        {
            RepeatBehavior = RepeatBehavior.Forever,
            Duration = TimeSpan.FromSeconds(3.4),
        };
        // Bei -1 steht der Streifen ganz links ausserhalb der Krone.
        lauf.KeyFrames.Add(new LinearDoubleKeyFrame(
            -1, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        // From -1 to 1 the stripe centre passes from -0.5 to 1.5 of the width, so it enters and
        // leaves completely.
        lauf.KeyFrames.Add(new EasingDoubleKeyFrame(
            1,
            KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1)),
            new CubicEase { EasingMode = EasingMode.EaseInOut }));

        // Danach bleibt der Streifen rechts draussen stehen, bis der Lauf von vorn beginnt.
        lauf.KeyFrames.Add(new DiscreteDoubleKeyFrame(
            1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3.4))));

        // Caps only this animation's frame rate, which reduces render load for an effect that runs
        // forever.
        Timeline.SetDesiredFrameRate(lauf, Bildrate);
        zug.BeginAnimation(TranslateTransform.XProperty, lauf);

        return new Path { Data = form, Fill = pinsel, IsHitTestVisible = false };
    }
}
