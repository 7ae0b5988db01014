/*
 * Builds the card shown for each entry in the admin functions list: a full-width button whose
 * command is the enclosing UserControl's WaehleFunktionCommand, with the entry itself as the
 * parameter. The card shows Name, an optional Beschreibung, three status badges switched by
 * ChipRot, ChipGelb and ChipGruen, and an accent outline while Gewaehlt is true. SetzeRessource
 * looks up the colours, fonts and button theme once, when each card is built, and stores them as
 * fixed values, so they do not follow later resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class FunktionenTeil : UserControl
{
    /// <summary>
    /// Each read of this property creates a new template. The factory ignores its arguments and
    /// builds a fresh button for every item, and the bindings pick up the item from the
    /// DataContext.
    /// </summary>
    public IDataTemplate FunktionVorlage => new FuncDataTemplate<object>((_, _) => ErstelleFunktionsKnopf());

    private Control ErstelleFunktionsKnopf()
    {
        var knopf = new Button
        {
            Padding = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(0, 0, 0, 8),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        SetzeRessource(knopf, StyledElement.ThemeProperty, "PsHuelle");
        // The path starts at the nearest ancestor UserControl's DataContext, so the command comes
        // from the list's view model, not from the item.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.WaehleFunktionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // A path-less Binding passes the item itself as the command parameter.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        // Both children of this Grid sit in its single cell, so the selection outline is drawn
        // over the card.
        var raster = new Grid();
        knopf.Content = raster;

        var karte = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(11, 9, 11, 9),
            BorderThickness = new Thickness(1)
        };
        SetzeRessource(karte, Border.BackgroundProperty, "PsBrushSurfaceDicht");
        SetzeRessource(karte, Border.BorderBrushProperty, "PsBrushBorder");
        raster.Children.Add(karte);

        var stapel = new StackPanel();
        karte.Child = stapel;

        var kopf = new DockPanel();
        stapel.Children.Add(kopf);

        // The three badges share one cell, so later ones draw over earlier ones when more than one
        // is visible.
        var marken = new Grid
        {
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Top
        };
        // Docking the badges right before the title is added lets the title fill the remaining
        // width and wrap beside them.
        DockPanel.SetDock(marken, Dock.Right);
        kopf.Children.Add(marken);

        marken.Children.Add(ErstelleStatusMarke("PsBrushDangerRand", "PsBrushDanger", "ChipRot"));
        marken.Children.Add(ErstelleStatusMarke("PsBrushPauseRand", "PsBrushPause", "ChipGelb"));
        marken.Children.Add(ErstelleStatusMarke("PsBrushFahrtRand", "PsBrushFahrt", "ChipGruen"));

        var titel = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        SetzeRessource(titel, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        titel.Bind(TextBlock.TextProperty, new Binding("Name"));
        kopf.Children.Add(titel);

        var beschreibung = new TextBlock
        {
            FontSize = 12.5,
            TextWrapping = TextWrapping.Wrap
        };
        SetzeRessource(beschreibung, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(beschreibung, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));
        // When HatBeschreibung is false, the card shrinks to the header row.
        beschreibung.Bind(Visual.IsVisibleProperty, new Binding("HatBeschreibung"));
        stapel.Children.Add(beschreibung);

        var auswahlRahmen = new Border
        {
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            IsHitTestVisible = false
        };
        SetzeRessource(auswahlRahmen, Border.BorderBrushProperty, "PsBrushAccent");
        auswahlRahmen.Bind(Visual.IsVisibleProperty, new Binding("Gewaehlt"));
        raster.Children.Add(auswahlRahmen);

        return knopf;
    }

    /// <summary>
    /// Only the border brush and text colour vary per status; the badge text always comes from
    /// Stufenname.
    /// </summary>
    private Border ErstelleStatusMarke(string randSchluessel, string textSchluessel, string sichtbarPfad)
    {
        var marke = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1)
        };
        SetzeRessource(marke, Border.BorderBrushProperty, randSchluessel);
        // sichtbarPfad is a path on the item, such as "ChipRot".
        marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var text = new TextBlock
        {
            FontSize = 11
        };
        SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(text, TextBlock.ForegroundProperty, textSchluessel);
        text.Bind(TextBlock.TextProperty, new Binding("Stufenname"));
        marke.Child = text;

        return marke;
    }

    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        // The resource is searched from this control, not from the card, and its current value is
        // copied in.
        ziel.SetValue(eigenschaft, this.FindResource(schluessel));
    }
}
