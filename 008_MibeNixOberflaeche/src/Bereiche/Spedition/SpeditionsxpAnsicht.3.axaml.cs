/*
 * Builds the controls for one selectable option in code. A themed Button gets its classes, command
 * and content from the bound item, and holds a stacked icon, label and lock notice. A second
 * method wraps option controls in a data template for Xpoption items. Themes and templates are
 * looked up as resources from this control.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Ansicht der Xp-Optionen: jede Option erscheint als Schaltfläche mit
/// einem 26 Pixel großen Symbol, der Beschriftung darunter und einem
/// Sperrhinweis, solange die Option gesperrt ist.
/// </summary>
public partial class SpeditionsxpAnsicht : UserControl
{
	public SpeditionsxpAnsicht()
	{
		InitializeComponent();
	}

	private Control BaueXpOptionsknopf()
	{
		var knopf = new Button();
		knopf.Theme = this.FindResource("XpOptionsknopf") as ControlTheme;
		// The classes gewaehlt and gesperrt follow IstGewaehlt and IstGesperrt, so the theme can
		// style the selected and locked states.
		knopf.BindClass("gewaehlt", new Binding("IstGewaehlt"), null!);
		knopf.BindClass("gesperrt", new Binding("IstGesperrt"), null!);
		knopf.Bind(Button.CommandProperty, new Binding("WaehlenCommand"));

		var stapel = new StackPanel
		{
			HorizontalAlignment = HorizontalAlignment.Center
		};
		knopf.Content = stapel;

		var symbol = new Avalonia.Controls.Shapes.Path();
		stapel.Children.Add(symbol);
		symbol.Classes.Add("symbolform");
		symbol.BindClass("gewaehlt", new Binding("IstGewaehlt"), null!);
		symbol.Width = 26d;
		symbol.Height = 26d;
		// Uniform stretch scales the converted geometry to fit the 26 by 26 box without
		// distortion.
		symbol.Stretch = Stretch.Uniform;
		symbol.HorizontalAlignment = HorizontalAlignment.Center;
		symbol.Bind(Avalonia.Controls.Shapes.Path.DataProperty, new Binding("Symbol")
		{
			Converter = Pfadgeometrie.Wert
		});

		var beschriftung = new TextBlock();
		stapel.Children.Add(beschriftung);
		beschriftung.Theme = this.FindResource("XpOptionstext") as ControlTheme;
		beschriftung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));

		var sperrhinweis = new ContentControl();
		stapel.Children.Add(sperrhinweis);
		// An empty Binding passes the whole data item as content, so the Sperrzeile template
		// receives the option itself.
		sperrhinweis.Bind(ContentControl.ContentProperty, new Binding());
		sperrhinweis.ContentTemplate = this.FindResource("Sperrzeile") as IDataTemplate;
		sperrhinweis.Bind(IsVisibleProperty, new Binding("IstGesperrt"));

		return knopf;
	}

	private IDataTemplate BaueXpOptionsvorlage()
	{
		// Both factory arguments are ignored, so each item gets newly built controls whose
		// bindings resolve against that item as data context.
		return new FuncDataTemplate<Xpoption>((_, _) => BaueXpOptionszeile());
	}
}
