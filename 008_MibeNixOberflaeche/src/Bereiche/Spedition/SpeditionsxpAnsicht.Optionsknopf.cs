/*
 * Builds part of the SpeditionsxpAnsicht view in code: an option button and a data template for
 * Xpoption items. Build_8 creates a Button whose theme, the classes "gewaehlt" and "gesperrt", and
 * its command all come from the current data context. Inside the button it nests a centred
 * StackPanel holding a coloured dot, a text label and a lock line. Each element is opened with
 * BeginInit, pushed as the context's parent while its resources and bindings resolve, then popped
 * and closed with EndInit. Build_9 returns a DataTemplate whose content is built later by
 * Build_10.
 */
#pragma warning disable 1591

#pragma warning disable 649
namespace MibeNix.Oberflaeche.Bereiche.Spedition {
    public partial class SpeditionsxpAnsicht : global::Avalonia.Controls.UserControl {
        private partial class XamlClosure_54 {
            /// <summary>
            /// Each call makes its own context from the given service provider, so repeated calls
            /// build independent button trees that share no state beyond that provider.
            /// </summary>
            public static object Build_8(global::System.IServiceProvider dienste)
            {
                global::CompiledAvaloniaXaml.XamlIlContext.Context<SpeditionsxpAnsicht> context = CreateContext(dienste);
                // The button is recorded as the context's intermediate root before anything else,
                // so later resource lookups and bindings can resolve against it while it is being
                // built.
                context.IntermediateRoot = new global::Avalonia.Controls.Button();
                object root = context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)root).BeginInit();
                global::Avalonia.Controls.Button button = (global::Avalonia.Controls.Button)root;
                // Every PushParent here is matched by a PopParent in reverse order; an unbalanced
                // pair would make later lookups resolve against the wrong element.
                context.PushParent(button);

                // ProvideTargetProperty names the property being filled only while the extension
                // resolves. It is reset to null straight after, so the next extension never sees a
                // stale target.
                var buttonTheme = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("XpOptionsknopf");
                context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                object buttonThemeValue = buttonTheme.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // The resolved resource is typed as object, so it is applied through a dynamic
                // setter rather than a typed property assignment.
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(button, buttonThemeValue);

