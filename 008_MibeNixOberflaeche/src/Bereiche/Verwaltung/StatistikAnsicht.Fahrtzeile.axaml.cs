/*
 * Builds one row of the statistics list in code: a fixed-height bordered grid whose six columns
 * hold text blocks and a damage bar. Each cell binds to a property of the row's data context, and
 * its look comes from a control theme resource fetched through Thema.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class StatistikAnsicht : UserControl
{
    /// <summary>Baut eine Zeile der Statistikliste mit sechs Spalten und dem Schadensbalken: eine der letzten Fahrten.</summary>
    private Control BaueStatistikZeile()
    {
        // 130, 90, 120 and 160 are fixed pixel widths; the two star columns share what remains in
        // a 1 to 1.2 ratio.
        var raster = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("130,*,1.2*,90,120,160")
        };

        // The bindings name no source, so they resolve against whatever data context the row
        // receives.
        raster.Children.Add(BaueZelle(0, "StLeise", "BeendetText"));
        raster.Children.Add(BaueZelle(1, "StText", "Fracht", "PsBrushTextPrimary"));
        raster.Children.Add(BaueZelle(2, "StText", "Strecke"));
        raster.Children.Add(BaueZelle(3, "StZahl", "KmText"));
        raster.Children.Add(BaueZelle(4, "StGeld", "ErloesText"));

        var schaden = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        // The last column holds the damage text and bar together, right-aligned.
        Grid.SetColumn(schaden, 5);

        var schadenText = new TextBlock { Theme = Thema("StZahl") };
        schadenText.Bind(TextBlock.TextProperty, new Binding("SchadenText"));
        schaden.Children.Add(schadenText);

        var balken = new ProgressBar { Theme = Thema("StBalken") };
        balken.Classes.Add("schaden");
        balken.Width = 70;
        balken.Margin = new Thickness(8, 0, 0, 0);
        // OneWay keeps the bar display-only, so nothing is written back to the data.
        balken.Bind(ProgressBar.ValueProperty, new Binding("Schaden") { Mode = BindingMode.OneWay });
        schaden.Children.Add(balken);

        raster.Children.Add(schaden);

        // Only the bottom edge gets a 1-pixel border, which separates consecutive rows.
        return new Border
        {
            Height = 38,
            Padding = new Thickness(12, 0, 12, 0),
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = this.FindResource("PsBrushBorder") as IBrush,
            Child = raster
        };
    }

    private TextBlock BaueZelle(int spalte, string thema, string pfad, string? vordergrund = null)
    {
        var zelle = new TextBlock { Theme = Thema(thema) };
        Grid.SetColumn(zelle, spalte);
        // Without a brush key, the theme's own foreground stays in effect.
        if (vordergrund != null)
            zelle.Foreground = this.FindResource(vordergrund) as IBrush;
        zelle.Bind(TextBlock.TextProperty, new Binding(pfad));
        return zelle;
    }

    /// <summary>
    /// The as cast yields null for anything that is not a ControlTheme.
    /// </summary>
    private ControlTheme? Thema(string schluessel) => this.FindResource(schluessel) as ControlTheme;
}
