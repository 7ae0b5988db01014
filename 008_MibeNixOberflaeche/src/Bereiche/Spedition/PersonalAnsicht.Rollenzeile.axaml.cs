/*
 * Builds the visual tree for one role row: a coloured stripe, a details column and a pair of move
 * arrows, each wired by compiled bindings to the row's data item. Build_43 lays out the grid and
 * delegates repeated work to small helpers: BuildMoveButton and BuildIcon assemble controls,
 * PropertyBinding makes one-step paths, and Bind, Resource, SetResource, SetText and Assign apply
 * values. Every helper passes through the same context, whose ProvideTargetProperty is set just
 * before a markup extension is evaluated and reset to null right after, so each lookup sees only
 * its own target.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;
using Context = CompiledAvaloniaXaml.XamlIlContext.Context<MibeNix.Oberflaeche.Bereiche.Spedition.PersonalAnsicht>;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht : UserControl
{
    private partial class XamlClosure_51
    {
        /// <summary>
        /// Creates one context per call and registers the grid as IntermediateRoot, so each
        /// resource and binding resolved below works against this row's tree. The method is unsafe
        /// because it takes a function pointer to Build_44.
        /// </summary>
        public static unsafe object Build_43(IServiceProvider serviceProvider)
        {
            Context context = CreateContext(serviceProvider);
            var grid = new Grid();
            context.IntermediateRoot = grid;
            // The stripe and the arrows are sized to their content, and the details column takes
            // what is left. For example, in a row 500 wide with an arrow panel 60 wide, the stripe
            // takes 18 (6 plus a 12 right margin) and the details get 422.
            grid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");

            // Column 0: role stripe
            var roleStripe = new Border
            {
                Width = 6.0,
                Height = 40.0,
                CornerRadius = new CornerRadius(2.0),
                Margin = new Thickness(0.0, 0.0, 12.0, 0.0),
                VerticalAlignment = VerticalAlignment.Top
            };
            grid.Children.Add(roleStripe);
            // The stripe's background comes from the role colour, run through the PsRollenrand
            // converter looked up as a static resource.
            CompiledBindingExtension roleStripeBinding = PropertyBinding(XamlIlHelpers.RollenkarteFarbe());
            roleStripeBinding.Converter = (IValueConverter?)Resource(context, "PsRollenrand", XamlIlHelpers.BindungConverter());
            Bind(context, roleStripe, Border.BackgroundProperty, roleStripeBinding);

            // Column 1: name, markers, subtitle and member cards
            var details = new StackPanel();
            grid.Children.Add(details);
            Grid.SetColumn(details, 1);

            var header = new StackPanel { Orientation = Orientation.Horizontal };
            details.Children.Add(header);

            var nameText = new TextBlock { FontSize = 14.0, FontWeight = FontWeight.SemiBold };
            header.Children.Add(nameText);
            Bind(context, nameText, TextBlock.TextProperty, PropertyBinding(XamlIlHelpers.RollenkarteName()));
            SetResource(context, nameText, TextBlock.FontFamilyProperty, "PsFont");
            SetResource(context, nameText, TextBlock.ForegroundProperty, "PsBrushTextPrimary");

            // The lock icon is shown only while the item reports IstInhaberrolle, so it takes up
            // header space just for that kind of role.
            Path lockIcon = BuildIcon(context, "PsBrushPause", "PlBildSchloss");
            lockIcon.Margin = new Thickness(7.0, 0.0, 0.0, 0.0);
            header.Children.Add(lockIcon);
            Bind(context, lockIcon, Visual.IsVisibleProperty, PropertyBinding(XamlIlHelpers.RollenkarteIstInhaberrolle()));

            var startRoleChip = new Border
            {
                CornerRadius = new CornerRadius(6.0),
                Padding = new Thickness(8.0, 3.0, 8.0, 3.0),
                Margin = new Thickness(8.0, 0.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center
            };
            startRoleChip.Classes.Add("scheinchip");
            header.Children.Add(startRoleChip);
            // The chip stays in the header at all times but is visible only for the start role;
            // its label is fixed text, not bound.
            Bind(context, startRoleChip, Visual.IsVisibleProperty, PropertyBinding(XamlIlHelpers.RollenkarteIstStartrolle()));

            var startRoleText = new TextBlock { FontSize = 11.0, FontWeight = FontWeight.SemiBold };
            startRoleChip.Child = startRoleText;
            SetText(context, startRoleText, TextBlock.TextProperty, "Startrolle");
            SetResource(context, startRoleText, TextBlock.FontFamilyProperty, "PsFont");

            var subtitle = new TextBlock { Margin = new Thickness(0.0, 2.0, 0.0, 0.0) };
            details.Children.Add(subtitle);
            SetResource(context, subtitle, StyledElement.ThemeProperty, "PsMessname");
            Bind(context, subtitle, TextBlock.TextProperty, PropertyBinding(XamlIlHelpers.RollenkarteKurzzeile()));

            // The member list lays out its cards through the PlWaagerecht items panel, and it
            // takes its items from the row's Mitglieder property.
            var members = new ItemsControl { Margin = new Thickness(0.0, 6.0, 0.0, 0.0) };
            details.Children.Add(members);
            Bind(context, members, ItemsControl.ItemsSourceProperty, PropertyBinding(XamlIlHelpers.RollenkarteMitglieder()));
            SetResource(context, members, ItemsControl.ItemsPanelProperty, "PlWaagerecht");
            // The card content is built lazily by Build_44 for each MitgliedkarteViewModel,
            // sharing this context, so no card controls exist until items arrive.
            members.ItemTemplate = new DataTemplate
            {
                DataType = typeof(MitgliedkarteViewModel),
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_44, context)
            };

            // Column 2: move up / move down
            var moveButtons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(moveButtons);
            Grid.SetColumn(moveButtons, 2);
            // The whole arrow panel hides when ZeigePfeile is false; otherwise each arrow is
            // enabled on its own by KannHoch or KannRunter.
            Bind(context, moveButtons, Visual.IsVisibleProperty, PropertyBinding(XamlIlHelpers.RollenkarteZeigePfeile()));

            moveButtons.Children.Add(BuildMoveButton(context, "Nach oben", XamlIlHelpers.RollenkarteKannHoch(), XamlIlHelpers.PersonalSchiebeHochCommand(), "PlBildHoch"));
            moveButtons.Children.Add(BuildMoveButton(context, "Nach unten", XamlIlHelpers.RollenkarteKannRunter(), XamlIlHelpers.PersonalSchiebeRunterCommand(), "PlBildRunter"));

            return grid;
        }

        /// <summary>
        /// Builds one arrow button. The tooltip text comes from the key through SetText, and the
        /// icon is drawn in the muted text brush.
        /// </summary>
        private static Button BuildMoveButton(Context context, string toolTipKey, IPropertyInfo isEnabledSource, IPropertyInfo commandSource, string iconKey)
        {
            var button = new Button();
            SetResource(context, button, StyledElement.ThemeProperty, "PlPfeil");
            SetText(context, button, ToolTip.TipProperty, toolTipKey);
            Bind(context, button, InputElement.IsEnabledProperty, PropertyBinding(isEnabledSource));
            // The row's own DataContext is the card item, so the command is reached by walking up
            // to the nearest PersonalAnsicht, casting its DataContext to PersonalViewModel and
            // then reading the given command property from it.
            Bind(context, button, Button.CommandProperty, new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Ancestor(typeof(PersonalAnsicht), 0)
                .Property(DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<PersonalViewModel>()
                .Property(commandSource, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build()));
            // A binding with no path yields the row's own data item, so the shared command learns
            // which role to move.
            Bind(context, button, Button.CommandParameterProperty, new CompiledBindingExtension());
            button.Content = BuildIcon(context, "PsBrushTextMuted", iconKey);
            return button;
        }

        /// <summary>
        /// Each icon is a 13×13 path styled by the PlStrich theme, with its stroke brush and
        /// geometry both taken from resources by key.
        /// </summary>
        private static Path BuildIcon(Context context, string strokeKey, string dataKey)
        {
            var icon = new Path { Width = 13.0, Height = 13.0 };
            SetResource(context, icon, StyledElement.ThemeProperty, "PlStrich");
            SetResource(context, icon, Shape.StrokeProperty, strokeKey);
            SetResource(context, icon, Path.DataProperty, dataKey);
            return icon;
        }

        /// <summary>
        /// Builds a single-step path on the current data item, read through the
        /// INotifyPropertyChanged accessor so the target updates when the property changes.
        /// </summary>
        private static CompiledBindingExtension PropertyBinding(IPropertyInfo property)
        {
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }

        /// <summary>
        /// The target property has to be set before ProvideValue so the extension can resolve
        /// against it, and it is cleared afterwards so the next lookup does not inherit a stale
        /// target.
        /// </summary>
        private static void Bind(Context context, AvaloniaObject target, AvaloniaProperty property, CompiledBindingExtension binding)
        {
            context.ProvideTargetProperty = property;
            CompiledBinding value = binding.ProvideValue(context);
            context.ProvideTargetProperty = null;
            target.Bind(property, value);
        }

        /// <summary>
        /// The targetProperty argument is only an object here, so callers can pass something other
        /// than an AvaloniaProperty, as the converter lookup for the stripe does.
        /// </summary>
        private static object? Resource(Context context, string key, object? targetProperty)
        {
            context.ProvideTargetProperty = targetProperty;
            object? value = new StaticResourceExtension(key).ProvideValue(context);
            context.ProvideTargetProperty = null;
            return value;
        }

        private static void SetResource(Context context, AvaloniaObject target, AvaloniaProperty property, string key)
        {
            // The resource result goes through Assign, because a resource lookup can produce
            // either a plain value or a binding.
            Assign(target, property, Resource(context, key, property));
        }

        private static void SetText(Context context, AvaloniaObject target, AvaloniaProperty property, string key)
        {
            context.ProvideTargetProperty = property;
            // The result of TextExtension for the key is handed to Assign, so it works the same
            // whether the extension returns a fixed value or a binding.
            object? value = new TextExtension(key).ProvideValue(context);
            context.ProvideTargetProperty = null;
            Assign(target, property, value);
        }

        private static void Assign(AvaloniaObject target, AvaloniaProperty property, object? value)
        {
            // A BindingBase has to be attached with Bind, because passing it to SetValue would
            // store the binding object itself rather than the value it produces.
            if (value is BindingBase binding)
            {
                target.Bind(property, binding);
            }
            else
            {
                target.SetValue(property, value);
            }
        }
    }
}
