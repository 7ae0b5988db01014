/*
 * Builds, in code rather than markup, the item templates of a profile view: a centred status line,
 * an action column with two buttons and a gift checkbox, and a bulleted text row. Each method
 * returns a new control whose bindings resolve against the current item's data context. The action
 * buttons reach past the item to the view model held by the enclosing ItemsControl. Themes and
 * brushes come from FindResource; the `as` casts give null, and thus the default look, when a key
 * is not found.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Profil;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen
{
    public partial class ProfilAnsicht : UserControl
    {
        /// <summary>
        /// Shows the item's Auftrag.Status in the strong shop text style, centred at 13 points.
        /// </summary>
        private Control StatusVorlageBauen()
        {
            return new TextBlock
            {
                Theme = this.FindResource("PfShopstark") as ControlTheme,
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 13,
                [!TextBlock.TextProperty] = new Binding
                {
                    Path = "Auftrag.Status"
                }
            };
        }

        /// <summary>
        /// The two buttons share content and command and differ in theme and visibility: the quiet
        /// one shows when Auftrag.Achtung is false (the leading "!" negates the bound value), the
        /// primary one when it is true, so exactly one is visible.
        /// </summary>
        private Control AktionenVorlageBauen()
        {
            var stapeLeichtsaege = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Children =
                {
                    new Button
                    {
                        Theme = this.FindResource("PsQuietButton") as ControlTheme,
                        Padding = new(18, 8, 18, 8),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        [!ContentControl.ContentProperty] = new Binding { Path = "AuftragswacheFrohlocke" },
                        [!IsVisibleProperty] = new Binding { Path = "!Auftrag.Achtung" },
                        [!Button.CommandProperty] = new Binding(
                            $"{nameof(DataContext)}.{nameof(ProfilViewModel.Auftragswache)}")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                        },
                        [!Button.CommandParameterProperty] = new Binding()
                    },
                    new Button
                    {
                        Theme = this.FindResource("PsPrimaryButton") as ControlTheme,
                        Padding = new(18, 8, 18, 8),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        [!ContentControl.ContentProperty] = new Binding { Path = "AuftragswacheFrohlocke" },
                        [!IsVisibleProperty] = new Binding { Path = "Auftrag.Achtung" },
                        [!Button.CommandProperty] = new Binding(
                            $"{nameof(DataContext)}.{nameof(ProfilViewModel.Auftragswache)}")
                        {
                            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
                        },
                        [!Button.CommandParameterProperty] = new Binding()
                    },
                    new CheckBox
                    {
                        Theme = this.FindResource("PsCheckBox") as ControlTheme,
                        FontSize = 12,
                        Margin = new(0, 10, 0, 0),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Content = new TextExtension("Als Geschenk").ProvideValue(null!),
                        [!ToggleButton.IsCheckedProperty] = new Binding
                        {
                            Path = "IstGeschenk",
                            Mode = BindingMode.TwoWay
                        }
                    },
                }
            };

            return stapeLeichtsaege;
        }

        /// <summary>
        /// The bullet is docked left and the second text, as the last child, fills the rest of the
        /// width, so wrapped lines stay indented beside the bullet.
        /// </summary>
        private Control PunktVorlageBauen()
        {
            DockPanel gliederstabPanel = new()
            {
                Margin = new(0, 0, 0, 6),
                Children =
                {
                    new TextBlock
                    {
                        // The bullet uses the accent brush and is top-aligned so it stays on the
                        // first line when the text wraps.
                        Theme = this.FindResource("PfShoptext") as ControlTheme,
                        [DockPanel.DockProperty] = global::Avalonia.Controls.Dock.Left,
                        Margin = new(0, 0, 8, 0),
                        VerticalAlignment = VerticalAlignment.Top,
                        Foreground = this.FindResource("PsBrushAccent") as IBrush,
                        Text = "•"
                    },
                    new TextBlock
                    {
                        Theme = this.FindResource("PfShoptext") as ControlTheme,
                        TextWrapping = TextWrapping.Wrap,
                        [!TextBlock.TextProperty] = new Binding(),
                    }
                }
            };

            return gliederstabPanel;
        }
    }
}
