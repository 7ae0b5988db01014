/*
 * Builds a clickable company card in code. Its texts and visibility come from bindings against the
 * card's inherited data item, and its brushes, fonts and themes come from resource keys passed to
 * SetzeRessource. BaueFirmenkarte assembles the card and calls BaueAbzeichen, BaueWert and
 * BaueBeschriftung for the repeated pieces. The layout is a two-row grid: a 54-high coloured band
 * on top, the content below, and a logo square laid over the edge between them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil : UserControl
{
    /// <summary>
    /// Each call returns a new card with no parent. The paths Name, Unterzeile, Mitglieder, Lkw,
    /// Kasse, KasseMinus, Balken, Kuerzel, Hinweis, HinweisRot and HinweisGelb resolve against
    /// whatever DataContext the card inherits, so the bound item must expose them.
    /// </summary>
    private Button BaueFirmenkarte()
    {
        // Zero padding and stretched content alignment let the rounded border fill the whole
        // button. The right and bottom margins of 12 keep neighbouring cards apart.
        var karte = new Button
        {
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 12, 12),
            Width = 262,
            VerticalContentAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        SetzeRessource(karte, StyledElement.ThemeProperty, "PsHuelle");
        ToolTip.SetTip(karte, "Firmenseite öffnen");
        // The card's own DataContext is the item, so the command is read from the DataContext of
        // the nearest ancestor UserControl instead.
        karte.Bind(Button.CommandProperty, new Binding("DataContext.OeffneSpeditionskarteCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A Binding without a path binds to the DataContext itself, so the command receives the
        // whole item as its parameter.
        karte.Bind(Button.CommandParameterProperty, new Binding());

        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(16),
            BorderThickness = new Thickness(1),
            ClipToBounds = true,
        };
        SetzeRessource(rahmen, Border.BorderBrushProperty, "PsBrushBorder");
        SetzeRessource(rahmen, Border.BackgroundProperty, "PsBrushSurface");
        karte.Content = rahmen;

        var raster = new Grid { RowDefinitions = new RowDefinitions("54,Auto") };
        rahmen.Child = raster;

        // The band's top corners use the same radius of 16 as the outer border, so the band
        // follows the card's rounded top.
        var band = new Border { CornerRadius = new CornerRadius(16, 16, 0, 0) };
        SetzeRessource(band, Border.BackgroundProperty, "Firmenband");
        raster.Children.Add(band);

        // The top margin of 34 clears the logo. The logo starts at 26 and is 56 high, so it ends
        // at 82, which is 28 below the 54-high band; 34 leaves 6 to spare. The left margin of 16
        // lines the text up with the logo.
        var inhalt = new StackPanel { Margin = new Thickness(16, 34, 16, 14) };
        Grid.SetRow(inhalt, 1);
        raster.Children.Add(inhalt);

        var kopfzeile = new DockPanel();
        inhalt.Children.Add(kopfzeile);

        var abzeichen = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0),
        };
        // The badges are docked right and added before the name. The name, as the last child,
        // fills the rest of the row and is trimmed with an ellipsis when it is long.
        DockPanel.SetDock(abzeichen, Dock.Right);
        // Both badges share one grid cell and show the same Hinweis; each is visible only
        // through its own flag. If both flags are true they overlap, and the pause badge, added
        // later, lies on top.
        abzeichen.Children.Add(BaueAbzeichen("PsBrushDangerRand", "PsBrushDanger", "HinweisRot"));
        abzeichen.Children.Add(BaueAbzeichen("PsBrushPauseRand", "PsBrushPause", "HinweisGelb"));
        kopfzeile.Children.Add(abzeichen);

        var name = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        SetzeRessource(name, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(name, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        kopfzeile.Children.Add(name);

        var untertitel = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            TextWrapping = TextWrapping.NoWrap,
        };
        SetzeRessource(untertitel, StyledElement.ThemeProperty, "Leise");
        untertitel.Bind(TextBlock.TextProperty, new Binding("Unterzeile"));
        inhalt.Children.Add(untertitel);

        // Three equal columns hold members, trucks and cash, in the order they are added.
        var kennzahlen = new UniformGrid
        {
            Columns = 3,
            Margin = new Thickness(0, 10, 0, 0),
        };
        inhalt.Children.Add(kennzahlen);

        var mitglieder = new StackPanel();
        mitglieder.Children.Add(BaueWert("PsBrushTextPrimary", "Mitglieder"));
        mitglieder.Children.Add(BaueBeschriftung("Mitglieder"));
        kennzahlen.Children.Add(mitglieder);

        var lkw = new StackPanel();
        lkw.Children.Add(BaueWert("PsBrushTextPrimary", "Lkw"));
        lkw.Children.Add(BaueBeschriftung("LKW"));
        kennzahlen.Children.Add(lkw);

        var kasse = new StackPanel();
        var kassePositiv = BaueWert("PsBrushTextPrimary", "Kasse");
        // Both cash values bind the same text and exactly one is visible, so the figure turns red
        // when KasseMinus is true without a converter. The "!" prefix negates the bool in the
        // binding.
        kassePositiv.Bind(Visual.IsVisibleProperty, new Binding("!KasseMinus"));
        kasse.Children.Add(kassePositiv);
        var kasseNegativ = BaueWert("PsBrushDanger", "Kasse");
        kasseNegativ.Bind(Visual.IsVisibleProperty, new Binding("KasseMinus"));
        kasse.Children.Add(kasseNegativ);
        kasse.Children.Add(BaueBeschriftung("Kasse"));
        kennzahlen.Children.Add(kasse);

        // Balken is shown through the Flottenbild template resource, so its look is defined by
        // that template and not here.
        var flotte = new ContentControl();
        flotte.Bind(ContentControl.ContentProperty, new Binding("Balken"));
        SetzeRessource(flotte, ContentControl.ContentTemplateProperty, "Flottenbild");
        inhalt.Children.Add(flotte);

        // The logo is added to the grid last, so it draws above the band and the content. The row
        // span of 2 with a top margin of 26 makes it straddle the band's lower edge.
        var logo = new Border
        {
            Width = 56,
            Height = 56,
            CornerRadius = new CornerRadius(14),
            Margin = new Thickness(16, 26, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            BorderThickness = new Thickness(3),
        };
        Grid.SetRowSpan(logo, 2);
        SetzeRessource(logo, Border.BorderBrushProperty, "PsBrushSurfaceDicht");
        SetzeRessource(logo, Border.BackgroundProperty, "Firmenband");
        raster.Children.Add(logo);

        var kuerzel = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        SetzeRessource(kuerzel, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(kuerzel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        kuerzel.Bind(TextBlock.TextProperty, new Binding("Kuerzel"));
        logo.Child = kuerzel;

        return karte;
    }

    /// <summary>
    /// Only visibility is bound to the given flag path. The badge text is always Hinweis, and the
    /// two keys choose the border colour and the text colour.
    /// </summary>
    private Border BaueAbzeichen(string randSchluessel, string farbSchluessel, string sichtbarPfad)
    {
        var abzeichen = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
        };
        SetzeRessource(abzeichen, Border.BorderBrushProperty, randSchluessel);
        abzeichen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var text = new TextBlock { FontSize = 11 };
        SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(text, TextBlock.ForegroundProperty, farbSchluessel);
        text.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
        abzeichen.Child = text;

        return abzeichen;
    }

    /// <summary>
    /// The colour key is passed in so that one helper can produce both the normal and the red cash
    /// figure.
    /// </summary>
    private TextBlock BaueWert(string farbSchluessel, string pfad)
    {
        var wert = new TextBlock
        {
            FontSize = 16,
            FontWeight = FontWeight.SemiBold,
        };
        SetzeRessource(wert, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(wert, TextBlock.ForegroundProperty, farbSchluessel);
        wert.Bind(TextBlock.TextProperty, new Binding(pfad));
        return wert;
    }

    /// <summary>
    /// The caption is fixed text. It shares the Leise theme with the subtitle.
    /// </summary>
    private TextBlock BaueBeschriftung(string text)
    {
        var beschriftung = new TextBlock
        {
            FontSize = 12,
            Text = text,
        };
        SetzeRessource(beschriftung, StyledElement.ThemeProperty, "Leise");
        return beschriftung;
    }
}
