/*
 * Builds Avalonia control themes in code for this partial view. Each factory method creates a new
 * theme for a TextBlock, Border or Image and adds fixed layout setters. Brushes, fonts and base
 * themes come from resource keys through one lookup helper. That helper throws on a missing key,
 * so a factory that uses it fails when called instead of returning a theme with a missing value.
 * The factories share no state.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    /// <summary>
    /// Searches resources from this control outward by key and throws KeyNotFoundException on a
    /// miss, so every caller gets a found value or an exception.
    /// </summary>
    private object HoleRessource(string schluessel)
    {
        if (this.TryFindResource(schluessel, out var wert))
            return wert;
        throw new KeyNotFoundException($"Static resource '{schluessel}' not found.");
    }

    private ControlTheme ErstelleBeschriftungThema()
    {
        // The cast throws InvalidCastException if the key exists but holds something other than a
        // ControlTheme; the same holds for every BasedOn lookup below.
        var thema = new ControlTheme(typeof(TextBlock))
        {
            BasedOn = (ControlTheme)HoleRessource("PsLabel")
        };
        // Thickness order is left, top, right, bottom, so this adds only an 8-unit gap below the
        // label.
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 8)));
        return thema;
    }

    private ControlTheme ErstelleMessnameThema()
    {
        var thema = new ControlTheme(typeof(TextBlock))
        {
            BasedOn = (ControlTheme)HoleRessource("PsMessname")
        };
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(2, 0, 0, 4)));
        // Wrapping lets long names break onto further lines instead of widening the parent.
        thema.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
        return thema;
    }

    private ControlTheme ErstelleAbteilungsrahmenThema()
    {
        // A bordered frame with 14 horizontal and 11 vertical padding, an 8-unit bottom gap and an
        // 8 corner radius.
        var thema = new ControlTheme(typeof(Border));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 8)));
        thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(14, 11, 14, 11)));
        thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(8)));
        thema.Setters.Add(new Setter(Border.BackgroundProperty, HoleRessource("PsBrushAbteilung")));
        thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        thema.Setters.Add(new Setter(Border.BorderBrushProperty, HoleRessource("PsBrushBorder")));
        return thema;
    }

    private ControlTheme ErstelleKartenThema()
    {
        // Same setter set as the frame above, with larger values (padding 16/14, radius 16, gap
        // 10) and the surface brush in place of the department brush.
        var thema = new ControlTheme(typeof(Border));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10)));
        thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(16, 14, 16, 14)));
        thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(16)));
        thema.Setters.Add(new Setter(Border.BackgroundProperty, HoleRessource("PsBrushSurface")));
        thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        thema.Setters.Add(new Setter(Border.BorderBrushProperty, HoleRessource("PsBrushBorder")));
        return thema;
    }

    private ControlTheme ErstelleTafelThema()
    {
        // Has no Margin setter, so the spacing around it is left to the containing layout.
        var thema = new ControlTheme(typeof(Border));
        thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(20, 18, 20, 18)));
        thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(18)));
        thema.Setters.Add(new Setter(Border.BackgroundProperty, HoleRessource("PsBrushSurface")));
        thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        thema.Setters.Add(new Setter(Border.BorderBrushProperty, HoleRessource("PsBrushBorder")));
        return thema;
    }

    private ControlTheme ErstelleSymbolrahmenThema()
    {
        var thema = new ControlTheme(typeof(Border));
        // Width and height are fixed at 42 each, which makes a square box of the same size
        // whatever its content.
        thema.Setters.Add(new Setter(Layoutable.WidthProperty, 42.0));
        thema.Setters.Add(new Setter(Layoutable.HeightProperty, 42.0));
        thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12)));
        thema.Setters.Add(new Setter(Border.BackgroundProperty, HoleRessource("PsBrushInputBg")));
        thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        thema.Setters.Add(new Setter(Border.BorderBrushProperty, HoleRessource("PsBrushAccent")));
        return thema;
    }

    private ControlTheme ErstelleGrossesSiegelThema()
    {
        // Builds on the "Siegel" theme and overrides only size and radius; all other properties
        // come from the base theme.
        var thema = new ControlTheme(typeof(Border))
        {
            BasedOn = (ControlTheme)HoleRessource("Siegel")
        };
        thema.Setters.Add(new Setter(Layoutable.WidthProperty, 60.0));
        thema.Setters.Add(new Setter(Layoutable.HeightProperty, 60.0));
        thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(18)));
        return thema;
    }

    private ControlTheme ErstelleSiegeltextThema()
    {
        // Centered in both directions and trimmed with an ellipsis, so text longer than the space
        // ends in "…" instead of overflowing.
        var thema = new ControlTheme(typeof(TextBlock));
        thema.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center));
        thema.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        thema.Setters.Add(new Setter(TextBlock.FontFamilyProperty, HoleRessource("PsFontDisplay")));
        thema.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12.0));
        thema.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.Bold));
        thema.Setters.Add(new Setter(TextBlock.ForegroundProperty, HoleRessource("PsBrushAccentBright")));
        thema.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
        return thema;
    }

    private ControlTheme ErstelleBildThema()
    {
        var thema = new ControlTheme(typeof(Image));
        // Uniform scales the image to fit its bounds while keeping its aspect ratio.
        thema.Setters.Add(new Setter(Image.StretchProperty, Stretch.Uniform));
        return thema;
    }

    private ControlTheme ErstelleTitelThema()
    {
        var thema = new ControlTheme(typeof(TextBlock))
        {
            BasedOn = (ControlTheme)HoleRessource("PsBody")
        };
        // Keeps the PsBody base and changes only weight and trimming.
        thema.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
        thema.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
        return thema;
    }
}
