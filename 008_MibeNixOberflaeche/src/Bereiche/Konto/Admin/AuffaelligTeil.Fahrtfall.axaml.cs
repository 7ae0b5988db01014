/*
 * Builds the card for one flagged trip in code instead of markup, as part of AuffaelligTeil. The
 * card shows a header with level badges, links to the trip, the driver's record and a bot
 * suspicion, the reasons and measured values side by side, and a note editor with action buttons.
 * BaueFall puts the tree together, and the small helpers below make the repeated pieces. Data
 * flags and texts are bound by name against the card's DataContext, which is one case. Commands
 * are read from the DataContext of the nearest UserControl above each button, and the case itself
 * is passed as the command parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Eine Fahrt mit ihren Auffälligkeiten.</summary>
public partial class AuffaelligTeil : UserControl
{
    /// <summary>Karte eines Falls: Kopf mit Stufe, Gründe, Messwerte, Notiz und Aktionen.</summary>
    private Control BaueFall()
    {
        var karte = new Border { Padding = new Thickness(16), Margin = new Thickness(0, 12, 0, 0) };
        Ressource(karte, StyledElement.ThemeProperty, "Tafel");
        karte.Classes.Add("fall");
        // Adds the style class "erledigt" while IstErledigt is true, so styles can target done
        // cases without a second template.
        karte.BindClass("erledigt", Wert("IstErledigt"), null);

        var inhalt = new StackPanel();
        karte.Child = inhalt;

        var kopf = new DockPanel();
        inhalt.Children.Add(kopf);

        // The three badges share one grid cell and the same Standtext, and each one shows only
        // when its own flag is true. StandGruen, StandRot and StandGelb must therefore exclude
        // each other, or the badges draw on top of each other.
        var stufe = new Grid { VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(10, 0, 0, 0) };
        // The dock must be set here because the DockPanel's last child, links, takes the remaining
        // width to the left of the badges.
        DockPanel.SetDock(stufe, Dock.Right);
        stufe.Children.Add(Marke("PsBrushFahrtRand", "PsBrushFahrt", "StandGruen", "Standtext"));
        stufe.Children.Add(Marke("PsBrushDangerRand", "PsBrushDanger", "StandRot", "Standtext"));
        stufe.Children.Add(Marke("PsBrushPauseRand", "PsBrushPause", "StandGelb", "Standtext"));
        kopf.Children.Add(stufe);

        var links = new StackPanel();
        kopf.Children.Add(links);

        var auswahl = new CheckBox { Content = "Auswählen", Margin = new Thickness(0, 0, 0, 4) };
        // TwoWay writes the tick back to Gewaehlt on the case, and the box is only visible while
        // the case is open.
        auswahl.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("Gewaehlt") { Mode = BindingMode.TwoWay });
        auswahl.Bind(Visual.IsVisibleProperty, Wert("IstOffen"));
        links.Children.Add(auswahl);

        // The button's content is the trip label, and clicking runs the view model's command with
        // the case as parameter.
        var fahrtKnopf = Klappknopf("Fahrt unter Fahrten öffnen", "OeffneAuffaelligeFahrtCommand");
        var fahrtText = new TextBlock { FontSize = 11, Margin = new Thickness(0) };
        Ressource(fahrtText, StyledElement.ThemeProperty, "PsLabel");
        fahrtText.Bind(TextBlock.TextProperty, Wert("Etikett"));
        fahrtKnopf.Content = fahrtText;
        links.Children.Add(fahrtKnopf);

        var titel = new TextBlock
        {
            FontSize = 17,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap
        };
        Ressource(titel, TextBlock.FontFamilyProperty, "PsFontDisplay");
        Ressource(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        titel.Bind(TextBlock.TextProperty, Wert("Strecke"));
        links.Children.Add(titel);

        // The driver line joins the name with the suffixes " · gesperrt" and " · schon verwarnt",
        // each switched by its own flag, so both can show at once.
        var akteKnopf = Klappknopf("Benutzerakte öffnen", "OeffneAuffaelligenFahrerCommand");
        var fahrer = new StackPanel { Orientation = Orientation.Horizontal };
        var fahrerName = Schrift(12.5, "PsBrushTextQuiet");
        fahrerName.Bind(TextBlock.TextProperty, Wert("Fahrerzeile"));
        fahrer.Children.Add(fahrerName);
        var gesperrt = Schrift(12.5, "PsBrushDanger");
        gesperrt.Text = " · gesperrt";
        gesperrt.Bind(Visual.IsVisibleProperty, Wert("ZeigeGesperrt"));
        fahrer.Children.Add(gesperrt);
        var verwarnt = Schrift(12.5, "PsBrushTextQuiet");
        verwarnt.Text = " · schon verwarnt";
        verwarnt.Bind(Visual.IsVisibleProperty, Wert("ZeigeVerwarnt"));
        fahrer.Children.Add(verwarnt);
        akteKnopf.Content = fahrer;
        links.Children.Add(akteKnopf);

        var botKnopf = Klappknopf("Bot-Verdacht öffnen", "OeffneAuffaelligenBotCommand");
        botKnopf.Margin = new Thickness(0, 6, 0, 0);
        botKnopf.Bind(Visual.IsVisibleProperty, Wert("HatBot"));
        // As with the level badges, BotStark and BotGelb share one cell and one text, so at most
        // one of them should be true.
        var botMarken = new Grid();
        botMarken.Children.Add(Marke("PsBrushDangerRand", "PsBrushDanger", "BotStark", "Bottext"));
        botMarken.Children.Add(Marke("PsBrushPauseRand", "PsBrushPause", "BotGelb", "Bottext"));
        botKnopf.Content = botMarken;
        links.Children.Add(botKnopf);

        // Two equal star columns with a fixed 16 px gap between them, which hold the reasons in
        // column 0 and the measured values in column 2.
        var details = new Grid
        {
            Margin = new Thickness(0, 12, 0, 0),
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(16, GridUnitType.Pixel),
                new ColumnDefinition(1, GridUnitType.Star)
            }
        };
        inhalt.Children.Add(details);

        var gruende = new StackPanel();
        Grid.SetColumn(gruende, 0);
        gruende.Children.Add(Ueberschrift("WAS AUFFÄLLT"));
        var liste = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Auffaelliggrund>((_, _) => BaueGrund())
        };
        liste.Bind(ItemsControl.ItemsSourceProperty, Wert("Gruende"));
        gruende.Children.Add(liste);
        details.Children.Add(gruende);

        var messwerte = new StackPanel();
        Grid.SetColumn(messwerte, 2);
        messwerte.Children.Add(Ueberschrift("MESSWERTE, STRICH IST DIE GRENZE"));
        // The last two numbers set where the limit line sits. Here 300 and 20 put it at 300/320 ≈
        // 94% of the track. For the revenue row 500 and 29500 give about 1.7%, and for the route
        // row 1 and 1 give the middle.
        messwerte.Children.Add(Messzeile("Höchsttempo", "TempoAnteil", "Tempotext", 300, 20,
            ("PsBrushDanger", "TempoRot"), ("PsBrushPause", "TempoGelb"), ("PsBrushFahrt", "TempoGruen")));
        messwerte.Children.Add(Messzeile("Erlös je km", "ErloesAnteil", "Erloestext", 500, 29500,
            ("PsBrushDanger", "ErloesRot"), ("PsBrushFahrt", "ErloesGruen")));
        messwerte.Children.Add(Messzeile("Strecke zu Plan", "StreckeAnteil", "Streckentext", 1, 1,
            ("PsBrushPause", "StreckeGelb"), ("PsBrushFahrt", "StreckeGruen")));

        var einordnung = Schrift(12.5, "PsBrushTextQuiet");
        einordnung.Margin = new Thickness(0, 6, 0, 0);
        einordnung.TextWrapping = TextWrapping.Wrap;
        einordnung.Bind(TextBlock.TextProperty, Wert("Normalsatz"));
        messwerte.Children.Add(einordnung);

        var vergleich = Schrift(12.5, "PsBrushTextQuiet");
        vergleich.Margin = new Thickness(0, 4, 0, 0);
        vergleich.TextWrapping = TextWrapping.Wrap;
        vergleich.Bind(TextBlock.TextProperty, Wert("Fruehertext"));
        vergleich.Bind(Visual.IsVisibleProperty, Wert("HatFrueher"));
        messwerte.Children.Add(vergleich);
        details.Children.Add(messwerte);

        var vermerk = Schrift(12.5, "PsBrushTextQuiet");
        vermerk.Margin = new Thickness(0, 8, 0, 0);
        vermerk.TextWrapping = TextWrapping.Wrap;
        vermerk.Bind(TextBlock.TextProperty, Wert("Verlaufzeile"));
        vermerk.Bind(Visual.IsVisibleProperty, Wert("HatVerlauf"));
        inhalt.Children.Add(vermerk);

        var notizBereich = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        // The note, the actions and the reopen bar are switched by IstOffen and IstErledigt. Only
        // these flags keep a done case from showing both the actions and the reopen bar.
        notizBereich.Bind(Visual.IsVisibleProperty, Wert("IstOffen"));
        var notizHinweis = Schrift(12.5, "PsBrushTextQuiet");
        notizHinweis.Bind(TextBlock.TextProperty, Wert("Bearbeitertext"));
        notizBereich.Children.Add(notizHinweis);
        // Single line, since AcceptsReturn is false, and at most 300 characters. TwoWay keeps
        // Notizentwurf in step with each edit.
        var notiz = new TextBox
        {
            Margin = new Thickness(0, 6, 0, 0),
            MaxLength = 300,
            TextWrapping = TextWrapping.Wrap,
            AcceptsReturn = false,
            Watermark = "Notiz fürs Team"
        };
        notiz.Bind(TextBox.TextProperty, new ReflectionBinding("Notizentwurf") { Mode = BindingMode.TwoWay });
        notizBereich.Children.Add(notiz);
        inhalt.Children.Add(notizBereich);

        var aktionen = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
        aktionen.Bind(Visual.IsVisibleProperty, Wert("IstOffen"));

        var inOrdnung = Aktion("In Ordnung", "MarkiereHarmlosCommand");
        Ressource(inOrdnung, TemplatedControl.ForegroundProperty, "PsBrushFahrt");
        aktionen.Children.Add(inOrdnung);

        var speichern = Aktion("Notiz speichern", "SpeichereAuffaelligNotizCommand");
        // Inside the open actions, the save button only appears while NotizGeaendert reports an
        // unsaved draft.
        speichern.Bind(Visual.IsVisibleProperty, Wert("NotizGeaendert"));
        aktionen.Children.Add(speichern);

        // Take over and hand back both run UebernehmeAuffaelligCommand. NichtMeiner and IstMeiner
        // only choose which label is visible.
        var uebernehmen = Aktion("Übernehmen", "UebernehmeAuffaelligCommand");
        uebernehmen.Bind(Visual.IsVisibleProperty, Wert("NichtMeiner"));
        aktionen.Children.Add(uebernehmen);

        var abgeben = Aktion("Abgeben", "UebernehmeAuffaelligCommand");
        abgeben.Bind(Visual.IsVisibleProperty, Wert("IstMeiner"));
        aktionen.Children.Add(abgeben);

        var papierkorb = Aktion("Fahrt in den Papierkorb", "SortiereAuffaelligAusCommand");
        Ressource(papierkorb, TemplatedControl.ForegroundProperty, "PsBrushDanger");
        aktionen.Children.Add(papierkorb);

        aktionen.Children.Add(Aktion("Fahrer verwarnen", "VerwarneAuffaelligCommand"));

        var sperren = Aktion("Fahrer sperren", "SperreAuffaelligCommand");
        Ressource(sperren, TemplatedControl.ForegroundProperty, "PsBrushDanger");
        aktionen.Children.Add(sperren);
        inhalt.Children.Add(aktionen);

        var erledigtLeiste = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
        erledigtLeiste.Bind(Visual.IsVisibleProperty, Wert("IstErledigt"));
        var wiederOeffnen = Aktion("Wieder öffnen", "OeffneAuffaelligWiederCommand");
        // Clears the right and bottom margin that Aktion gives every button, because this bar
        // holds only one button.
        wiederOeffnen.Margin = new Thickness(0);
        erledigtLeiste.Children.Add(wiederOeffnen);
        inhalt.Children.Add(erledigtLeiste);

        return karte;
    }

    /// <summary>
    /// Builds one measurement row with a 130 px name column, a star-sized track and a 120 px value
    /// column on the right. Every tuple in balken adds a coloured fill that has its own visibility
    /// flag but shares the bound share anteil. Later tuples are drawn over earlier ones where
    /// several are visible.
    /// </summary>
    private Grid Messzeile(string titel, string anteil, string wert, double vorGrenze, double nachGrenze,
        params (string Pinsel, string Sichtbar)[] balken)
    {
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(130, GridUnitType.Pixel),
                new ColumnDefinition(1, GridUnitType.Star),
                new ColumnDefinition(120, GridUnitType.Pixel)
            },
            Margin = new Thickness(0, 5, 0, 0)
        };

        var name = Schrift(13, "PsBrushTextPrimary");
        Grid.SetColumn(name, 0);
        name.VerticalAlignment = VerticalAlignment.Center;
        name.Text = titel;
        zeile.Children.Add(name);

        // The 10 px bars are centred in the 18 px track, and the right margin keeps them 10 px
        // away from the value text.
        var spur = new Grid { Height = 18, Margin = new Thickness(0, 0, 10, 0) };
        Grid.SetColumn(spur, 1);
        // The grey background bar always spans the full track and marks the 0 to 1 range.
        var grund = new Border { Height = 10, CornerRadius = new CornerRadius(2) };
        Ressource(grund, Border.BackgroundProperty, "PsBrushBorder");
        spur.Children.Add(grund);

        foreach (var (pinsel, sichtbar) in balken)
        {
            var fuellung = new Border
            {
                Height = 10,
                CornerRadius = new CornerRadius(2),
                RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative)
            };
            Ressource(fuellung, Border.BackgroundProperty, pinsel);
            fuellung.Bind(Visual.IsVisibleProperty, Wert(sichtbar));
            // Each fill spans the whole track and is shrunk from its left edge by the bound share.
            // A share of 1 reaches the right end, so the shares must use the same scale as the
            // limit position. Values above 1 draw past the track, because a render transform does
            // not change layout. The transform is not in the visual tree, so the binding is anchored on the fill and takes
            // its DataContext.
            var skalierung = new ScaleTransform();
            skalierung.Bind(ScaleTransform.ScaleXProperty, new Binding(anteil), fuellung);
            fuellung.RenderTransform = skalierung;
            spur.Children.Add(fuellung);
        }

        // The limit is a 2 px column between two star columns weighted vorGrenze and nachGrenze.
        // With 300 and 20 on a 322 px track, the remaining 320 px split 300:20, so the line starts
        // at 300 px. The fills scale against the full width, so a share equal to
        // vorGrenze/(vorGrenze+nachGrenze) ends at the line only approximately.
        var grenzLage = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(vorGrenze, GridUnitType.Star),
                new ColumnDefinition(2, GridUnitType.Pixel),
                new ColumnDefinition(nachGrenze, GridUnitType.Star)
            }
        };
        // Fills the whole 2 px column at the track's full 18 px height, so the line stands above
        // and below the 10 px bars.
        var grenze = new Border { Opacity = 0.7 };
        Grid.SetColumn(grenze, 1);
        Ressource(grenze, Border.BackgroundProperty, "PsBrushTextPrimary");
        ToolTip.SetTip(grenze, "Grenze");
        grenzLage.Children.Add(grenze);
        spur.Children.Add(grenzLage);
        zeile.Children.Add(spur);

        var wertText = Schrift(13, "PsBrushTextPrimary");
        Grid.SetColumn(wertText, 2);
        wertText.HorizontalAlignment = HorizontalAlignment.Right;
        wertText.VerticalAlignment = VerticalAlignment.Center;
        wertText.Bind(TextBlock.TextProperty, Wert(wert));
        zeile.Children.Add(wertText);

        return zeile;
    }

    /// <summary>
    /// Builds a rounded, outlined badge with no background of its own. rand names the border brush,
    /// pinsel the text brush, sichtbar the visibility flag and text the bound label.
    /// </summary>
    private Border Marke(string rand, string pinsel, string sichtbar, string text)
    {
        var marke = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1)
        };
        Ressource(marke, Border.BorderBrushProperty, rand);
        marke.Bind(Visual.IsVisibleProperty, Wert(sichtbar));
        var beschriftung = Schrift(11, pinsel);
        beschriftung.Bind(TextBlock.TextProperty, Wert(text));
        marke.Child = beschriftung;
        return marke;
    }

    /// <summary>
    /// Builds a left-aligned link-style button with a tooltip. The caller supplies its content.
    /// </summary>
    private Button Klappknopf(string tipp, string befehl)
    {
        var knopf = new Button { HorizontalAlignment = HorizontalAlignment.Left };
        Ressource(knopf, StyledElement.ThemeProperty, "PsKlappknopf");
        ToolTip.SetTip(knopf, tipp);
        knopf.Bind(Button.CommandProperty, Befehl(befehl));
        // An empty path binds to the DataContext itself, so the command receives the whole case
        // object.
        knopf.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        return knopf;
    }

    /// <summary>
    /// Builds an action button with the Adminknopf theme and a 6 px right and bottom margin, which
    /// spaces the buttons inside the WrapPanel.
    /// </summary>
    private Button Aktion(string text, string befehl)
    {
        var knopf = new Button
        {
            Padding = new Thickness(12, 6, 12, 6),
            FontSize = 13,
            Margin = new Thickness(0, 0, 6, 6),
            Content = text
        };
        Ressource(knopf, StyledElement.ThemeProperty, "Adminknopf");
        knopf.Bind(Button.CommandProperty, Befehl(befehl));
        knopf.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        return knopf;
    }

    /// <summary>
    /// Builds a small caption in the PsLabel theme, used for the column headings.
    /// </summary>
    private TextBlock Ueberschrift(string text)
    {
        var label = new TextBlock { FontSize = 11, Text = text };
        Ressource(label, StyledElement.ThemeProperty, "PsLabel");
        return label;
    }

    /// <summary>
    /// Builds a text in the PsFont family with the given size. pinsel is a resource key for the
    /// foreground brush.
    /// </summary>
    private TextBlock Schrift(double groesse, string pinsel)
    {
        var text = new TextBlock { FontSize = groesse };
        Ressource(text, TextBlock.FontFamilyProperty, "PsFont");
        Ressource(text, TextBlock.ForegroundProperty, pinsel);
        return text;
    }

    /// <summary>
    /// Looks the key up from this control at build time and sets the found value directly. It is
    /// not a dynamic reference, so a resource swapped later does not reach controls that were
    /// already built.
    /// </summary>
    private void Ressource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
        => ziel.SetValue(eigenschaft, this.FindResource(schluessel));

    /// <summary>
    /// A reflection binding resolves its path against the target's DataContext only at runtime, so
    /// a misspelt property name shows up as an empty or hidden element rather than a build error.
    /// </summary>
    private static ReflectionBinding Wert(string pfad) => new(pfad);

    /// <summary>
    /// Skips the card's DataContext, which is the case, and reads the named command from the
    /// DataContext of the nearest UserControl above the button.
    /// </summary>
    private static ReflectionBinding Befehl(string name) => new("DataContext." + name)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };
}
