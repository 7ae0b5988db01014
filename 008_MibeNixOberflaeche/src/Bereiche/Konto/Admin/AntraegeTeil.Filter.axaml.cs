/*
 * Builds, in code, the templates for a wrapping row of filter buttons in the applications view.
 * Each button sends its item's Reiter to the WaehleAntragsreiterCommand of the enclosing
 * UserControl's DataContext and shows one of two badges chosen by the item's flags. Brushes, font
 * and theme come from resource keys and are bound so that they track resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class AntraegeTeil
    {
        /// <summary>
        /// A WrapPanel moves buttons to a new row when the width runs out, and each button's right
        /// and bottom margin of 6 spaces them apart.
        /// </summary>
        internal static readonly FuncTemplate<Panel?> FilterLeiste = new(() => new WrapPanel());

        /// <summary>
        /// Both template arguments are ignored, and every item gets a new button whose bindings
        /// resolve against that item as DataContext.
        /// </summary>
        internal static readonly FuncDataTemplate<object> FilterKnopf = new((_, _) => ErzeugeFilterKnopf());

        private static Control ErzeugeFilterKnopf()
        {
            var knopf = new Button
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 6, 6),
            };
            Ressource(knopf, StyledElement.ThemeProperty, "PsHuelle");
            // The button's own DataContext is the list item, so the command is taken from the
            // ancestor UserControl's DataContext instead.
            knopf.Bind(Button.CommandProperty, new Binding("DataContext.WaehleAntragsreiterCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            knopf.Bind(Button.CommandParameterProperty, new Binding("Reiter"));

            var raster = new Grid();
            // Both badges share one grid cell, and the entry's Ungewaehlt and Gewaehlt flags
            // decide which one shows; if both are true they overlap.
            raster.Children.Add(ErzeugeMarke("PsBrushBorder", null, "PsBrushTextQuiet", "Ungewaehlt"));
            raster.Children.Add(ErzeugeMarke("PsBrushAccent", "PsBrushReiterAktiv", "PsBrushAccentBright", "Gewaehlt"));
            knopf.Content = raster;
            return knopf;
        }

        private static Border ErzeugeMarke(string rahmen, string? hintergrund, string schrift, string sichtbarkeit)
        {
            var marke = new Border
            {
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(12, 5, 12, 5),
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            Ressource(marke, Border.BorderBrushProperty, rahmen);
            // The unselected badge passes null here, so it sets no background of its own.
            if (hintergrund != null)
                Ressource(marke, Border.BackgroundProperty, hintergrund);
            marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));

            var text = new TextBlock { FontSize = 12 };
            Ressource(text, TextBlock.FontFamilyProperty, "PsFont");
            Ressource(text, TextBlock.ForegroundProperty, schrift);
            text.Bind(TextBlock.TextProperty, new Binding("Text"));
            marke.Child = text;
            return marke;
        }

        /// <summary>
        /// Binding to the resource observable makes the value follow later resource changes, such
        /// as a theme switch, instead of being read once.
        /// </summary>
        private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }
    }
}
