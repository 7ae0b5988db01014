using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Die Zeilen, die UmfragenTeil.2 aufruft und die kein anderes Stück baut.</summary>
public partial class UmfragenTeil
{
	static Panel BaueAuswertungsPanel() => new WrapPanel();

	static Control BaueKarte() => new TextBlock
	{
		Margin = new Thickness(0, 0, 0, 6),
		TextWrapping = Avalonia.Media.TextWrapping.Wrap,
		[!TextBlock.TextProperty] = new Binding("Text.Text")
	};

	static Control BaueUmfragezeile()
	{
		var zeile = new StackPanel();
		zeile.Children.Add(new TextBlock { [!TextBlock.TextProperty] = new Binding("Titel") });
		zeile.Children.Add(new TextBlock { FontSize = 11.5, [!TextBlock.TextProperty] = new Binding("Stand") });
		return zeile;
	}

	Control BaueNeueFrage()
	{
		var zeile = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
		foreach (var (zeichen, befehl, darf) in new[] { ("↑", "FrageHochCommand", "KannHoch"), ("↓", "FrageRunterCommand", "KannRunter"), ("×", "FrageEntfernenCommand", null) })
		{
			var knopf = new Button
			{
				Theme = Vorlage("Adminknopf"),
				Margin = new Thickness(6, 0, 0, 0),
				Content = zeichen,
				[!Button.CommandProperty] = new Binding("DataContext." + befehl)
				{
					RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
				},
				[!Button.CommandParameterProperty] = new Binding()
			};
			if (darf != null)
				knopf[!InputElement.IsEnabledProperty] = new Binding(darf);
			DockPanel.SetDock(knopf, Dock.Right);
			zeile.Children.Add(knopf);
		}
		zeile.Children.Add(new TextBox
		{
			VerticalAlignment = VerticalAlignment.Center,
			[!TextBox.TextProperty] = new Binding("Text") { Mode = BindingMode.TwoWay }
		});
		return zeile;
	}
}
