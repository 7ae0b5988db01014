/*
 * Builds one question card for the admin survey editor entirely in code, without markup. The card
 * holds a round number badge, a text box for the question, two buttons that choose between star
 * rating and free text, and a column of move-up, move-down and remove buttons. BaueFrage creates
 * the root Border and nests each child through helpers: Begin starts an element's initialization,
 * PushParent records it as the current parent, and End pops it and finishes initialization, so
 * these calls must pair up in nesting order. Per-item values bind to the card's data context,
 * while row commands come from the view model of the enclosing UserControl.
 */
using System;
using System.ComponentModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using MibeNix.ViewModels;
using BuildContext = CompiledAvaloniaXaml.XamlIlContext.Context<MibeNix.Oberflaeche.Bereiche.Konto.Admin.UmfragenTeil>;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class UmfragenTeil : UserControl
{
    private partial class XamlClosure_31
    {
        /// <summary>
        /// The context made from serviceProvider carries the parent stack and the target property
        /// that every helper below reads. The result is the root Border, returned as object.
        /// </summary>
        public static object BaueFrage(IServiceProvider serviceProvider)
        {
            BuildContext context = CreateContext(serviceProvider);
            context.IntermediateRoot = new Border();
            object root = context.IntermediateRoot;
            ((ISupportInitialize)root).BeginInit();
            Border card = (Border)root;
            // The card is pushed here and popped by the final PopParent rather than by End,
            // because its EndInit is called separately on root.
            context.PushParent(card);
            card.CornerRadius = new CornerRadius(10, 10, 10, 10);
            card.Padding = new Thickness(8, 8, 8, 8);
            card.Margin = new Thickness(0, 8, 0, 0);
            card.BorderThickness = new Thickness(1, 1, 1, 1);
            SetResource(context, card, Border.BorderBrushProperty, "PsBrushBorder");
            SetResource(context, card, Border.BackgroundProperty, "PsBrushSurface");

            Grid layout = Begin<Grid>();
            card.Child = layout;
            context.PushParent(layout);
            // Column 0 is fixed at 34 px to hold the 26 px badge. Column 1 takes all remaining
            // width for the question. Column 2 sizes itself to the action buttons.
            layout.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(34, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
            };

            Border badge = Begin<Border>();
            layout.Children.Add(badge);
            context.PushParent(badge);
            Grid.SetColumn(badge, 0);
            badge.Width = 26;
            badge.Height = 26;
            // A radius of 13, half of the 26 px width and height, turns the badge into a circle.
            badge.CornerRadius = new CornerRadius(13, 13, 13, 13);
            badge.VerticalAlignment = VerticalAlignment.Top;
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.Margin = new Thickness(0, 6, 0, 0);
            SetResource(context, badge, Border.BackgroundProperty, "PsBrushReiterAktiv");

            TextBlock number = Begin<TextBlock>();
            badge.Child = number;
            context.PushParent(number);
            SetResource(context, number, TextBlock.FontFamilyProperty, "PsFont");
            number.FontSize = 12;
            SetResource(context, number, TextBlock.ForegroundProperty, "PsBrushAccentBright");
            number.HorizontalAlignment = HorizontalAlignment.Center;
            number.VerticalAlignment = VerticalAlignment.Center;
            // The badge text follows the item's number through a default-mode binding, so the
            // number shown can change when questions are reordered.
            Bind(context, number, TextBlock.TextProperty, PathTo(CompiledAvaloniaXaml.XamlIlHelpers.FrageNummer()));
            End(context, number);
            End(context, badge);

            StackPanel content = Begin<StackPanel>();
            layout.Children.Add(content);
            context.PushParent(content);
            Grid.SetColumn(content, 1);

            TextBox question = Begin<TextBox>();
            content.Children.Add(question);
            context.PushParent(question);
            SetResource(context, question, StyledElement.ThemeProperty, "PsTextBox");
            question.Padding = new Thickness(10, 8, 10, 8);
            // Typing stops at 300 characters. The TwoWay mode on the next binding writes each edit
            // back into the item.
            question.MaxLength = 300;
            var questionText = PathTo(CompiledAvaloniaXaml.XamlIlHelpers.FrageText());
            questionText.Mode = BindingMode.TwoWay;
            Bind(context, question, TextBox.TextProperty, questionText);
            End(context, question);

            StackPanel typeChoice = Begin<StackPanel>();
            content.Children.Add(typeChoice);
            context.PushParent(typeChoice);
            typeChoice.Orientation = Orientation.Horizontal;
            typeChoice.Margin = new Thickness(0, 6, 0, 0);
            // The two calls swap the active and inactive properties. Each button therefore shows
            // its accent frame when its own type is selected and the quiet frame when the other
            // type is. Only the first button is spaced, which puts a 4 px gap between the two.
            AddTypeButton(context, typeChoice, true,
                CompiledAvaloniaXaml.XamlIlHelpers.FrageWaehleSterneCommand(),
                CompiledAvaloniaXaml.XamlIlHelpers.FrageIstSterne(),
                CompiledAvaloniaXaml.XamlIlHelpers.FrageIstFreitext(),
                "Sterne 1 bis 5");
            AddTypeButton(context, typeChoice, false,
                CompiledAvaloniaXaml.XamlIlHelpers.FrageWaehleFreitextCommand(),
                CompiledAvaloniaXaml.XamlIlHelpers.FrageIstFreitext(),
                CompiledAvaloniaXaml.XamlIlHelpers.FrageIstSterne(),
                "Freitext");
            End(context, typeChoice);
            End(context, content);

            StackPanel actions = Begin<StackPanel>();
            layout.Children.Add(actions);
            context.PushParent(actions);
            Grid.SetColumn(actions, 2);
            actions.Margin = new Thickness(8, 0, 0, 0);
            // The up and down buttons are spaced 4 px below each other. Remove passes null for
            // enabledWhen, so it gets no enabled binding.
            AddRowButton(context, actions, "▲", "Nach oben", true,
                CompiledAvaloniaXaml.XamlIlHelpers.FrageKannHoch(),
                CompiledAvaloniaXaml.XamlIlHelpers.FrageHochCommand());
            AddRowButton(context, actions, "▼", "Nach unten", true,
                CompiledAvaloniaXaml.XamlIlHelpers.FrageKannRunter(),
                CompiledAvaloniaXaml.XamlIlHelpers.FrageRunterCommand());
            AddRowButton(context, actions, "✕", "Entfernen", false,
                null,
                CompiledAvaloniaXaml.XamlIlHelpers.FrageEntfernenCommand());
            End(context, actions);

            End(context, layout);
            context.PopParent();
            ((ISupportInitialize)root).EndInit();
            return root;
        }

        /// <summary>
        /// Creates a zero-padding type button whose content is a Grid with two labels in the same
        /// cell. Their visibility bindings decide which label is seen, so the button's look
        /// switches without any restyling.
        /// </summary>
        private static void AddTypeButton(BuildContext context, Panel panel, bool spaced, IPropertyInfo command, IPropertyInfo activeWhen, IPropertyInfo inactiveWhen, string label)
        {
            Button button = Begin<Button>();
            panel.Children.Add(button);
            context.PushParent(button);
            SetResource(context, button, StyledElement.ThemeProperty, "PsHuelle");
            button.Padding = new Thickness(0, 0, 0, 0);
            if (spaced)
            {
                button.Margin = new Thickness(0, 0, 4, 0);
            }
            Bind(context, button, Button.CommandProperty, PathTo(command));

            Grid states = Begin<Grid>();
            button.Content = states;
            context.PushParent(states);
            AddTypeLabel(context, states, "PsBrushAccent", activeWhen, "PsBrushAccentBright", label);
            AddTypeLabel(context, states, "PsBrushBorder", inactiveWhen, "PsBrushTextQuiet", label);
            End(context, states);
            End(context, button);
        }

        /// <summary>
        /// Adds one bordered caption. Its border brush and text brush are looked up by key, and the
        /// whole frame is visible only while visibleWhen reads true.
        /// </summary>
        private static void AddTypeLabel(BuildContext context, Panel panel, string borderBrushKey, IPropertyInfo visibleWhen, string foregroundKey, string text)
        {
            Border frame = Begin<Border>();
            panel.Children.Add(frame);
            context.PushParent(frame);
            frame.CornerRadius = new CornerRadius(4, 4, 4, 4);
            frame.Padding = new Thickness(10, 2, 10, 2);
            frame.BorderThickness = new Thickness(1, 1, 1, 1);
            SetResource(context, frame, Border.BorderBrushProperty, borderBrushKey);
            Bind(context, frame, Visual.IsVisibleProperty, PathTo(visibleWhen));

            TextBlock caption = Begin<TextBlock>();
            frame.Child = caption;
            context.PushParent(caption);
            SetResource(context, caption, TextBlock.FontFamilyProperty, "PsFont");
            caption.FontSize = 12;
            SetResource(context, caption, TextBlock.ForegroundProperty, foregroundKey);
            caption.Text = text;
            End(context, caption);
            End(context, frame);
        }

        /// <summary>
        /// Adds a 28 by 24 action button showing a symbol with a tooltip. The command is taken from
        /// the admin panel view model, not from the item.
        /// </summary>
        private static void AddRowButton(BuildContext context, Panel panel, string symbol, string tip, bool spaced, IPropertyInfo enabledWhen, IPropertyInfo command)
        {
            Button button = Begin<Button>();
            panel.Children.Add(button);
            context.PushParent(button);
            SetResource(context, button, StyledElement.ThemeProperty, "PsQuietButton");
            button.Width = 28;
            button.Height = 24;
            button.Padding = new Thickness(0, 0, 0, 0);
            if (spaced)
            {
                button.Margin = new Thickness(0, 0, 0, 4);
            }
            button.FontSize = 11;
            button.Content = symbol;
            ToolTip.SetTip(button, tip);
            button.HorizontalContentAlignment = HorizontalAlignment.Center;
            button.VerticalContentAlignment = VerticalAlignment.Center;
            // Skipping the binding leaves IsEnabled at its default, which is how the remove button
            // behaves.
            if (enabledWhen != null)
            {
                Bind(context, button, InputElement.IsEnabledProperty, PathTo(enabledWhen));
            }
            Bind(context, button, Button.CommandProperty, AdminCommand(command));
            // A binding with an empty path yields the card's own data context, so the command
            // receives the question item it should act on.
            Bind(context, button, Button.CommandParameterProperty, new CompiledBindingExtension());
            End(context, button);
        }

        /// <summary>
        /// Starts an element's initialization. The caller must attach the element to its parent,
        /// push it, and later pass it to End.
        /// </summary>
        private static T Begin<T>() where T : StyledElement, new()
        {
            T element = new T();
            ((ISupportInitialize)element).BeginInit();
            return element;
        }

        /// <summary>
        /// Popping first restores the previous parent before the element finishes initialization.
        /// Calls made out of nesting order would leave later children under the wrong parent.
        /// </summary>
        private static void End(BuildContext context, StyledElement element)
        {
            context.PopParent();
            ((ISupportInitialize)element).EndInit();
        }

        /// <summary>
        /// ProvideTargetProperty is set only during the lookup so the resource extension sees the
        /// property it resolves for. It is cleared afterwards so the next lookup doesn't inherit
        /// it. The value is set once with SetValue, not kept live.
        /// </summary>
        private static void SetResource(BuildContext context, AvaloniaObject target, AvaloniaProperty property, string key)
        {
            StaticResourceExtension resource = new StaticResourceExtension(key);
            context.ProvideTargetProperty = property;
            object value = resource.ProvideValue(context);
            context.ProvideTargetProperty = null;
            target.SetValue(property, value);
        }

        /// <summary>
        /// Uses the same target-property handshake as SetResource, but applies the result with
        /// Bind, so the property keeps tracking its source.
        /// </summary>
        private static void Bind(BuildContext context, AvaloniaObject target, AvaloniaProperty property, CompiledBindingExtension extension)
        {
            context.ProvideTargetProperty = property;
            var binding = extension.ProvideValue(context);
            context.ProvideTargetProperty = null;
            target.Bind(property, binding);
        }

        /// <summary>
        /// Builds a one-step path that reads the given property from the data context through
        /// change notification. The binding mode is left at its default unless the caller changes
        /// it, as the question text does.
        /// </summary>
        private static CompiledBindingExtension PathTo(IPropertyInfo property)
        {
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }

        /// <summary>
        /// The path walks to the nearest UserControl ancestor (level 0) and reads its DataContext
        /// as an Avalonia property. It casts that value to AdminpanelViewModel and then reads the
        /// command from it. Reordering and removal therefore run on the panel view model, with the
        /// item passed as the parameter.
        /// </summary>
        private static CompiledBindingExtension AdminCommand(IPropertyInfo command)
        {
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Ancestor(typeof(UserControl), 0)
                .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<AdminpanelViewModel>()
                .Property(command, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }
    }
}
