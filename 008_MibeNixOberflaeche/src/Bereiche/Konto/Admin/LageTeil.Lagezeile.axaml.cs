/*
 * Builds one row of the status list in code: a box with a bottom border, the bound Name and
 * Untertitel on the left, and two overlapping state badges on the right. BaueLageZeile assembles
 * the row, BaueMarke makes each badge, and both style their parts through SetzeRessource. Text and
 * visibility come only from bindings against the row's data context, so the row expects an item
 * with Name, Untertitel, Zustand, Faehrt and Pausiert.
 */
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

public partial class LageTeil : UserControl {
    private Control BaueLageZeile() {
        // Only the bottom edge gets a 1-unit border, so stacked rows are divided by a single line.
        var zeile = new Border {
            Padding = new Thickness(4.0, 9.0, 4.0, 9.0),
            BorderThickness = new Thickness(0.0, 0.0, 0.0, 1.0),
        };
        SetzeRessource(zeile, Border.BorderBrushProperty, "PsBrushBorder");

        // The star column takes whatever width the badge column leaves, which is why both text
        // lines trim with an ellipsis instead of pushing the badges out.
        var raster = new Grid {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        };
        zeile.Child = raster;

        var texte = new StackPanel {
            Margin = new Thickness(0.0, 0.0, 10.0, 0.0),
        };
        raster.Children.Add(texte);

        var titel = new TextBlock();
        texte.Children.Add(titel);
        SetzeRessource(titel, TextBlock.FontFamilyProperty, "PsFont");
        titel.FontSize = 14.0;
        titel.FontWeight = FontWeight.SemiBold;
        SetzeRessource(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        titel.TextTrimming = TextTrimming.CharacterEllipsis;
        titel.Bind(TextBlock.TextProperty, new Binding("Name"));

        var unterzeile = new TextBlock();
        texte.Children.Add(unterzeile);
        SetzeRessource(unterzeile, TextBlock.FontFamilyProperty, "PsFont");
        unterzeile.FontSize = 12.5;
        SetzeRessource(unterzeile, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        unterzeile.TextTrimming = TextTrimming.CharacterEllipsis;
        unterzeile.Bind(TextBlock.TextProperty, new Binding("Untertitel"));

        var zustand = new Grid();
        raster.Children.Add(zustand);
        Grid.SetColumn(zustand, 1);
        zustand.VerticalAlignment = VerticalAlignment.Center;

        // Both badges share one grid cell, so they overlap; which one shows depends only on
        // Faehrt and Pausiert. If both are true both draw, the pause badge on top; if neither,
        // the column collapses to zero width.
        zustand.Children.Add(BaueMarke("PsBrushFahrtRand", "PsBrushFahrt", "Faehrt"));
        zustand.Children.Add(BaueMarke("PsBrushPauseRand", "PsBrushPause", "Pausiert"));

        return zeile;
    }

    /// <summary>
    /// The two keys choose the outline brush and the text brush, and no background is set.
    /// sichtbarPfad names the bound flag that shows or hides the badge.
    /// </summary>
    private Border BaueMarke(string randSchluessel, string textSchluessel, string sichtbarPfad) {
        var marke = new Border {
            CornerRadius = new CornerRadius(4.0, 4.0, 4.0, 4.0),
            Padding = new Thickness(8.0, 1.0, 8.0, 1.0),
            BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        SetzeRessource(marke, Border.BorderBrushProperty, randSchluessel);
        // Visibility comes from the entry's flag, while both badges bind the same Zustand.
        marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var text = new TextBlock();
        marke.Child = text;
        SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
        text.FontSize = 11.0;
        SetzeRessource(text, TextBlock.ForegroundProperty, textSchluessel);
        text.Bind(TextBlock.TextProperty, new Binding("Zustand"));

        return marke;
    }

    /// <summary>
    /// Copies the resource value once, when the row is built, so replacing that resource later does
    /// not update the control. A key that is not found leaves the property at its default without
    /// any error.
    /// </summary>
    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel) {
        if (this.TryFindResource(schluessel, out var wert)) {
            ziel.SetValue(eigenschaft, wert);
        }
    }
}
