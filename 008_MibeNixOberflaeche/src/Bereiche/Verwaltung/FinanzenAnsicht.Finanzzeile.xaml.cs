/*
 * Builds, in code, one row of a finance list. The row is a bordered vertical stack holding a
 * title, wrapped payment text and a two-column grid. The grid's left column holds the status line
 * and the tax details, and its right column holds the right-aligned amount. Every text and
 * visibility value is a binding by property name, so the values come from whatever DataContext the
 * row receives. Themes and brushes are fetched once, when the row is created, through Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    /// <summary>
    /// Each call returns a new tree with no DataContext of its own, so the bindings resolve against
    /// the DataContext it inherits or is given where it is placed.
    /// </summary>
    private static Control ErstelleFinanzZeile()
    {
        // Only the bottom edge has a thickness of 1, so rows stacked one after another are
        // separated by a single line.
        var zeile = new Border
        {
            Padding = new Thickness(0, 8, 0, 8),
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = Ressource("PsBrushBorder") as IBrush
        };

        var inhalt = new StackPanel();
        zeile.Child = inhalt;

        var titel = new TextBlock
        {
            Theme = Ressource("PsBody") as ControlTheme,
            FontWeight = FontWeight.SemiBold
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        inhalt.Children.Add(titel);

        var beschreibung = new TextBlock
        {
            Theme = Ressource("PsMessname") as ControlTheme,
            TextWrapping = TextWrapping.Wrap
        };
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Zahlungstext"));
        inhalt.Children.Add(beschreibung);

        // The two star columns of weight 1 split the width equally; for example, 400 px gives 200
        // px to each.
        var raster = new Grid
        {
            Margin = new Thickness(0, 6, 0, 0),
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star))
            }
        };
        inhalt.Children.Add(raster);

        var links = new StackPanel();
        raster.Children.Add(links);

        var statusNormal = new TextBlock
        {
            Theme = Ressource("PsBody") as ControlTheme,
            FontWeight = FontWeight.SemiBold,
            Foreground = Ressource("PsBrushFahrt") as IBrush
        };
        statusNormal.Bind(Visual.IsVisibleProperty, new Binding("Stimmt"));
        statusNormal.Bind(TextBlock.TextProperty, new Binding("Urteil"));
        links.Children.Add(statusNormal);

        // Both status blocks bind the same Urteil and differ only in brush and visibility flag;
        // Stimmt and WeichtAb are opposites, so exactly one line shows.
        var statusWarnung = new TextBlock
        {
            Theme = Ressource("PsBody") as ControlTheme,
            FontWeight = FontWeight.SemiBold,
            Foreground = Ressource("PsBrushDanger") as IBrush
        };
        statusWarnung.Bind(Visual.IsVisibleProperty, new Binding("WeichtAb"));
        statusWarnung.Bind(TextBlock.TextProperty, new Binding("Urteil"));
        links.Children.Add(statusWarnung);

        var details = new TextBlock
        {
            Theme = Ressource("PsMessname") as ControlTheme
        };
        details.Bind(TextBlock.TextProperty, new Binding("SteuerText"));
        links.Children.Add(details);

        var betrag = new TextBlock
        {
            Theme = Ressource("PsBody") as ControlTheme,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // Column 1 is the right-hand column. The links panel stays in column 0 by default.
        Grid.SetColumn(betrag, 1);
        betrag.Bind(TextBlock.TextProperty, new Binding("ZuZahlenText"));
        raster.Children.Add(betrag);

        return zeile;
    }

    /// <summary>
    /// Looks the key up in the current application's resources. It returns null when there is no
    /// application or the key is not found, and the "as" casts at the call sites then pass null on.
    /// </summary>
    private static object? Ressource(string schluessel) =>
        Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out var wert) ? wert : null;
}
