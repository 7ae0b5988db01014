/*
 * Draws a one-line name in its own colour, optionally followed by a vector symbol and a rounded
 * level badge. MeasureOverride adds the name, symbol and badge widths and caps the total at the
 * available width. Render builds the badge first, then shortens the name with an ellipsis to fit
 * the remaining width, and places the symbol and badge right after the text as drawn. Symbol
 * geometries are parsed from path strings and kept in a static cache shared by all instances.
 */
namespace MibeNix.Oberflaeche.Bausteine;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

// Der Name eines Spediteurs - in der Farbe und mit dem Symbol des Spediteurs.
// "Level" ist seine Aufstiegsstufe: Sie steht hinter dem Namen als eigene farbige Marke.
public sealed class Speditionsname : TemplatedControl
{
    public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<Speditionsname, string>(nameof(Text), "");

    public static readonly StyledProperty<string> NamensfarbeProperty = AvaloniaProperty.Register<Speditionsname, string>(nameof(Namensfarbe), "");

    public static readonly StyledProperty<string> SymbolProperty = AvaloniaProperty.Register<Speditionsname, string>(nameof(Symbol), "");

    public static readonly StyledProperty<int> LevelProperty = AvaloniaProperty.Register<Speditionsname, int>(nameof(Level));

    // Die Symbole sind Pfade auf einem 24x24-Raster; jeder wird genau einmal aufgebaut.
    private static readonly System.Collections.Generic.Dictionary<string, Geometry> Formen = new();

    static Speditionsname()
    {
        // Text, symbol, level and font change the size, so they trigger a new measure; the colours
        // only trigger a redraw.
        AffectsMeasure<Speditionsname>(TextProperty, SymbolProperty, LevelProperty, FontSizeProperty, FontWeightProperty, FontFamilyProperty);
        AffectsRender<Speditionsname>(ForegroundProperty, NamensfarbeProperty);
    }

    public string Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string Namensfarbe
    {
        get => GetValue(NamensfarbeProperty);
        set => SetValue(NamensfarbeProperty, value);
    }

    public string Symbol
    {
        get => GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    public int Level
    {
        get => GetValue(LevelProperty);
        set => SetValue(LevelProperty, value);
    }

    /// <summary>
    /// With FontSize 20 the symbol edge is 19, and Symbolbreite adds an 8 px gap, giving 27.
    /// </summary>
    private double Symbolgroesse => FontSize * 0.95;

    /// <summary>
    /// Without a path no space is reserved, in either measure or render.
    /// </summary>
    private double Symbolbreite => Form is null ? 0 : Symbolgroesse + 8;

    private Geometry? Form
    {
        get
        {
            var pfad = MibeNix.Spedition.Xpsymbole.Pfad(Symbol);
            if (pfad is null)
                return null;
            // Each distinct path string is parsed once; later calls reuse the cached geometry.
            if (!Formen.TryGetValue(pfad, out var geometrie))
                Formen[pfad] = geometrie = Geometry.Parse(pfad);
            return geometrie;
        }
    }

    private string Levelbeschriftung => Uebersetzung.Text("Lv {0}", Level);

    private FormattedText Schrift(string text, IBrush farbe, double groesse, FontWeight gewicht)
        => new(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, weight: gewicht), groesse, farbe);

    private FormattedText? Marke(IBrush farbe)
        => Level > 0 ? Schrift(Levelbeschriftung, farbe, Math.Max(9, FontSize * 0.7), FontWeight.SemiBold) : null;

    private double Markenbreite(FormattedText? marke)
        => marke is null ? 0 : marke.WidthIncludingTrailingWhitespace + 18;

    protected override Size MeasureOverride(Size availableSize)
    {
        var name = Schrift(Text ?? "", Brushes.White, FontSize, FontWeight);
        var marke = Marke(Brushes.White);
        // The brush does not affect size, so white is used here. Only the name's height is
        // returned.
        return new Size(Math.Min(name.WidthIncludingTrailingWhitespace + Symbolbreite + Markenbreite(marke), availableSize.Width), name.Height);
    }

    public override void Render(DrawingContext context)
    {
        var farben = Xpfarben.Hex(Namensfarbe);
        // Falls back from the hex colour to Foreground, and then to white.
        var farbe = farben is { } dieFarbe ? new SolidColorBrush(dieFarbe) : (IBrush?)Foreground ?? Brushes.White;
        var stufe = new SolidColorBrush(Xpfarben.Thema(this, "PsColorCyanBright"));

        // Die Marke braucht ihre eigene Breite, ehe der Name gekürzt wird - so bleibt sie immer sichtbar.
        var marke = Marke(stufe);
        var markenbreite = Markenbreite(marke);

        var schrift = Schrift(Text ?? "", farbe, FontSize, FontWeight);
        // The Max(1, …) keeps the width positive when the bounds are narrower than the symbol and
        // badge together.
        schrift.MaxTextWidth = Math.Max(1, Bounds.Width - Symbolbreite - markenbreite);
        schrift.MaxLineCount = 1;
        schrift.Trimming = TextTrimming.CharacterEllipsis;
        context.DrawText(schrift, new Avalonia.Point(0, 0));

        // The trimmed width is used, so the symbol sits directly after the visible text.
        var x = schrift.WidthIncludingTrailingWhitespace;

        if (Form is { } form)
        {
            var kante = Symbolgroesse;
            var vergroesserung = kante / 24;
            // Scales the 24-unit grid to the edge length (for edge 19, about 0.79), then shifts it
            // 8 px right and centres it vertically.
            using (context.PushTransform(Matrix.CreateScale(vergroesserung, vergroesserung) * Matrix.CreateTranslation(x + 8, (schrift.Height - kante) / 2)))
                context.DrawGeometry(farbe, null, form);
            x += Symbolbreite;
        }

        if (marke is null)
            return;

        var kaesten = new Rect(x + 8, (schrift.Height - marke.Height) / 2 - 1, marke.WidthIncludingTrailingWhitespace + 10, marke.Height + 2);
        // The fill is the level colour at 14% opacity. Deflating by half a pixel keeps the 1 px
        // outline inside the box.
        context.DrawRectangle(new SolidColorBrush(stufe.Color, 0.14), new Pen(stufe), kaesten.Deflate(0.5), 4, 4);
        context.DrawText(marke, new Avalonia.Point(kaesten.X + 5, kaesten.Y + 1));
    }
}
