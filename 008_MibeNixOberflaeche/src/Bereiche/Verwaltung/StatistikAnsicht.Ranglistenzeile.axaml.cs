/*
 * Builds one ranking row in code: a themed Border holds a seven-column Grid, and each column gets
 * a themed TextBlock bound to a property of the row's data context. ErstelleZeile sets up the
 * bindings and class toggles, and Spalte creates each TextBlock and places it in its column.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class StatistikAnsicht : UserControl
{
    // Baut eine Zeile der Rangliste: Platz, Name, Untertitel, Zahlen und Betrag.
    private Control ErstelleZeile()
    {
        var feld = new Border { Theme = this.FindResource("StZeilenfeld") as ControlTheme };
        // The "ich" style class turns on and off with the bound IstIch value.
        feld.BindClass("ich", new Binding("IstIch"), null);

        // The widths give 54 pixels to the place, split the leftover width evenly between name and
        // subtitle, then give 80, 120, 150 and 90 pixels to the number columns.
        var raster = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("54,*,*,80,120,150,90")
        };
        feld.Child = raster;

        var platz = Spalte(0, "StPlatz");
        platz.BindClass("top", new Binding("IstTop"), null);
        // StringFormat adds a period, so Platz 3 shows as "3.".
        platz.Bind(TextBlock.TextProperty, new Binding("Platz") { StringFormat = "{0}." });
        raster.Children.Add(platz);

        var name = Spalte(1, "StText");
        name.Foreground = this.FindResource("PsBrushTextPrimary") as IBrush;
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        // The tooltip repeats the name so it can still be read when the column is narrow.
        name.Bind(ToolTip.TipProperty, new Binding("Name"));
        raster.Children.Add(name);

        var untertitel = Spalte(2, "StLeise");
        untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
        raster.Children.Add(untertitel);

        var anzahl = Spalte(3, "StZahl");
        anzahl.Bind(TextBlock.TextProperty, new Binding("Anzahl"));
        raster.Children.Add(anzahl);

        var menge = Spalte(4, "StZahl");
        menge.Bind(TextBlock.TextProperty, new Binding("Menge"));
        raster.Children.Add(menge);

        var umsatz = Spalte(5, "StGeld");
        umsatz.Bind(TextBlock.TextProperty, new Binding("Umsatz"));
        raster.Children.Add(umsatz);

        var anteil = Spalte(6, "StZahl");
        anteil.Bind(TextBlock.TextProperty, new Binding("Anteil"));
        raster.Children.Add(anteil);

        return feld;
    }

    private TextBlock Spalte(int spalte, string thema)
    {
        // If the resource is not a ControlTheme, the `as` yields null and no theme is set.
        var text = new TextBlock { Theme = this.FindResource(thema) as ControlTheme };
        Grid.SetColumn(text, spalte);
        return text;
    }
}
