/*
 * Builds, entirely in code, one row for an event group and returns it. The row is a bordered
 * six-column grid of texts and badges, bound by compiled bindings to properties of the row's data
 * context. Brushes, the font and the button theme follow resource keys rather than fixed values.
 * The closing button takes its command from the surrounding admin panel's view model and passes
 * the row's own data context as the parameter. One binding context, created first, is shared by
 * every local helper.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class EreignisseTeil : UserControl
{
	private partial class XamlClosure_22
	{
		/// <summary>
		/// Every call builds a new, independent control tree and returns its root Border typed as
		/// object.
		/// </summary>
		public static object BaueGruppenzeile(IServiceProvider serviceProvider)
		{
			// The helpers below capture this context, so every binding resolves against the same
			// service provider.
			var context = CreateContext(serviceProvider);

			BindingBase Inpc(IPropertyInfo property)
			{
				// The path is relative to the row's data context and is read through
				// property-change notifications, so the text updates when the group object raises
				// PropertyChanged.
				return new CompiledBindingExtension(new CompiledBindingPathBuilder()
					.Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
					.Build()).ProvideValue(context);
			}

			void Resource(Control control, AvaloniaProperty property, string key)
			{
				// The value follows the resource lookup from the control's place in the tree, so a
				// changed resource updates the control without rebuilding the row.
				control.Bind(property, control.GetResourceObservable(key));
			}

			TextBlock Text(double fontSize, string foreground)
			{
				var text = new TextBlock { FontSize = fontSize };
				Resource(text, TextBlock.FontFamilyProperty, "PsFont");
				Resource(text, TextBlock.ForegroundProperty, foreground);
				return text;
			}

			Border Badge(string borderBrush, IPropertyInfo visible, string foreground)
			{
				var badge = new Border
				{
					CornerRadius = new CornerRadius(4.0),
					Padding = new Thickness(8.0, 1.0, 8.0, 1.0),
					BorderThickness = new Thickness(1.0),
					HorizontalAlignment = HorizontalAlignment.Left,
					VerticalAlignment = VerticalAlignment.Center
				};
				Resource(badge, Border.BorderBrushProperty, borderBrush);
				// All four badges share one grid cell, so these visibility bindings decide which
				// badge shows; if several are visible, they overlap.
				badge.Bind(Visual.IsVisibleProperty, Inpc(visible));
				var text = Text(11.0, foreground);
				// Each badge shows the same text; only its brushes and visibility source differ.
				text.Bind(TextBlock.TextProperty, Inpc(CompiledAvaloniaXaml.XamlIlHelpers.GruppeUrsache()));
				badge.Child = text;
				return badge;
			}

			var root = new Border
			{
				Padding = new Thickness(6.0, 8.0, 6.0, 8.0),
				BorderThickness = new Thickness(0.0, 0.0, 0.0, 1.0)
			};
			// Only the bottom edge has thickness, which draws a single separator line under each
			// row.
			Resource(root, Border.BorderBrushProperty, "PsBrushBorder");

			var grid = new Grid();
			root.Child = grid;
			var columns = new ColumnDefinitions();
			columns.Capacity = 6;
			// Four fixed columns take 110 + 110 + 70 + 70 = 360 px, and the last column sizes to
			// the button. For an 800 px row minus 12 px padding, the star column gets 428 px less
			// the button width.
			columns.Add(new ColumnDefinition(new GridLength(110.0, GridUnitType.Pixel)));
			columns.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
			columns.Add(new ColumnDefinition(new GridLength(110.0, GridUnitType.Pixel)));
			columns.Add(new ColumnDefinition(new GridLength(70.0, GridUnitType.Pixel)));
			columns.Add(new ColumnDefinition(new GridLength(70.0, GridUnitType.Pixel)));
			columns.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
			grid.ColumnDefinitions = columns;

			var first = Text(13.0, "PsBrushTextPrimary");
			grid.Children.Add(first);
			Grid.SetColumn(first, 0);
			first.VerticalAlignment = VerticalAlignment.Top;
			first.Bind(TextBlock.TextProperty, Inpc(CompiledAvaloniaXaml.XamlIlHelpers.GruppeAmpelbereich()));

			var description = new StackPanel();
			grid.Children.Add(description);
			Grid.SetColumn(description, 1);
			description.Margin = new Thickness(0.0, 0.0, 12.0, 0.0);

			var title = Text(13.0, "PsBrushTextPrimary");
			description.Children.Add(title);
			title.TextWrapping = TextWrapping.Wrap;
			title.Bind(TextBlock.TextProperty, Inpc(CompiledAvaloniaXaml.XamlIlHelpers.GruppeTitel()));

			var detail = Text(12.0, "PsBrushTextQuiet");
			description.Children.Add(detail);
			detail.TextWrapping = TextWrapping.Wrap;
			detail.Bind(TextBlock.TextProperty, Inpc(CompiledAvaloniaXaml.XamlIlHelpers.GruppeUnterzeile()));
			// When this flag is false, the detail line collapses and the stack shows only the
			// title.
			detail.Bind(Visual.IsVisibleProperty, Inpc(CompiledAvaloniaXaml.XamlIlHelpers.GruppeHatUnterzeile()));

			var badges = new Grid();
			grid.Children.Add(badges);
			Grid.SetColumn(badges, 2);
			badges.VerticalAlignment = VerticalAlignment.Top;
			badges.Children.Add(Badge("PsBrushDangerRand", CompiledAvaloniaXaml.XamlIlHelpers.GruppeUrsacheRot(), "PsBrushDanger"));
			badges.Children.Add(Badge("PsBrushAccent", CompiledAvaloniaXaml.XamlIlHelpers.GruppeUrsacheCyan(), "PsBrushAccentBright"));
			badges.Children.Add(Badge("PsBrushPauseRand", CompiledAvaloniaXaml.XamlIlHelpers.GruppeUrsacheGelb(), "PsBrushPause"));
			badges.Children.Add(Badge("PsBrushBorder", CompiledAvaloniaXaml.XamlIlHelpers.GruppeUrsacheGrau(), "PsBrushTextQuiet"));

			var third = Text(13.0, "PsBrushTextPrimary");
			grid.Children.Add(third);
			Grid.SetColumn(third, 3);
			third.VerticalAlignment = VerticalAlignment.Top;
			third.Bind(TextBlock.TextProperty, Inpc(CompiledAvaloniaXaml.XamlIlHelpers.GruppeAnzahl()));

			var fourth = Text(13.0, "PsBrushTextPrimary");
			grid.Children.Add(fourth);
			Grid.SetColumn(fourth, 4);
			fourth.VerticalAlignment = VerticalAlignment.Top;
			fourth.Bind(TextBlock.TextProperty, Inpc(CompiledAvaloniaXaml.XamlIlHelpers.GruppeFahrer()));

			var button = new Button();
			grid.Children.Add(button);
			Grid.SetColumn(button, 5);
			Resource(button, StyledElement.ThemeProperty, "Adminknopf");
			button.Padding = new Thickness(12.0, 6.0, 12.0, 6.0);
			button.VerticalAlignment = VerticalAlignment.Top;
			button.Content = "Ansehen";
			// The row's data context is the group, not the panel, so the path walks up to the
			// nearest UserControl. It then reads that control's DataContext, casts it to
			// AdminpanelViewModel and takes its command property.
			BindingBase command = new CompiledBindingExtension(new CompiledBindingPathBuilder()
				.Ancestor(typeof(UserControl), 0)
				.Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
				.TypeCast<AdminpanelViewModel>()
				.Property(CompiledAvaloniaXaml.XamlIlHelpers.OeffneEreignisgruppeCommand(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
				.Build()).ProvideValue(context);
			button.Bind(Button.CommandProperty, command);
			// A binding with no path yields the data context itself, so the command receives this
			// row's group object.
			BindingBase parameter = new CompiledBindingExtension().ProvideValue(context);
			button.Bind(Button.CommandParameterProperty, parameter);

			return root;
		}
	}
}
