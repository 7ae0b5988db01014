using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Companies;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht
{
    /// <summary>Hängt die Bauteile an die Listen der Ansicht; die Themen kommen beim Einhängen dazu.</summary>
    private void Verbinde()
    {
        var dienste = new XamlIlContext.Context<PersonalAnsicht>(null) { RootObject = this };
        dienste.PushParent(this);
        Anfragenliste.ItemTemplate = new FuncDataTemplate<Rollenwechselanfrage>((_, _) => (Control)XamlClosure_51.Build_37(dienste));
        Filterliste.ItemTemplate = new FuncDataTemplate<Rollenfilter>((_, _) => (Control)XamlClosure_51.Build_38(dienste));
        Mitgliederliste.ItemTemplate = new FuncDataTemplate<MitgliedkarteViewModel>((_, _) => PersonalZeile.Bauen(this));
        Rollenknoepfe.ItemTemplate = new FuncDataTemplate<Rollenknopf>((_, _) => (Control)XamlClosure_51.Build_40(dienste)!);
        Scheinkarten.ItemTemplate = new FuncDataTemplate<Scheinstand>((_, _) => (Control)XamlClosure_51.Build_41(dienste)!);
        Rollenliste.ItemTemplate = new FuncDataTemplate<RollenkarteViewModel>((_, _) => BaueRollenkarte(dienste));
        AttachedToLogicalTree += (_, _) => LegeThemenAn();
    }

    /// <summary>
    /// Eine Rolle als Karte: oben die Zeile aus Build_43 (Farbstreifen, Name, Schloss, Startrolle, Mitglieder,
    /// Pfeile), darunter der Knopf zum Aufklappen; aufgeklappt Name, Farbe, Lohn, die Rechte nach Gruppen und die
    /// Knöpfe zum Speichern, zur Startrolle und zum Löschen.
    /// </summary>
    private Control BaueRollenkarte(IServiceProvider dienste)
    {
        var karte = new StackPanel();
        karte.Children.Add((Control)XamlClosure_51.Build_43(dienste));
        var klapp = new Button { Theme = Thema("PsQuietButton"), Margin = new Thickness(18, 6, 0, 0) };
        klapp.Bind(ContentControl.ContentProperty, new Binding(nameof(RollenkarteViewModel.Rechtetext)));
        klapp.Bind(Button.CommandProperty, new Binding("KlappCommand"));
        karte.Children.Add(klapp);

        var blatt = new StackPanel { Spacing = 6, Margin = new Thickness(18, 8, 0, 0) };
        blatt.Bind(IsVisibleProperty, new Binding(nameof(RollenkarteViewModel.Offen)));
        blatt.Children.Add(Feld("Name", nameof(RollenkarteViewModel.Name), nameof(RollenkarteViewModel.Aenderbar)));
        blatt.Children.Add(Feld("Farbe", nameof(RollenkarteViewModel.Farbe), nameof(RollenkarteViewModel.Aenderbar)));
        var lohn = Feld("Bruttolohn im Monat (€)", nameof(RollenkarteViewModel.Bruttolohn), nameof(RollenkarteViewModel.GehaltAenderbar));
        lohn.Bind(IsVisibleProperty, new Binding(nameof(RollenkarteViewModel.ZeigeGehalt)));
        lohn.Children.Add(Text(nameof(RollenkarteViewModel.Nettolohn)));
        lohn.Children.Add(Text(nameof(RollenkarteViewModel.Gehaltshinweis)));
        blatt.Children.Add(lohn);

        var gruppen = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<RechtGruppe>((_, _) =>
            {
                var gruppe = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
                var kopf = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
                var name = new Button { Theme = Thema("PsQuietButton") };
                name.Bind(ContentControl.ContentProperty, new Binding(nameof(RechtGruppe.Name)));
                name.Bind(Button.CommandProperty, new Binding("KlappCommand"));
                kopf.Children.Add(name);
                var zaehler = Text(nameof(RechtGruppe.Zaehler));
                zaehler.VerticalAlignment = VerticalAlignment.Center;
                kopf.Children.Add(zaehler);
                var alle = new Button { Theme = Thema("PsQuietButton") };
                alle.Bind(ContentControl.ContentProperty, new Binding(nameof(RechtGruppe.AlleText)));
                alle.Bind(Button.CommandProperty, new Binding("SchalteAlleCommand"));
                alle.Bind(IsVisibleProperty, new Binding(nameof(RechtGruppe.Aenderbar)));
                kopf.Children.Add(alle);
                gruppe.Children.Add(kopf);
                var haken = new ItemsControl
                {
                    Margin = new Thickness(12, 2, 0, 0),
                    ItemTemplate = new FuncDataTemplate<RechtHaken>((_, _) => BaueRechtHaken()),
                };
                haken.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(RechtGruppe.Haken)));
                haken.Bind(IsVisibleProperty, new Binding(nameof(RechtGruppe.Offen)));
                gruppe.Children.Add(haken);
                return gruppe;
            }),
        };
        gruppen.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(RollenkarteViewModel.Rechtegruppen)));
        blatt.Children.Add(gruppen);

        var knoepfe = new WrapPanel();
        knoepfe.Children.Add(Knopf("Speichern", "PsPrimaryButton", "SpeichereCommand", nameof(RollenkarteViewModel.Aenderbar)));
        knoepfe.Children.Add(Knopf("Als Startrolle festlegen", "PsQuietButton", "SetzeStartrolleCommand", nameof(RollenkarteViewModel.KannStartrolleWerden)));
        var loeschen = Knopf(null, "PsGefahrButton", "LoescheCommand", nameof(RollenkarteViewModel.Loeschbar));
        loeschen.Bind(ContentControl.ContentProperty, new Binding(nameof(RollenkarteViewModel.Loeschknopftext)));
        knoepfe.Children.Add(loeschen);
        blatt.Children.Add(knoepfe);
        var hinweis = Text(nameof(RollenkarteViewModel.Loeschhinweis));
        hinweis.Bind(IsVisibleProperty, new Binding(nameof(RollenkarteViewModel.Aenderbar)));
        blatt.Children.Add(hinweis);
        karte.Children.Add(blatt);

        return new Border
        {
            Margin = new Thickness(0, 0, 0, 6),
            Padding = new Thickness(12, 8),
            CornerRadius = new CornerRadius(12),
            Background = this.FindResource("PsBrushSurface") as IBrush,
            Child = karte,
        };
    }

    private ControlTheme? Thema(string schluessel) => this.FindResource(schluessel) as ControlTheme;

    private TextBlock Text(string pfad)
    {
        var text = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding(pfad));
        return text;
    }

    /// <summary>Ein beschriftetes Eingabefeld, zweiseitig gebunden, nur änderbar, wenn <paramref name="aenderbar"/> stimmt.</summary>
    private StackPanel Feld(string titel, string pfad, string aenderbar)
    {
        var feld = new StackPanel();
        feld.Children.Add(new TextBlock { Theme = Thema("PsMessname"), Text = Uebersetzung.Text(titel) });
        var eingabe = new TextBox { Theme = Thema("PsTextBox"), MaxWidth = 320, HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 200 };
        eingabe.Bind(TextBox.TextProperty, new Binding(pfad) { Mode = BindingMode.TwoWay });
        eingabe.Bind(IsEnabledProperty, new Binding(aenderbar));
        feld.Children.Add(eingabe);
        return feld;
    }

    private Button Knopf(string? text, string thema, string befehl, string sichtbar)
    {
        var knopf = new Button { Theme = Thema(thema), Margin = new Thickness(0, 4, 8, 0), Content = text is null ? null : Uebersetzung.Text(text) };
        knopf.Bind(Button.CommandProperty, new Binding(befehl));
        knopf.Bind(IsVisibleProperty, new Binding(sichtbar));
        return knopf;
    }

    private void LegeThemenAn()
    {
        if (Resources.ContainsKey("PlKnopf"))
            return;
        Resources["PlKnopf"] = ErstelleKnopfStil();
        Resources["PlRollenknopf"] = ChipKnopfThemaBauen();
        Resources["PlWahl"] = ErzeugeWahlThema();
        Resources["PlChip"] = ErzeugeKompaktWahlThema();
        // Was die Rollenzeile aus Build_43 nachschlägt: Pfeilknöpfe, Strichbilder und die Mitgliederreihe.
        Resources["PlPfeil"] = ErzeugeKnopfThema();
        Resources["PlStrich"] = ErstelleSymbolStil();
        Resources["PlBildSchloss"] = SchlossGeometrie();
        Resources["PlBildHoch"] = PfeilHochGeometrie();
        Resources["PlBildRunter"] = PfeilRunterGeometrie();
        Resources["PlWaagerecht"] = new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal });
        Filterliste.Theme = ChipListeThemaBauen();
        Mitgliederliste.ItemContainerTheme = ErzeugeWahlThema();
    }

    private partial class XamlClosure_51
    {
        private static XamlIlContext.Context<PersonalAnsicht> CreateContext(IServiceProvider dienste) => new(dienste);

        /// <summary>Die Mitgliedskarte in der Rollenzeile von Build_43: der Name im Rand der Rollenfarbe.</summary>
        private static object Build_44(IServiceProvider dienste) => new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(9, 2),
            Margin = new Thickness(0, 0, 6, 0),
            BorderThickness = new Thickness(1),
            [!Border.BorderBrushProperty] = new Binding(nameof(MitgliedkarteViewModel.Rollenfarbe))
            {
                Converter = (IValueConverter)new StaticResourceExtension("PsRollenrand").ProvideValue(dienste)
            },
            Child = new TextBlock { FontSize = 11.5, FontWeight = FontWeight.SemiBold, [!TextBlock.TextProperty] = new Binding(nameof(MitgliedkarteViewModel.Name)) }
        };
    }
}
