using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Hängt die Filterknöpfe (FahrtenTeil.Filterchips: FahrtenPanelVorlage, FahrtVorlage) an die Reihe über der Liste.</summary>
public partial class FahrtenTeil
{
	protected override void OnInitialized()
	{
		base.OnInitialized();
		Filterchips.ItemsPanel = FahrtenPanelVorlage;
		Filterchips.ItemTemplate = FahrtVorlage;
	}
}
