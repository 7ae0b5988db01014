/*
 * Builds the visual row for one branch entry in code: a bordered three-column grid holding an
 * image, a name and a place, each bound by path to the DataContext the row inherits.
 * BaueNiederlassungZeile creates a fresh control tree on each call, and each of the three panel
 * builders returns a new empty WrapPanel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Niederlassungen: pro Eintrag eine Zeile mit Teilebild, Name und hervorgehobenem Ort.
/// Alles ist Bindung an das jeweilige Sichtmodell.
/// </summary>
public partial class NiederlassungenAnsicht : UserControl
{
    /// <summary>
    /// Each call yields a new instance, so one panel is never shared between two parents.
    /// </summary>
    private static Panel BaueErstesUmbruchPanel() => new WrapPanel();

    private static Panel BaueZweitesUmbruchPanel() => new WrapPanel();

    private static Panel BaueDrittesUmbruchPanel() => new WrapPanel();

    private Control BaueNiederlassungZeile()
    {
        var rahmen = new Border
        {
            Margin = new Thickness(0, 0, 0, 6),
            Padding = new Thickness(10, 8, 10, 8),
        };
        SetzeRessource(rahmen, StyledElement.ThemeProperty, "NlFeld");

        // Columns 0 and 2 size to their content, and the star column takes the remaining width, so
        // a long name is trimmed with an ellipsis rather than pushing the place out of view.
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
        };
        rahmen.Child = raster;

        var bild = new Image
        {
            Width = 30,
            Height = 30,
            Stretch = Stretch.Uniform,
        };
        raster.Children.Add(bild);
        // If the converter resource is not found, or is not an IValueConverter, the converter is
        // null and Teil reaches Source unconverted.
        bild.Bind(Image.SourceProperty, new Binding("Teil")
        {
            Converter = this.TryFindResource("NlTeilebild", out var konverter) ? konverter as IValueConverter : null,
        });

        var name = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12.5,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(name, 1);
        raster.Children.Add(name);
        SetzeRessource(name, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(name, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        var ort = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 12.5,
            FontWeight = FontWeight.SemiBold,
        };
        Grid.SetColumn(ort, 2);
        raster.Children.Add(ort);
        SetzeRessource(ort, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(ort, TextBlock.ForegroundProperty, "PsBrushAccent");
        ort.Bind(TextBlock.TextProperty, new Binding("Ort"));

        return rahmen;
    }
}
