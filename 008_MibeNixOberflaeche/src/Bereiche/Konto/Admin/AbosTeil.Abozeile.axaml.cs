/*
 * Builds, in code, one clickable row for a subscription list: a full-width button whose content is
 * a bordered five-column grid holding a name, two templated chips, an expiry text and an extend
 * button. Each piece binds to the row's own data item for display. The two commands are fetched
 * from the DataContext of the nearest enclosing UserControl through PanelBindung. Themes, brushes,
 * fonts and templates come from resources through Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AbosTeil : UserControl
{
    /// <summary>
    /// The commands live on the panel's DataContext, not on the row item, so the binding climbs to
    /// the first UserControl ancestor and reads "DataContext." plus pfad there; for example, pfad
    /// "OeffneAboCommand" gives the path "DataContext.OeffneAboCommand".
    /// </summary>
    private static Binding PanelBindung(string pfad) =>
        new Binding("DataContext." + pfad)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        };

    /// <summary>
    /// Binds to an observable of the resource lookup instead of reading the value once, so the
    /// property follows later changes to the resource under schluessel.
    /// </summary>
    private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel) =>
        ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));

    private static Control BaueAboZeile()
    {
        var zeile = new Button
        {
            Padding = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        Ressource(zeile, StyledElement.ThemeProperty, "PsHuelle");
        ToolTip.SetTip(zeile, "Akte öffnen");
        zeile.Bind(Button.CommandProperty, PanelBindung("OeffneAboCommand"));
        // An empty Binding passes the row's whole DataContext item as the parameter, so the
        // command receives the subscription that was clicked.
        zeile.Bind(Button.CommandParameterProperty, new Binding());

        var rahmen = new Border
        {
            Padding = new Thickness(8),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        Ressource(rahmen, Border.BorderBrushProperty, "PsBrushBorder");
        zeile.Content = rahmen;

        // The last two columns are fixed at 110 and 100; the width left over splits 2:3:2, so 700
        // left over gives 200, 300 and 200.
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,3*,2*,110,100")
        };
        rahmen.Child = raster;

        var name = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(name, 0);
        Ressource(name, TextBlock.FontFamilyProperty, "PsFont");
        Ressource(name, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        raster.Children.Add(name);

        var chips = new StackPanel
        {
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(chips, 1);
        raster.Children.Add(chips);

        var overlay = new ContentControl();
        overlay.Bind(ContentControl.ContentProperty, new Binding());
        Ressource(overlay, ContentControl.ContentTemplateProperty, "Abooverlaychip");
        chips.Children.Add(overlay);

        var rest = new ContentControl
        {
            Margin = new Thickness(0, 2, 0, 0)
        };
        rest.Bind(ContentControl.ContentProperty, new Binding());
        Ressource(rest, ContentControl.ContentTemplateProperty, "Aboresttext");
        // The rest text sits below the overlay chip in the vertical stack and is shown only while
        // HatResttext is true.
        rest.Bind(Visual.IsVisibleProperty, new Binding("HatResttext"));
        chips.Children.Add(rest);

        var handy = new ContentControl
        {
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(handy, 2);
        handy.Bind(ContentControl.ContentProperty, new Binding());
        Ressource(handy, ContentControl.ContentTemplateProperty, "Abohandychip");
        raster.Children.Add(handy);

        var ablauf = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(ablauf, 3);
        Ressource(ablauf, TextBlock.FontFamilyProperty, "PsFont");
        Ressource(ablauf, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        ablauf.Bind(TextBlock.TextProperty, new Binding("Zuletzttext"));
        raster.Children.Add(ablauf);

        var verlaengern = new Button
        {
            Padding = new Thickness(9, 3, 9, 3),
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center,
            Content = "Verlängern"
        };
        Grid.SetColumn(verlaengern, 4);
        Ressource(verlaengern, StyledElement.ThemeProperty, "Adminknopf");
        // Like the row, this button takes its command from the panel and the row item as its
        // parameter; it is hidden unless KannVerlaengern is true.
        verlaengern.Bind(Button.CommandProperty, PanelBindung("FrageAboVerlaengernCommand"));
        verlaengern.Bind(Button.CommandParameterProperty, new Binding());
        verlaengern.Bind(Visual.IsVisibleProperty, new Binding("KannVerlaengern"));
        raster.Children.Add(verlaengern);

        return zeile;
    }
}
