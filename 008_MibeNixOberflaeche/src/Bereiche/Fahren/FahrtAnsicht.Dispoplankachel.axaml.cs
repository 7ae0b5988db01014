/*
 * Builds the dispatch-plan card of the trip view in code and ties every changing part to
 * DataContext properties and commands by binding path. A header row holds the title, a progress
 * pill and two fold buttons. A content row below it is hidden while DispokarteZu is true. In that
 * row the no-plan text, the bus tour block and the plan panel share one Grid cell, so which of
 * them shows depends only on their own visibility bindings. Fixed texts go through SetzeText. Each
 * plan section row comes from BaueAbschnittZeile through an item template.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Fahrt;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    /// <summary>
    /// Kachel mit dem Dispo-Plan der Fahrt: Kopfzeile mit Ein- und Ausklappen,
    /// darunter Bustour, Hinweise und die Abschnitte des Plans.
    /// </summary>
    private Control BaueDispoPlanKachel()
    {
        var kachel = new Border { Theme = Thema("RuhigKachel") };

        // The header row is sized to its content and the content row takes all remaining height of
        // the card.
        var raster = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        kachel.Child = raster;

        // The header Grid has no columns, so the title and the right-aligned button bar sit in the
        // same cell. The bar draws over the title's right end rather than pushing it aside.
        var kopf = new Grid();
        Grid.SetRow(kopf, 0);
        raster.Children.Add(kopf);

        var titel = new TextBlock
        {
            Theme = Thema("PsLabel"),
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        SetzeText(titel, TextBlock.TextProperty, "Dispo-Plan");
        kopf.Children.Add(titel);

        var kopfLeiste = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        kopf.Children.Add(kopfLeiste);

        var pille = new Border
        {
            Theme = Thema("Cockpitpille"),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // The pill uses the same ZeigeDispoplan binding as the plan panel below, so progress is
        // only shown together with the plan itself.
        pille.Bind(Visual.IsVisibleProperty, new Binding("ZeigeDispoplan"));
        kopfLeiste.Children.Add(pille);

        var pillentext = new TextBlock { Theme = Thema("Cockpitpillentext") };
        // The pill text is built from inlines: the progress run, a spaced middle dot and the due
        // run. With Dispofortschritt "3/7" and Dispofaellig "2 h", it reads "3/7 · 2 h".
        var abschnitte = new Run();
        abschnitte.Bind(Run.TextProperty, new Binding("Dispofortschritt"));
        pillentext.Inlines!.Add(abschnitte);
        pillentext.Inlines.Add(" ");
        pillentext.Inlines.Add(new Run { Text = "·" });
        pillentext.Inlines.Add(" ");
        var dauer = new Run();
        dauer.Bind(Run.TextProperty, new Binding("Dispofaellig"));
        pillentext.Inlines.Add(dauer);
        pille.Child = pillentext;

        var einklappen = new Button
        {
            Theme = Thema("PsVerweisknopf"),
            Margin = new Thickness(10, 0, 0, 0),
            Foreground = Ressource("PsBrushTextPrimary") as IBrush,
            Tag = Ressource("PsIconRunter"),
        };
        SetzeText(einklappen, ToolTip.TipProperty, "Dispo-Plan einklappen");
        // Fold and unfold are two buttons bound to opposite values of DispokarteZu, so
        // exactly one is visible at a time. Both run the same toggle command.
        einklappen.Bind(Visual.IsVisibleProperty, new Binding("!DispokarteZu"));
        einklappen.Bind(Button.CommandProperty, new Binding("KlappeDispokarteCommand"));
        kopfLeiste.Children.Add(einklappen);

        var ausklappen = new Button
        {
            Theme = Thema("PsVerweisknopf"),
            Margin = new Thickness(10, 0, 0, 0),
            Foreground = Ressource("PsBrushTextPrimary") as IBrush,
            Tag = Ressource("PsIconHoch"),
        };
        SetzeText(ausklappen, ToolTip.TipProperty, "Dispo-Plan ausklappen");
        ausklappen.Bind(Visual.IsVisibleProperty, new Binding("DispokarteZu"));
        ausklappen.Bind(Button.CommandProperty, new Binding("KlappeDispokarteCommand"));
        kopfLeiste.Children.Add(ausklappen);

        // The Grid has no rows or columns, so all three children below overlap in one cell.
        var inhalt = new Grid();
        Grid.SetRow(inhalt, 1);
        // This uses the same negated binding as the fold button, so closing the card hides the
        // whole content row and leaves only the header.
        inhalt.Bind(Visual.IsVisibleProperty, new Binding("!DispokarteZu"));
        raster.Children.Add(inhalt);

        var keinPlan = new TextBlock
        {
            Theme = Thema("PsHeading"),
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center,
            Foreground = Ressource("PsBrushTextQuiet") as IBrush,
        };
        SetzeText(keinPlan, TextBlock.TextProperty, "Kein Dispo-Plan für diese Fahrt");
        keinPlan.Bind(Visual.IsVisibleProperty, new Binding("KeinPlan"));
        inhalt.Children.Add(keinPlan);

        var bustour = new StackPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        bustour.Bind(Visual.IsVisibleProperty, new Binding("ZeigeBustour"));
        inhalt.Children.Add(bustour);

        var bustourKopf = new TextBlock { Theme = Thema("PsMessname") };
        SetzeText(bustourKopf, TextBlock.TextProperty, "Deine nächste Bustour");
        bustour.Children.Add(bustourKopf);

        var bustourTitel = new TextBlock
        {
            Theme = Thema("PsHeading"),
            Margin = new Thickness(0, 4, 0, 0),
            FontSize = 15,
            TextWrapping = TextWrapping.Wrap,
        };
        bustourTitel.Bind(TextBlock.TextProperty, new Binding("Bustourstrecke"));
        bustour.Children.Add(bustourTitel);

        var bustourDetails = new TextBlock
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0, 2, 0, 0),
        };
        bustourDetails.Bind(TextBlock.TextProperty, new Binding("Bustourfrist"));
        bustour.Children.Add(bustourDetails);

        var tourLegen = new Button
        {
            Theme = Thema("Cockpitknopf"),
            Margin = new Thickness(0, 10, 0, 0),
            Padding = new Thickness(12, 5, 12, 5),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        SetzeText(tourLegen, ContentControl.ContentProperty, "Ins Spiel legen");
        SetzeText(tourLegen, ToolTip.TipProperty, "Legt die Tour sofort in dein laufendes Spiel. Danach steht sie an der Starthaltestelle unter Verträge.");
        // This is set once from Systemwahl.TourLegenMoeglich when the card is built, not bound. A
        // later change of that value does not show until the card is built again.
        tourLegen.IsVisible = Systemwahl.TourLegenMoeglich;
        // The button is only a visible, clickable entry point; whether the command can run is
        // decided by BustourInsSpielCommand itself.
        tourLegen.Bind(Button.CommandProperty, new Binding("BustourInsSpielCommand"));
        bustour.Children.Add(tourLegen);

        var tourMeldung = new TextBlock
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0, 8, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        tourMeldung.Bind(TextBlock.TextProperty, new Binding("Bustourmeldung"));
        tourMeldung.Bind(Visual.IsVisibleProperty, new Binding("HatBustourmeldung"));
        bustour.Children.Add(tourMeldung);

        // Child order matters in this DockPanel: the summary docks top, the footer docks bottom,
        // and the scroll area added last fills the space left between them. If the scroll area
        // were added before the footer, it would no longer be the filling last child.
        var plan = new DockPanel { Margin = new Thickness(0, 10, 0, 0) };
        plan.Bind(Visual.IsVisibleProperty, new Binding("ZeigeDispoplan"));
        inhalt.Children.Add(plan);

        var zusammenfassung = new TextBlock
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0, 0, 0, 10),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // CharacterEllipsis keeps a long freight summary to one line ending in an ellipsis instead
        // of wrapping.
        DockPanel.SetDock(zusammenfassung, Dock.Top);
        zusammenfassung.Bind(TextBlock.TextProperty, new Binding("Dispofracht"));
        plan.Children.Add(zusammenfassung);

        var fuss = new StackPanel();
        DockPanel.SetDock(fuss, Dock.Bottom);
        plan.Children.Add(fuss);

        var erkennung = new TextBlock
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0, 8, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        erkennung.Classes.Add("dispoerkennung");
        // The fixed class dispoerkennung marks the text for styling. The class erkannt is added or
        // removed as DispoErkannt changes, so the look can follow the detection state.
        erkennung.BindClass("erkannt", new Binding("DispoErkannt"), null);
        erkennung.Bind(TextBlock.TextProperty, new Binding("Dispoerkennung"));
        erkennung.Bind(Visual.IsVisibleProperty, new Binding("ZeigeDispoerkennung"));
        fuss.Children.Add(erkennung);

        // The left margin of 24 indents the game-insertion controls under the detection text.
        var fahrtLegenBereich = new StackPanel { Margin = new Thickness(24, 8, 0, 0) };
        fahrtLegenBereich.Bind(Visual.IsVisibleProperty, new Binding("ZeigeInsSpielLegen"));
        fuss.Children.Add(fahrtLegenBereich);

        var fahrtLegen = new Button
        {
            Theme = Thema("Cockpitknopf"),
            Padding = new Thickness(12, 5, 12, 5),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        SetzeText(fahrtLegen, ContentControl.ContentProperty, "Ins Spiel legen");
        SetzeText(fahrtLegen, ToolTip.TipProperty, "Legt die Fahrt sofort in dein laufendes Spiel, ohne Speichern und Laden. Mit eigenem Anhänger steht sie bei der Startfirma im Frachtmarkt, ohne Anhänger unter den Aufträgen mit Firmenanhänger.");
        fahrtLegen.Bind(Button.CommandProperty, new Binding("SofortLegenCommand"));
        fahrtLegenBereich.Children.Add(fahrtLegen);

        // Der Weg über den Spielstand: die Stände lesen, einen wählen und die Fahrten hineinlegen.
        var spielstand = new ComboBox { Theme = Thema("PsComboBox"), Width = 320, Margin = new Thickness(0, 8, 0, 0), DisplayMemberBinding = new Binding("Anzeige") };
        // DisplayMemberBinding shows each save's Anzeige property in the list.
        spielstand.Bind(ItemsControl.ItemsSourceProperty, new Binding("Spielstaende"));
        // TwoWay writes the user's choice back to GewaehlterSpielstand, so the commands below can
        // act on the chosen save.
        spielstand.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehlterSpielstand") { Mode = BindingMode.TwoWay });
        fahrtLegenBereich.Children.Add(spielstand);
        var standknoepfe = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
        // Each tuple pairs a button caption with a command path, and the array order is the
        // left-to-right order in the WrapPanel. To add a button, add one tuple here.
        foreach ((string text, string befehl) in new[] { ("Spielstände lesen", "SpielstaendeLesenCommand"),
                     ("In den Spielstand legen", "InsSpielLegenCommand"), ("Mit eigenem Anhänger", "MitEigenemAnhaengerCommand") })
        {
            var knopf = new Button { Theme = Thema("Cockpitknopf"), Padding = new Thickness(12, 5, 12, 5), Margin = new Thickness(0, 0, 8, 0) };
            SetzeText(knopf, ContentControl.ContentProperty, text);
            knopf.Bind(Button.CommandProperty, new Binding(befehl));
            standknoepfe.Children.Add(knopf);
        }
        fahrtLegenBereich.Children.Add(standknoepfe);

        var fahrtMeldung = new TextBlock
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0, 8, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        fahrtMeldung.Bind(TextBlock.TextProperty, new Binding("Spielstandmeldung"));
        // The save-game message has no visibility binding, unlike the bus tour message, so its
        // space stays in the layout even when the text is empty.
        fahrtLegenBereich.Children.Add(fahrtMeldung);

        var hinweis = new TextBlock
        {
            Theme = Thema("PsMessname"),
            FontSize = 13,
            Margin = new Thickness(0, 10, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Dispodanach"));
        // The follow-up hint is bound to the negation of HatDanach, so its text from Dispodanach
        // only shows while HatDanach is false.
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("!HatDanach"));
        fuss.Children.Add(hinweis);

        // MaxHeight 210 caps the section list so a long plan scrolls instead of growing the card.
        // With horizontal scrolling disabled, rows are laid out at the viewer's width.
        var rollbereich = new ScrollViewer
        {
            MaxHeight = 210,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
        };
        plan.Children.Add(rollbereich);

        var abschnittsliste = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Planabschnitt>((abschnitt, _) => BaueAbschnittZeile()),
        };
        abschnittsliste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Planstrecke"));
        rollbereich.Content = abschnittsliste;

        return kachel;
    }

    /// <summary>
    /// Resolves the text through TextExtension. If the result is a BindingBase, it is bound, so the
    /// target follows changes of that binding. Any other result is stored once with SetValue. This
    /// lets one call serve TextBlock text, button content and tooltips alike.
    /// </summary>
    private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string text)
    {
        var wert = new TextExtension(text).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
