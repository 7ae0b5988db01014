using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Themen und Vorlagen, die die Ansicht selbst baut, kommen nach dem Laden in ihre Ressourcen.</summary>
public partial class HandyAnsicht
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Resources["Handyreiter"] = ErstelleReiterThema();
        Resources["Handykarte"] = ErstelleKartenThema();
        Willkommensstufen.ItemTemplate = new FuncDataTemplate<Anmeldestufe>((_, _) => BaueStufe());
        Fehlerstufen.ItemTemplate = new FuncDataTemplate<Anmeldestufe>((_, _) => BaueStufe());
    }
}
