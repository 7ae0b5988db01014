/*
 * Builds one row of a trip list as a four-column grid and returns it. A 22-pixel first column
 * holds a vertical plan line and a round stop marker drawn over it. An auto-width column holds a
 * cargo picture. A star column stacks the planned cargo text above a start → destination route
 * line with an extra note. A last auto column holds a pill-shaped badge. Each element is added to
 * its parent, pushed onto the context's parent stack, configured with resources and bindings, then
 * popped, so every lookup sees its own element as the current parent.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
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

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    private partial class XamlClosure_8
    {
        /// <summary>
        /// Creates a fresh element tree on each call from the given service provider. All bindings
        /// resolve against the row's data context through the property accessors chosen below.
        /// </summary>
        public static object? Build_15(IServiceProvider? serviceProvider)
        {
            var context = CreateContext(serviceProvider);

            // Wraps one property in a compiled binding path that reads it through property-change
            // notification.
            CompiledBindingExtension InpcBinding(IPropertyInfo property) =>
                new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());

            // Sets the target property only while ProvideValue runs, then clears it. This keeps
            // the next binding or resource lookup from seeing a stale target.
            CompiledBinding ProvideBinding(CompiledBindingExtension binding, object targetProperty)
            {
                context.ProvideTargetProperty = targetProperty;
                var provided = binding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return provided;
            }

            // Uses the same set-and-clear pattern as ProvideBinding, but for a static resource
            // looked up by key from the current parent chain.
            object? ProvideResource(string key, object targetProperty)
            {
                var resource = new StaticResourceExtension(key);
                context.ProvideTargetProperty = targetProperty;
                var value = resource.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            var zeile = new Grid();
            // The grid is the root of this tree, so it is pushed first and popped last, after
            // every child has finished.
            context.IntermediateRoot = zeile;
            ((ISupportInitialize)zeile).BeginInit();
            context.PushParent(zeile);
            zeile.Name = "Zeile";
            // Registering under "Zeile" must happen before the line's ElementName binding below,
            // which finds the row by this name.
            context.AvaloniaNameScope.Register("Zeile", zeile);
            zeile.Margin = new Thickness(0, 0, 0, 10.0);
            var spalten = new ColumnDefinitions();
            spalten.Capacity = 4;
            // The first column is a fixed 22 pixels, so the line at x = 11 and the stop marker
            // share its centre.
            spalten.Add(new ColumnDefinition(new GridLength(22.0, GridUnitType.Pixel)));
            spalten.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
            spalten.Add(new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)));
            spalten.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
            zeile.ColumnDefinitions = spalten;

            var planlinie = new Line();
            ((ISupportInitialize)planlinie).BeginInit();
            // The line is added to the grid before its classes and bindings are set, so they are
            // applied with the grid already as its parent.
            zeile.Children.Add(planlinie);
            context.PushParent(planlinie);
            Grid.SetColumn(planlinie, 0);
            planlinie.Classes.Add("planlinie");
            // Each bound class is switched on or off by the truth of the bound value, so styles
            // can target the line by its state.
            StyledElementExtensions.BindClass(planlinie, "beladen", ProvideBinding(InpcBinding(XamlIlHelpers.jnf()), "class:beladen"), null);
            StyledElementExtensions.BindClass(planlinie, "faehrt", ProvideBinding(InpcBinding(XamlIlHelpers.jni()), "class:faehrt"), null);
            // The start point lies at x = 11, half of the 22-pixel column. At y = 8 it sits just
            // above the marker's centre, so the marker covers the line's top end.
            planlinie.StartPoint = new Point(11.0, 8.0);
            // The end point depends on a property of the row's own Bounds, so the line is
            // recomputed whenever the row is laid out at a new size.
            var linienende = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .ElementName(context.AvaloniaNameScope, "Zeile")
                .Property(Visual.BoundsProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .Property(XamlIlHelpers.irk(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            // The binding is pushed as the parent while its converter is looked up, so the
            // "Linienende" resource is resolved with the binding as target.
            context.PushParent(linienende);
            linienende.Converter = (IValueConverter?)ProvideResource("Linienende", XamlIlHelpers.jew());
            context.PopParent();
            planlinie.Bind(Line.EndPointProperty, ProvideBinding(linienende, Line.EndPointProperty));
            context.PopParent();
            ((ISupportInitialize)planlinie).EndInit();

            var haltepunkt = new Ellipse();
            ((ISupportInitialize)haltepunkt).BeginInit();
            zeile.Children.Add(haltepunkt);
            context.PushParent(haltepunkt);
            Grid.SetColumn(haltepunkt, 0);
            haltepunkt.Width = 14.0;
            haltepunkt.Height = 14.0;
            // With a 4-pixel left margin and 14-pixel width, the centre is at x = 4 + 7 = 11,
            // matching the line. The top margin of 2 puts the centre at y = 9.
            haltepunkt.Margin = new Thickness(4.0, 2.0, 0, 0);
            haltepunkt.HorizontalAlignment = HorizontalAlignment.Left;
            haltepunkt.VerticalAlignment = VerticalAlignment.Top;
            // Fill and stroke come from theme resources through the setter helpers rather than
            // direct assignments.
            XamlDynamicSetters.ytc(haltepunkt, ProvideResource("PsBrushSurface", Shape.FillProperty));
            XamlDynamicSetters.ytd(haltepunkt, ProvideResource("PsBrushAccentBright", Shape.StrokeProperty));
            haltepunkt.StrokeThickness = 3.0;
            context.PopParent();
            ((ISupportInitialize)haltepunkt).EndInit();

            var frachtBild = new FrachtBild();
            ((ISupportInitialize)frachtBild).BeginInit();
            zeile.Children.Add(frachtBild);
            context.PushParent(frachtBild);
            Grid.SetColumn(frachtBild, 1);
            frachtBild.Width = 44.0;
            frachtBild.Height = 33.0;
            frachtBild.Margin = new Thickness(6.0, 0, 12.0, 0);
            frachtBild.VerticalAlignment = VerticalAlignment.Top;
            // Unlike the other elements, the cargo picture gets its content through its own Fracht
            // property, not a text binding.
            frachtBild.Bind(FrachtBild.FrachtProperty, ProvideBinding(InpcBinding(XamlIlHelpers.jnl()), FrachtBild.FrachtProperty));
            context.PopParent();
            ((ISupportInitialize)frachtBild).EndInit();

            var angaben = new StackPanel();
            ((ISupportInitialize)angaben).BeginInit();
            zeile.Children.Add(angaben);
            context.PushParent(angaben);
            Grid.SetColumn(angaben, 2);

            var planfracht = new TextBlock();
            ((ISupportInitialize)planfracht).BeginInit();
            angaben.Children.Add(planfracht);
            context.PushParent(planfracht);
            // The planned-cargo text carries the same two bound classes as the line, so one state
            // change restyles both together.
            XamlDynamicSetters.yss(planfracht, ProvideResource("Planfracht", StyledElement.ThemeProperty));
            StyledElementExtensions.BindClass(planfracht, "beladen", ProvideBinding(InpcBinding(XamlIlHelpers.jnf()), "class:beladen"), null);
            StyledElementExtensions.BindClass(planfracht, "faehrt", ProvideBinding(InpcBinding(XamlIlHelpers.jni()), "class:faehrt"), null);
            planfracht.FontSize = 14.0;
            // The text is trimmed with an ellipsis instead of wrapping, so it stays on one line
            // within the star column.
            planfracht.TextTrimming = TextTrimming.CharacterEllipsis;
            planfracht.Bind(TextBlock.TextProperty, ProvideBinding(InpcBinding(XamlIlHelpers.jnn()), TextBlock.TextProperty));
            context.PopParent();
            ((ISupportInitialize)planfracht).EndInit();

            var strecke = new TextBlock();
            ((ISupportInitialize)strecke).BeginInit();
            angaben.Children.Add(strecke);
            context.PushParent(strecke);
            XamlDynamicSetters.yss(strecke, ProvideResource("PsBody", StyledElement.ThemeProperty));
            strecke.FontSize = 14.0;
            strecke.Margin = new Thickness(0, 2.0, 0, 0);
            // The route wraps, unlike the cargo line above it, so long place names push the row
            // taller.
            strecke.TextWrapping = TextWrapping.Wrap;

            // Each Run is finished before it is added to the inlines. This is unlike the panels,
            // which are added to their parents first.
            var start = new Run();
            ((ISupportInitialize)start).BeginInit();
            context.PushParent(start);
            start.Bind(Run.TextProperty, ProvideBinding(InpcBinding(XamlIlHelpers.jnq()), Run.TextProperty));
            context.PopParent();
            ((ISupportInitialize)start).EndInit();
            strecke.Inlines.Add(start);
            // Literal spaces are inserted as separate inlines between the runs. Without them,
            // start, arrow, destination and note would run together.
            strecke.Inlines.Add(" ");

            var pfeil = new Run();
            ((ISupportInitialize)pfeil).BeginInit();
            context.PushParent(pfeil);
            XamlDynamicSetters.yte(pfeil, ProvideResource("PsBrushAccentBright", TextElement.ForegroundProperty));
            // Only the arrow has fixed text. Its accent brush matches the stop marker's stroke.
            pfeil.Text = "→";
            context.PopParent();
            ((ISupportInitialize)pfeil).EndInit();
            strecke.Inlines.Add(pfeil);
            strecke.Inlines.Add(" ");

            var ziel = new Run();
            ((ISupportInitialize)ziel).BeginInit();
            context.PushParent(ziel);
            ziel.Bind(Run.TextProperty, ProvideBinding(InpcBinding(XamlIlHelpers.jnt()), Run.TextProperty));
            context.PopParent();
            ((ISupportInitialize)ziel).EndInit();
            strecke.Inlines.Add(ziel);
            strecke.Inlines.Add(" ");

            var zusatz = new Run();
            ((ISupportInitialize)zusatz).BeginInit();
            context.PushParent(zusatz);
            // The trailing note uses the muted text brush so it reads as secondary to the route.
            XamlDynamicSetters.yte(zusatz, ProvideResource("PsBrushTextMuted", TextElement.ForegroundProperty));
            zusatz.Bind(Run.TextProperty, ProvideBinding(InpcBinding(XamlIlHelpers.jnv()), Run.TextProperty));
            context.PopParent();
            ((ISupportInitialize)zusatz).EndInit();
            strecke.Inlines.Add(zusatz);

            // Pops the route text, then its stack panel, keeping the parent stack balanced before
            // the badge column starts.
            context.PopParent();
            ((ISupportInitialize)strecke).EndInit();
            context.PopParent();
            ((ISupportInitialize)angaben).EndInit();

            var pille = new Border();
            ((ISupportInitialize)pille).BeginInit();
            zeile.Children.Add(pille);
            context.PushParent(pille);
            // The badge goes in the last auto column. Its 12-pixel left margin keeps it apart from
            // the text.
            Grid.SetColumn(pille, 3);
            XamlDynamicSetters.yss(pille, ProvideResource("Cockpitpille", StyledElement.ThemeProperty));
            pille.Margin = new Thickness(12.0, 0, 0, 0);
            pille.VerticalAlignment = VerticalAlignment.Top;

            var pillentext = new TextBlock();
            ((ISupportInitialize)pillentext).BeginInit();
            // The badge text is set as the border's single child, not added to a children
            // collection.
            pille.Child = pillentext;
            context.PushParent(pillentext);
            XamlDynamicSetters.yss(pillentext, ProvideResource("Cockpitpillentext", StyledElement.ThemeProperty));
            pillentext.Bind(TextBlock.TextProperty, ProvideBinding(InpcBinding(XamlIlHelpers.jny()), TextBlock.TextProperty));
            context.PopParent();
            ((ISupportInitialize)pillentext).EndInit();

            context.PopParent();
            ((ISupportInitialize)pille).EndInit();
            // This final pop removes the grid, leaving the parent stack as it was before this
            // method began.
            context.PopParent();
            ((ISupportInitialize)zeile).EndInit();
            return zeile;
        }
    }
}
