/*
 * Builds, in code, a bordered line of text that shows a BetatesterLauf's Gestellt date and its
 * HexCode, separated by a space. Build_13 creates the Border and TextBlock, fills brushes and font
 * from static resources through Resource, and adds two bound runs made by BoundRun. Both helpers
 * share the one XamlContext: they set ProvideTargetProperty just before a markup extension
 * resolves and clear it afterwards. Parents are pushed and popped in matching pairs so each
 * extension sees the element it belongs to.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using XamlContext = CompiledAvaloniaXaml.XamlIlContext.Context<MibeNix.Oberflaeche.Bereiche.Konto.Admin.BetatesterTeil>;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin {
    public partial class BetatesterTeil : Avalonia.Controls.UserControl {
        private partial class XamlClosure_18 {
            public static object Build_13(System.IServiceProvider prov) {
                XamlContext context = CreateContext(prov);
                Border border = new Border();
                context.IntermediateRoot = border;
                ((ISupportInitialize)border).BeginInit();
                context.PushParent(border);
                border.Padding = new Thickness(0, 4, 0, 4);
                // Only the bottom edge gets a 1-unit line, so rows stacked one under another
                // appear divided by single rules.
                border.BorderThickness = new Thickness(0, 0, 0, 1);
                border.SetValue(Border.BorderBrushProperty, Resource(context, Border.BorderBrushProperty, "PsBrushBorder"));

                TextBlock text = new TextBlock();
                ((ISupportInitialize)text).BeginInit();
                border.Child = text;
                context.PushParent(text);
                text.SetValue(TextBlock.FontFamilyProperty, Resource(context, TextBlock.FontFamilyProperty, "PsFont"));
                text.FontSize = 12.5;
                text.SetValue(TextBlock.ForegroundProperty, Resource(context, TextBlock.ForegroundProperty, "PsBrushTextQuiet"));
                text.TextWrapping = TextWrapping.Wrap;

                // With the "{0:dd.MM.}" format, day 7 of month 3 shows as "07.03.", with no year.
                text.Inlines.Add(BoundRun(context,
                    new ClrPropertyInfo("Gestellt", (object target) => ((BetatesterLauf)target).Gestellt, null, typeof(DateTime)),
                    "{0:dd.MM.}"));

                Run gap = new Run();
                ((ISupportInitialize)gap).BeginInit();
                gap.Text = " ";
                ((ISupportInitialize)gap).EndInit();
                text.Inlines.Add(gap);

                // Passing null leaves StringFormat unset, so the HexCode string appears as it is.
                text.Inlines.Add(BoundRun(context,
                    new ClrPropertyInfo("HexCode", (object target) => ((BetatesterLauf)target).HexCode, null, typeof(string)),
                    null));

                context.PopParent();
                ((ISupportInitialize)text).EndInit();
                context.PopParent();
                ((ISupportInitialize)border).EndInit();
                return border;
            }

            /// <summary>
            /// Resolves a static resource key for the given property, then resets the target
            /// property to null so a later lookup does not see a stale target.
            /// </summary>
            private static object Resource(XamlContext context, AvaloniaProperty property, string key) {
                context.ProvideTargetProperty = property;
                object value = new StaticResourceExtension(key).ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            private static Run BoundRun(XamlContext context, IPropertyInfo property, string stringFormat) {
                Run run = new Run();
                ((ISupportInitialize)run).BeginInit();
                context.PushParent(run);
                // The path reads a single property through an INotifyPropertyChanged accessor, so
                // the run's text follows change notifications the item raises for that property.
                CompiledBindingExtension binding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                if (stringFormat != null) {
                    ((CompiledBinding)binding).StringFormat = stringFormat;
                }
                // The target property is set only while ProvideValue runs, with the run already
                // pushed as parent, so the binding is resolved for this run's Text.
                context.ProvideTargetProperty = Run.TextProperty;
                CompiledBinding provided = binding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                run.Bind(Run.TextProperty, provided);
                context.PopParent();
                ((ISupportInitialize)run).EndInit();
                return run;
            }
        }
    }
}
