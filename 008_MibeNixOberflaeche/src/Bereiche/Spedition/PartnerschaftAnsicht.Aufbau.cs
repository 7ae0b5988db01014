using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using MibeNix.Contracts.Companies;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht
{
    /// <summary>Hängt die Bauteile an die Stellen der Ansicht; die Themen kommen beim Einhängen dazu.</summary>
    private void Verbinde()
    {
        Trefferliste.ItemTemplate = new FuncDataTemplate<CompanySummary>((_, _) => BaueTreffer());
        Eingangsliste.ItemTemplate = new FuncDataTemplate<PartneranfragekarteViewModel>((_, _) => BaueEingangsbrief());
        Ausgangsliste.ItemTemplate = ErzeugeAnfragekartenVorlage();
        Partnerwahl.ContentTemplate = new FuncDataTemplate<Partnerzeile>((_, _) => Partnerschaftskarte());
        Anfragewahl.ContentTemplate = new FuncDataTemplate<PartneranfragekarteViewModel>((_, _) => (Control)BaueOffeneAnfrage(new XamlIlContext.Context<PartnerschaftAnsicht>(null) { RootObject = this }));
        // Die geteilten Touren beider Richtungen: die Karte aus Build_30, mit den Knöpfen, die zu ihrer Seite gehören.
        GeteiltEingangsliste.ItemTemplate = (IDataTemplate)XamlClosure_50.Build_30(new XamlIlContext.Context<PartnerschaftAnsicht>(null) { RootObject = this });
        GeteiltAusgangsliste.ItemTemplate = GeteiltEingangsliste.ItemTemplate;
        AttachedToLogicalTree += (_, _) => LegeThemenAn();
    }

    private void LegeThemenAn()
    {
        if (Resources.ContainsKey("Tafel"))
            return;
        Resources["Tafel"] = ErstelleTafelThema();
        Resources["Beschriftung"] = ErstelleBeschriftungThema();
        Resources["Hinweistext"] = ErstelleMessnameThema();
        Resources["Reihe"] = ErstelleAbteilungsrahmenThema();
        Resources["Brief"] = ErstelleKartenThema();
        Resources["Briefname"] = ErstelleTitelThema();
        Resources["Briefnachricht"] = ErzeugeKastenThema();
        Resources["Siegel"] = ErstelleSymbolrahmenThema();
        Resources["Siegelgross"] = ErstelleGrossesSiegelThema();
        Resources["Siegeltext"] = ErstelleSiegeltextThema();
        Resources["Partnerpunkt"] = ErzeugeStatuspunktThema();
        Resources["Kippschalter"] = Ressource("PsCheckBox");
        Resources["BildRaus"] = ErzeugePfeilVor();
        Resources["Briefkopf"] = XamlClosure_50.Build_28(new XamlIlContext.Context<PartnerschaftAnsicht>(null) { RootObject = this });
        Resources["Gespraech"] = new FuncDataTemplate<PartneranfragekarteViewModel>((_, _) => NachrichtenBereichBauen());
        var dienste = new XamlIlContext.Context<PartnerschaftAnsicht>(null) { RootObject = this };
        dienste.PushParent(this);
        Resources["Kartenmarke"] = ErstelleStatusRahmenThema(dienste);
        Resources["Kartenmarkentext"] = ErstelleStatusTextThema(dienste);
    }

    /// <summary>Ein eingegangener Brief: darunter Annehmen und Ablehnen.</summary>
    private Control BaueEingangsbrief()
    {
        var entscheid = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Avalonia.Thickness(0, 0, 0, 12) };
        entscheid.Bind(IsVisibleProperty, VonAnsicht("DarfAnnehmen"));
        entscheid.Children.Add(Knopf("PsPrimaryButton", "Annehmen", "NimmAnCommand", true));
        var ablehnen = Knopf("PsQuietButton", "Ablehnen", "LehnAbCommand", true);
        ablehnen.Margin = new Avalonia.Thickness(8, 0, 0, 0);
        entscheid.Children.Add(ablehnen);
        return new StackPanel { Children = { BaueBrief(), entscheid } };
    }

    private partial class XamlClosure_50
    {
        private static XamlIlContext.Context<PartnerschaftAnsicht> CreateContext(IServiceProvider dienste) => new(dienste);

        /// <summary>
        /// Die Karte einer geteilten Tour: Titel, Richtung, Art, Anteil, Schaden, Stand, Fahrer; eingegangen mit Fahrerwahl,
        /// Annehmen und Ablehnen, gesendet mit Zurückziehen.
        /// </summary>
        private static object Build_31(IServiceProvider dienste)
        {
            var spalte = new StackPanel { Margin = new Avalonia.Thickness(0, 0, 0, 12) };
            foreach (var pfad in new[] { "Titel", "Richtungstext", "Arttext", "Anteiltext", "Schadentext", "Standtext", "Fahrertext" })
                spalte.Children.Add(new TextBlock { FontWeight = pfad == "Titel" ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal, [!TextBlock.TextProperty] = new Binding(pfad) });
            spalte.Children.Add(new ComboBox
            {
                MinWidth = 200, DisplayMemberBinding = new Binding("Name"),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Fahrer"),
                [!SelectingItemsControl.SelectedItemProperty] = new Binding("GewaehlterFahrer") { Mode = BindingMode.TwoWay },
                [!IsVisibleProperty] = new Binding("ZeigeFahrerwahl"),
            });
            spalte.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal, Spacing = 8, Margin = new Avalonia.Thickness(0, 6, 0, 0),
                [!IsVisibleProperty] = new Binding("KannAnnehmen"),
                Children = { Kartenknopf("PsPrimaryButton", "Annehmen", "NimmGeteiltAnCommand"), Kartenknopf("PsQuietButton", "Ablehnen", "LehneGeteiltAbCommand") },
            });
            var zurueckziehen = Kartenknopf("PsQuietButton", "Zurückziehen", "ZieheGeteiltZurueckCommand");
            zurueckziehen.Bind(IsVisibleProperty, new Binding("ZeigeZurueckziehen"));
            spalte.Children.Add(zurueckziehen);
            return spalte;
        }

        /// <summary>Ein Knopf der Karte: der Befehl liegt am Sichtmodell der Seite, die Karte ist sein Wert.</summary>
        private static Button Kartenknopf(string thema, string text, string befehl) => new()
        {
            Theme = Avalonia.Application.Current?.FindResource(thema) as Avalonia.Styling.ControlTheme,
            Margin = new Avalonia.Thickness(0, 6, 0, 0),
            Content = Uebersetzung.Text(text),
            [!Button.CommandProperty] = VonAnsicht(befehl),
            [!Button.CommandParameterProperty] = new Binding(),
        };
    }
}
