/*
 * Draws a signature line: the signer's name, a fixed pen-stroke path and a thin bottom rule
 * stacked in one grid cell, all bottom-aligned. When built unsigned, the name and the stroke stay
 * invisible. Schreibe then reveals the stroke from its start through a dash animation and fades
 * the name in. The stroke length, measured once in the constructor, sizes that dash pattern.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace MibeNix.Auftraege;

/* Ein Unterschriftsfeld: der Name liegt schon da — man sieht, wofür das Kästchen ist — und der blaue Schwung darunter wird beim
   Quittieren nachgezeichnet. */
public sealed class Unterschriftsfeld : Grid
{
    /* Der Pinselstrich unter dem Namen. */
    private static readonly Geometry Schwung = Geometry.Parse(
        "M4 26c8-14 14-18 18-14s-4 14 2 14 12-18 18-14 2 16 8 12 10-14 16-10 2 14 10 10 10-10 16-8 6 10 14 6 " +
        "12-10 18-6 10 8 20 4");

    /* Ein normaler Strich, ruhig geschrieben. */
    public static readonly TimeSpan Dauer = TimeSpan.FromMilliseconds(1300);
    public bool Unterschrieben { get; private set; }

    private readonly Path _zug;
    private readonly TextBlock _name;
    private readonly double _laenge;

    public Unterschriftsfeld(string name, FontFamily schrift, Brush tinte, Brush linie, bool unterschrieben)
    {
        Height = 36;
        Margin = new Thickness(0, 2, 0, 0);

        _name = new TextBlock
        {
            Text = name, FontFamily = schrift, FontSize = 16, Foreground = tinte,
            VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 3),
            Opacity = unterschrieben ? 1 : 0,
        };

        /* Die geflachte Länge der Strecke bestimmt, wie weit der Strich beim Schreiben läuft. */
        Geometry geometrie = Schwung.Clone();
        geometrie.Freeze();
        // Measured once here, so each Schreibe call reuses it instead of flattening the curve
        // again.
        _laenge = Laenge(geometrie);

        _zug = new Path
        {
            Data = geometrie, Stroke = tinte, StrokeThickness = 1.6,
            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round,
            Stretch = Stretch.None,
            HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(2, 0, 0, 0), Opacity = 0.9,
            Visibility = unterschrieben ? Visibility.Visible : Visibility.Hidden,
        };

        /* Die Hairline unter dem Feld — daran erkennt man die Zeile. */
        Border linielein = new()
        {
            Height = 0.8, Background = linie, VerticalAlignment = VerticalAlignment.Bottom,
        };

        Children.Add(_name);
        Children.Add(_zug);
        Children.Add(linielein);
    }

    /* Zeichnet den Schwung nach und blendet den Namen ein; „fertig“ läuft, wenn der Strich steht. */
    public void Schreibe(Action fertig)
    {
        // Once Schreibe has run, any later call skips the animation and hands control straight to
        // the callback.
        if (Unterschrieben)
        {
            fertig();
            return;
        }
        Unterschrieben = true;

        /* Strichmuster zählen in Strichstärken. */
        double strecke = _laenge / _zug.StrokeThickness;
        _zug.StrokeDashArray = new DoubleCollection(new[] { strecke, strecke });
        // An offset equal to the dash length puts the gap over the whole path. Animating the
        // offset down to 0 slides the dash in from the start, so the stroke grows like
        // handwriting.
        _zug.StrokeDashOffset = strecke;
        _zug.Visibility = Visibility.Visible;

        DoubleAnimation zug = new(strecke, 0, Dauer) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut } };
        // The name fades in from 700 to 1200 ms, ending before the 1300 ms stroke does.
        DoubleAnimation name = new(0, 1, TimeSpan.FromMilliseconds(500)) { BeginTime = TimeSpan.FromMilliseconds(700) };
        zug.Completed += (_, _) => fertig();

        _zug.BeginAnimation(Shape.StrokeDashOffsetProperty, zug);
        _name.BeginAnimation(OpacityProperty, name);
    }

    /* Die Länge einer Geometrie, geradegezogen. */
    private static double Laenge(Geometry geometrie)
    {
        PathGeometry flach = geometrie.GetFlattenedPathGeometry();
        double summe = 0;
        foreach (PathFigure figur in flach.Figures)
        {
            Point vorher = figur.StartPoint;
            foreach (PathSegment segment in figur.Segments)
            {
                // Each straight piece adds its distance from the previous point, e.g. (0,0) to
                // (3,4) adds 5.
                if (segment is PolyLineSegment zug)
                {
                    foreach (Point p in zug.Points)
                    {
                        summe += (p - vorher).Length;
                        vorher = p;
                    }
                }
                else if (segment is LineSegment gerade)
                {
                    summe += (gerade.Point - vorher).Length;
                    vorher = gerade.Point;
                }
            }
        }
        // At least 1, so an empty path never yields zero-length dashes.
        return Math.Max(summe, 1);
    }
}
