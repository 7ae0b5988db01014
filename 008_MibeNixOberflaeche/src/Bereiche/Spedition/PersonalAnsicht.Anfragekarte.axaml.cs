/*
 * Builds, in code, two pieces of the PersonalAnsicht view. Build_37 makes a rounded card for one
 * role-change request: a title and a subtitle bound to the item, plus decline and accept buttons
 * whose commands come from the view's PersonalViewModel. Build_38 makes a text block bound to a
 * role filter text. Each builder creates its own context from the service provider and resolves
 * markup extensions through local helpers that set the target property before the call and clear
 * it after. Parents are pushed and popped in strict nesting order, and BeginInit and EndInit
 * bracket the setup of each element.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using CompiledAvaloniaXaml;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht : UserControl
{
    private partial class XamlClosure_51
    {
        /// <summary>
        /// Returns the finished Border as the root of the card. All bindings stay unresolved until
        /// the card gets a data context.
        /// </summary>
        public static object Build_37(IServiceProvider serviceProvider)
        {
            // Each local helper below captures this context, so every element built in this method
            // shares one parent stack and one target slot.
            var context = CreateContext(serviceProvider);

            // Sets the target before resolving and resets it to null afterwards, so a later
            // extension call never sees the target of the previous one.
            object StaticResource(string key, AvaloniaProperty target)
            {
                context.ProvideTargetProperty = target;
                object value = new StaticResourceExtension(key).ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            object Text(string key, AvaloniaProperty target)
            {
                context.ProvideTargetProperty = target;
                object value = new TextExtension(key).ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            // The extension is built separately by ItemProperty or ViewModelCommand. This wrapper
            // only supplies the target property while it turns into a CompiledBinding.
            CompiledBinding Binding(CompiledBindingExtension extension, AvaloniaProperty target)
            {
                context.ProvideTargetProperty = target;
                CompiledBinding value = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            // A one-step path that reads a property, through change notification, from whatever
            // data context the bound element has. Here that is the request item shown by the card.
            CompiledBindingExtension ItemProperty(IPropertyInfo property) =>
                new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());

            // The card's own data context is the item, so a command cannot be read from it. The
            // path walks up to the first PersonalAnsicht ancestor (level 0), reads that view's
            // DataContext, casts it to PersonalViewModel, and only then reads the command
            // property.
            CompiledBindingExtension ViewModelCommand(IPropertyInfo command) =>
                new CompiledBindingExtension(new CompiledBindingPathBuilder()
                    .Ancestor(typeof(PersonalAnsicht), 0)
                    .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<MibeNix.Spedition.PersonalViewModel>()
                    .Property(command, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());

            var card = new Border();
            // Marks the card as the root of the tree that this context is currently building.
            context.IntermediateRoot = card;
            ((System.ComponentModel.ISupportInitialize)card).BeginInit();
            // From here on, every PushParent is matched by a PopParent in reverse order. The
            // static resource lookups read this parent stack, so an unbalanced pair would make
            // later lookups start at the wrong element.
            context.PushParent(card);
            card.Margin = new Thickness(0d, 4d, 0d, 0d);
            // Thickness is ordered left, top, right, bottom. This gives 12 units of space on both
            // sides and 8 above and below the content.
            card.Padding = new Thickness(12d, 8d, 12d, 8d);
            card.CornerRadius = new CornerRadius(12d, 12d, 12d, 12d);
            XamlDynamicSetters.SetzeHintergrund(card, StaticResource("PsBrushInputBg", Border.BackgroundProperty));

            var grid = new Grid();
            ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
            card.Child = grid;
            context.PushParent(grid);
            // Column 1 is Auto and sizes itself to the buttons, while column 0 (Star) takes the
            // rest. For example, a card 400 wide loses 24 to padding; if the buttons need 180, the
            // text column gets 196.
            var columns = new ColumnDefinitions { Capacity = 2 };
            columns.Add(new ColumnDefinition(new GridLength(1d, GridUnitType.Star)));
            columns.Add(new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)));
            grid.ColumnDefinitions = columns;

            var textPanel = new StackPanel();
            ((System.ComponentModel.ISupportInitialize)textPanel).BeginInit();
            grid.Children.Add(textPanel);
            context.PushParent(textPanel);
            // The 12-unit right margin keeps wrapped text from touching the buttons in the Auto
            // column.
            textPanel.Margin = new Thickness(0d, 0d, 12d, 0d);
            textPanel.VerticalAlignment = VerticalAlignment.Center;

            var title = new TextBlock();
            ((System.ComponentModel.ISupportInitialize)title).BeginInit();
            textPanel.Children.Add(title);
            context.PushParent(title);
            XamlDynamicSetters.SetzeThema(title, StaticResource("PsBody", StyledElement.ThemeProperty));
            title.FontWeight = FontWeight.SemiBold;
            title.Bind(TextBlock.TextProperty, Binding(ItemProperty(XamlIlHelpers.RollenwechselanfrageUeberschrift()), TextBlock.TextProperty));
            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)title).EndInit();

            var message = new TextBlock();
            ((System.ComponentModel.ISupportInitialize)message).BeginInit();
            textPanel.Children.Add(message);
            context.PushParent(message);
            XamlDynamicSetters.SetzeThema(message, StaticResource("PsMessname", StyledElement.ThemeProperty));
            message.TextWrapping = TextWrapping.Wrap;
            message.Bind(TextBlock.TextProperty, Binding(ItemProperty(XamlIlHelpers.RollenwechselanfrageUntertitel()), TextBlock.TextProperty));
            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)message).EndInit();

            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)textPanel).EndInit();

            var buttonPanel = new StackPanel();
            ((System.ComponentModel.ISupportInitialize)buttonPanel).BeginInit();
            grid.Children.Add(buttonPanel);
            context.PushParent(buttonPanel);
            // Places the buttons in the Auto column. Without this they would overlap the text
            // panel in column 0.
            Grid.SetColumn(buttonPanel, 1);
            buttonPanel.Orientation = Orientation.Horizontal;
            buttonPanel.VerticalAlignment = VerticalAlignment.Center;

            var declineButton = new Button();
            ((System.ComponentModel.ISupportInitialize)declineButton).BeginInit();
            buttonPanel.Children.Add(declineButton);
            context.PushParent(declineButton);
            XamlDynamicSetters.SetzeThema(declineButton, StaticResource("PlKnopf", StyledElement.ThemeProperty));
            XamlDynamicSetters.SetzeInhalt(declineButton, Text("Ablehnen", ContentControl.ContentProperty));
            // The decline command is resolved from the view model, not from the item.
            declineButton.Bind(Button.CommandProperty, Binding(ViewModelCommand(XamlIlHelpers.PersonalLehneAnfrageAbCommand()), Button.CommandProperty));
            // A binding with no path yields the data context itself, so the command receives the
            // request item this card displays.
            XamlDynamicSetters.SetzeBefehlsparameter(declineButton, Binding(new CompiledBindingExtension(), Button.CommandParameterProperty));
            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)declineButton).EndInit();

            var acceptButton = new Button();
            ((System.ComponentModel.ISupportInitialize)acceptButton).BeginInit();
            buttonPanel.Children.Add(acceptButton);
            context.PushParent(acceptButton);
            XamlDynamicSetters.SetzeThema(acceptButton, StaticResource("PsPrimaryButton", StyledElement.ThemeProperty));
            // The 8-unit left margin separates the accept button from the decline button in the
            // horizontal panel.
            acceptButton.Margin = new Thickness(8d, 0d, 0d, 0d);
            acceptButton.Padding = new Thickness(16d, 6d, 16d, 6d);
            XamlDynamicSetters.SetzeInhalt(acceptButton, Text("Annehmen", ContentControl.ContentProperty));
            // The accept command uses the same ancestor route as the decline button, and its
            // parameter is again the card's own item.
            acceptButton.Bind(Button.CommandProperty, Binding(ViewModelCommand(XamlIlHelpers.PersonalNimmAnfrageAnCommand()), Button.CommandProperty));
            XamlDynamicSetters.SetzeBefehlsparameter(acceptButton, Binding(new CompiledBindingExtension(), Button.CommandParameterProperty));
            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)acceptButton).EndInit();

            // These pops close the button panel, then the grid, then the card, each right before
            // its EndInit, so every element finishes initialising after its children.
            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)buttonPanel).EndInit();
            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)grid).EndInit();
            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)card).EndInit();
            return card;
        }

        /// <summary>
        /// Returns a lone TextBlock, with no children, as the root of its own small tree.
        /// </summary>
        public static object Build_38(IServiceProvider serviceProvider)
        {
            var context = CreateContext(serviceProvider);

            object StaticResource(string key, AvaloniaProperty target)
            {
                context.ProvideTargetProperty = target;
                object value = new StaticResourceExtension(key).ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            var text = new TextBlock();
            context.IntermediateRoot = text;
            ((System.ComponentModel.ISupportInitialize)text).BeginInit();
            context.PushParent(text);

            // The binding is assembled inline rather than through helpers. It reads the role
            // filter text from the text block's data context.
            var binding = new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(XamlIlHelpers.RollenfilterText(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            // The same set, resolve, clear sequence that the helpers in Build_37 use.
            context.ProvideTargetProperty = TextBlock.TextProperty;
            CompiledBinding textBinding = binding.ProvideValue(context);
            context.ProvideTargetProperty = null;
            text.Bind(TextBlock.TextProperty, textBinding);

            XamlDynamicSetters.SetzeSchrift(text, StaticResource("PsFont", TextBlock.FontFamilyProperty));
            // The fixed size of 12 is set directly, while the font family and foreground come from
            // resources.
            text.FontSize = 12d;
            XamlDynamicSetters.SetzeVordergrund(text, StaticResource("PsBrushTextPrimary", TextBlock.ForegroundProperty));

            context.PopParent();
            ((System.ComponentModel.ISupportInitialize)text).EndInit();
            return text;
        }
    }
}
