/*
 * Builds, in code and without XAML, one row of a booking list, and supplies three one-way value
 * converters for bindings. The row is a three-column grid: a 40×40 icon panel, a text stack, and
 * an amount/timestamp stack. It binds against a row object that exposes Vermerk and Betrag
 * directly and the remaining fields under Buchung. Buchung.WiddersprichtEr toggles the "einnahme"
 * style class on the icon background, the icon and the amount together, so income rows can be
 * styled as a group. Every theme, brush and font comes from Ressource lookups.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    // Buchungskarten tragen im Lack das Bild der Sache - Einnahmen sind eigens ausgezeichnet.
    internal static Control BaueBuchungszeile()
    {
        var grund = new Ellipse { Classes = { "buchungsgrund" } };
        // BindClass adds "einnahme" while the bound value is true and removes it otherwise, so
        // styles keyed on that class follow the booking live.
        grund.BindClass("einnahme", new Binding("Buchung.WiddersprichtEr"), null);

        // No Data is set here, so the drawn shape has to come from elsewhere, such as a style on
        // the "buchungsbild" class.
        var bild = new Path { Classes = { "buchungsbild" } };
        bild.BindClass("einnahme", new Binding("Buchung.WiddersprichtEr"), null);
        bild.Width = 24;
        bild.Height = 24;
        bild.HorizontalAlignment = HorizontalAlignment.Center;
        bild.VerticalAlignment = VerticalAlignment.Center;
        bild.StrokeThickness = 1.6;
        bild.StrokeLineCap = PenLineCap.Round;
        bild.StrokeJoin = PenLineJoin.Round;

        var vermerk = new TextBlock
        {
            Theme = Ressource("PsMessname") as ControlTheme,
            FontSize = 11.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The pattern match skips the assignment when the resource is missing or not a brush,
        // which keeps the theme's foreground.
        if (Ressource("PsBrushAccent") is IBrush akzent)
            vermerk.Foreground = akzent;
        // This binding is relative to the row object, not to Buchung, unlike the other texts in
        // the middle column.
        vermerk[!TextBlock.TextProperty] = new Binding("Vermerk");

        var betrag = new TextBlock { Classes = { "betrag" } };
        betrag.BindClass("einnahme", new Binding("Buchung.WiddersprichtEr"), null);
        betrag.HorizontalAlignment = HorizontalAlignment.Right;
        if (Ressource("PsFont") is FontFamily schrift)
            betrag.FontFamily = schrift;
        betrag.FontSize = 14;
        betrag.FontWeight = FontWeight.SemiBold;
        betrag[!TextBlock.TextProperty] = new Binding("Betrag");

        // The columns are Auto,*,Auto, so only the middle text column gives up width and trims
        // with an ellipsis. The side columns keep their natural size.
        return new Grid
        {
            Margin = new Thickness(0, 0, 0, 14),
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Children =
            {
                new Panel
                {
                    // Both children share this 40×40 panel, and later children draw on top, so the
                    // icon sits over the ellipse background.
                    [Grid.ColumnProperty] = 0,
                    Width = 40, Height = 40, Margin = new Thickness(0, 0, 14, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                    Children = { grund, bild }
                },

                new StackPanel
                {
                    [Grid.ColumnProperty] = 1, VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            // An "as" cast yields null when the resource is absent, which leaves
                            // the default theme in place instead of throwing.
                            Theme = Ressource("PsBody") as ControlTheme,
                            FontSize = 13.5,
                            TextTrimming = TextTrimming.CharacterEllipsis,
                            [!TextBlock.TextProperty] = new Binding("Buchung.Sache")
                        },
                        new TextBlock
                        {
                            Theme = Ressource("PsMessname") as ControlTheme,
                            FontSize = 12, TextTrimming = TextTrimming.CharacterEllipsis,
                            [!TextBlock.TextProperty] = new Binding("Buchung.Art")
                        },
                        vermerk
                    }
                },

                new StackPanel
                {
                    [Grid.ColumnProperty] = 2, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0),
                    Children =
                    {
                        betrag,
                        new TextBlock
                        {
                            Theme = Ressource("PsMessname") as ControlTheme,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            [!TextBlock.TextProperty] = new Binding("Buchung.StempelZeit")
                            {
                                StringFormat = "{0:dd.MM.yyyy HH:mm}"
                            }
                        }
                    }
                }
            }
        };
    }
}

/// Stellt einen Anteil zwischen 0 und 1 als Streckung eines Balkens dar.

public sealed class Anteilsbalken : IValueConverter
{
    /// <summary>
    /// Only a boxed double is scaled horizontally; the vertical scale stays 1. For example, 1.4
    /// becomes 1, -0.2 becomes 0, and an int or null also gives 0.
    /// </summary>
    public object Convert(object? value, Type ziel, object? platz, CultureInfo kultur)
        => new ScaleTransform(value is double d ? Math.Clamp(d, 0, 1) : 0, 1);
    /// <summary>
    /// Converting back always throws, so bindings using this converter must be one-way.
    /// </summary>
    public object ConvertBack(object? value, Type ziel, object? platz, CultureInfo kultur) => throw new NotSupportedException();
}

/// Vergleicht den Stand einer Übersicht mit der Stelle, deren Bild gemeint ist.
public sealed class Kartenrang : IValueConverter
{
    /// <summary>
    /// The parameter is parsed as an integer and compared with the value, returning a boxed bool.
    /// For example, value 2 with parameter "2" gives true, and a non-numeric parameter gives false.
    /// </summary>
    public object Convert(object? value, Type ziel, object? platz, CultureInfo kultur)
        => value is int stand && platz is string zeichen && int.TryParse(zeichen, out var gemeint) && stand == gemeint;
    public object ConvertBack(object? value, Type ziel, object? platz, CultureInfo kultur) => throw new NotSupportedException();
}

/// Macht aus einem geschriebenen Pfad eine Geometrie; ein leerer Text bleibt ungesetzt.
public sealed class Winkelbild : IValueConverter
{
    /// <summary>
    /// UnsetValue lets the target property fall back to its default or styled value. Malformed path
    /// text reaches StreamGeometry.Parse unchecked.
    /// </summary>
    public object Convert(object? value, Type ziel, object? platz, CultureInfo kultur)
        => value is string s && s.Length > 0 ? StreamGeometry.Parse(s) : AvaloniaProperty.UnsetValue;
    public object ConvertBack(object? value, Type ziel, object? platz, CultureInfo kultur) => throw new NotSupportedException();
}
