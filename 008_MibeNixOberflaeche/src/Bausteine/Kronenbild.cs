using Avalonia;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>Das Kronenbild: fünf Zacken mit je einer Goldkugel, darunter ein Band
/// mit drei Steinen (Saphir, Rubin, Saphir). Goldmetall mit senkrechtem Verlauf
/// und einer waagerecht wandernden Glanzstelle.</summary>
public static class Kronenbild
{
    /// <summary>Breite zu Höhe des Kleinods.</summary>
    public const double Seitenverhaeltnis = 1.25;

    /// <summary>Zeichnet die Krone im 20×16-Nutzraum, auf die gegebene Höhe
    /// skaliert, ab <c>linksOben</c>. <c>farbe</c> liefert je Thema die Töne
    /// (Gold, dessen Licht- und Schattenstufe, und die Steine);
    /// <c>glanzstelle</c> wandert waagerecht von 0 bis 1. Außerhalb von
    /// -0.2 bis 1.2 wird kein Glanz gemalt.</summary>
    public static void Zeichne(DrawingContext context, Point linksOben, double hoehe, System.Func<string, Color> farbe, double glanzstelle)
    {
        var gold = farbe("PsColorGold");
        var goldHell = farbe("PsColorGoldHell");
        var goldDunkel = farbe("PsColorGoldDunkel");
        var umriss = new Pen(new SolidColorBrush(goldDunkel), 0.45, lineJoin: PenLineJoin.Round);
        // Der Nutzraum ist 16 Einheiten hoch.
        var massstab = hoehe / 16.0;
        // The translation comes after the scaling, so linksOben stays in pixels while the 20×16
        // units are scaled. For example, hoehe 32 gives massstab 2, a crown 40 wide (20 × 2, which
        // is Seitenverhaeltnis × hoehe) and 32 high.
        using (context.PushTransform(Matrix.CreateScale(massstab, massstab) * Matrix.CreateTranslation(linksOben.X, linksOben.Y)))
        {
        // The wide translucent stroke goes first as a halo. The body drawn next covers its inner
        // half, so only a soft rim shows outside.
        context.DrawGeometry(null, new Pen(new SolidColorBrush(gold, 0.3), 2.2, lineJoin: PenLineJoin.Round), Korpus);
        context.DrawGeometry(Senkrecht(goldHell, gold, goldDunkel), umriss, Korpus);
        // The band is drawn after the body. It overlaps the body's bottom edge (12.0 to 12.4) and
        // hides the seam.
        context.DrawRectangle(Senkrecht(gold, gold, goldDunkel), umriss, Band, 0.8, 0.8);
        foreach (var mitte in Spitzen)
        {
            // The balls are drawn after the body, so they sit on top of the tips. Their centres
            // are the exact corner points of Korpus.
            Kugel(context, mitte, 1.05, goldHell, goldDunkel);
        }
        // The sapphires sit under the tips at x 5.6 and 14.4. The ruby sits at the band's centre,
        // x 10.
        Kugel(context, new Point(5.6, Band.Y + Band.Height / 2), 0.85, farbe("PsColorSaphir"), goldDunkel);
        Kugel(context, new Point(Band.X + Band.Width / 2, Band.Y + Band.Height / 2), 1.15, farbe("PsColorRubin"), goldDunkel);
        Kugel(context, new Point(14.4, Band.Y + Band.Height / 2), 0.85, farbe("PsColorSaphir"), goldDunkel);
        // The range lets the sheen slide in and out at the edges. Outside it all three stops clamp
        // to the same offset, 0 or 1, so nothing would show anyway.
        if (glanzstelle > -0.2 && glanzstelle < 1.2)
        {
            var glanz = Glanz(glanzstelle);
            // The brush is relative to each shape's own bounds. The streak therefore falls at
            // slightly different x on the body (1.2 to 18.8) and on the band (1.6 to 18.4).
            context.DrawGeometry(glanz, null, Korpus);
            context.DrawRectangle(glanz, null, Band, 0.8, 0.8);
        }
        }
    }

    /// <summary>Der senkrechte Verlauf aus drei Stufen, Licht oben, Schatten unten.</summary>
    private static IBrush Senkrecht(Color oben, Color mitte, Color unten) => new LinearGradientBrush
    {
        StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
        EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
        GradientStops = { new GradientStop(oben, 0.0), new GradientStop(mitte, 0.55), new GradientStop(unten, 1.0) }
    };

    /// <summary>Der helle waagerechte Glanzstreifen um <c>stelle</c>.</summary>
    private static IBrush Glanz(double stelle) => new LinearGradientBrush
    {
        StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
        EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
        GradientStops =
        {
            new GradientStop(Color.FromArgb(0, 255, 255, 255), System.Math.Clamp(stelle - 0.12, 0, 1)),
            new GradientStop(Color.FromArgb(200, 255, 255, 255), System.Math.Clamp(stelle, 0, 1)),
            new GradientStop(Color.FromArgb(0, 255, 255, 255), System.Math.Clamp(stelle + 0.12, 0, 1))
        }
    };

    /// <summary>Eine Kugel mit Kante und einem kleinen weißen Lichtpunkt links oben.</summary>
    private static void Kugel(DrawingContext context, Point mitte, double radius, Color farbe, Color kante)
    {
        context.DrawEllipse(new SolidColorBrush(farbe), new Pen(new SolidColorBrush(kante), 0.3), mitte, radius, radius);
        // The highlight is moved up and left by a fraction of the radius, so it scales with ball
        // size.
        context.DrawEllipse(new SolidColorBrush(Colors.White, 0.8), null, new Point(mitte.X - radius * 0.2, mitte.Y - radius * 0.25), radius * 0.35, radius * 0.35);
    }

    /// <summary>
    /// Its corner points must stay in step with Spitzen, which marks the tips for the balls.
    /// </summary>
    private static readonly Geometry Korpus = StreamGeometry.Parse("M2.2 12.4 L1.2 4.6 L3.6 8.6 L5.6 3.4 L7.8 7.6 L10 1.6 L12.2 7.6 L14.4 3.4 L16.4 8.6 L18.8 4.6 L17.8 12.4 Z");
    /// <summary>Das Band unter den Zacken, auf dem die drei Steine sitzen.</summary>
    private static readonly Rect Band = new Rect(1.6, 12.0, 16.8, 3.2);
    // Die fünf Kugeln sitzen auf den Spitzen der Zacken.
    private static readonly Point[] Spitzen = { new Point(1.2, 4.6), new Point(5.6, 3.4), new Point(10, 1.6), new Point(14.4, 3.4), new Point(18.8, 4.6) };
}
