/*
 * Builds the removal button for one item in an item list and returns it as an object. The button
 * takes its theme from the "PsQuietButton" resource and shows a tooltip. Its command comes from
 * the Linie property of the Buslinienbereich that is the DataContext of the nearest ItemsControl
 * ancestor. Its parameter is the item itself. Its label is the item converted by Anzeige.Stadt,
 * followed by a cross.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    private partial class XamlClosure_60
    {
        public static object BaueHalteknopf(IServiceProvider serviceProvider)
        {
            // The context keeps a stack of parents that every PushParent below adds to. Each push
            // is matched by a PopParent in reverse order, so the stack holds nothing from this
            // method when the button is returned.
            var context = CreateContext(serviceProvider);
            var button = new Button();
            context.IntermediateRoot = button;
            button.BeginInit();
            context.PushParent(button);

            var theme = new StaticResourceExtension("PsQuietButton");
            // ProvideValue resolves against ProvideTargetProperty. It is set just before each call
            // and reset to null right after, so no later value is resolved for a stale target.
            context.ProvideTargetProperty = StyledElement.ThemeProperty;
            var themeValue = theme.ProvideValue(context);
            context.ProvideTargetProperty = null;
            button.SetValue(StyledElement.ThemeProperty, themeValue);

            button.Margin = new Thickness(0, 0, 6, 6);
            button.Padding = new Thickness(10, 4, 10, 4);

            var tip = new TextExtension("Halt entfernen");
            context.ProvideTargetProperty = ToolTip.TipProperty;
            var tipValue = tip.ProvideValue(context);
            context.ProvideTargetProperty = null;
            button.SetValue(ToolTip.TipProperty, tipValue);

            // Level 0 selects the closest ItemsControl above the button. Linie is read through a
            // property-change accessor, so the command binding follows later changes of that
            // value.
            var commandPath = new CompiledBindingPathBuilder()
                .Ancestor(typeof(ItemsControl), 0)
                .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<Buslinienbereich>()
                .Property(
                    new ClrPropertyInfo("Linie", o => ((Buslinienbereich)o).Linie, null, typeof(string)),
                    PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build();
            var commandBinding = new CompiledBindingExtension(commandPath);
            context.ProvideTargetProperty = Button.CommandProperty;
            var command = commandBinding.ProvideValue(context);
            context.ProvideTargetProperty = null;
            button.Bind(Button.CommandProperty, command);

            // A binding with no path yields the button's own DataContext, which is the current
            // item.
            var parameterBinding = new CompiledBindingExtension();
            context.ProvideTargetProperty = Button.CommandParameterProperty;
            var parameter = parameterBinding.ProvideValue(context);
            context.ProvideTargetProperty = null;
            button.Bind(Button.CommandParameterProperty, parameter);

            var textblock = new TextBlock();
            textblock.BeginInit();
            button.Content = textblock;
            context.PushParent(textblock);

            var stadtRun = new Run();
            stadtRun.BeginInit();
            context.PushParent(stadtRun);
            // The converter turns the same current item into the city text shown first in the
            // label.
            var stadtBinding = new CompiledBindingExtension();
            stadtBinding.Converter = Anzeige.Stadt;
            context.ProvideTargetProperty = Run.TextProperty;
            var stadt = stadtBinding.ProvideValue(context);
            context.ProvideTargetProperty = null;
            stadtRun.Bind(Run.TextProperty, stadt);
            context.PopParent();
            stadtRun.EndInit();
            textblock.Inlines.Add(stadtRun);

            // This plain space and the space leading " ×" put two spaces between the city and the
            // cross.
            textblock.Inlines.Add(" ");

            var kreuzRun = new Run();
            kreuzRun.BeginInit();
            kreuzRun.Text = " ×";
            kreuzRun.EndInit();
            textblock.Inlines.Add(kreuzRun);

            // The pops run in reverse order of the pushes: the text block leaves the stack first,
            // then the button.
            context.PopParent();
            textblock.EndInit();

            context.PopParent();
            button.EndInit();
            return button;
        }
    }
}
