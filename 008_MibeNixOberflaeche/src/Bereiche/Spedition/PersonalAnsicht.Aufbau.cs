using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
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
        Rollenknoepfe.ItemTemplate = new FuncDataTemplate<Rollenknopf>((_, _) => (Control)XamlClosure_51.Build_40(dienste)!);
        Scheinkarten.ItemTemplate = new FuncDataTemplate<Scheinstand>((_, _) => (Control)XamlClosure_51.Build_41(dienste)!);
        AttachedToLogicalTree += (_, _) => LegeThemenAn();
    }

    private void LegeThemenAn()
    {
        if (Resources.ContainsKey("PlKnopf"))
            return;
        Resources["PlKnopf"] = ErstelleKnopfStil();
        Resources["PlRollenknopf"] = ChipKnopfThemaBauen();
        Resources["PlWahl"] = ErzeugeWahlThema();
        Resources["PlChip"] = ErzeugeKompaktWahlThema();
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
