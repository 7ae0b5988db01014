using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Die Zeilen, die UmfragenTeil.Oberflaeche aufruft und die kein anderes Stück baut.</summary>
public partial class UmfragenTeil
{
	static Panel BaueAuswertungsPanel() => new WrapPanel();

	static Control BaueUmfragezeile()
	{
		var zeile = new StackPanel();
		zeile.Children.Add(new TextBlock { [!TextBlock.TextProperty] = new Binding("Titel") });
		zeile.Children.Add(new TextBlock { FontSize = 11.5, [!TextBlock.TextProperty] = new Binding("Stand") });
		return zeile;
	}

	/// <summary>Eine Frage der neuen Umfrage, wie XamlClosure_31.BaueFrage sie baut.</summary>
	Control BaueNeueFrage()
	{
		var dienste = new global::CompiledAvaloniaXaml.XamlIlContext.Context<UmfragenTeil>(null) { RootObject = this };
		dienste.PushParent(this);
		return (Control)XamlClosure_31.BaueFrage(dienste);
	}
}
