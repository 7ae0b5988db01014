/*
 * Builds display controls in code for branch entries: a bordered card with a part image beside
 * three text lines, and a single-line brand label. Each element takes its theme, font or brush
 * from resources by key through Ressource and binds, without an explicit source, to the data
 * context the returned control inherits.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Ein Niederlassungsblatt: Teile-Thumbnail + Name (Marke) + technische Bezeichnung.
/// </summary>
public partial class NiederlassungsblattAnsicht : UserControl
{
    private void InitializeComponent() { AvaloniaXamlLoader.Load(this); }

    /// <summary>
    /// Baut ein Blatt: Teilebild links, rechts Name, Bezeichnung und eine kleine Zusatzzeile.
    /// </summary>
    internal Control BaueBlatt()
    {
        var blatt = new Border
        {
            Theme = Ressource<ControlTheme>("NlFeld"),
            Margin = new Thickness(0, 0, 0, 6),
            Padding = new Thickness(8),
        };

        // Auto fits the first column to the 34-pixel image; the star column gets the rest of the
        // width, so the name can trim with an ellipsis instead of overflowing.
        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        blatt.Child = raster;

        var bild = new Image
        {
            Width = 34,
            Height = 34,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Top,
        };
        // The entry's Teil value goes through the NlTeilebild converter before it becomes the
        // image source.
        bild.Bind(Image.SourceProperty, new Binding("Teil")
        {
            Converter = Ressource<IValueConverter>("NlTeilebild"),
        });
        raster.Children.Add(bild);

        var zeilen = new StackPanel { Margin = new Thickness(10, 0, 0, 0) };
        // Without this the text stack would sit in column 0, on top of the image.
        Grid.SetColumn(zeilen, 1);
        raster.Children.Add(zeilen);

        var name = new TextBlock
        {
            FontFamily = Ressource<FontFamily>("PsFont"),
            FontSize = 12.5,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = Ressource<IBrush>("PsBrushTextPrimary"),
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        zeilen.Children.Add(name);

        var bezeichnung = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Theme = Ressource<ControlTheme>("PsMessname"),
        };
        bezeichnung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
        zeilen.Children.Add(bezeichnung);

        var hinweis = new TextBlock
        {
            Theme = Ressource<ControlTheme>("PsMessname"),
            FontSize = 10.5,
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
        zeilen.Children.Add(hinweis);

        return blatt;
    }

    /// <summary>
    /// Baut eine einfache Zeile, die den Eintrag als Marke anzeigt.
    /// </summary>
    internal Control BaueMarkenzeile()
    {
        var zeile = new TextBlock
        {
            FontFamily = Ressource<FontFamily>("PsFont"),
            FontSize = 12.5,
            Foreground = Ressource<IBrush>("PsBrushTextPrimary"),
        };
        // A binding with no path hands the whole data-context object to Anzeige.Marke, not one of
        // its properties.
        zeile.Bind(TextBlock.TextProperty, new Binding { Converter = Anzeige.Marke });
        return zeile;
    }

    /// <summary>
    /// Throws KeyNotFoundException naming the key when it is absent or holds a value of another
    /// type, so a missing theme or brush fails while building instead of leaving a default.
    /// </summary>
    private T Ressource<T>(string schluessel) =>
        this.TryFindResource(schluessel, out var wert) && wert is T gefunden
            ? gefunden
            : throw new KeyNotFoundException(schluessel);
}
