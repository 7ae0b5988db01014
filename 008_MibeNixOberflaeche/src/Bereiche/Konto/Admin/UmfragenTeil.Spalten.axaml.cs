/*
 * Builds a five-column card board in code rather than in markup, providing both the strip that
 * holds the columns and each column inside it. BaueSpaltenleiste returns the host panel, and each
 * BaueSpalte call returns one framed column with a header, an empty hint and a card list. All
 * three parts bind by path to the DataContext the column later receives, which must offer Titel,
 * Anzahl, Leer and Karten. Brushes and fonts are applied through SetzeRessource.
 */
using MibeNix.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class UmfragenTeil : UserControl
{
	private static Panel BaueSpaltenleiste ()
	{
		// One row of five equal cells, so each added column gets a fifth of the strip's width.
		return new UniformGrid { Rows = 1, Columns = 5 };
	}

	private Control BaueSpalte ()
	{
		var spalte = new Border {
			Margin = new Thickness (0, 0, 10, 0),
			Padding = new Thickness (10),
			CornerRadius = new CornerRadius (14),
			BorderThickness = new Thickness (1)
		};
		SetzeRessource (spalte, Border.BorderBrushProperty, "PsBrushBorder");
		SetzeRessource (spalte, Border.BackgroundProperty, "PsBrushSurface");

		// The Auto row gives the header only the height it needs. The star row takes the rest,
		// which bounds the scroll area's height so it can scroll rather than grow.
		var raster = new Grid { RowDefinitions = new RowDefinitions ("Auto,*") };
		spalte.Child = raster;

		var kopf = new DockPanel { Margin = new Thickness (4, 2, 4, 10) };
		Grid.SetRow (kopf, 0);
		raster.Children.Add (kopf);

		var zaehler = new Border {
			CornerRadius = new CornerRadius (4),
			Padding = new Thickness (8, 1, 8, 1),
			BorderThickness = new Thickness (1),
			VerticalAlignment = VerticalAlignment.Center
		};
		// The counter is docked right and added before the title because a DockPanel lets its last
		// child fill the remaining space. Reversing the order would let the counter take that
		// space.
		DockPanel.SetDock (zaehler, Dock.Right);
		SetzeRessource (zaehler, Border.BorderBrushProperty, "PsBrushBorder");
		kopf.Children.Add (zaehler);

		var zaehlerText = new TextBlock { FontSize = 11 };
		SetzeRessource (zaehlerText, TextBlock.FontFamilyProperty, "PsFont");
		SetzeRessource (zaehlerText, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
		// Bindings without a source resolve against the column's DataContext, so nothing shows
		// until one is set.
		zaehlerText.Bind (TextBlock.TextProperty, new Binding ("Anzahl"));
		zaehler.Child = zaehlerText;

		var titel = new TextBlock {
			FontSize = 14,
			FontWeight = FontWeight.SemiBold,
			VerticalAlignment = VerticalAlignment.Center
		};
		SetzeRessource (titel, TextBlock.FontFamilyProperty, "PsFont");
		SetzeRessource (titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
		titel.Bind (TextBlock.TextProperty, new Binding ("Titel"));
		kopf.Children.Add (titel);

		var leerHinweis = new Border {
			VerticalAlignment = VerticalAlignment.Top,
			CornerRadius = new CornerRadius (10),
			Padding = new Thickness (6, 18, 6, 18),
			BorderThickness = new Thickness (1)
		};
		Grid.SetRow (leerHinweis, 1);
		SetzeRessource (leerHinweis, Border.BorderBrushProperty, "PsBrushBorder");
		// Shares row 1 with the scroll area and sits above nothing else; only the bound "Leer"
		// flag decides whether the hint or an empty list is seen.
		leerHinweis.Bind (Visual.IsVisibleProperty, new Binding ("Leer"));
		raster.Children.Add (leerHinweis);

		var leerText = new TextBlock {
			FontSize = 12,
			HorizontalAlignment = HorizontalAlignment.Center,
			Text = "Hier ist gerade nichts."
		};
		SetzeRessource (leerText, TextBlock.FontFamilyProperty, "PsFont");
		SetzeRessource (leerText, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
		leerHinweis.Child = leerText;

		var rollbereich = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
		Grid.SetRow (rollbereich, 1);
		raster.Children.Add (rollbereich);

		var liste = new ItemsControl {
			ItemTemplate = new FuncDataTemplate<Umfragekarte> ((karte, _) => (Control)XamlClosure_31.BaueAntwortkarte (null!))
		};
		// Each element of Karten is rendered through the item template above, which is typed for
		// Umfragekarte items.
		liste.Bind (ItemsControl.ItemsSourceProperty, new Binding ("Karten"));
		rollbereich.Content = liste;

		return spalte;
	}

	private void SetzeRessource (AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
	{
		// Searches this control and its ancestors first, then the application, and treats a null
		// Application.Current as not found. A key found nowhere leaves the property unchanged. A
		// found value is set once, not kept bound to the resource.
		if (this.TryFindResource (schluessel, out var wert) || (Application.Current?.TryFindResource (schluessel, out wert) ?? false))
			ziel.SetValue (eigenschaft, wert);
	}
}
