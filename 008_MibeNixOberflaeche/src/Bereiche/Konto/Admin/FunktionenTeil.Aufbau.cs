using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Hängt die Funktionskarte (FunktionenTeil.Funktionskarte) an die Liste und die Stufenkachel (FunktionenTeil.Stufenkachel) an die Leiter.</summary>
public partial class FunktionenTeil
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Funktionsliste.ItemTemplate = FunktionVorlage;
        Leiter.ItemTemplate = new FuncDataTemplate<Funktionsstufenfeld>((_, _) => BaueFunktionskachel());
    }
}
