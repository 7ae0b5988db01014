/*
 * Builds one row of the applications list in code. The row has a status badge column and a
 * wrapping text column, and their contents come from bindings to the row's data context. Three
 * badges sit in the same cell, and each is visible only while its bound flag is true. Brushes and
 * the font are looked up by resource key through Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AntraegeTeil : UserControl
{
    /// <summary>
    /// Zeile eines Antrags: Status-Punkt (genehmigt, offen, abgelehnt) und
    /// die Bezeichnung mit einer leiseren Zusatzangabe.
    /// </summary>
    private Control PruefpunktBauen()
    {
        // "Auto,*" gives the badge column only the width it needs, 18 plus the 8 right margin, and
        // gives the text the rest.
        var zeile = new Grid
        {
            Margin = new Thickness(0, 5, 0, 5),
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
        };

        var statusFeld = new Grid
        {
            Margin = new Thickness(0, 1, 8, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
        // All three badges share this one cell and overlap, so the IstGut, IstWarnung and
        // IstSchlecht bindings decide what shows. If several are true, the last one added draws on
        // top. If none is true, the cell stays empty.
        Grid.SetColumn(statusFeld, 0);
        statusFeld.Children.Add(BaueStatusPunkt("PsBrushFahrtZart", "PsBrushFahrt", "✓", "IstGut"));
        statusFeld.Children.Add(BaueStatusPunkt("PsBrushPauseZart", "PsBrushPause", "!", "IstWarnung"));
        statusFeld.Children.Add(BaueStatusPunkt("PsBrushDangerZart", "PsBrushDanger", "×", "IstSchlecht"));
        zeile.Children.Add(statusFeld);

        var text = new TextBlock
        {
            FontFamily = Ressource<FontFamily>("PsFont"),
            FontSize = 13,
            Foreground = Ressource<IBrush>("PsBrushTextPrimary"),
            TextWrapping = TextWrapping.Wrap,
        };
        Grid.SetColumn(text, 1);

        // Title and detail are Runs inside one TextBlock, so they wrap together as a single
        // paragraph.
        var titel = new Run { FontWeight = FontWeight.SemiBold };
        titel.Bind(Run.TextProperty, new Binding("Titel") { Mode = BindingMode.OneWay });
        text.Inlines!.Add(titel);

        // Without this space Run, the title and the detail text would touch.
        text.Inlines.Add(new Run { Text = " " });

        var detail = new Run
        {
            FontSize = 12.5,
            Foreground = Ressource<IBrush>("PsBrushTextQuiet"),
        };
        detail.Bind(Run.TextProperty, new Binding("Text") { Mode = BindingMode.OneWay });
        text.Inlines.Add(detail);

        zeile.Children.Add(text);
        return zeile;
    }

    private Border BaueStatusPunkt(string hintergrund, string vordergrund, string zeichen, string sichtbarWenn)
    {
        // A corner radius of 9 on an 18 by 18 border makes the badge a full circle.
        var punkt = new Border
        {
            Width = 18,
            Height = 18,
            CornerRadius = new CornerRadius(9),
            Background = Ressource<IBrush>(hintergrund),
            Child = new TextBlock
            {
                FontFamily = Ressource<FontFamily>("PsFont"),
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Ressource<IBrush>(vordergrund),
                Text = zeichen,
            },
        };
        // Visibility follows the named boolean property of the row's data context.
        punkt.Bind(Visual.IsVisibleProperty, new Binding(sichtbarWenn));
        return punkt;
    }
}
