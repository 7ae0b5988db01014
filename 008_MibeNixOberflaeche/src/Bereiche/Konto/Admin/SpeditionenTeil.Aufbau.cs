using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Hängt die Firmenkarte an die Liste und legt die Ressourcen an, die sie liest.</summary>
public partial class SpeditionenTeil
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Resources["Flottenbild"] = ErzeugeFlottenbalkenVorlage();
        Resources["Firmenband"] = ErzeugeAkzentVerlauf();
        Firmenliste.ItemTemplate = new FuncDataTemplate<Speditionskarte>((_, _) => BaueFirmenkarte());
    }
}
