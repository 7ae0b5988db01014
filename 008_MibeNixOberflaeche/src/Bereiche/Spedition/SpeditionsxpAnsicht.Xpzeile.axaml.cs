/*
 * Builds in code the visual for one level row of the Spedition view. It creates a button whose
 * style classes and command bind to the row's data context, and inside it a three-column grid with
 * the level number, a wrapping list of point boxes and a name. StufenpunktErstellen builds each
 * point box, and every theme, font and brush is looked up by key through Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition {
    public partial class SpeditionsxpAnsicht : UserControl {
        private Control XpZeileErstellen()
        {
            var zeile = new Button { Theme = Ressource<ControlTheme>("XpStufenzeile") };
            // Each class switches on with a boolean of the data context, so the XpStufenzeile
            // theme can style reached, next and focused rows differently.
            zeile.BindClass("erreicht", new Binding("IstErreicht"), null);
            zeile.BindClass("naechste", new Binding("IstNaechste"), null);
            zeile.BindClass("fokus", new Binding("IstFokus"), null);
            // Clicking the row runs the NaechsteFokussieren command of its data context.
            zeile.Bind(Button.CommandProperty, new Binding("NaechsteFokussieren"));

            // The first column is fixed at 54 for the level number, the point list takes the
            // remaining width and the name sizes to its text.
            var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("54,*,Auto") };
            zeile.Content = raster;

            var stufenzahl = new Border { Theme = Ressource<ControlTheme>("XpStufenzahl") };
            raster.Children.Add(stufenzahl);

            var stufe = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = Ressource<FontFamily>("PsFont"),
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                Foreground = Ressource<IBrush>("PsBrushTextMuted"),
            };
            stufe.Bind(TextBlock.TextProperty, new Binding("AnzeigeStufe"));
            stufenzahl.Child = stufe;

            var punkte = new ItemsControl
            {
                VerticalAlignment = VerticalAlignment.Center,
                ItemsPanel = new FuncTemplate<Panel>(() => new WrapPanel()),
                ItemTemplate = new FuncDataTemplate<string>((_, _) => StufenpunktErstellen()),
            };
            Grid.SetColumn(punkte, 1);
            // Stufenpunkte items are strings, and each one becomes a box from
            // StufenpunktErstellen.
            punkte.Bind(ItemsControl.ItemsSourceProperty, new Binding("Stufenpunkte"));
            raster.Children.Add(punkte);

            var messname = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
                Theme = Ressource<ControlTheme>("PsMessname"),
            };
            Grid.SetColumn(messname, 2);
            messname.Bind(TextBlock.TextProperty, new Binding("Messname"));
            raster.Children.Add(messname);

            return zeile;
        }

        private Control StufenpunktErstellen()
        {
            var kasten = new Border
            {
                Theme = Ressource<ControlTheme>("XpKasten"),
                Margin = new Thickness(0, 0, 6, 0),
                Padding = new Thickness(10, 3, 10, 3),
            };

            var name = new TextBlock { Theme = Ressource<ControlTheme>("XpNameneben") };
            // A path-less Binding binds to the data context itself, here the string item.
            name.Bind(TextBlock.TextProperty, new Binding());
            kasten.Child = name;

            return kasten;
        }

        private T Ressource<T>(string schluessel) where T : class
        {
            // A missing key or a resource of another type gives null.
            return this.FindResource(schluessel) as T;
        }
    }
}
