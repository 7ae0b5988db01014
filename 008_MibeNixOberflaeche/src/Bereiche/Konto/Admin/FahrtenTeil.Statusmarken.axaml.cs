/*
 * Builds parts of the control's visual tree in code rather than markup: overlapping status badges,
 * a timeline entry, and a wrapping panel for tiles. Brushes and the font are looked up by resource
 * key when the tree is built. Text, visibility and style classes are bound to properties of
 * whatever data context the tree receives.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class FahrtenTeil : UserControl
{
	private object? Ressource(string schluessel) => this.FindResource(schluessel);

	private Panel BaueKachelflaeche()
	{
		return new WrapPanel();
	}

	private Control BaueStatusmarken()
	{
		var raster = new Grid { Margin = new Thickness(0, 1, 3, 1) };
		// Both badges share the grid's single cell, and each shows only while its bound flag is
		// true. If both flags are true, the pause badge, added later, draws over the error badge.
		raster.Children.Add(BaueMarke("PsBrushDangerZart", "PsBrushDanger", "IstFehler"));
		raster.Children.Add(BaueMarke("PsBrushPauseZart", "PsBrushPause", "IstPausiert"));
		return raster;
	}

	private Border BaueMarke(string hintergrund, string vordergrund, string sichtbarPfad)
	{
		var text = new TextBlock { FontSize = 11 };
		text.SetValue(TextBlock.FontFamilyProperty, Ressource("PsFont"));
		text.SetValue(TextBlock.ForegroundProperty, Ressource(vordergrund));
		// Both badges bind the same Statustext, so they differ only in colours and in which flag
		// shows them.
		text.Bind(TextBlock.TextProperty, new Binding("Statustext"));

		var marke = new Border
		{
			CornerRadius = new CornerRadius(4),
			Padding = new Thickness(6, 1, 6, 1),
			Child = text
		};
		marke.SetValue(Border.BackgroundProperty, Ressource(hintergrund));
		marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
		return marke;
	}

	private Control BaueVerlaufseintrag()
	{
		var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("20,*") };

		// The 2 px line spans x 6–8 within the 20 px first column.
		var linie = new Border
		{
			Width = 2,
			Margin = new Thickness(6, 0, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Left
		};
		Grid.SetColumn(linie, 0);
		linie.SetValue(Border.BackgroundProperty, Ressource("PsBrushBorder"));
		raster.Children.Add(linie);

		// The 10 px dot spans x 2–12, so its centre at 7 sits on the line. Added after the line,
		// it draws on top, and its window-background stroke leaves a gap around it.
		var punkt = new Ellipse
		{
			Width = 10,
			Height = 10,
			Margin = new Thickness(2, 10, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Left,
			VerticalAlignment = VerticalAlignment.Top,
			StrokeThickness = 2
		};
		Grid.SetColumn(punkt, 0);
		punkt.SetValue(Shape.StrokeProperty, Ressource("PsBrushWindowBg"));
		// No fill is set here. The fixed class and the three flag-bound classes are what style
		// selectors can use to colour the dot.
		punkt.Classes.Add("punkt");
		punkt.BindClass("rot", new Binding("IstRot"), null);
		punkt.BindClass("gelb", new Binding("IstGelb"), null);
		punkt.BindClass("gruen", new Binding("IstGruen"), null);
		raster.Children.Add(punkt);

		var spalte = new StackPanel { Margin = new Thickness(0, 5, 0, 8) };
		Grid.SetColumn(spalte, 1);

		var zeit = new TextBlock { FontSize = 11.5 };
		zeit.SetValue(TextBlock.FontFamilyProperty, Ressource("PsFont"));
		zeit.SetValue(TextBlock.ForegroundProperty, Ressource("PsBrushTextMuted"));
		zeit.Bind(TextBlock.TextProperty, new Binding("Zeitpunkt"));
		spalte.Children.Add(zeit);

		var beschreibung = new TextBlock { FontSize = 13, TextWrapping = TextWrapping.Wrap };
		beschreibung.SetValue(TextBlock.FontFamilyProperty, Ressource("PsFont"));
		beschreibung.SetValue(TextBlock.ForegroundProperty, Ressource("PsBrushTextPrimary"));
		beschreibung.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));
		spalte.Children.Add(beschreibung);

		raster.Children.Add(spalte);
		return raster;
	}
}
