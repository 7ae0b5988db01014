/*
 * Builds the podium ("Treppchen") view of the statistics in code, without markup.
 * `TreppchenVorlage` renders a `StatistikViewModel` as an `ItemsControl` bound to its `Treppchen`
 * collection. Each `Treppchenstufe` item is drawn by `ErstelleStufe`: a circle with the `Kuerzel`,
 * then the name, the value, and a base showing the place. The base's look depends on the place
 * through classes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Statistik;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung
{
    public partial class StatistikAnsicht : UserControl
    {
        /// <summary>
        /// Both template arguments are ignored, so every use builds a fresh control tree. Its
        /// bindings resolve against whatever data context the host gives it.
        /// </summary>
        public static IDataTemplate TreppchenVorlage { get; } =
            new FuncDataTemplate<StatistikViewModel>((_, _) => ErstelleTreppchen());

        /// <summary>
        /// A template is used rather than one shared panel because a control can have only one
        /// parent, so each `ItemsControl` needs its own grid. With one row, the `UniformGrid` gives
        /// every step the same width side by side.
        /// </summary>
        internal static ITemplate<Panel?> EinzeiligesRaster { get; } =
            new FuncTemplate<Panel?>(() => new UniformGrid { Rows = 1 });

        private static Control ErstelleTreppchen()
        {
            var treppchen = new ItemsControl
            {
                ItemsPanel = EinzeiligesRaster,
                ItemTemplate = new FuncDataTemplate<Treppchenstufe>((_, _) => ErstelleStufe())
            };
            // The binding has no source, so it reads `Treppchen` from the data context that the
            // template was applied to.
            treppchen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Treppchen"));
            return treppchen;
        }

        private static Control ErstelleStufe()
        {
            // Bottom alignment lets steps of different heights stand on a common baseline, so
            // their bases line up along the bottom edge.
            var stufe = new StackPanel
            {
                Margin = new Thickness(5, 0, 5, 0),
                VerticalAlignment = VerticalAlignment.Bottom
            };

            var kuerzelText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                FontWeight = FontWeight.SemiBold
            };
            Ressource(kuerzelText, StyledElement.ThemeProperty, "PsBody");
            Ressource(kuerzelText, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            kuerzelText.Bind(TextBlock.TextProperty, new Binding("Kuerzel"));

            // A corner radius of 22 on a 44 by 44 border is half the side, which makes the border
            // a circle.
            var kreis = new Border
            {
                Width = 44,
                Height = 44,
                CornerRadius = new CornerRadius(22),
                HorizontalAlignment = HorizontalAlignment.Center,
                BorderThickness = new Thickness(2),
                Child = kuerzelText
            };
            Ressource(kreis, Border.BackgroundProperty, "PsBrushAccentDeep");
            Ressource(kreis, Border.BorderBrushProperty, "PsBrushBorder");
            stufe.Children.Add(kreis);

            var nameText = new TextBlock
            {
                Margin = new Thickness(0, 6, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                FontWeight = FontWeight.SemiBold
            };
            Ressource(nameText, StyledElement.ThemeProperty, "PsBody");
            Ressource(nameText, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
            // The tooltip repeats the name, so a name that does not fit can still be read in full.
            nameText.Bind(ToolTip.TipProperty, new Binding("Name"));
            stufe.Children.Add(nameText);

            var wertText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Ressource(wertText, StyledElement.ThemeProperty, "PsMessname");
            wertText.Bind(TextBlock.TextProperty, new Binding("Wert"));
            stufe.Children.Add(wertText);

            var platzText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 20,
                FontWeight = FontWeight.SemiBold
            };
            Ressource(platzText, TextBlock.FontFamilyProperty, "PsFontDisplay");
            Ressource(platzText, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            platzText.Bind(TextBlock.TextProperty, new Binding("Platz"));

            var sockel = new Border
            {
                Child = platzText
            };
            Ressource(sockel, StyledElement.ThemeProperty, "StStufe");
            // The `erster` and `zweiter` classes follow the converted `Platz` value, with "1" and
            // "2" as parameters. The `StStufe` theme can then style those two bases apart from the
            // rest.
            sockel.BindClass("erster", new Binding("Platz") { Converter = Gleich.Wert, ConverterParameter = "1" }, null);
            sockel.BindClass("zweiter", new Binding("Platz") { Converter = Gleich.Wert, ConverterParameter = "2" }, null);
            stufe.Children.Add(sockel);

            return stufe;
        }
    }
}
