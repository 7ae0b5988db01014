using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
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

        /// <summary>Die Karte einer geteilten Tour: Titel, Richtung, Art, Anteil, Schaden, Fahrer.</summary>
        private static object Build_31(IServiceProvider dienste)
        {
            var spalte = new StackPanel();
            foreach (var pfad in new[] { "Titel", "Richtungstext", "Arttext", "Anteiltext", "Schadentext", "Fahrertext" })
                spalte.Children.Add(new TextBlock { [!TextBlock.TextProperty] = new Avalonia.Data.Binding(pfad) });
            return spalte;
        }
    }
}
