/*
 * Builds, in code, the Avalonia control trees for several templates of the profile view: a
 * centered package header, a bordered two-column comparison row, and single text blocks for a
 * package's price and short info. Each builder takes the service provider it is given and uses it
 * to look up themes and brushes through Ressource. Text from the text extension goes through
 * SetzeText, which accepts either a binding or a plain value. Bindings resolve against whatever
 * data context the returned control ends up under, so the row expects Bezeichnung and Werte and
 * the other builders expect a Paket.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class ProfilAnsicht : UserControl
{
    private partial class XamlClosure_40
    {
        /// <summary>
        /// Stacks the package name above two notes, only one of which is meant to show at a time.
        /// </summary>
        public static object Build_12(IServiceProvider dienste)
        {
            StackPanel stackPanel = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            TextBlock name = new TextBlock
            {
                Theme = Ressource<ControlTheme>(dienste, "PfShopstark"),
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 15.0
            };
            name.Bind(TextBlock.TextProperty, new Binding("Paket.Name"));
            stackPanel.Children.Add(name);

            TextBlock endetVonSelbst = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Theme = Ressource<ControlTheme>(dienste, "PfTicketleise")
            };
            // The extension's result is passed to SetzeText because it may be either a binding or
            // a finished value.
            SetzeText(endetVonSelbst, new Bausteine.TextExtension("endet von selbst").ProvideValue(dienste));
            // The leading "!" negates the bound value, so this note pairs with the one below: when
            // MitLiveKarte is true, this note hides and "mit Live-Karte" shows, and when it is
            // false the reverse happens.
            endetVonSelbst.Bind(Visual.IsVisibleProperty, new Binding("!Paket.MitLiveKarte"));
            stackPanel.Children.Add(endetVonSelbst);

            TextBlock mitLiveKarte = new TextBlock
            {
                Theme = Ressource<ControlTheme>(dienste, "PfTicketleise"),
                HorizontalAlignment = HorizontalAlignment.Center,
                FontWeight = FontWeight.SemiBold,
                Foreground = Ressource<IBrush>(dienste, "PsBrushAccentBright")
            };
            SetzeText(mitLiveKarte, new Bausteine.TextExtension("mit Live-Karte").ProvideValue(dienste));
            mitLiveKarte.Bind(Visual.IsVisibleProperty, new Binding("Paket.MitLiveKarte"));
            stackPanel.Children.Add(mitLiveKarte);

            return stackPanel;
        }

        /// <summary>
        /// Builds one row of the comparison table; the border draws only a top line, which
        /// separates the row from the one above.
        /// </summary>
        public static object Build_13(IServiceProvider dienste)
        {
            Border border = new Border
            {
                BorderThickness = new Thickness(0.0, 1.0, 0.0, 0.0),
                BorderBrush = Ressource<IBrush>(dienste, "PsBrushBorder")
            };

            Grid grid = new Grid();
            grid.Classes.Add("Shopzeile");
            ColumnDefinitions spalten = new ColumnDefinitions();
            spalten.Capacity = 2;
            // Star widths share the space 2:3, so a 500 px row gives 200 px to the label and 300
            // px to the values.
            spalten.Add(new ColumnDefinition(new GridLength(2.0, GridUnitType.Star)));
            spalten.Add(new ColumnDefinition(new GridLength(3.0, GridUnitType.Star)));
            grid.ColumnDefinitions = spalten;
            border.Child = grid;

            TextBlock bezeichnung = new TextBlock
            {
                Theme = Ressource<ControlTheme>(dienste, "PfShoptext"),
                Margin = new Thickness(16.0, 10.0, 16.0, 10.0),
                TextWrapping = TextWrapping.Wrap
            };
            bezeichnung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
            grid.Children.Add(bezeichnung);

            ItemsControl itemsControl = new ItemsControl
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            // Only the values need an explicit column; the label stays in the default column 0.
            Grid.SetColumn(itemsControl, 1);
            itemsControl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Werte"));
            itemsControl.ItemsPanel = Ressource<ITemplate<Panel>>(dienste, "PfShopspalten");
            // The template ignores its arguments and builds a fresh Build_14 block for each string
            // item, which then receives that string as its data context.
            itemsControl.ItemTemplate = new FuncDataTemplate<string>((_, _) => Build_14(dienste) as Control);
            grid.Children.Add(itemsControl);

            return border;
        }

        public static object Build_14(IServiceProvider dienste)
        {
            TextBlock textBlock = new TextBlock
            {
                Theme = Ressource<ControlTheme>(dienste, "PfShopzelle")
            };
            // A binding with no path binds to the data context itself, here the string item.
            textBlock.Bind(TextBlock.TextProperty, new Binding());
            return textBlock;
        }

        /// <summary>
        /// Shows the package price, centered.
        /// </summary>
        public static object Build_15(IServiceProvider dienste)
        {
            TextBlock textBlock = new TextBlock
            {
                Theme = Ressource<ControlTheme>(dienste, "PfShoppreis"),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            textBlock.Bind(TextBlock.TextProperty, new Binding("Paket.Preis"));
            return textBlock;
        }

        /// <summary>
        /// Shows the package short info, centered, in a smaller font than the name in Build_12.
        /// </summary>
        public static object Build_16(IServiceProvider dienste)
        {
            TextBlock textBlock = new TextBlock
            {
                Theme = Ressource<ControlTheme>(dienste, "PfShopstark"),
                HorizontalAlignment = HorizontalAlignment.Center,
                FontSize = 13.0
            };
            textBlock.Bind(TextBlock.TextProperty, new Binding("Paket.Kurzinfo"));
            return textBlock;
        }

        private static T Ressource<T>(IServiceProvider dienste, string schluessel) where T : class
        {
            // Because of the "as" cast, a resource that is not of type T comes back as null.
            return new StaticResourceExtension(schluessel).ProvideValue(dienste) as T;
        }

        private static void SetzeText(TextBlock textBlock, object wert)
        {
            // A binding keeps the text live; any other value is converted once with ToString, and
            // a null value leaves Text null.
            if (wert is BindingBase bindung)
            {
                textBlock.Bind(TextBlock.TextProperty, bindung);
            }
            else
            {
                textBlock.Text = wert?.ToString();
            }
        }
    }
}
