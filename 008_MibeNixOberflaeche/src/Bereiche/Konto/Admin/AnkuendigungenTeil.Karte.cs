/*
 * Builds one announcement card in code, along with helpers for badges, text lines, captions and
 * buttons. Text, colours and the switch buttons' visibility bind by path to the card's inherited
 * DataContext. Button commands and the button row's visibility bind to the DataContext of the
 * nearest enclosing UserControl. Style classes such as "wichtig" or "laeuft" are switched on by
 * comparing a bound value with each class name. Theme brushes, fonts and control themes are looked
 * up once from this control as each element is built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.ViewModels;
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;
public partial class AnkuendigungenTeil : UserControl
{
    /// <summary>
    /// The returned tree has no DataContext of its own, so every relative path resolves against
    /// whatever DataContext it inherits where it is placed.
    /// </summary>
    private Control BaueAnkuendigungsKarte()
    {
        var karte = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1)
        };
        // The brushes are copied as values at this moment, so a later change to these resources
        // does not reach the card.
        SetzeRessource(karte, Border.BackgroundProperty, "PsBrushSurface");
        SetzeRessource(karte, Border.BorderBrushProperty, "PsBrushBorder");

        // The narrow 4-pixel first column holds the coloured stripe, and the star column takes the
        // rest of the width.
        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("4,*") };
        karte.Child = raster;

        // Only the left corners are rounded, so the stripe follows the card's 12-pixel left edge.
        var streifen = new Border { CornerRadius = new CornerRadius(12, 0, 0, 12) };
        Grid.SetColumn(streifen, 0);
        streifen.Classes.Add("streifen");
        // Of these four, only the class whose name equals Farbart is set: Farbart "fix" adds "fix"
        // and leaves the others off, and a value matching none leaves only "streifen".
        BindeKlassen(streifen, "Farbart", "wichtig", "wartung", "fix", "changelog");
        raster.Children.Add(streifen);

        var inhalt = new StackPanel { Margin = new Thickness(14, 12, 16, 14) };
        Grid.SetColumn(inhalt, 1);
        raster.Children.Add(inhalt);

        var kopf = new DockPanel();
        inhalt.Children.Add(kopf);

        // The time is docked right and added before the badges because DockPanel lets its last
        // child fill the remaining space; swapping the order would dock the badges and stretch the
        // time.
        var zeit = new TextBlock { FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center };
        DockPanel.SetDock(zeit, Dock.Right);
        SetzeRessource(zeit, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(zeit, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        zeit.Bind(TextBlock.TextProperty, new Binding("Startzeile"));
        kopf.Children.Add(zeit);

        var marken = new StackPanel { Orientation = Orientation.Horizontal };
        kopf.Children.Add(marken);
        // The level badge and the state badge use separate class sets, so a state value like "aus"
        // never colours the level badge.
        marken.Children.Add(BaueMarke("stufe", "Farbart", "Stufentext", new Thickness(0), "wichtig", "wartung", "fix", "changelog"));
        marken.Children.Add(BaueMarke("zustand", "Zustandsart", "Zustandschip", new Thickness(6, 0, 0, 0), "laeuft", "geplant", "aus"));

        var titel = BaueFliesstext(13.5, "PsBrushTextPrimary", new Thickness(0, 6, 0, 0), "Titel");
        titel.FontWeight = FontWeight.SemiBold;
        inhalt.Children.Add(titel);
        inhalt.Children.Add(BaueFliesstext(12.5, "PsBrushTextQuiet", new Thickness(0, 2, 0, 0), "Text"));

        // Two equal star columns with a fixed 12-pixel gap column between them; the content goes
        // into columns 0 and 2.
        var angaben = new Grid
        {
            Margin = new Thickness(0, 10, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("*,12,*")
        };
        inhalt.Children.Add(angaben);

        var reichweiteSpalte = new StackPanel();
        Grid.SetColumn(reichweiteSpalte, 0);
        angaben.Children.Add(reichweiteSpalte);
        reichweiteSpalte.Children.Add(BaueBeschriftung("REICHWEITE"));
        // With a range of 0 to 100, Anteil is shown as a percentage: a value of 40 fills 40
        // percent of the bar.
        var reichweite = new ProgressBar
        {
            Margin = new Thickness(0, 6, 0, 0),
            Height = 10,
            CornerRadius = new CornerRadius(2),
            Minimum = 0,
            Maximum = 100
        };
        reichweite.Bind(ProgressBar.ValueProperty, new Binding("Anteil") { Mode = BindingMode.OneWay });
        reichweiteSpalte.Children.Add(reichweite);
        reichweiteSpalte.Children.Add(BaueFliesstext(12.5, "PsBrushTextQuiet", new Thickness(0, 4, 0, 0), "Reichweitezeile"));

        var herkunftSpalte = new StackPanel();
        Grid.SetColumn(herkunftSpalte, 2);
        angaben.Children.Add(herkunftSpalte);
        herkunftSpalte.Children.Add(BaueBeschriftung("WER UND WANN"));
        herkunftSpalte.Children.Add(BaueFliesstext(12.5, "PsBrushTextQuiet", new Thickness(0, 6, 0, 0), "Verfasserzeile"));
        herkunftSpalte.Children.Add(BaueFliesstext(12.5, "PsBrushTextQuiet", new Thickness(0), "Laufzeitzeile"));

        var knoepfe = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
        // The whole button row is hidden unless the enclosing panel's model allows it, whatever
        // the single card's data says.
        knoepfe.Bind(Visual.IsVisibleProperty, BindeAnPanel("DarfAnkuendigen"));
        inhalt.Children.Add(knoepfe);

        knoepfe.Children.Add(BaueKnopf("Bearbeiten", "BearbeiteAnkuendigungCommand", new Thickness(0, 0, 6, 0)));

        var abschalten = BaueKnopf("Abschalten", "AnkuendigungAbschaltenCommand", new Thickness(0, 0, 6, 0));
        SetzeRessource(abschalten, Button.ForegroundProperty, "PsBrushDanger");
        // Together with the negated "!IstAktiv" binding below, exactly one of the two switch
        // buttons is visible for any IstAktiv value.
        abschalten.Bind(Visual.IsVisibleProperty, new Binding("IstAktiv"));
        knoepfe.Children.Add(abschalten);

        var anschalten = BaueKnopf("Wieder anschalten", "SchalteAnkuendigungWiederAnCommand", new Thickness(0, 0, 6, 0));
        SetzeRessource(anschalten, Button.ForegroundProperty, "PsBrushFahrt");
        anschalten.Bind(Visual.IsVisibleProperty, new Binding("!IstAktiv"));
        knoepfe.Children.Add(anschalten);

        knoepfe.Children.Add(BaueKnopf("Als neue kopieren", "KopiereAnkuendigungCommand", new Thickness(0)));

        return karte;
    }

    /// <summary>
    /// Both the border and its text get the fixed class and the same bound classes, so styles can
    /// target either part; ("zustand", Zustandsart "geplant") puts "zustand" and "geplant" on both.
    /// </summary>
    private Border BaueMarke(string klasse, string klassenPfad, string textPfad, Thickness abstand, params string[] klassen)
    {
        var marke = new Border
        {
            Margin = abstand,
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center
        };
        marke.Classes.Add(klasse);
        BindeKlassen(marke, klassenPfad, klassen);

        var text = new TextBlock { FontSize = 11 };
        text.Classes.Add(klasse);
        BindeKlassen(text, klassenPfad, klassen);
        SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
        text.Bind(TextBlock.TextProperty, new Binding(textPfad));
        marke.Child = text;
        return marke;
    }

    /// <summary>
    /// Its brush comes from the named resource and its text from the given path; it shares the font
    /// and wrapping of all body lines.
    /// </summary>
    private TextBlock BaueFliesstext(double schriftgroesse, string pinsel, Thickness abstand, string pfad)
    {
        var text = new TextBlock
        {
            FontSize = schriftgroesse,
            TextWrapping = TextWrapping.Wrap,
            Margin = abstand
        };
        SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(text, TextBlock.ForegroundProperty, pinsel);
        text.Bind(TextBlock.TextProperty, new Binding(pfad));
        return text;
    }

    /// <summary>
    /// Shows fixed text, and its look comes from the "PsLabel" control theme rather than from
    /// brushes set here.
    /// </summary>
    private TextBlock BaueBeschriftung(string inhalt)
    {
        var text = new TextBlock
        {
            FontSize = 11,
            Margin = new Thickness(0),
            Text = inhalt
        };
        SetzeRessource(text, StyledElement.ThemeProperty, "PsLabel");
        return text;
    }

    /// <summary>
    /// The command is found on the enclosing panel's model while the parameter is the card's own
    /// DataContext, so one command serves every card.
    /// </summary>
    private Button BaueKnopf(string inhalt, string befehl, Thickness abstand)
    {
        var knopf = new Button
        {
            Padding = new Thickness(9, 3, 9, 3),
            FontSize = 12,
            Margin = abstand,
            Content = inhalt
        };
        SetzeRessource(knopf, StyledElement.ThemeProperty, "Adminknopf");
        knopf.Bind(Button.CommandProperty, BindeAnPanel(befehl));
        // A binding without a path yields the DataContext itself, which tells the command which
        // item was clicked.
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    /// <summary>
    /// Walks up to the nearest UserControl ancestor and reads its DataContext; without such an
    /// ancestor, the binding has no source.
    /// </summary>
    private static Binding BindeAnPanel(string pfad)
    {
        return new Binding("DataContext." + pfad)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        };
    }

    /// <summary>
    /// Adds one class binding per name; ObjectConverters.Equal gives true only when the bound value
    /// equals that name, so among distinct names at most one is active.
    /// </summary>
    private static void BindeKlassen(StyledElement ziel, string pfad, params string[] klassen)
    {
        foreach (var klasse in klassen)
        {
            var bindung = new Binding(pfad)
            {
                Converter = ObjectConverters.Equal,
                ConverterParameter = klasse
            };
            ziel.BindClass(klasse, bindung, null);
        }
    }

    /// <summary>
    /// The lookup starts from this UserControl, not from ziel, and runs once, so the value is fixed
    /// at build time.
    /// </summary>
    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        ziel.SetValue(eigenschaft, this.FindResource(schluessel));
    }
}
