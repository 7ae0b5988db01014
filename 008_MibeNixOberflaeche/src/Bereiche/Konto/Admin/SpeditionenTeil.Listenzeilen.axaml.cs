/*
 * Builds the UserControl's list rows in code instead of markup. Each row is a Grid of TextBlocks
 * whose text is bound to the given property paths, wrapped in a Border with a bottom rule.
 * Brushes, control themes and the font are looked up by key in the application resources, and a
 * missing entry yields null. BaueSpeditionsZeile gives a stretching name column plus two
 * right-aligned fixed columns. BaueDetailZeile gives a fixed label column and a wrapping value
 * followed by a bracketed addition.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil : UserControl
{
    private static IBrush? Anwendungspinsel(string key)
    {
        // Returns null when there is no current Application, when the key is missing, or when the
        // entry is not an IBrush.
        return Avalonia.Application.Current?.TryFindResource(key, out object? value) == true
            && value is IBrush brush
            ? brush
            : null;
    }

    /// <summary>
    /// Generic form used for themes and fonts; the class constraint lets null signal failure.
    /// </summary>
    private static T? Anwendungsressource<T>(string key) where T : class
    {
        return Avalonia.Application.Current?.TryFindResource(key, out object? value) == true
            && value is T found
            ? found
            : null;
    }

    private static Border Zeilenrahmen(Control inhalt)
    {
        // Only the bottom edge gets a 1-pixel border, so stacked rows are separated by a single
        // line.
        return new Border
        {
            Padding = new Thickness(0, 8, 0, 8),
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = Anwendungspinsel("PsBrushBorder"),
            Child = inhalt
        };
    }

    private static TextBlock Zelle(string pfad, int spalte, bool rechts)
    {
        var zelle = new TextBlock
        {
            Theme = Anwendungsressource<ControlTheme>("PsBody")
        };
        Grid.SetColumn(zelle, spalte);
        if (rechts)
        {
            zelle.HorizontalAlignment = HorizontalAlignment.Right;
        }
        // The ! indexer binds TextProperty to the path on the inherited DataContext, so the text
        // follows the source.
        zelle[!TextBlock.TextProperty] = new Binding(pfad);
        return zelle;
    }

    private static Control BaueSpeditionsZeile(string pfadName, string pfadMitte, string pfadRechts)
    {
        // For a 500-pixel row, the star column gets 500 - 120 - 110 = 270 pixels.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(120, GridUnitType.Pixel),
                new ColumnDefinition(110, GridUnitType.Pixel)
            }
        };
        grid.Children.Add(Zelle(pfadName, 0, false));
        grid.Children.Add(Zelle(pfadMitte, 1, true));
        grid.Children.Add(Zelle(pfadRechts, 2, true));
        return Zeilenrahmen(grid);
    }

    private static Run LeiserLauf()
    {
        // Each call creates a new Run, so every bracket part gets its own instance.
        return new Run { Foreground = Anwendungspinsel("PsBrushTextQuiet") };
    }

    private static Control BaueDetailZeile(string pfadBeschriftung, string pfadWert, string pfadZusatz)
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(130, GridUnitType.Pixel),
                new ColumnDefinition(1, GridUnitType.Star)
            }
        };

        var beschriftung = new TextBlock
        {
            Theme = Anwendungsressource<ControlTheme>("PsMessname")
        };
        beschriftung[!TextBlock.TextProperty] = new Binding(pfadBeschriftung);
        grid.Children.Add(beschriftung);

        // The value, " (", the addition and ")" flow in one TextBlock. For a value of "12 kg" and
        // an addition of "netto", the row reads "12 kg (netto)". The brackets stay even when the
        // addition is empty.
        var wert = new Run();
        wert[!Run.TextProperty] = new Binding(pfadWert);

        var klammerAuf = LeiserLauf();
        klammerAuf.Text = " (";

        var zusatz = LeiserLauf();
        zusatz[!Run.TextProperty] = new Binding(pfadZusatz);

        var klammerZu = LeiserLauf();
        klammerZu.Text = ")";

        var inhalt = new TextBlock
        {
            FontFamily = Anwendungsressource<FontFamily>("PsFont") ?? FontFamily.Default,
            FontSize = 13,
            Foreground = Anwendungspinsel("PsBrushTextPrimary"),
            TextWrapping = TextWrapping.Wrap,
            Inlines = new InlineCollection { wert, klammerAuf, zusatz, klammerZu }
        };
        Grid.SetColumn(inhalt, 1);
        grid.Children.Add(inhalt);

        return Zeilenrahmen(grid);
    }
}
