/*
 * Builds, in code, the buttons for choosing a view: each entry becomes a padded button whose
 * command comes from the enclosing UserControl's DataContext and whose parameter is the entry
 * itself. The button shows two stacked bordered labels, and their visibility bindings on the entry
 * decide which one shows. Theme resources are looked up by key from this control and applied only
 * when found.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AuffaelligTeil : UserControl
{
    private static Panel ErstelleAnsichtsflaeche()
    {
        return new WrapPanel();
    }

    private static Panel ErstelleBotfilterflaeche()
    {
        return new WrapPanel();
    }

    private Control ErstelleEintragsKnopf()
    {
        var knopf = new Button
        {
            Padding = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(0, 0, 6, 6)
        };
        SetzeRessource(knopf, StyledElement.ThemeProperty, "PsHuelle");
        // The binding walks up to the nearest UserControl ancestor, so the command comes from the
        // view model rather than from the entry the button is bound to.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.WaehleAuffaelligansichtCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A path-less Binding passes the button's whole DataContext, the entry, as the command
        // parameter.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var raster = new Grid();
        knopf.Content = raster;
        // Both marks sit stacked in one grid cell; Ungewaehlt and Gewaehlt toggle which
        // one shows, giving muted versus highlighted.
        raster.Children.Add(ErstelleMarke("PsBrushBorder", null, "PsBrushTextQuiet", "Ungewaehlt"));
        raster.Children.Add(ErstelleMarke("PsBrushAccent", "PsBrushReiterAktiv", "PsBrushAccentBright", "Gewaehlt"));
        return knopf;
    }

    private Border ErstelleMarke(string rahmenSchluessel, string? hintergrundSchluessel, string textSchluessel, string sichtbarPfad)
    {
        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(12, 5, 12, 5),
            BorderThickness = new Thickness(1, 1, 1, 1)
        };
        SetzeRessource(rahmen, Border.BorderBrushProperty, rahmenSchluessel);
        // The unselected mark passes null here, so its background stays unset.
        if (hintergrundSchluessel != null)
        {
            SetzeRessource(rahmen, Border.BackgroundProperty, hintergrundSchluessel);
        }
        rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var text = new TextBlock { FontSize = 12 };
        rahmen.Child = text;
        SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(text, TextBlock.ForegroundProperty, textSchluessel);
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        return rahmen;
    }

    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        // The resource is resolved from this control, not from ziel, so it works before ziel is in
        // the tree. A missing key leaves the property at its default instead of setting null.
        var wert = this.FindResource(schluessel);
        if (wert != null)
        {
            ziel.SetValue(eigenschaft, wert);
        }
    }
}
