using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
///   Die Dispo-Ansicht auf dem Handy.
///   Zeigt Einträge als Karten mit farbig vorangestellter Abteilung;
///   geplante und überfällige Einträge sind farblich abgesetzt.
/// </summary>
public partial class HandyDispoAnsicht : UserControl
{
	private object? Ressource(string schluessel) =>
		this.FindResource(schluessel) ?? Application.Current?.FindResource(schluessel);

	/// <summary>Karte eines Eintrags in der Liste.</summary>
	private ControlTheme KartenThema()
	{
		var thema = new ControlTheme(typeof(Border));
		thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(14, 12, 14, 12)));
		thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10)));
		thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12)));
		thema.Setters.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushSidebar")));
		thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
		thema.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushBorder")));
		return thema;
	}

	/// <summary>Fließtext innerhalb einer Karte.</summary>
	private ControlTheme KartenTextThema()
	{
		var thema = new ControlTheme(typeof(TextBlock))
		{
			BasedOn = (ControlTheme?)Ressource("PsMessname")
		};
		thema.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12.5));
		thema.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
		return thema;
	}

	/// <summary>Überschrift eines Abschnitts.</summary>
	private ControlTheme AbschnittsTitelThema()
	{
		var thema = new ControlTheme(typeof(TextBlock))
		{
			BasedOn = (ControlTheme?)Ressource("Klein")
		};
		thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 12, 0, 5)));
		return thema;
	}

	/// <summary>Farbige Marke der Abteilung.</summary>
	private ControlTheme AbteilungsThema()
	{
		var thema = new ControlTheme(typeof(Border));
		thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(7, 2, 7, 2)));
		thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(6)));
		thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 6, 6)));
		thema.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
		thema.Setters.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushAbteilung")));
		thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
		thema.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushBorder")));
		return thema;
	}

	/// <summary>Über die ganze Breite antippbarer Eintrag.</summary>
	private ControlTheme EintragsKnopfThema()
	{
		var thema = new ControlTheme(typeof(ToggleButton));
		thema.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
		thema.Setters.Add(new Setter(Layoutable.MinHeightProperty, 44d));
		thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
		thema.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
		thema.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
		thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
		thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ToggleButton>((_, _) =>
		{
			var inhalt = new ContentPresenter();
			inhalt.Bind(ContentPresenter.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
			inhalt.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
			inhalt.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
			inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
			return inhalt;
		})));
		return thema;
	}

	/// <summary>Karte mit Statusfarbe: dringend, geplant oder überfällig.</summary>
	private ControlTheme StatusKartenThema()
	{
		var thema = new ControlTheme(typeof(Border));
		thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(14, 12, 14, 12)));
		thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12)));
		thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
		thema.Setters.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushDangerZart")));
		thema.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushDangerRand")));

		var geplant = new Style(x => x.Nesting().Class("geplant"));
		geplant.Setters.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushFahrtZart")));
		geplant.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushFahrtRand")));
		thema.Children.Add(geplant);

		var ueberfaellig = new Style(x => x.Nesting().Class("ueberfaellig"));
		ueberfaellig.Setters.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushUeberfaelligZart")));
		ueberfaellig.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushUeberfaelligRand")));
		thema.Children.Add(ueberfaellig);
		return thema;
	}

	/// <summary>Statustext in der passenden Farbe.</summary>
	private ControlTheme StatusTextThema()
	{
		var thema = new ControlTheme(typeof(TextBlock))
		{
			BasedOn = (ControlTheme?)Ressource("Klein")
		};
		thema.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
		thema.Setters.Add(new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushDanger")));

		var geplant = new Style(x => x.Nesting().Class("geplant"));
		geplant.Setters.Add(new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushFahrt")));
		thema.Children.Add(geplant);

		var ueberfaellig = new Style(x => x.Nesting().Class("ueberfaellig"));
		ueberfaellig.Setters.Add(new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushUeberfaellig")));
		thema.Children.Add(ueberfaellig);
		return thema;
	}
}
