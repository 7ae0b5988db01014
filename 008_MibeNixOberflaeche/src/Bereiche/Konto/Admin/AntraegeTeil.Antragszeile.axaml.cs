/*
 * Builds the display row for a single request in code rather than in markup. BaueAntragZeile
 * assembles a three-column grid whose parts bind by property name to the row's data context, so
 * one control tree serves any item and changes what it shows purely through visibility bindings.
 * BaueMarke and BaueText produce the recurring badge and text pieces, and SetzeRessource ties
 * their colours and fonts to resource keys instead of fixed values.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AntraegeTeil : UserControl
{
    /// <summary>
    /// Every Binding here carries only a path, so all values come from whatever DataContext the
    /// returned row is given.
    /// </summary>
    private static Control BaueAntragZeile()
    {
        // The Auto columns size to the logo or badges and to the right-hand note, while the star
        // column takes the remaining width, which is why the middle texts are the ones trimmed
        // with an ellipsis.
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };

        // Linke Spalte: Logo oder Statusmarken
        var links = new Grid { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(links, 0);
        zeile.Children.Add(links);

        // The logo frame and the badge grid occupy the same cell of links, and HatBild and
        // IstNamensantrag decide which one shows; if both were true they would be drawn on top of
        // each other.
        var logoRahmen = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            ClipToBounds = true
        };
        SetzeRessource(logoRahmen, Border.BorderBrushProperty, "PsBrushBorder");
        SetzeRessource(logoRahmen, Border.BackgroundProperty, "PsBrushInputBg");
        logoRahmen.Bind(Visual.IsVisibleProperty, new Binding("HatBild"));

        var logo = new Image
        {
            Stretch = Stretch.Uniform,
            Margin = new Thickness(2)
        };
        Bildquelle.SetBreite(logo, 88);
        logo.Bind(Bildquelle.AdresseProperty, new Binding("LogoUrl") { Converter = Logoadresse.Wert });
        logoRahmen.Child = logo;
        links.Children.Add(logoRahmen);

        // The three traffic-light badges are stacked in one grid and all read the same Ampeltext,
        // each appearing only when its own flag is true. The shared minimum width of 58 keeps them
        // equally wide whichever one is shown.
        var marken = new Grid();
        marken.Bind(Visual.IsVisibleProperty, new Binding("IstNamensantrag"));
        marken.Children.Add(BaueMarke("PsBrushFahrtRand", "PsBrushFahrt", "IstPasst", "Ampeltext", HorizontalAlignment.Left, 58, HorizontalAlignment.Center));
        marken.Children.Add(BaueMarke("PsBrushPauseRand", "PsBrushPause", "IstPruefen", "Ampeltext", HorizontalAlignment.Left, 58, HorizontalAlignment.Center));
        marken.Children.Add(BaueMarke("PsBrushDangerRand", "PsBrushDanger", "IstProblem", "Ampeltext", HorizontalAlignment.Left, 58, HorizontalAlignment.Center));
        links.Children.Add(marken);

        // Mittlere Spalte: Strecke, Titel, Untertitel
        var mitte = new StackPanel
        {
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(mitte, 1);
        zeile.Children.Add(mitte);

        // For a name request this line reads old name, arrow, new name, with the new name set
        // semibold so it stands out.
        var strecke = BaueText(13, "PsBrushTextPrimary");
        strecke.TextTrimming = TextTrimming.CharacterEllipsis;
        strecke.Bind(Visual.IsVisibleProperty, new Binding("IstNamensantrag"));
        var von = new Run();
        von.Bind(Run.TextProperty, new Binding("AlterName") { Mode = BindingMode.OneWay });
        strecke.Inlines!.Add(von);
        strecke.Inlines.Add(new Run { Text = " → " });
        var nach = new Run { FontWeight = FontWeight.SemiBold };
        nach.Bind(Run.TextProperty, new Binding("NeuerName") { Mode = BindingMode.OneWay });
        strecke.Inlines.Add(nach);
        mitte.Children.Add(strecke);

        var titel = BaueText(13, "PsBrushTextPrimary");
        titel.TextTrimming = TextTrimming.CharacterEllipsis;
        titel.Bind(TextBlock.TextProperty, new Binding("Bildtitel"));
        titel.Bind(Visual.IsVisibleProperty, new Binding("HatBild"));
        mitte.Children.Add(titel);

        var untertitel = BaueText(12.5, "PsBrushTextQuiet");
        untertitel.TextTrimming = TextTrimming.CharacterEllipsis;
        untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
        mitte.Children.Add(untertitel);

        // Rechte Spalte: Hinweis oder Entscheidung
        var rechts = new Grid { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(rechts, 2);
        zeile.Children.Add(rechts);

        // The timestamp shows while IstOffen is true, and the accepted or rejected badge uses the
        // same cell once one of those flags is set.
        var hinweis = BaueText(12.5, "PsBrushTextQuiet");
        hinweis.Bind(TextBlock.TextProperty, new Binding("Zeitpunkt"));
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("IstOffen"));
        rechts.Children.Add(hinweis);

        // Passing NaN as the minimum width leaves MinWidth untouched, so decision badges size to
        // their Zustandsname text instead of a fixed width.
        rechts.Children.Add(BaueMarke("PsBrushFahrtRand", "PsBrushFahrt", "IstAngenommen", "Zustandsname", HorizontalAlignment.Right, double.NaN, HorizontalAlignment.Stretch));
        rechts.Children.Add(BaueMarke("PsBrushDangerRand", "PsBrushDanger", "IstAbgelehnt", "Zustandsname", HorizontalAlignment.Right, double.NaN, HorizontalAlignment.Stretch));

        return zeile;
    }

    /// <summary>
    /// Only the border brush and the text colour come from resources; no background is set, so a
    /// badge is an outlined label tinted by its two keys.
    /// </summary>
    private static Border BaueMarke(string randSchluessel, string schriftSchluessel, string sichtbarPfad, string textPfad,
        HorizontalAlignment ausrichtung, double minBreite, HorizontalAlignment textAusrichtung)
    {
        var marke = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = ausrichtung,
            VerticalAlignment = VerticalAlignment.Center
        };
        // NaN acts as the "no minimum" marker here, because the left-column badges pass 58 while
        // the right-column ones pass NaN.
        if (!double.IsNaN(minBreite))
            marke.MinWidth = minBreite;
        SetzeRessource(marke, Border.BorderBrushProperty, randSchluessel);
        marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var text = BaueText(11, schriftSchluessel);
        text.HorizontalAlignment = textAusrichtung;
        text.Bind(TextBlock.TextProperty, new Binding(textPfad));
        marke.Child = text;

        return marke;
    }

    /// <summary>
    /// Font family and colour are both resource-bound, so every text built here follows the PsFont
    /// key and the given colour key.
    /// </summary>
    private static TextBlock BaueText(double groesse, string farbSchluessel)
    {
        var text = new TextBlock { FontSize = groesse };
        SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(text, TextBlock.ForegroundProperty, farbSchluessel);
        return text;
    }

    private static void SetzeRessource(StyledElement ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        // Binding to GetResourceObservable resolves the key from the element's place in the tree
        // and pushes a new value when that resource changes, rather than copying it once.
        ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
    }
}
