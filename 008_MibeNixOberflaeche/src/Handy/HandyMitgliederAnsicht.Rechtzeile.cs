using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MibeNix.Oberflaeche.Handy
{
    /// <summary>
    /// Handy-Mitgliederansicht für die Rechteverwaltung.
    /// </summary>
    public partial class HandyMitgliederAnsicht : UserControl
    {
        /// <summary>
        /// Baut eine Rechtzeile mit Name, Erklärung und Schalter.
        /// </summary>
        private Border BaueRechtzeile()
        {
            var zeile = new Border
            {
                Theme = this.FindResource("PsRechtzeile") as ControlTheme
            };
            // Bindings use relative paths, so the row takes its values from whatever DataContext
            // it inherits; Sichtbar false removes the whole row, checkbox included.
            zeile.Bind(Visual.IsVisibleProperty, new Binding("Sichtbar"));

            // Column 0 takes the remaining width for the wrapping texts, column 1 only as much as
            // the checkbox needs.
            var raster = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            zeile.Child = raster;

            var texte = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            raster.Children.Add(texte);

            var rechtname = new TextBlock
            {
                Theme = this.FindResource("PsRechtname") as ControlTheme,
                TextWrapping = TextWrapping.Wrap
            };
            rechtname.Bind(TextBlock.TextProperty, new Binding("Name"));
            texte.Children.Add(rechtname);

            var erklaerung = new TextBlock
            {
                Theme = this.FindResource("PsRechterklaerung") as ControlTheme,
                TextWrapping = TextWrapping.Wrap
            };
            erklaerung.Bind(TextBlock.TextProperty, new Binding("Erklaerung"));
            texte.Children.Add(erklaerung);

            // Left margin keeps the checkbox away from long wrapped text.
            var schalter = new CheckBox
            {
                Theme = this.FindResource("PsCheckBox") as ControlTheme,
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(schalter, 1);
            // Two-way, so ticking or unticking the box writes straight back to Gesetzt on the
            // row's data context; no separate command is needed to grant or withdraw.
            schalter.Bind(ToggleButton.IsCheckedProperty, new Binding("Gesetzt") { Mode = BindingMode.TwoWay });
            // Hiding only the checkbox keeps name and explanation visible, so a permission that
            // cannot be changed is still shown as read-only text.
            schalter.Bind(Visual.IsVisibleProperty, new Binding("Aenderbar"));
            raster.Children.Add(schalter);

            return zeile;
        }
    }
}
