/*
 * Builds, in code rather than markup, the card that shows one ticket in the admin ticket list. The
 * card binds to its own DataContext, which is the ticket item: status badges, subject, preview
 * line, footer texts and every IsVisible flag come from ticket properties. The card and its action
 * buttons send their commands to the DataContext of the nearest enclosing UserControl and pass the
 * ticket itself as the parameter. Schild, Knopf and Text build the repeated pieces. All of them
 * style their elements through Setze, which copies application resources once, when the card is
 * built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class TicketsTeil : UserControl
{
    /// <summary>
    /// Baut eine Ticket-Karte: ein Knopf, der das Ticket öffnet, darin die Schilder zum
    /// Stand, Betreff und Vorschau, rechts unten die Aktionsknöpfe, links unten der
    /// Bearbeiter oder der Hinweis zum Schließen.
    /// </summary>
    private static Control BaueTicketKarte()
    {
        // Zero padding together with the two Stretch content alignments lets the Border below fill
        // the whole button surface, so the entire card is clickable and carries one outline.
        var karte = new Button
        {
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 0, 8),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        Setze(karte, StyledElement.ThemeProperty, "PsHuelle");
        ToolTip.SetTip(karte, "Ticket öffnen");
        // Befehl resolves the command on the enclosing UserControl, not on the ticket, because the
        // ticket item is this card's DataContext.
        karte.Bind(Button.CommandProperty, Befehl("OeffneTicketCommand"));
        // A Binding with no path yields the DataContext itself, so the command receives the ticket
        // object this card displays.
        karte.Bind(Button.CommandParameterProperty, new Binding());

        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12, 10, 12, 10),
            BorderThickness = new Thickness(1),
        };
        Setze(rahmen, Border.BorderBrushProperty, "PsBrushBorder");
        Setze(rahmen, Border.BackgroundProperty, "PsBrushSurfaceDicht");
        karte.Content = rahmen;

        var inhalt = new StackPanel();
        rahmen.Child = inhalt;

        // Schilder zum Stand des Tickets
        var schilder = new WrapPanel();
        // The three status badges share Wartekurz and differ only in colour; their visibility
        // flags are expected to be mutually exclusive, otherwise the same text shows twice.
        schilder.Children.Add(Schild("PsBrushFahrtRand", "PsBrushFahrt", "WartetGruen", "Wartekurz", null));
        schilder.Children.Add(Schild("PsBrushPauseRand", "PsBrushPause", "WartetGelb", "Wartekurz", null));
        schilder.Children.Add(Schild("PsBrushDangerRand", "PsBrushDanger", "WartetRot", "Wartekurz", null));
        // These badges use a fixed label. The three above show the bound Wartekurz text instead,
        // because Schild prefers textPfad over text.
        schilder.Children.Add(Schild("PsBrushAccent", "PsBrushAccentBright", "IstBeta", null, "Beta"));
        schilder.Children.Add(Schild("PsBrushPauseRand", "PsBrushPause", "NeueAntwort", null, "neue Antwort"));
        inhalt.Children.Add(schilder);

        var betreff = Text(13.5, "PsBrushTextPrimary");
        betreff.FontWeight = FontWeight.SemiBold;
        betreff.TextWrapping = TextWrapping.Wrap;
        betreff.Margin = new Thickness(0, 2, 0, 2);
        betreff.Bind(TextBlock.TextProperty, new Binding("Betreff"));
        inhalt.Children.Add(betreff);

        var vorschau = Text(12.5, "PsBrushTextQuiet");
        // The preview line never wraps and is cut with an ellipsis, so each card keeps one preview
        // row however long Kartenzeile is.
        vorschau.TextTrimming = TextTrimming.CharacterEllipsis;
        vorschau.Bind(TextBlock.TextProperty, new Binding("Kartenzeile"));
        inhalt.Children.Add(vorschau);

        var fuss = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
        inhalt.Children.Add(fuss);

        var aktionen = new StackPanel { Orientation = Orientation.Horizontal };
        // The actions are docked right and added first. The grid added afterwards is the
        // DockPanel's last child and takes the remaining width on the left.
        DockPanel.SetDock(aktionen, Dock.Right);
        aktionen.Children.Add(Knopf("Übernehmen", new Thickness(10, 4, 10, 4), new Thickness(6, 0, 0, 0),
            "UebernimmTicketCommand", "IstNeu", null));
        aktionen.Children.Add(Knopf("Wieder öffnen", new Thickness(10, 4, 10, 4), new Thickness(6, 0, 0, 0),
            "OeffneTicketWiederCommand", "IstGeloest", null));
        // Both arrow buttons depend on IstOffen and appear together. The right arrow gets a 4-unit
        // left margin instead of 6, so the pair sits closer than the gap to the buttons before it.
        aktionen.Children.Add(Knopf("←", new Thickness(8, 4, 8, 4), new Thickness(6, 0, 0, 0),
            "SchiebeTicketLinksCommand", "IstOffen", "Eine Spalte nach links"));
        aktionen.Children.Add(Knopf("→", new Thickness(8, 4, 8, 4), new Thickness(4, 0, 0, 0),
            "SchiebeTicketRechtsCommand", "IstOffen", "Eine Spalte nach rechts"));
        fuss.Children.Add(aktionen);

        // Handler, closing hint and "gelöst" sit in one grid cell on top of each other, so at most
        // one of HatBearbeiter, IstBeiFahrer and IstGeloest should be true at a time.
        var unten = new Grid { VerticalAlignment = VerticalAlignment.Center };
        fuss.Children.Add(unten);

        // Bearbeiter mit Kürzel im Kreis
        var bearbeiter = new StackPanel { Orientation = Orientation.Horizontal };
        // The whole handler block, both the initials circle and the name, hides through this one
        // flag.
        bearbeiter.Bind(Visual.IsVisibleProperty, new Binding("HatBearbeiter"));
        var kreis = new Border
        {
            Width = 24,
            Height = 24,
            CornerRadius = new CornerRadius(12),
        };
        Setze(kreis, Border.BackgroundProperty, "PsBrushAccentDeep");
        // With a circle 24 units wide and 10.5-point text, the initials are centred in the circle
        // and are not trimmed.
        var kuerzel = Text(10.5, "PsBrushTextPrimary");
        kuerzel.FontWeight = FontWeight.SemiBold;
        kuerzel.HorizontalAlignment = HorizontalAlignment.Center;
        kuerzel.VerticalAlignment = VerticalAlignment.Center;
        kuerzel.Bind(TextBlock.TextProperty, new Binding("Kuerzel"));
        kreis.Child = kuerzel;
        bearbeiter.Children.Add(kreis);

        var name = Text(12.5, "PsBrushTextQuiet");
        name.VerticalAlignment = VerticalAlignment.Center;
        name.Margin = new Thickness(6, 0, 0, 0);
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        name.Bind(TextBlock.TextProperty, new Binding("Bearbeiter"));
        bearbeiter.Children.Add(name);
        unten.Children.Add(bearbeiter);

        var schliesst = Text(12.5, "PsBrushTextQuiet");
        schliesst.TextTrimming = TextTrimming.CharacterEllipsis;
        // This text is fixed in code. Only its visibility follows the ticket, through
        // IstBeiFahrer.
        schliesst.Text = "schließt nach 3 Tagen";
        schliesst.Bind(Visual.IsVisibleProperty, new Binding("IstBeiFahrer"));
        unten.Children.Add(schliesst);

        var geloest = Text(12.5, "PsBrushTextQuiet");
        geloest.Text = "gelöst";
        geloest.Bind(Visual.IsVisibleProperty, new Binding("IstGeloest"));
        unten.Children.Add(geloest);

        return karte;
    }

    /// <summary>
    /// Builds a small bordered badge whose visibility follows sichtbarPfad. Its label is bound to
    /// textPfad if that is given, otherwise it shows the fixed text. If both are null the badge has
    /// no label.
    /// </summary>
    private static Border Schild(string rand, string schrift, string sichtbarPfad, string? textPfad, string? text)
    {
        var schild = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            Margin = new Thickness(0, 0, 6, 4),
            BorderThickness = new Thickness(1),
        };
        Setze(schild, Border.BorderBrushProperty, rand);
        schild.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var beschriftung = Text(11, schrift);
        // Binding and fixed text exclude each other here, so a badge never gets both.
        if (textPfad != null)
            beschriftung.Bind(TextBlock.TextProperty, new Binding(textPfad));
        else
            beschriftung.Text = text;
        schild.Child = beschriftung;
        return schild;
    }

    /// <summary>
    /// Builds an action button with the Adminknopf theme that sends the ticket to the named command
    /// on the enclosing UserControl's model and is shown only while sichtbarPfad is true. The
    /// tooltip is set only when tipp is not null.
    /// </summary>
    private static Button Knopf(string inhalt, Thickness polster, Thickness abstand, string befehl, string sichtbarPfad, string? tipp)
    {
        var knopf = new Button
        {
            Padding = polster,
            Margin = abstand,
            Content = inhalt,
        };
        Setze(knopf, StyledElement.ThemeProperty, "Adminknopf");
        if (tipp != null)
            ToolTip.SetTip(knopf, tipp);
        knopf.Bind(Button.CommandProperty, Befehl(befehl));
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        knopf.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
        return knopf;
    }

    /// <summary>
    /// Every text on the card uses the PsFont family. Only its size and its foreground resource key
    /// vary.
    /// </summary>
    private static TextBlock Text(double groesse, string schrift)
    {
        var text = new TextBlock { FontSize = groesse };
        Setze(text, TextBlock.FontFamilyProperty, "PsFont");
        Setze(text, TextBlock.ForegroundProperty, schrift);
        return text;
    }

    /// <summary>
    /// Befehl am Postfach-Modell, das am umgebenden UserControl hängt.
    /// </summary>
    private static Binding Befehl(string name) => new("DataContext." + name)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
    };

    /// <summary>
    /// Copies a resource value onto a property once. Because SetValue stores the value found now, a
    /// later change of the resource or the theme variant does not reach cards that already exist.
    /// </summary>
    private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        var app = Application.Current;
        // If there is no current application or the key is not found, nothing is set and the
        // property keeps its default value, for example no border brush or no theme.
        if (app != null && app.TryFindResource(schluessel, app.ActualThemeVariant, out var wert))
            ziel.SetValue(eigenschaft, wert);
    }
}
