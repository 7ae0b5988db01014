/*
 * Builds one personal entry in code rather than XAML: a themed checkbox whose tooltip, enabled
 * state, checked state and visibility are each bound to a property of the current data context,
 * with a wrapping, muted text block as its content showing the bound name. Every binding comes
 * from Bindung, which turns a single property description into a one-step compiled binding path.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Styling;
using CompiledAvaloniaXaml;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    public partial class PersonalAnsicht : UserControl
    {
        private Control ErstellePersonalEintrag()
        {
            var checkBox = new CheckBox
            {
                Theme = this.FindResource("PsCheckBox") as ControlTheme,
                Margin = new Thickness(0.0, 3.0, 0.0, 3.0)
            };

            checkBox.Bind(ToolTip.TipProperty, Bindung(XamlIlHelpers.RechtHakenErklaerung()));
            checkBox.Bind(InputElement.IsEnabledProperty, Bindung(XamlIlHelpers.RechtHakenAenderbar()));

            CompiledBindingExtension ausgewaehlt = Bindung(XamlIlHelpers.RechtHakenGesetzt());
            // Two-way, so ticking the box writes the new value back to the bound property, while
            // the other bindings only read.
            ausgewaehlt.Mode = BindingMode.TwoWay;
            checkBox.Bind(ToggleButton.IsCheckedProperty, ausgewaehlt);

            checkBox.Bind(Visual.IsVisibleProperty, Bindung(XamlIlHelpers.RechtHakenSichtbar()));

            var textBlock = new TextBlock();
            // The text block replaces plain string content so the name can wrap and use its own
            // font, size and brush.
            checkBox.Content = textBlock;
            textBlock.Bind(TextBlock.TextProperty, Bindung(XamlIlHelpers.RechtHakenName()));
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.FontFamily = this.FindResource("PsFont") as FontFamily;
            textBlock.FontSize = 12.5;
            textBlock.Foreground = this.FindResource("PsBrushTextMuted") as IBrush;

            return checkBox;
        }

        private static CompiledBindingExtension Bindung(IPropertyInfo eigenschaft)
        {
            // The path reads the property through a change-notification accessor, so the control
            // follows later updates of that property.
            return new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(eigenschaft, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
        }
    }
}
