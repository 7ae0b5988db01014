using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Hängt den Schritt der Akte (XamlClosure_17.BaueSchritt) an die Liste der Schritte und die Knöpfe und Zeilen aus
/// BenutzerTeil.cs (Vorlagen) an die Eingriffe, die Verwarnvorlagen und den Finanzauszug.
/// </summary>
public partial class BenutzerTeil
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Aktenschritte.ItemTemplate = new FuncDataTemplate<Aktenschrittknopf>((_, _) => BaueAktenschritt());
        Eingriffe.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Vorlagen.KnopfleisteBauen());
        Eingriffe.ItemTemplate = new FuncDataTemplate<Benutzereingriffknopf>((_, _) => Vorlagen.AktionsknopfBauen());
        Verwarnvorlagen.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Vorlagen.KnopfleisteBauen());
        Verwarnvorlagen.ItemTemplate = new FuncDataTemplate<object>((_, _) => Vorlagen.KleinerKnopfBauen());
        Finanzliste.ItemTemplate = new FuncDataTemplate<string>((_, _) => Vorlagen.KopierbareZeileBauen());
        Buchungsliste.ItemTemplate = new FuncDataTemplate<string>((_, _) => Vorlagen.TrennzeileBauen());
    }

    private Control BaueAktenschritt()
    {
        var dienste = new global::CompiledAvaloniaXaml.XamlIlContext.Context<BenutzerTeil>(null) { RootObject = this };
        dienste.PushParent(this);
        return (Control)XamlClosure_17.BaueSchritt(dienste);
    }
}