                // The path reads XpoptionGewaehlt through a property-changed accessor, so the
                // class follows the item's value whenever it raises PropertyChanged.
                var selectedExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.XpoptionGewaehlt(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
                // Class bindings have no AvaloniaProperty, so the target is given as the string
                // "class:gewaehlt".
                context.ProvideTargetProperty = "class:gewaehlt";
                global::Avalonia.Data.CompiledBinding selectedBinding = selectedExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.Data.BindingBase binding = selectedBinding;
                // BindClass adds or removes the "gewaehlt" class as the bound value changes;
                // styles keyed on that class restyle the button.
                global::Avalonia.StyledElementExtensions.BindClass(button, "gewaehlt", binding, null);

                // Same pattern as above for the "gesperrt" class; the binding variable is reused.
                var lockedExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.XpoptionGesperrt(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
                context.ProvideTargetProperty = "class:gesperrt";
                global::Avalonia.Data.CompiledBinding lockedBinding = lockedExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                binding = lockedBinding;
                global::Avalonia.StyledElementExtensions.BindClass(button, "gesperrt", binding, null);

                // The button's command comes from XpoptionWaehle on the data context, so a click
                // runs the item's own command.
                var commandExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.XpoptionWaehle(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.Button.CommandProperty;
                global::Avalonia.Data.CompiledBinding commandBinding = commandExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                button.Bind(global::Avalonia.Controls.Button.CommandProperty, commandBinding);

                global::Avalonia.Controls.StackPanel panel = new global::Avalonia.Controls.StackPanel();
                ((global::System.ComponentModel.ISupportInitialize)panel).BeginInit();
                // The panel becomes the button's content before its own properties and children
                // are set.
                button.Content = panel;
                context.PushParent(panel);
                panel.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Center;

                global::Avalonia.Controls.Shapes.Ellipse dot = new global::Avalonia.Controls.Shapes.Ellipse();
                ((global::System.ComponentModel.ISupportInitialize)dot).BeginInit();
                // The dot is added to the panel before it is configured, so the tree already holds
                // it when its resources resolve.
                panel.Children.Add(dot);
                context.PushParent(dot);
                // The "akzentfarbe" class lets styles elsewhere target this dot.
                dot.Classes.Add("akzentfarbe");
                // Together with the next two lines this fixes a 26 by 26 circle drawn with a
                // stroke 2 units wide.
                dot.Width = 26d;
                dot.Height = 26d;
                dot.StrokeThickness = 2d;
                var dotStroke = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("XpPunktRand");
                context.ProvideTargetProperty = global::Avalonia.Controls.Shapes.Shape.StrokeProperty;
                object dotStrokeValue = dotStroke.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeStrich(dot, dotStrokeValue);
                dot.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Center;

                // Fill is bound to XpoptionFarbe through a converter. The binding extension is
                // pushed as parent while the "PsRollenrand" resource resolves, then popped before
                // the binding itself is provided.
                var fillExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.XpoptionFarbe(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
                context.PushParent(fillExtension);
                var converterResource = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("PsRollenrand");
                context.ProvideTargetProperty = global::CompiledAvaloniaXaml.XamlIlHelpers.BindungConverter();
                object converterValue = converterResource.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // A plain cast, so a resource under "PsRollenrand" that is not an IValueConverter
                // throws InvalidCastException here.
                fillExtension.Converter = (global::Avalonia.Data.Converters.IValueConverter)converterValue;
                context.PopParent();
                context.ProvideTargetProperty = global::Avalonia.Controls.Shapes.Shape.FillProperty;
                global::Avalonia.Data.CompiledBinding fillBinding = fillExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // The dot is popped and closed right after its fill binding, before the label is
                // created, keeping push and pop balanced.
                dot.Bind(global::Avalonia.Controls.Shapes.Shape.FillProperty, fillBinding);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)dot).EndInit();

                // The label takes its theme from "XpOptionstext" and its text from
                // XpoptionAnzeige, in the same resolve-then-reset pattern as the button.
                global::Avalonia.Controls.TextBlock label = new global::Avalonia.Controls.TextBlock();
                ((global::System.ComponentModel.ISupportInitialize)label).BeginInit();
                panel.Children.Add(label);
                context.PushParent(label);
                var labelTheme = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("XpOptionstext");
                context.ProvideTargetProperty = global::Avalonia.StyledElement.ThemeProperty;
                object labelThemeValue = labelTheme.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeThema(label, labelThemeValue);
                var textExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.XpoptionAnzeige(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                global::Avalonia.Data.CompiledBinding textBinding = textExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                label.Bind(global::Avalonia.Controls.TextBlock.TextProperty, textBinding);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)label).EndInit();

                global::Avalonia.Controls.ContentControl lockLine = new global::Avalonia.Controls.ContentControl();
                ((global::System.ComponentModel.ISupportInitialize)lockLine).BeginInit();
                panel.Children.Add(lockLine);
                context.PushParent(lockLine);
                // A compiled binding with no path binds to the data context itself, so the lock
                // line's content is the whole item, rendered by the "Sperrzeile" template.
                var contentExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension();
                context.ProvideTargetProperty = global::Avalonia.Controls.ContentControl.ContentProperty;
                global::Avalonia.Data.CompiledBinding contentBinding = contentExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeInhalt(lockLine, contentBinding);
                var lockTemplate = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("Sperrzeile");
                context.ProvideTargetProperty = global::Avalonia.Controls.ContentControl.ContentTemplateProperty;
                object lockTemplateValue = lockTemplate.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::CompiledAvaloniaXaml.XamlDynamicSetters.SetzeInhaltsvorlage(lockLine, lockTemplateValue);
                // Visibility reads the same XpoptionGesperrt property as the "gesperrt" class
                // binding, so the lock line appears and disappears in step with that class.
                var visibleExtension = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new global::Avalonia.Data.CompiledBindingPathBuilder().Property(global::CompiledAvaloniaXaml.XamlIlHelpers.XpoptionGesperrt(), new global::System.Func<global::System.WeakReference<object>, global::Avalonia.Data.Core.IPropertyInfo, global::Avalonia.Data.Core.Plugins.IPropertyAccessor>(global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)).Build());
                context.ProvideTargetProperty = global::Avalonia.Visual.IsVisibleProperty;
                global::Avalonia.Data.CompiledBinding visibleBinding = visibleExtension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                lockLine.Bind(global::Avalonia.Visual.IsVisibleProperty, visibleBinding);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)lockLine).EndInit();

                // Pops the panel, then the button below, in reverse order of their pushes.
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)panel).EndInit();
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)root).EndInit();
                // The finished button is returned as object; callers cast it as needed.
                return root;
            }

            /// <summary>
            /// Marked unsafe because it stores the address of Build_10 as a function pointer
            /// instead of a delegate.
            /// </summary>
            public static unsafe object Build_9(global::System.IServiceProvider dienste)
            {
                global::CompiledAvaloniaXaml.XamlIlContext.Context<SpeditionsxpAnsicht> context = CreateContext(dienste);
                global::Avalonia.Markup.Xaml.Templates.DataTemplate template = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                context.PushParent(template);
                // DataType limits the template to Xpoption items; other data types are not matched
                // by it.
                template.DataType = typeof(MibeNix.Spedition.Xpoption);
                // The content is not built here. The factory keeps Build_10's address and this
                // context, and Build_10 runs each time the template produces a control.
                template.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>((nint)(delegate*<global::System.IServiceProvider, object>)&Build_10, context);
                // The template is popped before returning, so the context's parent stack is left
                // as it was found.
                context.PopParent();
                return template;
            }
        }
    }
}
