/*
 * Draws a 12-pixel-high progress bar. First comes a faint rounded track across the full width,
 * then a left-to-right gradient fill covering the clamped fraction of that width. The fill colour
 * comes from Xpfarben.Akzent: the Akzent hex string if it parses, otherwise a theme colour chosen
 * by Bus. Each of the three properties triggers a redraw when it changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Zeigt die Erfahrung eines Agenten als Balken in der Farbe des Auftrags, sonst in der Themenfarbe
/// für den Normal- oder den Busbetrieb. Der Anteil läuft von 0 bis 1; er wird geklemmt.
/// </summary>
public sealed class Xpbalken : Control
{
    public static readonly StyledProperty<double> AnteilProperty =
        AvaloniaProperty.Register<Xpbalken, double>(nameof(Anteil));

    public static readonly StyledProperty<string> AkzentProperty =
        AvaloniaProperty.Register<Xpbalken, string>(nameof(Akzent), "");

    public static readonly StyledProperty<bool> BusProperty =
        AvaloniaProperty.Register<Xpbalken, bool>(nameof(Bus));

    static Xpbalken()
    {
        // Without this registration, a binding that updates Anteil, Akzent or Bus would change the
        // value but leave the old drawing on screen.
        AffectsRender<Xpbalken>(AnteilProperty, AkzentProperty, BusProperty);
    }

    public double Anteil { get => GetValue(AnteilProperty); set => SetValue(AnteilProperty, value); }
    public string Akzent { get => GetValue(AkzentProperty); set => SetValue(AkzentProperty, value); }
    public bool Bus { get => GetValue(BusProperty); set => SetValue(BusProperty, value); }

    /// <summary>
    /// An unbounded width, such as inside a horizontal stack, is reported as 0 so that layout never
    /// receives infinity.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) =>
        new(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, 12);

    public override void Render(DrawingContext context)
    {
        var farbe = Xpfarben.Akzent(this, Akzent, Bus);
        var rahmen = new Rect(0, 0, Bounds.Width, Bounds.Height);

        context.DrawRectangle(new SolidColorBrush(Xpfarben.Thema(this, "PsColorInk"), 0.12), null, rahmen, 6, 6);

        // With a width of 200, Anteil 0.25 gives 50 and Anteil 1.4 is clamped to 1, giving 200. A
        // value of 0 or below leaves only the track.
        var breite = Bounds.Width * Math.Clamp(Anteil, 0, 1);
        if (breite <= 0)
        {
            return;
        }

        var verlauf = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
        };
        // The relative gradient points span the fill rectangle, so the darkest end sits at the
        // left edge and the full colour at the fill's right edge.
        verlauf.GradientStops.Add(new GradientStop(Xpfarben.Dunkler(farbe, 0.3), 0));
        verlauf.GradientStops.Add(new GradientStop(farbe, 1));

        // Clipping to the track's rounded outline keeps even a very narrow fill within the track's
        // corners.
        using (context.PushClip(new RoundedRect(rahmen, 6)))
        {
            context.DrawRectangle(verlauf, null, new Rect(0, 0, breite, Bounds.Height), 6, 6);
        }
    }
}
