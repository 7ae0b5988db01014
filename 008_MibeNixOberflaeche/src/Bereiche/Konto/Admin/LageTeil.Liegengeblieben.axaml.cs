/*
 * Builds in code the row template for the admin list of drivers. Each row shows the name and
 * subtitle from the row item, three status badges and two icon buttons. BaueZeile assembles the
 * row, using BaueMarke for the badges and BaueKnopf for the buttons. Ressource binds colours,
 * fonts, theme and icon to resource keys instead of fixed values. AusPanel sends the buttons'
 * visibility and commands to the enclosing UserControl's DataContext, while the command parameter
 * stays the row item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Betriebslage für das Adminpanel: jeder Fahrer mit Status (kein Lebenszeichen, fährt gerade, pausiert).
/// «Fahrt abbrechen» benachrichtigt den Fahrer, «Fahrt löschen» bricht die Fahrt ab und legt sie in den Papierkorb.
/// </summary>
public partial class LageTeil : UserControl
{
    /// <summary>Zeile je Fahrer: Name mit Unterzeile, Statusmarke und die beiden Eingriffsknöpfe.</summary>
    internal static readonly IDataTemplate ZeilenVorlage = new FuncDataTemplate<object>((_, _) => BaueZeile());

    /// <summary>
    /// The template ignores its item and parameter arguments and calls this for each row. All data
    /// reaches the row through bindings on its DataContext.
    /// </summary>
    private static Control BaueZeile()
    {
        var zeile = new Border
        {
            Padding = new Thickness(4, 9, 4, 9),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        Ressource(zeile, Border.BorderBrushProperty, "PsBrushBorder");

        // The star column takes the width the Auto columns leave over, which is why the subtitle
        // trims with an ellipsis instead of pushing the badges and buttons out.
        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto") };
        zeile.Child = raster;

        var texte = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
        // No column is set here, so the text stack stays in column 0.
        raster.Children.Add(texte);

        var titel = new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold };
        Ressource(titel, TextBlock.FontFamilyProperty, "PsFont");
        Ressource(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        titel.Bind(TextBlock.TextProperty, new Binding("Name"));
        texte.Children.Add(titel);

        var unterzeile = new TextBlock { FontSize = 12.5, TextTrimming = TextTrimming.CharacterEllipsis };
        Ressource(unterzeile, TextBlock.FontFamilyProperty, "PsFont");
        Ressource(unterzeile, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        unterzeile.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
        texte.Children.Add(unterzeile);

        // All three badges go into one cell of this grid and overlap there. What the row shows
        // depends on which of the item's OhneLebenszeichen, Online and Pausiert bindings make a
        // badge visible.
        var marken = new Grid { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(marken, 1);
        raster.Children.Add(marken);
        marken.Children.Add(BaueMarke("PsBrushBorder", "PsBrushTextQuiet", "OhneLebenszeichen", "kein Lebenszeichen"));
        marken.Children.Add(BaueMarke("PsBrushFahrtRand", "PsBrushFahrt", "Online", "fährt gerade"));
        marken.Children.Add(BaueMarke("PsBrushPauseRand", "PsBrushPause", "Pausiert", "pausiert"));

        raster.Children.Add(BaueKnopf(2, new Thickness(10, 0, 0, 0), "PsIconKreuz",
            "Fahrt abbrechen, der Fahrer bekommt eine Nachricht", "LiegtAbbrechenCommand"));
        raster.Children.Add(BaueKnopf(3, new Thickness(2, 0, 0, 0), "PsIconMuell",
            "Fahrt abbrechen und in den Papierkorb legen", "LiegtLoeschenCommand"));

        return zeile;
    }

    private static Border BaueMarke(string rand, string vordergrund, string sichtbarkeit, string text)
    {
        var marke = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Ressource(marke, Border.BorderBrushProperty, rand);
        // The path is resolved against the row item, so the badge appears only while that property
        // is true.
        marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));

        var beschriftung = new TextBlock { FontSize = 11, Text = text };
        Ressource(beschriftung, TextBlock.FontFamilyProperty, "PsFont");
        Ressource(beschriftung, TextBlock.ForegroundProperty, vordergrund);
        marke.Child = beschriftung;

        return marke;
    }

    private static Button BaueKnopf(int spalte, Thickness abstand, string symbol, string hinweis, string befehl)
    {
        var knopf = new Button
        {
            Width = 26,
            Height = 26,
            Margin = abstand,
        };
        Grid.SetColumn(knopf, spalte);
        // The icon resource key goes into Tag instead of Content.
        Ressource(knopf, StyledElement.ThemeProperty, "PsVerweisknopf");
        Ressource(knopf, Button.ForegroundProperty, "PsBrushTextQuiet");
        Ressource(knopf, Control.TagProperty, symbol);
        ToolTip.SetTip(knopf, hinweis);
        // Both buttons read this flag from the panel, not from the row, so one panel setting hides
        // them in every row.
        knopf.Bind(Visual.IsVisibleProperty, AusPanel("DarfFahrtenAendern"));
        knopf.Bind(Button.CommandProperty, AusPanel(befehl));
        // An empty Binding passes the row's DataContext itself as the parameter. The shared panel
        // command can then tell which driver was clicked.
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    /// <summary>
    /// Resolves against the DataContext of the nearest enclosing UserControl, i.e. the panel's view
    /// model, not the row item, so commands and DarfFahrtenAendern come from the panel while the row
    /// stays the item.
    /// </summary>
    private static Binding AusPanel(string pfad) =>
        new Binding("DataContext." + pfad)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        };

    /// <summary>
    /// The resource is looked up from the control's place in the tree. The bound value follows that
    /// lookup, so it updates once the control is attached or the resource changes.
    /// </summary>
    private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel) =>
        ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
}
