/*
 * A fixed 13-by-13 outlined box for one delivery point, whose tick is a blue check glyph that is
 * shown or hidden. The visibility of that glyph is the box's whole checked state, and Punkt tells
 * which point the box stands for.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftraege;

/* Die Ablieferpunkte neben dem Zettel: ein ✓ — kein Kontrollkästchen mit weißer Höhle, der Haken kommt in Blau. */
public sealed class Ankreuzfeld : Border
{
    public Ablieferpunkt Punkt { get; }

    private readonly TextBlock _haken;

    public Ankreuzfeld(Ablieferpunkt punkt, FontFamily schrift, Brush tinte, Brush blau)
    {
        Punkt = punkt;
        Width = 13;
        Height = 13;
        Margin = new Thickness(0, 2, 8, 0);
        BorderBrush = tinte;
        BorderThickness = new Thickness(1);
        Background = Brushes.Transparent;
        VerticalAlignment = VerticalAlignment.Top;

        _haken = new TextBlock
        {
            Text = "✓", FontFamily = schrift, FontSize = 13, Foreground = blau,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, -3, 0, 0),
            Visibility = Visibility.Hidden,
        };
        Child = _haken;
    }

    public bool Angekreuzt
    {
        // Reads the state back from the glyph, so setting Angekreuzt is the only way to change it.
        get => _haken.Visibility == Visibility.Visible;
        set => _haken.Visibility = value ? Visibility.Visible : Visibility.Hidden;
    }
}
