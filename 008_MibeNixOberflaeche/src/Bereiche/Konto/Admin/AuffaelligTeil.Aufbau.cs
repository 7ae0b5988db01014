using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Hängt die Stücke an ihre Listen: die Ansichtswahl (AuffaelligTeil.Ansichtswahl: ErstelleEintragsKnopf), die Filter des Bot-Verdachts
/// (AuffaelligTeil.Botfilter: BaueFilterKnopf), die Fahrtfälle (AuffaelligTeil.Fahrtfall: BaueFall) und die Bot-Fälle (AuffaelligTeil.Botfall: FallVorlage).
/// </summary>
public partial class AuffaelligTeil
{
	protected override void OnInitialized()
	{
		base.OnInitialized();
		Ansichten.ItemsPanel = new FuncTemplate<Panel?>(ErstelleAnsichtsflaeche);
		Ansichten.ItemTemplate = new FuncDataTemplate<Auffaelligansichtchip>((_, _) => ErstelleEintragsKnopf());
		Botfilter.ItemsPanel = new FuncTemplate<Panel?>(ErstelleBotfilterflaeche);
		Botfilter.ItemTemplate = new FuncDataTemplate<Botfilterchip>((_, _) => BaueFilterKnopf());
		Faelle.ItemTemplate = new FuncDataTemplate<Auffaelligkarte>((_, _) => BaueFall());
		Botfaelle.ItemTemplate = FallVorlage;
	}
}
