/*
 * Builds the card for one partnership entirely in code, with no markup. Two binding sources are
 * used throughout: Vom reads from the card's own data context (the partnership), while VonAnsicht
 * reads from the data context of the enclosing PartnerschaftAnsicht (the page model). Buttons take
 * their commands from the page model and, where asked, pass the partnership as parameter, so one
 * set of page commands serves every card. Setze, Thema and Uebersetzt let a resource or
 * translation be applied the same way whether it arrives as a plain value or as a binding.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Die Partnerschafts-Seite: eine Karte je Partnerschaft mit beiden Siegeln und Namen, dem Schalter, ob die eigenen
/// Fahrer gezeigt werden, dem Vorschlag eines Partneranteils samt Antwort der Gegenseite und dem Beenden von Anteil
/// oder Partnerschaft.
/// </summary>
public partial class PartnerschaftAnsicht : UserControl
{
    /// <summary>Baut die Karte einer Partnerschaft; ihr Datenkontext ist die Partnerschaft.</summary>
    private Control Partnerschaftskarte()
    {
        // Vertical stack in fixed order: header grid with both sides, map-mark row, hint text,
        // partner share block, then the block for ending the partnership.
        var karte = new StackPanel();

        // The two sides share the leftover width equally, and the middle column takes only the
        // width its icon and date need.
        var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*") };
        karte.Children.Add(kopf);

        // Eigene Seite
        var eigeneSeite = new Border { Padding = new Thickness(12, 14), CornerRadius = new CornerRadius(14) };
        Grid.SetColumn(eigeneSeite, 0);
        Setze(eigeneSeite, Border.BackgroundProperty, Ressource("PsBrushInputBg"));
        kopf.Children.Add(eigeneSeite);

        var eigeneSpalte = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        eigeneSeite.Child = eigeneSpalte;

        // The seal grid stacks logo and abbreviation in the same cell, so whichever is visible
        // fills the seal.
        var eigenesSiegel = Thema(new Border(), "Siegelgross");
        eigeneSpalte.Children.Add(eigenesSiegel);
        var eigenesSiegelFeld = new Grid();
        eigenesSiegel.Child = eigenesSiegelFeld;

        var eigenesLogo = Thema(new Image { Margin = new Thickness(7) }, "Logobild");
        Bildquelle.SetBreite(eigenesLogo, 120);
        var eigenesLogoAdresse = VonAnsicht("EigenesLogo");
        eigenesLogoAdresse.Converter = Partnerschaftswandler.Logoadresse;
        eigenesLogo.Bind(Bildquelle.AdresseProperty, eigenesLogoAdresse);
        eigenesSiegelFeld.Children.Add(eigenesLogo);

        var eigenesKuerzel = Thema(new TextBlock { FontSize = 15 }, "Siegeltext");
        eigenesKuerzel.Bind(TextBlock.TextProperty, VonAnsicht("EigenerTag"));
        // The abbreviation appears only when the page model's own logo address is null or empty,
        // so it stands in for a missing logo.
        var ohneEigenesLogo = VonAnsicht("EigenesLogo");
        ohneEigenesLogo.Converter = StringConverters.IsNullOrEmpty;
        eigenesKuerzel.Bind(Visual.IsVisibleProperty, ohneEigenesLogo);
        eigenesSiegelFeld.Children.Add(eigenesKuerzel);

        var eigenerName = Thema(new TextBlock
        {
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 13
        }, "Briefname");
        eigenerName.Bind(TextBlock.TextProperty, VonAnsicht("Spedition"));
        eigeneSpalte.Children.Add(eigenerName);

        var schalterZeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 8, 0, 0)
        };
        eigeneSpalte.Children.Add(schalterZeile);

        var schalterText = Thema(new TextBlock
        {
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        }, "PsMessname");
        Setze(schalterText, TextBlock.TextProperty, Uebersetzt("zeigt Fahrer"));
        schalterZeile.Children.Add(schalterText);

        var fahrerSchalter = Thema(new CheckBox(), "Kippschalter");
        // The tooltip shows the same partnership text as the hint line further down the card.
        fahrerSchalter.Bind(ToolTip.TipProperty, Vom("Kartentext"));
        // OneWay, so the box shows the model value but never writes it; a click only runs the
        // toggle command, and the tick follows once KarteEigeneFrei changes on the partnership.
        fahrerSchalter.Bind(CheckBox.IsCheckedProperty, new Binding("KarteEigeneFrei") { Mode = BindingMode.OneWay });
        // Enabled state and command come from the page model, while the checked state comes from
        // the partnership, so one page-level permission governs every card's switch.
        fahrerSchalter.Bind(Avalonia.Input.InputElement.IsEnabledProperty, VonAnsicht("DarfVerwalten"));
        fahrerSchalter.Bind(Button.CommandProperty, VonAnsicht("SchalteKarteCommand"));
        // A binding with no path resolves to the data context itself, so the toggle command
        // receives this card's partnership as its parameter.
        fahrerSchalter.Bind(Button.CommandParameterProperty, new Binding());
        schalterZeile.Children.Add(fahrerSchalter);

        // Mitte
        var mitte = new StackPanel
        {
            Margin = new Thickness(14, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(mitte, 1);
        kopf.Children.Add(mitte);

        var zeichen = new Path
        {
            Width = 30,
            Height = 30,
            HorizontalAlignment = HorizontalAlignment.Center,
            Stretch = Stretch.Uniform,
            StrokeThickness = 1.6,
            StrokeLineCap = PenLineCap.Round
        };
        Setze(zeichen, Shape.StrokeProperty, Ressource("PsBrushAccentBright"));
        Setze(zeichen, Path.DataProperty, Ressource("PsIconPartnerschaft"));
        mitte.Children.Add(zeichen);

        var beginn = Thema(new TextBlock
        {
            Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 11
        }, "PsMessname");
        var beginnText = Vom("Seit");
        // The cast requires the translation of this pattern to be a plain string, and the pattern
        // must keep the {0:dd.MM.yyyy} placeholder so the start date is formatted as
        // day.month.year.
        beginnText.StringFormat = (string)Uebersetzt("seit {0:dd.MM.yyyy}")!;
        beginn.Bind(TextBlock.TextProperty, beginnText);
        mitte.Children.Add(beginn);

        // Partnerseite
        var partnerSeite = new Border { Padding = new Thickness(12, 14), CornerRadius = new CornerRadius(14) };
        Grid.SetColumn(partnerSeite, 2);
        Setze(partnerSeite, Border.BackgroundProperty, Ressource("PsBrushInputBg"));
        kopf.Children.Add(partnerSeite);

        var partnerSpalte = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        partnerSeite.Child = partnerSpalte;

        var partnerSiegel = Thema(new Border(), "Siegelgross");
        partnerSpalte.Children.Add(partnerSiegel);
        var partnerSiegelFeld = new Grid();
        partnerSiegel.Child = partnerSiegelFeld;

        var partnerLogo = Thema(new Image { Margin = new Thickness(7) }, "Logobild");
        Bildquelle.SetBreite(partnerLogo, 120);
        // Unlike the own side, the partner's logo address comes from the partnership itself rather
        // than from the page model.
        var partnerLogoAdresse = Vom("LogoUrl");
        partnerLogoAdresse.Converter = Partnerschaftswandler.Logoadresse;
        partnerLogo.Bind(Bildquelle.AdresseProperty, partnerLogoAdresse);
        // Logo and abbreviation use opposite tests on the same LogoUrl, so exactly one of them is
        // visible: an empty or null URL shows the tag, any other value shows the image.
        var mitPartnerLogo = Vom("LogoUrl");
        mitPartnerLogo.Converter = StringConverters.IsNotNullOrEmpty;
        partnerLogo.Bind(Visual.IsVisibleProperty, mitPartnerLogo);
        partnerSiegelFeld.Children.Add(partnerLogo);

        var partnerKuerzel = Thema(new TextBlock { FontSize = 15 }, "Siegeltext");
        partnerKuerzel.Bind(TextBlock.TextProperty, Vom("Tag"));
        var ohnePartnerLogo = Vom("LogoUrl");
        ohnePartnerLogo.Converter = StringConverters.IsNullOrEmpty;
        partnerKuerzel.Bind(Visual.IsVisibleProperty, ohnePartnerLogo);
        partnerSiegelFeld.Children.Add(partnerKuerzel);

        var partnerName = Thema(new TextBlock
        {
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 13
        }, "Briefname");
        partnerName.Bind(TextBlock.TextProperty, Vom("Name"));
        partnerSpalte.Children.Add(partnerName);

        var partnerZeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 10, 0, 0)
        };
        partnerSpalte.Children.Add(partnerZeile);

        var partnerPunkt = Thema(new Ellipse
        {
            Width = 8,
            Height = 8,
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        }, "Partnerpunkt");
        // The "frei" class is on while KartePartnerFrei is true, so the theme can recolour the dot
        // without a second element.
        partnerPunkt.BindClass("frei", Vom("KartePartnerFrei"), null!);
        partnerZeile.Children.Add(partnerPunkt);

        var partnerZeigt = Thema(new TextBlock { VerticalAlignment = VerticalAlignment.Center }, "PsMessname");
        Setze(partnerZeigt, TextBlock.TextProperty, Uebersetzt("zeigt Fahrer"));
        partnerZeigt.Bind(Visual.IsVisibleProperty, Vom("KartePartnerFrei"));
        partnerZeile.Children.Add(partnerZeigt);

        var partnerZeigtNicht = Thema(new TextBlock { VerticalAlignment = VerticalAlignment.Center }, "PsMessname");
        Setze(partnerZeigtNicht, TextBlock.TextProperty, Uebersetzt("zeigt keine Fahrer"));
        // The leading "!" negates the bound value, so this text and the one above are mutually
        // exclusive and one of them always shows.
        partnerZeigtNicht.Bind(Visual.IsVisibleProperty, Vom("!KartePartnerFrei"));
        partnerZeile.Children.Add(partnerZeigtNicht);

        // Kartenmarke und Mitglieder
        var markenZeile = new Grid { Margin = new Thickness(0, 14, 0, 0) };
        karte.Children.Add(markenZeile);

        // Each of the three classes follows its own flag independently, so more than one can be
        // set at once and the theme decides how the combination looks.
        var marke = Thema(new Border(), "Kartenmarke");
        marke.BindClass("eigene", Vom("KarteEigeneFrei"), null!);
        marke.BindClass("partner", Vom("KartePartnerFrei"), null!);
        marke.BindClass("beide", Vom("KarteBeideFrei"), null!);
        markenZeile.Children.Add(marke);

        // The text inside the mark carries the same three classes so its styling can change in
        // step with the border.
        var markenText = Thema(new TextBlock(), "Kartenmarkentext");
        markenText.BindClass("eigene", Vom("KarteEigeneFrei"), null!);
        markenText.BindClass("partner", Vom("KartePartnerFrei"), null!);
        markenText.BindClass("beide", Vom("KarteBeideFrei"), null!);
        marke.Child = markenText;

        var mitglieder = Thema(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        }, "PsMessname");
        var mitgliederText = Vom("Mitglieder");
        // The translated pattern is applied to the member count, e.g. a Mitglieder value of 4 with
        // the untranslated pattern gives "4 Mitglieder".
        mitgliederText.StringFormat = (string)Uebersetzt("{0} Mitglieder")!;
        mitglieder.Bind(TextBlock.TextProperty, mitgliederText);
        markenZeile.Children.Add(mitglieder);

        var hinweis = Thema(new TextBlock
        {
            Margin = new Thickness(0, 10, 0, 0),
            TextWrapping = TextWrapping.Wrap
        }, "PsMessname");
        hinweis.Bind(TextBlock.TextProperty, Vom("Kartentext"));
        karte.Children.Add(hinweis);

        // Partneranteil
        var anteil = new Border
        {
            Margin = new Thickness(0, 14, 0, 0),
            Padding = new Thickness(14, 12),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1)
        };
        Setze(anteil, Border.BorderBrushProperty, Ressource("PsBrushBorder"));
        // The whole partner share block is governed by the page-wide DarfVerwalten flag, the same
        // one that enables the driver switch.
        anteil.Bind(Visual.IsVisibleProperty, VonAnsicht("DarfVerwalten"));
        karte.Children.Add(anteil);

        var anteilSpalte = new StackPanel();
        anteil.Child = anteilSpalte;

        var anteilTitel = Thema(new TextBlock(), "PsLabel");
        Setze(anteilTitel, TextBlock.TextProperty, Uebersetzt("Partneranteil"));
        anteilSpalte.Children.Add(anteilTitel);

        var anteilText = Thema(new TextBlock
        {
            FontSize = 13,
            Margin = new Thickness(0, 6, 0, 0),
            TextWrapping = TextWrapping.Wrap
        }, "PsBody");
        anteilText.Bind(TextBlock.TextProperty, Vom("Anteiltext"));
        anteilSpalte.Children.Add(anteilText);

        var vorschlagText = Thema(new TextBlock
        {
            FontSize = 13,
            Margin = new Thickness(0, 6, 0, 0),
            TextWrapping = TextWrapping.Wrap
        }, "PsBody");
        vorschlagText.Bind(TextBlock.TextProperty, Vom("Vorschlagtext"));
        // The proposal text only appears while the partnership reports an open proposal.
        vorschlagText.Bind(Visual.IsVisibleProperty, Vom("HatVorschlag"));
        anteilSpalte.Children.Add(vorschlagText);

        var vorschlagZeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 10, 0, 0)
        };
        // Which of the proposal row, answer row and withdraw button appear is decided per
        // partnership by its own flags, not by the page model.
        vorschlagZeile.Bind(Visual.IsVisibleProperty, Vom("KannVorschlagen"));
        anteilSpalte.Children.Add(vorschlagZeile);

        // MaxLength 3 allows at most three characters, enough for "100", and does not by itself
        // restrict input to digits.
        var anteilEingabe = Thema(new TextBox
        {
            Width = 64,
            Padding = new Thickness(10, 7),
            MaxLength = 3
        }, "PsTextBox");
        // The input writes two-way into AnteilVorschlagText on the page model, so every card's
        // field shares that single value; the propose command tells partnerships apart through its
        // parameter.
        var eingabeBindung = VonAnsicht("AnteilVorschlagText");
        eingabeBindung.Mode = BindingMode.TwoWay;
        anteilEingabe.Bind(TextBox.TextProperty, eingabeBindung);
        vorschlagZeile.Children.Add(anteilEingabe);

        var prozent = Thema(new TextBlock
        {
            Margin = new Thickness(6, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Text = "%"
        }, "PsMessname");
        vorschlagZeile.Children.Add(prozent);

        // Passing true makes the command receive this card's partnership, so the page model knows
        // which partnership the typed share is meant for.
        var vorschlagen = Knopf("PsPrimaryButton", "Vorschlagen", "SchlageAnteilVorCommand", true);
        vorschlagen.Margin = new Thickness(12, 0, 0, 0);
        vorschlagen.Padding = new Thickness(16, 7);
        vorschlagZeile.Children.Add(vorschlagen);

        var antwortZeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 10, 0, 0)
        };
        antwortZeile.Bind(Visual.IsVisibleProperty, Vom("KannAntworten"));
        anteilSpalte.Children.Add(antwortZeile);

        // Accept and reject both pass the partnership, so the page model's answer commands act on
        // the card they were clicked in.
        var annehmen = Knopf("PsPrimaryButton", "Annehmen", "NimmAnteilAnCommand", true);
        annehmen.Padding = new Thickness(16, 7);
        antwortZeile.Children.Add(annehmen);

        var ablehnen = Knopf("PsQuietButton", "Ablehnen", "LehneAnteilAbCommand", true);
        ablehnen.Margin = new Thickness(8, 0, 0, 0);
        antwortZeile.Children.Add(ablehnen);

        var zurueckziehen = Knopf("PsQuietButton", "Zurückziehen", "ZieheAnteilZurueckCommand", true);
        zurueckziehen.Margin = new Thickness(0, 10, 0, 0);
        zurueckziehen.HorizontalAlignment = HorizontalAlignment.Left;
        zurueckziehen.Bind(Visual.IsVisibleProperty, Vom("KannVorschlagZurueckziehen"));
        anteilSpalte.Children.Add(zurueckziehen);

        var anteilEnde = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
        // The end-share controls exist only while the partnership actually has a share.
        anteilEnde.Bind(Visual.IsVisibleProperty, Vom("HatAnteil"));
        anteilSpalte.Children.Add(anteilEnde);

        // Asking is a page-level step without parameter; it only switches the page model into its
        // confirmation state.
        var anteilBeendenFragen = Knopf("PsQuietButton", "Anteil beenden", "FrageAnteilendeCommand", false);
        anteilBeendenFragen.HorizontalAlignment = HorizontalAlignment.Left;
        anteilBeendenFragen.Bind(Visual.IsVisibleProperty, VonAnsicht("ZeigeAnteilBeendenknopf"));
        anteilEnde.Children.Add(anteilBeendenFragen);

        var anteilFrage = new Border { Padding = new Thickness(14, 12), CornerRadius = new CornerRadius(12) };
        Setze(anteilFrage, Border.BackgroundProperty, Ressource("PsBrushDangerZart"));
        // FragtAnteilende is a page-wide flag, so while it is set the confirmation box appears on
        // every card that has a share and is shown to a manager.
        anteilFrage.Bind(Visual.IsVisibleProperty, VonAnsicht("FragtAnteilende"));
        anteilEnde.Children.Add(anteilFrage);

        var anteilFrageSpalte = new StackPanel();
        anteilFrage.Child = anteilFrageSpalte;

        var anteilFrageText = Thema(new TextBlock { TextWrapping = TextWrapping.Wrap }, "PsMessname");
        Setze(anteilFrageText, TextBlock.ForegroundProperty, Ressource("PsBrushTextPrimary"));
        Setze(anteilFrageText, TextBlock.TextProperty, Uebersetzt("Anteil wirklich beenden? Das gilt sofort für beide Seiten."));
        anteilFrageSpalte.Children.Add(anteilFrageText);

        var anteilFrageKnoepfe = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 10, 0, 0)
        };
        anteilFrageSpalte.Children.Add(anteilFrageKnoepfe);

        // Cancelling also carries no parameter and only clears the page model's confirmation
        // state.
        anteilFrageKnoepfe.Children.Add(Knopf("PsQuietButton", "Abbrechen", "LassAnteilendeCommand", false));

        // Only the final confirm button passes the partnership, so the share is ended for the card
        // whose confirm was clicked.
        var anteilBeenden = Knopf("PsGefahrButton", "Beenden", "BeendeAnteilCommand", true);
        anteilBeenden.Margin = new Thickness(8, 0, 0, 0);
        anteilBeenden.Padding = new Thickness(18, 7);
        anteilFrageKnoepfe.Children.Add(anteilBeenden);

        var anteilMeldung = Thema(new TextBlock
        {
            Margin = new Thickness(0, 10, 0, 0),
            TextWrapping = TextWrapping.Wrap
        }, "PsMessname");
        // The share rule text comes from the page model and is shown under the share block on
        // every card.
        anteilMeldung.Bind(TextBlock.TextProperty, VonAnsicht("Anteilregeltext"));
        anteilSpalte.Children.Add(anteilMeldung);

        // Partnerschaft beenden
        var partnerschaftEnde = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
        // Ending the partnership is gated by DarfBeenden on the page model, a flag separate from
        // DarfVerwalten.
        partnerschaftEnde.Bind(Visual.IsVisibleProperty, VonAnsicht("DarfBeenden"));
        karte.Children.Add(partnerschaftEnde);

        var beendenFragen = Knopf("PsQuietButton", "Partnerschaft beenden", "FrageBeendenCommand", false);
        beendenFragen.HorizontalAlignment = HorizontalAlignment.Left;
        beendenFragen.Bind(Visual.IsVisibleProperty, VonAnsicht("ZeigeBeendenknopf"));
        partnerschaftEnde.Children.Add(beendenFragen);

        var beendenFrage = new Border { Padding = new Thickness(14, 12), CornerRadius = new CornerRadius(12) };
        Setze(beendenFrage, Border.BackgroundProperty, Ressource("PsBrushDangerZart"));
        // Like the share confirmation, FragtBeenden is page-wide and applies to every visible card
        // at once.
        beendenFrage.Bind(Visual.IsVisibleProperty, VonAnsicht("FragtBeenden"));
        partnerschaftEnde.Children.Add(beendenFrage);

        var beendenFrageSpalte = new StackPanel();
        beendenFrage.Child = beendenFrageSpalte;

        var beendenFrageText = Thema(new TextBlock { TextWrapping = TextWrapping.Wrap }, "PsMessname");
        Setze(beendenFrageText, TextBlock.ForegroundProperty, Ressource("PsBrushTextPrimary"));
        // The question is built from three runs, translated lead-in, partnership name and
        // translated tail, with literal spaces between them, so the name can sit in the middle of
        // a translated sentence.
        var vorName = new Run();
        Setze(vorName, Run.TextProperty, Uebersetzt("Partnerschaft mit"));
        beendenFrageText.Inlines!.Add(vorName);
        beendenFrageText.Inlines.Add(" ");
        var nameImSatz = new Run();
        // The name is bound one-way, so the run only displays it.
        nameImSatz.Bind(Run.TextProperty, new Binding("Name") { Mode = BindingMode.OneWay });
        beendenFrageText.Inlines.Add(nameImSatz);
        beendenFrageText.Inlines.Add(" ");
        var nachName = new Run();
        Setze(nachName, Run.TextProperty, Uebersetzt("wirklich beenden? Ihr seht euch dann nicht mehr auf der Karte."));
        beendenFrageText.Inlines.Add(nachName);
        beendenFrageSpalte.Children.Add(beendenFrageText);

        var beendenFrageKnoepfe = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 10, 0, 0)
        };
        beendenFrageSpalte.Children.Add(beendenFrageKnoepfe);

        beendenFrageKnoepfe.Children.Add(Knopf("PsQuietButton", "Abbrechen", "LassBeendenCommand", false));

        // Only the confirm button hands the partnership to LoeseCommand; cancelling carries no
        // parameter.
        var beenden = Knopf("PsGefahrButton", "Beenden", "LoeseCommand", true);
        beenden.Margin = new Thickness(8, 0, 0, 0);
        beenden.Padding = new Thickness(18, 7);
        beendenFrageKnoepfe.Children.Add(beenden);

        return karte;
    }

    /// <summary>
    /// Creates a themed button whose translated caption is applied through Setze and whose command
    /// is looked up on the page model; mitParameter decides whether the card's data context is
    /// passed as command parameter.
    /// </summary>
    private Button Knopf(string thema, string text, string befehl, bool mitParameter)
    {
        var knopf = Thema(new Button(), thema);
        Setze(knopf, ContentControl.ContentProperty, Uebersetzt(text));
        knopf.Bind(Button.CommandProperty, VonAnsicht(befehl));
        if (mitParameter)
            knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    /// <summary>
    /// Sets the control theme from the resource key and returns the same element, so creation,
    /// initializer and theming fit in one expression.
    /// </summary>
    private T Thema<T>(T element, string schluessel) where T : StyledElement
    {
        Setze(element, StyledElement.ThemeProperty, Ressource(schluessel));
        return element;
    }

    /// <summary>
    /// No service provider is handed to ProvideValue; the result may be a plain value or a binding,
    /// which is why callers route it through Setze.
    /// </summary>
    private static object? Uebersetzt(string text) => new TextExtension(text).ProvideValue(null!);

    private static Binding Vom(string pfad) => new Binding(pfad);

    /// <summary>
    /// The path is prefixed with DataContext and resolved on the nearest PartnerschaftAnsicht
    /// ancestor, so it only resolves once the card sits inside that page.
    /// </summary>
    private static Binding VonAnsicht(string pfad) => new Binding("DataContext." + pfad)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(PartnerschaftAnsicht) }
    };

    /// <summary>
    /// Lets callers pass either a constant or a binding: a BindingBase is bound, anything else,
    /// including null, is set directly as the value.
    /// </summary>
    private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
