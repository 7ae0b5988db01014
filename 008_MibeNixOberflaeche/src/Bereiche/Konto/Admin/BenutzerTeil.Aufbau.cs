using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Hängt den Schritt der Akte (XamlClosure_17.Build_9) an die Liste der Schritte.</summary>
public partial class BenutzerTeil
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Aktenschritte.ItemTemplate = new FuncDataTemplate<Aktenschrittknopf>((_, _) => BaueAktenschritt());
    }

    private Control BaueAktenschritt()
    {
        var dienste = new global::CompiledAvaloniaXaml.XamlIlContext.Context<BenutzerTeil>(null) { RootObject = this };
        dienste.PushParent(this);
        return (Control)XamlClosure_17.Build_9(dienste);
    }
}
