/*
 * Builds, in code, the hiring area of the personnel view: a hire button, then a bordered
 * confirmation panel holding a note with Cancel and Pay buttons. Each element is bound by path to
 * the inherited data context, so its KannAnheuern and BestaetigungOffen values decide what shows,
 * and the buttons only forward to its commands. Themes and brushes are looked up from resources
 * reachable from this control.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht : UserControl
{
	/// <summary>
	/// The service provider is used only by the text extensions that supply the Cancel and Pay
	/// labels.
	/// </summary>
	private Control ErstelleAnheuerBereich(IServiceProvider dienste)
	{
		var wurzel = new StackPanel
		{
			Margin = new Thickness(0, 4, 0, 0)
		};

		var anheuernKnopf = new Button
		{
			Theme = this.FindResource("PlKnopf") as ControlTheme,
			HorizontalAlignment = HorizontalAlignment.Left
		};
		anheuernKnopf.Bind(ContentControl.ContentProperty, new Binding("Angebot.KnopfText"));
		anheuernKnopf.Bind(Button.CommandProperty, new Binding("AnheuernBefehl"));
		anheuernKnopf.Bind(Visual.IsVisibleProperty, new Binding("KannAnheuern"));
		wurzel.Children.Add(anheuernKnopf);

		var bestaetigungsRahmen = new Border
		{
			Padding = new Thickness(12),
			CornerRadius = new CornerRadius(12),
			Background = this.FindResource("PsBrushFahrtZart") as IBrush,
			BorderThickness = new Thickness(1),
			BorderBrush = this.FindResource("PsBrushFahrtRand") as IBrush
		};
		// The two visibility bindings are independent; nothing here stops the hire button and this
		// panel from showing together.
		bestaetigungsRahmen.Bind(Visual.IsVisibleProperty, new Binding("BestaetigungOffen"));
		wurzel.Children.Add(bestaetigungsRahmen);

		var inhalt = new StackPanel();
		bestaetigungsRahmen.Child = inhalt;

		var hinweis = new TextBlock
		{
			Theme = this.FindResource("PsMessname") as ControlTheme,
			FontSize = 12.5,
			TextWrapping = TextWrapping.Wrap,
			Foreground = this.FindResource("PsBrushTextPrimary") as IBrush
		};
		hinweis.Bind(TextBlock.TextProperty, new Binding("Angebot.BestaetigungText"));
		inhalt.Children.Add(hinweis);

		var knopfLeiste = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Margin = new Thickness(0, 10, 0, 0)
		};
		inhalt.Children.Add(knopfLeiste);

		var abbrechenKnopf = new Button
		{
			Theme = this.FindResource("PlKnopf") as ControlTheme,
			Content = new TextExtension("Abbrechen").ProvideValue(dienste)
		};
		abbrechenKnopf.Bind(Button.CommandProperty, new Binding("AbbrechenBefehl"));
		knopfLeiste.Children.Add(abbrechenKnopf);

		var zahlenKnopf = new Button
		{
			Theme = this.FindResource("PsPrimaryButton") as ControlTheme,
			Margin = new Thickness(8, 0, 0, 0),
			Padding = new Thickness(18, 6, 18, 6),
			Content = new TextExtension("Zahlen").ProvideValue(dienste)
		};
		zahlenKnopf.Bind(Button.CommandProperty, new Binding("ZahlenBefehl"));
		knopfLeiste.Children.Add(zahlenKnopf);

		// Only the outer panel is returned; every other element hangs beneath it.
		return wurzel;
	}
}
