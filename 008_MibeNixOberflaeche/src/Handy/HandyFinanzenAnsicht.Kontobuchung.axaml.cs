/*
 * Builds the display row for one booking in code, with every text bound to the row's data context.
 * A star column on the left takes the remaining width and stacks the description, category and
 * account name. An auto-sized column on the right stacks the amount and the timestamp.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyFinanzenAnsicht : UserControl
{
	private Control ErstelleBuchungsZeile()
	{
		Grid raster = new Grid
		{
			ColumnDefinitions = new ColumnDefinitions
			{
				new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
				new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto))
			},
			Margin = new Thickness(0, 2, 0, 2)
		};

		StackPanel links = new StackPanel
		{
			Margin = new Thickness(0, 0, 10, 0),
			VerticalAlignment = VerticalAlignment.Center
		};
		raster.Children.Add(links);

		TextBlock beschreibung = new TextBlock
		{
			Theme = SucheThema("PsBody"),
			FontSize = 13.5,
			TextWrapping = TextWrapping.Wrap
		};
		beschreibung.Bind(TextBlock.TextProperty, new Binding("Buchung.Beschreibung"));
		links.Children.Add(beschreibung);

		TextBlock kategorie = new TextBlock
		{
			Theme = SucheThema("Klein")
		};
		kategorie.Bind(TextBlock.TextProperty, new Binding("Buchung.Kategorie"));
		links.Children.Add(kategorie);

		TextBlock konto = new TextBlock
		{
			Theme = SucheThema("Klein"),
			Foreground = this.FindResource("PsBrushAccent") as IBrush
		};
		konto.Bind(TextBlock.TextProperty, new Binding("KontoName"));
		links.Children.Add(konto);

		StackPanel rechts = new StackPanel
		{
			VerticalAlignment = VerticalAlignment.Center
		};
		Grid.SetColumn(rechts, 1);
		raster.Children.Add(rechts);

		TextBlock betrag = new TextBlock
		{
			HorizontalAlignment = HorizontalAlignment.Right,
			FontSize = 14,
			FontWeight = FontWeight.SemiBold
		};
		betrag.Classes.Add("betrag");
		// Adds the "einnahme" class while Buchung.IstEinnahme is true and removes it while false,
		// so styles can tell income amounts apart.
		betrag.BindClass("einnahme", new Binding("Buchung.IstEinnahme"), null!);
		// If the key is missing or isn't a FontFamily, the amount keeps its inherited font.
		if (this.FindResource("PsFont") is FontFamily schrift)
		{
			betrag.FontFamily = schrift;
		}
		betrag.Bind(TextBlock.TextProperty, new Binding("BetragAnzeige"));
		rechts.Children.Add(betrag);

		TextBlock zeitpunkt = new TextBlock
		{
			Theme = SucheThema("Klein"),
			HorizontalAlignment = HorizontalAlignment.Right
		};
		// Formats the timestamp as day.month.year followed by 24-hour hours:minutes, with two
		// digits each and a four-digit year.
		zeitpunkt.Bind(TextBlock.TextProperty, new Binding("Buchung.Zeitpunkt")
		{
			StringFormat = "{0:dd.MM.yyyy HH:mm}"
		});
		rechts.Children.Add(zeitpunkt);

		return raster;
	}

	/// <summary>
	/// Yields null when the key is missing or the resource isn't a ControlTheme, so the TextBlock
	/// keeps its default theme.
	/// </summary>
	private ControlTheme? SucheThema(string schluessel)
	{
		return this.FindResource(schluessel) as ControlTheme;
	}
}
