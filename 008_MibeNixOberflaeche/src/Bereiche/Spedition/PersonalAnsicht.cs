/*
 * Builds the visual trees for two templates used inside PersonalAnsicht: a selectable role button
 * and a rounded card showing a status text. Each Build method creates a fresh context from the
 * service provider, constructs controls top-down, and wraps every element in a BeginInit/EndInit
 * pair. The context also keeps a parent stack that is pushed and popped around each element.
 * Resources are looked up once through ProvideResource, and live bindings are made through
 * ProvideBinding. Both helpers set the context's target property only for the duration of a single
 * lookup.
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
using MibeNix.Spedition;
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
public partial class PersonalAnsicht : Avalonia.Controls.UserControl
{
    private partial class XamlClosure_51
    {
        /// <summary>
        /// Returns a Button whose data context is the role item the template is applied to. Its
        /// style class, dot colour and label come from that item, while its command comes from the
        /// surrounding view model.
        /// </summary>
        public static object? Build_40(IServiceProvider serviceProvider)
        {
            XamlIlContext.Context<PersonalAnsicht> context = CreateContext(serviceProvider);
            var button = new Button();
            // Marking the button as the intermediate root and pushing it as parent lets resource
            // and ancestor lookups made during construction start from this element. Each
            // PushParent below is matched by a PopParent before the element's EndInit.
            context.IntermediateRoot = button;
            button.BeginInit();
            context.PushParent(button);
            button.SetValue(StyledElement.ThemeProperty, ProvideResource(context, "PlRollenknopf", StyledElement.ThemeProperty));

            var currentBinding = new CompiledBindingExtension(InpcPath(XamlIlHelpers.RollenknopfAktuell()));
            // The class "aktuell" is present on the button only while the bound value is true, so
            // styles can highlight the current role.
            button.BindClass("aktuell", ProvideBinding(context, currentBinding, "class:aktuell"), null);

            // The command is not on the item, so the path climbs to the nearest PersonalAnsicht
            // ancestor (level 0). It reads that control's DataContext, casts it to
            // PersonalViewModel, and then takes the role-switch command from it.
            var commandBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Ancestor(typeof(PersonalAnsicht), 0)
                .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<PersonalViewModel>()
                .Property(XamlIlHelpers.PersonalWechsleRolleCommand(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            button.Bind(Button.CommandProperty, ProvideBinding(context, commandBinding, Button.CommandProperty));

            // A binding extension with no path yields the button's own data context, so the
            // clicked role item is passed as the command parameter.
            button.Bind(Button.CommandParameterProperty, ProvideBinding(context, new CompiledBindingExtension(), Button.CommandParameterProperty));

            var panel = new StackPanel();
            panel.BeginInit();
            button.Content = panel;
            context.PushParent(panel);
            panel.Orientation = Orientation.Horizontal;

            var ellipse = new Ellipse();
            ellipse.BeginInit();
            panel.Children.Add(ellipse);
            context.PushParent(ellipse);
            ellipse.Width = 8.0;
            ellipse.Height = 8.0;
            ellipse.VerticalAlignment = VerticalAlignment.Center;
            var fillBinding = new CompiledBindingExtension(InpcPath(XamlIlHelpers.RollenknopfFarbe()));
            // The binding itself becomes the parent while its converter is resolved, so the
            // resource lookup targets the binding rather than the ellipse. It is popped right
            // after.
            context.PushParent(fillBinding);
            // If the "PsRollenrand" resource exists but is not an IValueConverter, this cast
            // throws while the template is being built.
            fillBinding.Converter = (IValueConverter?)ProvideResource(context, "PsRollenrand", XamlIlHelpers.BindungConverter());
            context.PopParent();
            ellipse.Bind(Shape.FillProperty, ProvideBinding(context, fillBinding, Shape.FillProperty));
            context.PopParent();
            ellipse.EndInit();

            var textBlock = new TextBlock();
            textBlock.BeginInit();
            panel.Children.Add(textBlock);
            context.PushParent(textBlock);
            var textBinding = new CompiledBindingExtension(InpcPath(XamlIlHelpers.RollenknopfName()));
            textBlock.Bind(TextBlock.TextProperty, ProvideBinding(context, textBinding, TextBlock.TextProperty));
            // The 7-unit left margin separates the label from the 8×8 dot placed before it in the
            // horizontal panel.
            textBlock.Margin = new Thickness(7.0, 0.0, 0.0, 0.0);
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.SetValue(TextBlock.FontFamilyProperty, ProvideResource(context, "PsFont", TextBlock.FontFamilyProperty));
            textBlock.FontSize = 12.5;
            textBlock.SetValue(TextBlock.ForegroundProperty, ProvideResource(context, "PsBrushTextPrimary", TextBlock.ForegroundProperty));
            context.PopParent();
            textBlock.EndInit();

            // Unwinding runs in reverse order of the pushes, panel first and then button, so the
            // stack is empty again when the button is returned.
            context.PopParent();
            panel.EndInit();
            context.PopParent();
            button.EndInit();
            return button;
        }

        /// <summary>
        /// Returns a rounded card with 6 units of space below it. Its wrapped text and style
        /// classes follow the bound item's state.
        /// </summary>
        public static object? Build_41(IServiceProvider serviceProvider)
        {
            XamlIlContext.Context<PersonalAnsicht> context = CreateContext(serviceProvider);
            var border = new Border();
            context.IntermediateRoot = border;
            border.BeginInit();
            context.PushParent(border);
            border.Margin = new Thickness(0.0, 0.0, 0.0, 6.0);
            border.Padding = new Thickness(10.0, 8.0, 10.0, 8.0);
            border.CornerRadius = new CornerRadius(12.0, 12.0, 12.0, 12.0);
            border.SetValue(Border.BackgroundProperty, ProvideResource(context, "PsBrushSurface", Border.BackgroundProperty));

            var textBlock = new TextBlock();
            textBlock.BeginInit();
            border.Child = textBlock;
            context.PushParent(textBlock);
            // "scheintext" is always set, while "bald" and "abgelaufen" are each toggled
            // independently by their own binding. Both can be present at once if both values are
            // true.
            textBlock.Classes.Add("scheintext");
            var soonBinding = new CompiledBindingExtension(InpcPath(XamlIlHelpers.ScheinstandBald()));
            textBlock.BindClass("bald", ProvideBinding(context, soonBinding, "class:bald"), null);
            var expiredBinding = new CompiledBindingExtension(InpcPath(XamlIlHelpers.ScheinstandAbgelaufen()));
            textBlock.BindClass("abgelaufen", ProvideBinding(context, expiredBinding, "class:abgelaufen"), null);
            var textBinding = new CompiledBindingExtension(InpcPath(XamlIlHelpers.ScheinstandText()));
            textBlock.Bind(TextBlock.TextProperty, ProvideBinding(context, textBinding, TextBlock.TextProperty));
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.SetValue(TextBlock.FontFamilyProperty, ProvideResource(context, "PsFont", TextBlock.FontFamilyProperty));
            textBlock.FontSize = 12.5;
            context.PopParent();
            textBlock.EndInit();

            context.PopParent();
            border.EndInit();
            return border;
        }

        /// <summary>
        /// Builds a one-step path that reads the given property from the data context, tracking
        /// changes through property-change notifications.
        /// </summary>
        private static CompiledBindingPath InpcPath(IPropertyInfo property)
        {
            return new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build();
        }

        private static object? ProvideResource(XamlIlContext.Context<PersonalAnsicht> context, string key, object targetProperty)
        {
            // The target property tells the resource extension what it is being assigned to. It is
            // cleared afterwards so later lookups through the shared context do not see a stale
            // target.
            context.ProvideTargetProperty = targetProperty;
            object? value = new StaticResourceExtension(key).ProvideValue(context);
            context.ProvideTargetProperty = null;
            return value;
        }

        private static CompiledBinding ProvideBinding(XamlIlContext.Context<PersonalAnsicht> context, CompiledBindingExtension extension, object targetProperty)
        {
            // The same target-property bracketing is applied here to binding creation, and the
            // resulting binding is applied to the element by the caller.
            context.ProvideTargetProperty = targetProperty;
            CompiledBinding binding = extension.ProvideValue(context);
            context.ProvideTargetProperty = null;
            return binding;
        }
    }
}
