/*
 * Builds in code the view for a partnership request that is still open. A three-column grid holds
 * the user's own card, a middle arrow with the request date, and a dimmed partner card, and a
 * wrapping hint text sits below the grid. Theme resources are attached through SetzeRessource as
 * live observables. Data comes through Binde from compiled binding paths. AusAnsichtsmodell reads
 * from the enclosing PartnerschaftAnsicht's view model, while Pfad reads from each element's own
 * data context. The same service provider flows into every binding and text extension.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
	/// <summary>
	/// Returns the root StackPanel typed as object. dienste is handed to every ProvideValue call so
	/// that bindings and texts resolve against the same provider.
	/// </summary>
	private static object BaueOffeneAnfrage(IServiceProvider dienste)
	{
		var wurzel = new StackPanel();

		// The two star columns split the leftover width equally, so both cards stay the same
		// width. The Auto middle column only takes what the arrow and date text need.
		var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*") };
		wurzel.Children.Add(raster);

		var eigeneKarte = new Border
		{
			Padding = new Thickness(12, 14),
			CornerRadius = new CornerRadius(14)
		};
		Grid.SetColumn(eigeneKarte, 0);
		// The background is bound to the resource rather than read once, so a later change to
		// PsBrushInputBg reaches the card.
		SetzeRessource(eigeneKarte, Border.BackgroundProperty, "PsBrushInputBg");
		raster.Children.Add(eigeneKarte);

		var eigenerInhalt = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
		eigeneKarte.Child = eigenerInhalt;

		var eigenesSiegel = new Border();
		SetzeRessource(eigenesSiegel, StyledElement.ThemeProperty, "Siegelgross");
		eigenerInhalt.Children.Add(eigenesSiegel);

		var eigenesSiegelRaster = new Grid();
		eigenesSiegel.Child = eigenesSiegelRaster;

		var eigenesLogo = new Image { Margin = new Thickness(7) };
		SetzeRessource(eigenesLogo, StyledElement.ThemeProperty, "Logobild");
		Bildquelle.SetBreite(eigenesLogo, 120);
		Binde(eigenesLogo, Bildquelle.AdresseProperty,
			new CompiledBindingExtension(AusAnsichtsmodell(XamlIlHelpers.PartnerschaftEigenesLogo())) { Converter = Partnerschaftswandler.Logoadresse },
			dienste);
		eigenesSiegelRaster.Children.Add(eigenesLogo);

		var eigenesKuerzel = new TextBlock { FontSize = 15 };
		SetzeRessource(eigenesKuerzel, StyledElement.ThemeProperty, "Siegeltext");
		Binde(eigenesKuerzel, TextBlock.TextProperty,
			new CompiledBindingExtension(AusAnsichtsmodell(XamlIlHelpers.PartnerschaftEigenerTag())),
			dienste);
		// The tag shares one grid cell with the logo and is shown only when the view model's own
		// logo address is null or empty.
		Binde(eigenesKuerzel, Visual.IsVisibleProperty,
			new CompiledBindingExtension(AusAnsichtsmodell(XamlIlHelpers.PartnerschaftEigenesLogo())) { Converter = StringConverters.IsNullOrEmpty },
			dienste);
		eigenesSiegelRaster.Children.Add(eigenesKuerzel);

		var eigenerName = new TextBlock
		{
			Margin = new Thickness(0, 8, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Center,
			FontSize = 13
		};
		SetzeRessource(eigenerName, StyledElement.ThemeProperty, "Briefname");
		Binde(eigenerName, TextBlock.TextProperty,
			new CompiledBindingExtension(AusAnsichtsmodell(XamlIlHelpers.PartnerschaftSpedition())),
			dienste);
		eigenerInhalt.Children.Add(eigenerName);

		var mitte = new StackPanel
		{
			Margin = new Thickness(14, 0),
			VerticalAlignment = VerticalAlignment.Center
		};
		Grid.SetColumn(mitte, 1);
		raster.Children.Add(mitte);

		var pfeil = new Path
		{
			Width = 26,
			Height = 26,
			HorizontalAlignment = HorizontalAlignment.Center,
			Stretch = Stretch.Uniform,
			StrokeThickness = 1.8,
			StrokeLineCap = PenLineCap.Round,
			StrokeJoin = PenLineJoin.Round
		};
		SetzeRessource(pfeil, Shape.StrokeProperty, "PsBrushAccentBright");
		SetzeRessource(pfeil, Path.DataProperty, "BildRaus");
		mitte.Children.Add(pfeil);

		var angefragt = new TextBlock
		{
			Margin = new Thickness(0, 6, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Center,
			FontSize = 11
		};
		SetzeRessource(angefragt, StyledElement.ThemeProperty, "PsMessname");
		// The path reads Anfrage and then Gestellt on the element's data context. The format
		// prints the value as two-digit day, two-digit month and four-digit year after "angefragt
		// am".
		Binde(angefragt, TextBlock.TextProperty,
			new CompiledBindingExtension(Pfad(XamlIlHelpers.PartneranfragekarteAnfrage(), XamlIlHelpers.PartneranfrageGestellt()))
			{
				// The format string passes through TextExtension before use, and the cast expects
				// that call to return a string.
				StringFormat = (string)new TextExtension("angefragt am {0:dd.MM.yyyy}").ProvideValue(dienste)
			},
			dienste);
		mitte.Children.Add(angefragt);

		// The 0.75 opacity dims the whole partner card, including its logo, tag and texts,
		// relative to the own card.
		var partnerKarte = new Border
		{
			Padding = new Thickness(12, 14),
			CornerRadius = new CornerRadius(14),
			Opacity = 0.75
		};
		Grid.SetColumn(partnerKarte, 2);
		SetzeRessource(partnerKarte, Border.BackgroundProperty, "PsBrushInputBg");
		raster.Children.Add(partnerKarte);

		var partnerInhalt = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
		partnerKarte.Child = partnerInhalt;

		var partnerSiegel = new Border();
		SetzeRessource(partnerSiegel, StyledElement.ThemeProperty, "Siegelgross");
		partnerInhalt.Children.Add(partnerSiegel);

		var partnerSiegelRaster = new Grid();
		partnerSiegel.Child = partnerSiegelRaster;

		var partnerLogo = new Image { Margin = new Thickness(7) };
		SetzeRessource(partnerLogo, StyledElement.ThemeProperty, "Logobild");
		Bildquelle.SetBreite(partnerLogo, 120);
		Binde(partnerLogo, Bildquelle.AdresseProperty,
			new CompiledBindingExtension(Pfad(XamlIlHelpers.PartneranfragekarteLogoUrl())) { Converter = Partnerschaftswandler.Logoadresse },
			dienste);
		// Together with the tag binding below, this makes logo and tag mutually exclusive on the
		// partner side. A non-empty LogoUrl shows only the logo, and an empty or null one shows
		// only the tag.
		Binde(partnerLogo, Visual.IsVisibleProperty,
			new CompiledBindingExtension(Pfad(XamlIlHelpers.PartneranfragekarteLogoUrl())) { Converter = StringConverters.IsNotNullOrEmpty },
			dienste);
		partnerSiegelRaster.Children.Add(partnerLogo);

		var partnerKuerzel = new TextBlock { FontSize = 15 };
		SetzeRessource(partnerKuerzel, StyledElement.ThemeProperty, "Siegeltext");
		Binde(partnerKuerzel, TextBlock.TextProperty,
			new CompiledBindingExtension(Pfad(XamlIlHelpers.PartneranfragekarteTag())),
			dienste);
		Binde(partnerKuerzel, Visual.IsVisibleProperty,
			new CompiledBindingExtension(Pfad(XamlIlHelpers.PartneranfragekarteLogoUrl())) { Converter = StringConverters.IsNullOrEmpty },
			dienste);
		partnerSiegelRaster.Children.Add(partnerKuerzel);

		var partnerName = new TextBlock
		{
			Margin = new Thickness(0, 8, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Center,
			FontSize = 13
		};
		SetzeRessource(partnerName, StyledElement.ThemeProperty, "Briefname");
		Binde(partnerName, TextBlock.TextProperty,
			new CompiledBindingExtension(Pfad(XamlIlHelpers.PartneranfragekarteName())),
			dienste);
		partnerInhalt.Children.Add(partnerName);

		var mitglieder = new TextBlock
		{
			Margin = new Thickness(0, 4, 0, 0),
			HorizontalAlignment = HorizontalAlignment.Center
		};
		SetzeRessource(mitglieder, StyledElement.ThemeProperty, "PsMessname");
		Binde(mitglieder, TextBlock.TextProperty,
			new CompiledBindingExtension(Pfad(XamlIlHelpers.PartneranfragekarteMitglieder()))
			{
				// {0} receives the Mitglieder value. With the format as written, 12 members would
				// appear as "12 Mitglieder".
				StringFormat = (string)new TextExtension("{0} Mitglieder").ProvideValue(dienste)
			},
			dienste);
		partnerInhalt.Children.Add(mitglieder);

		var hinweis = new TextBlock
		{
			Margin = new Thickness(0, 14, 0, 0),
			TextWrapping = TextWrapping.Wrap
		};
		SetzeRessource(hinweis, StyledElement.ThemeProperty, "PsMessname");
		hinweis.Text = (string?)new TextExtension("Die Anfrage wartet auf Antwort. Rechts unter Gesendet könnt ihr schreiben oder sie zurückziehen.").ProvideValue(dienste);
		// The hint is added to wurzel rather than the grid, so it spans the full width below all
		// three columns.
		wurzel.Children.Add(hinweis);

		return wurzel;
	}

	private static void SetzeRessource(StyledElement ziel, AvaloniaProperty eigenschaft, string schluessel)
	{
		// GetResourceObservable pushes the resource's current value and any later change, so the
		// property follows resource or theme switches instead of holding a one-time lookup.
		ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
	}

	private static void Binde(AvaloniaObject ziel, AvaloniaProperty eigenschaft, CompiledBindingExtension bindung, IServiceProvider dienste)
	{
		// ProvideValue turns the extension into a binding for this provider, and Bind attaches it
		// to the target property.
		ziel.Bind(eigenschaft, bindung.ProvideValue(dienste));
	}

	private static CompiledBindingPath AusAnsichtsmodell(IPropertyInfo eigenschaft)
	{
		// Ancestor level 0 selects the nearest PartnerschaftAnsicht above the element. Its
		// DataContext is read as an Avalonia property, cast to PartnerschaftViewModel, and then
		// the requested property is read through change notification so that updates propagate.
		return new CompiledBindingPathBuilder()
			.Ancestor(typeof(PartnerschaftAnsicht), 0)
			.Property(DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
			.TypeCast<PartnerschaftViewModel>()
			.Property(eigenschaft, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
			.Build();
	}

	private static CompiledBindingPath Pfad(params IPropertyInfo[] eigenschaften)
	{
		// Without an ancestor step, the path starts at the element's own DataContext. Each
		// property is read on the result of the previous one, so (Anfrage, Gestellt) yields
		// Anfrage.Gestellt, and an empty argument list builds a path with no property steps.
		var builder = new CompiledBindingPathBuilder();
		foreach (var eigenschaft in eigenschaften)
		{
			builder = builder.Property(eigenschaft, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor);
		}
		return builder.Build();
	}
}
