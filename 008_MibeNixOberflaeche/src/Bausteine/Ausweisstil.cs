/*
 * Draws a faint pattern in the accent colour, chosen by the Stil text, over the control's area and
 * clips it to a rounded rectangle of radius Rundung. Render gets the colour once from
 * Xpfarben.Akzent, using Akzent and Bus, pushes the clip, and passes the colour and size to one
 * static drawing helper per pattern name. A name that matches no case draws nothing. The control
 * ignores the pointer and redraws whenever any of its four properties changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Zeichnet ein dezentes Muster in der Akzentfarbe auf eine abgerundete Fläche: "streifen", "wellen",
/// "karo", "strahlen" oder "carbon". Leer oder "glatt" zeichnet nichts.
/// </summary>
public sealed class Ausweisstil : Control
{
    /// <summary>Name des Musters; leer = keines.</summary>
    public static readonly StyledProperty<string> StilProperty =
        AvaloniaProperty.Register<Ausweisstil, string>(nameof(Stil), "");

    /// <summary>Die Akzentfarbe, aus der das Muster gezeichnet wird.</summary>
    public static readonly StyledProperty<string> AkzentProperty =
        AvaloniaProperty.Register<Ausweisstil, string>(nameof(Akzent), "");

    /// <summary>Wird an die Wahl der Akzentfarbe weitergegeben.</summary>
    public static readonly StyledProperty<bool> BusProperty =
        AvaloniaProperty.Register<Ausweisstil, bool>(nameof(Bus));

    /// <summary>Eckradius der gestalteten Fläche.</summary>
    public static readonly StyledProperty<double> RundungProperty =
        AvaloniaProperty.Register<Ausweisstil, double>(nameof(Rundung), 16);

    static Ausweisstil()
    {
        // Without this, a property change after the first draw would leave the old pattern on
        // screen until something else forced a redraw.
        AffectsRender<Ausweisstil>(StilProperty, AkzentProperty, BusProperty, RundungProperty);
        // Clicks pass through the pattern to the controls beneath it.
        IsHitTestVisibleProperty.OverrideDefaultValue<Ausweisstil>(false);
    }

    public string Stil { get => GetValue(StilProperty); set => SetValue(StilProperty, value); }
    public string Akzent { get => GetValue(AkzentProperty); set => SetValue(AkzentProperty, value); }
    public bool Bus { get => GetValue(BusProperty); set => SetValue(BusProperty, value); }
    public double Rundung { get => GetValue(RundungProperty); set => SetValue(RundungProperty, value); }

    public override void Render(DrawingContext context)
    {
        // The size test is negated, so a zero or NaN width or height also returns early, before
        // layout has given the control any area.
        if (Stil is "" or "glatt" || !(Bounds.Width > 0 && Bounds.Height > 0))
        {
            return;
        }
        var akzent = Xpfarben.Akzent(this, Akzent, Bus);
        var breite = Bounds.Width;
        var hoehe = Bounds.Height;
        // Disposing the returned state at the end of the method pops the clip, so each helper can
        // draw past the edges.
        using var pforte = context.PushClip(new RoundedRect(new Rect(0, 0, breite, hoehe), Rundung));
        switch (Stil)
        {
            case "streifen": Streifen(context, akzent, breite, hoehe); break;
            case "wellen": Wellen(context, akzent, breite); break;
            case "karo": Karo(context, akzent, breite, hoehe); break;
            case "strahlen": Strahlen(context, akzent, breite, hoehe); break;
            case "carbon": Carbon(context, akzent, breite, hoehe); break;
        }
    }

    private static void Streifen(DrawingContext context, Color akzent, double breite, double hoehe)
    {
        var pen = new Pen(new SolidColorBrush(akzent, 0.14), 2);
        // A horizontal gap of 14·√2 ≈ 19.8 between 45° lines gives 14 units of spacing measured at
        // right angles to them.
        var schritt = 14 * Math.Sqrt(2);
        // Starting at -hoehe lets the first lines enter through the left edge, so the bottom-left
        // corner is covered too; each line runs from (x, 0) to (x + hoehe, hoehe).
        for (var x = -hoehe; x < breite + hoehe; x += schritt)
        {
            context.DrawLine(pen, new Point(x, 0), new Point(x + hoehe, hoehe));
        }
    }

    private static void Wellen(DrawingContext context, Color akzent, double breite)
    {
        var pen = new Pen(new SolidColorBrush(akzent, 0.16), 2);
        // The rings are centred on the top-right corner. For a width of 100 the radii are 15, 31,
        // …, 127, which makes eight rings, because 143 is not below 140.
        for (var radius = 15.0; radius < breite + 40; radius += 16)
        {
            context.DrawEllipse(null, pen, new Point(breite, 0), radius, radius);
        }
    }

    private static void Karo(DrawingContext context, Color akzent, double breite, double hoehe)
    {
        var pen = new Pen(new SolidColorBrush(akzent, 0.13), 1);
        for (var x = 0.0; x < breite; x += 22)
        {
            context.DrawLine(pen, new Point(x, 0), new Point(x, hoehe));
        }
        for (var y = 0.0; y < hoehe; y += 22)
        {
            context.DrawLine(pen, new Point(0, y), new Point(breite, y));
        }
    }

    private static void Strahlen(DrawingContext context, Color akzent, double breite, double hoehe)
    {
        var pen = new Pen(new SolidColorBrush(akzent, 0.12), 1.5);
        var mitte = new Point(breite, 0);
        // Width plus height is never shorter than the diagonal, so every ray crosses the far edges
        // before the clip cuts it off.
        var reichweite = breite + hoehe;
        // Angles from 90° to 180° inclusive in 5° steps make 19 rays. Because y points down, 90°
        // runs straight down and 180° runs left.
        for (var winkel = 90.0; winkel <= 180; winkel += 5)
        {
            var bogen = winkel * Math.PI / 180;
            context.DrawLine(pen, mitte, new Point(mitte.X + reichweite * Math.Cos(bogen), mitte.Y + reichweite * Math.Sin(bogen)));
        }
    }

    private static void Carbon(DrawingContext context, Color akzent, double breite, double hoehe)
    {
        var brush = new SolidColorBrush(akzent, 0.12);
        // The cells are 5 units square and only those where row plus column is even are filled,
        // starting with the cell at (0, 0). A partial last row or column spills past the edge and
        // is clipped.
        for (var zeile = 0; zeile * 5 < hoehe; zeile++)
        {
            for (var spalte = 0; spalte * 5 < breite; spalte++)
            {
                if ((zeile + spalte) % 2 == 0)
                {
                    context.DrawRectangle(brush, null, new Rect(spalte * 5, zeile * 5, 5, 5));
                }
            }
        }
    }
}
