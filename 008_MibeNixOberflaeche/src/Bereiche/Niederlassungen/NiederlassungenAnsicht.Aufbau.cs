using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Converters;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Die Bausteine der Niederlassungenseite, die der Aufbau ruft.</summary>
public partial class NiederlassungenAnsicht
{
    /// <summary>Die Nl-Schlüssel der Seite.</summary>
    private static IResourceProvider Ressourcenwoerterbuch() =>
        new ResourceInclude(new Uri("avares://MibeNix.Oberflaeche/")) { Source = new Uri("/Bereiche/Niederlassungen/NiederlassungenStile.axaml", UriKind.Relative) };

    private static Panel BaueStandortPanel() => new StackPanel();

    private Control BaueStandortkarte() => BaueNiederlassungsEintrag();

    private Control BaueFahrzeugzeile() => BaueFahrzeugKachel(new Baukontext(this));

    private Control BaueFreierPlatz()
    {
        var titel = new TextBlock { FontWeight = Avalonia.Media.FontWeight.SemiBold };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        var untertitel = new TextBlock { FontSize = 11.5, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
        var platz = new Border { Theme = Ressource("NlFeld") as Avalonia.Styling.ControlTheme, Child = new StackPanel { Margin = new Thickness(12), Children = { titel, untertitel } } };
        platz.Bind(IsEnabledProperty, new Binding("Klickbar"));
        return platz;
    }

    /// <summary>Die gewählte Niederlassung: Ort, Firma, Plätze, Lager und Tank.</summary>
    private Control BaueNiederlassungsdetail()
    {
        var detail = new StackPanel { Spacing = 6 };
        foreach (var pfad in new[] { "Ort", "Firmenzeile", "GekauftText", "LkwPlatzzeile", "AnhaengerPlatzzeile", "WerkstattPlatzzeile", "Lagertext", "Tanktext", "Teiletext" })
        {
            var zeile = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, HorizontalAlignment = HorizontalAlignment.Left };
            zeile.Bind(TextBlock.TextProperty, new Binding(pfad));
            detail.Children.Add(zeile);
        }
        // Eine Niederlassung ohne Firma: die Firma nachtragen, wer anlegen darf.
        var nachtrag = new StackPanel { Spacing = 6 };
        nachtrag.Bind(IsVisibleProperty, new MultiBinding { Converter = BoolConverters.And, Bindings = { new Binding("FirmaFehlt"), new Binding("DarfFirmaNachtragen") } });
        var hinweis = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Theme = Ressource("PsMessname") as Avalonia.Styling.ControlTheme };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Firmenhinweis"));
        var firmen = new ComboBox { Theme = Ressource("PsComboBox") as Avalonia.Styling.ControlTheme, DisplayMemberBinding = new Binding("Anzeige"), MinWidth = 240 };
        firmen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Firmenwahl"));
        firmen.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehlteFirma") { Mode = BindingMode.TwoWay });
        var eintragen = BaueKartenknopf("TrageFirmaNachCommand", "PsPrimaryButton");
        eintragen.Content = Uebersetzung.Text("Eintragen");
        eintragen.Bind(IsEnabledProperty, new Binding("KannFirmaSpeichern"));
        nachtrag.Children.Add(hinweis);
        nachtrag.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { firmen, eintragen } });
        detail.Children.Add(nachtrag);
        // Diesel für die Betriebstankstelle, solange der Tank nicht voll ist.
        var diesel = BaueKartenknopf("BestelleDieselCommand", "PsQuietButton");
        diesel.Bind(ContentControl.ContentProperty, new Binding("Dieselbestelltext"));
        diesel.Bind(IsVisibleProperty, new Binding("KannDieselBestellen"));
        detail.Children.Add(diesel);
        // Ausbauten: je Art Stand und Preis, gebaut wird über den Ausbauwunsch der Niederlassung.
        foreach (var (art, wunsch, stand, preis, bar) in new[]
        {
            ("LKW-Stellplatz", "LkwAusbau", "LkwAusbaustand", "LkwAusbautext", "LkwAusbaubar"),
            ("Trailer-Stellplatz", "AnhaengerAusbau", "AnhaengerAusbaustand", "AnhaengerAusbautext", "AnhaengerAusbaubar"),
            ("Werkstattplatz", "WerkstattAusbau", "WerkstattAusbaustand", "Werkstattausbautext", "WerkstattAusbaubar"),
            ("Regal", "Lagerausbau", "LagerAusbaustand", "Lagerausbautext", "LagerAusbaubar"),
            ("Betriebstankstelle", "Tankstellenausbau", "TankAusbaustand", "Tankstellenausbautext", "TankstelleAusbaubar"),
        })
        {
            var name = new TextBlock { Text = Uebersetzung.Text(art), Width = 150, VerticalAlignment = VerticalAlignment.Center };
            var vorhanden = new TextBlock { Width = 110, VerticalAlignment = VerticalAlignment.Center, Theme = Ressource("PsMessname") as Avalonia.Styling.ControlTheme };
            vorhanden.Bind(TextBlock.TextProperty, new Binding(stand));
            var bauen = BaueKartenknopf("BaueAusCommand", "PsQuietButton");
            bauen.Bind(Button.CommandParameterProperty, new Binding(wunsch));
            bauen.Bind(ContentControl.ContentProperty, new Binding(preis));
            var ausbau = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { name, vorhanden, bauen } };
            ausbau.Bind(IsVisibleProperty, new Binding(bar));
            detail.Children.Add(ausbau);
        }
        // Auflösen, wer entfernen darf: erst die Frage, dann auflösen oder behalten.
        var aufloesen = new StackPanel { Spacing = 6 };
        aufloesen.Bind(IsVisibleProperty, new Binding("DarfEntfernen"));
        var aufloesetext = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Theme = Ressource("PsMessname") as Avalonia.Styling.ControlTheme };
        aufloesetext.Bind(TextBlock.TextProperty, new Binding("Aufloesetext"));
        var frageAufloesen = BaueKartenknopf("FrageAufloesenCommand", "PsGefahrButton");
        frageAufloesen.Content = Uebersetzung.Text("Niederlassung auflösen");
        frageAufloesen.Bind(IsVisibleProperty, new MultiBinding { Converter = BoolConverters.And, Bindings = { new Binding("DarfAufloesen"), new Binding("!FragtAufloesen") } });
        var frage = new StackPanel { Spacing = 6 };
        frage.Bind(IsVisibleProperty, new Binding("FragtAufloesen"));
        var fragetext = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        fragetext.Bind(TextBlock.TextProperty, new Binding("Aufloesefrage"));
        var loeseAuf = BaueKartenknopf("LoeseAufCommand", "PsGefahrButton");
        loeseAuf.Content = Uebersetzung.Text("Niederlassung auflösen");
        var behalten = BaueKartenknopf("LasseFrageCommand", "PsQuietButton");
        behalten.Content = Uebersetzung.Text("Behalten");
        frage.Children.Add(fragetext);
        frage.Children.Add(new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { loeseAuf, behalten } });
        aufloesen.Children.Add(aufloesetext);
        aufloesen.Children.Add(frageAufloesen);
        aufloesen.Children.Add(frage);
        detail.Children.Add(aufloesen);
        foreach (var liste in new[] { "LkwHof", "AnhaengerHof", "WerkstattHof" })
        {
            var fahrzeuge = new ItemsControl { ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<object>((eintrag, _) => eintrag is MibeNix.Niederlassungen.Freierplatz ? BaueFahrzeugknopf("OeffneHaendlerCommand", "Klickbar") : BaueFahrzeugknopf()) };
            fahrzeuge.Bind(ItemsControl.ItemsSourceProperty, new Binding(liste));
            detail.Children.Add(fahrzeuge);
        }
        return detail;
    }

    /// <summary>Ein Knopf der gewählten Niederlassung: der Befehl liegt am Sichtmodell der Seite, die Niederlassung ist sein Wert.</summary>
    private Button BaueKartenknopf(string befehl, string thema)
    {
        var knopf = new Button { Theme = Ressource(thema) as Avalonia.Styling.ControlTheme, HorizontalAlignment = HorizontalAlignment.Left };
        knopf.Bind(Button.CommandProperty, new Binding("DataContext." + befehl) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(NiederlassungenAnsicht) } });
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    /// <summary>Ein Fahrzeug der gewählten Niederlassung; der Klick öffnet sein Blatt (ein freier Stellplatz den Händler).</summary>
    private static Button BaueFahrzeugknopf(string befehl = "OeffneFahrzeugCommand", string? klickbar = null)
    {
        var knopf = new Button { Margin = new Thickness(0, 4, 0, 0) };
        if (klickbar is not null) knopf.Bind(IsEnabledProperty, new Binding(klickbar));
        knopf.Bind(ContentControl.ContentProperty, new Binding());
        knopf.Bind(Button.CommandProperty, new Binding("DataContext." + befehl) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(NiederlassungenAnsicht) } });
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }
}
