/*
 * Builds two parts of the branch sheet in code: a title-and-subtitle block and a fixed-width row
 * pairing a band-only plate with a name and a company line. Every text is bound by property path
 * to the current data context, and fonts, brush and theme are fetched by resource key when a
 * method runs.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class NiederlassungsblattAnsicht : UserControl
{
    /// <summary>
    /// Bindings use plain paths, so the stacked title and subtitle show whatever the current data
    /// context exposes under those names.
    /// </summary>
    private Control BaueZweizeiler()
    {
        var titel = new TextBlock
        {
            [!TextBlock.TextProperty] = new Avalonia.Data.Binding("Titel"),
            FontSize = 13,
        };
        titel.SetValue(TextBlock.FontFamilyProperty, this.FindResource("PsFont"));

        var untertitel = new TextBlock
        {
            [!TextBlock.TextProperty] = new Avalonia.Data.Binding("Untertitel"),
            FontSize = 10.5,
            Opacity = 0.65,
        };
        // The font comes from a resource lookup, so it is set after the initializer; the subtitle
        // is smaller and dimmed to 65 percent.
        untertitel.SetValue(TextBlock.FontFamilyProperty, this.FindResource("PsFont"));

        return new StackPanel
        {
            Children = { titel, untertitel },
        };
    }

    private Control BaueLinienzeile()
    {
        // Fixes the row at 180 units, so a long surname is cut with an ellipsis instead of
        // widening the row.
        const double feldbreite = 180;

        var schild = new Kennzeichenschild
        {
            NurBand = true,
            Schildhoehe = 38,
            VerticalAlignment = VerticalAlignment.Center,
            [!Kennzeichenschild.LandProperty] = new Avalonia.Data.Binding(nameof(Logistik.Logistikwesen.Land)),
        };

        var zuname = new TextBlock
        {
            [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(Logistik.Logistikwesen.Zuname)),
            FontSize = 14, FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis,
        };
        zuname.SetValue(TextBlock.FontFamilyProperty, this.FindResource("PsFont"));
        zuname.SetValue(TextBlock.ForegroundProperty, this.FindResource("PsBrushTextPrimary"));

        var firma = new TextBlock
        {
            [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(Logistik.Logistikwesen.FirmaVersand)),
            FontSize = 11.5,
        };
        // The company line takes its styling from the theme resource rather than explicit font
        // values.
        firma.SetValue(Avalonia.StyledElement.ThemeProperty, this.FindResource("PsMessname"));

        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Width = feldbreite,
            Children = { schild, new StackPanel { Margin = new Avalonia.Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Children = { zuname, firma } } },
        };
    }
}
