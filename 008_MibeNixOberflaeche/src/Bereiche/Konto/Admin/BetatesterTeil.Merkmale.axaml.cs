/*
 * Builds, in code, a row of three status badges whose state and labels come from bindings against
 * the inherited data context. BaueMerkmale adds one slot per flag to a wrapping panel.
 * ErstelleStatus fills each slot with two badges from ErstelleAbzeichen. SetzeRessource resolves
 * the badges' brushes and font through the service provider handed down from BaueMerkmale.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class BetatesterTeil : UserControl
    {
        private partial class XamlClosure_18
        {
            public static object BaueMerkmale(IServiceProvider dienste)
            {
                var leiste = new WrapPanel
                {
                    Margin = new Thickness(0, 6, 0, 0)
                };

                // Each call pairs a flag path with a label path, so every slot shows its own flag
                // and its own text.
                leiste.Children.Add(ErstelleStatus("IstAbgeschlossen", "AbschlussText", dienste));
                leiste.Children.Add(ErstelleStatus("IstStudio", "StudioText", dienste));
                leiste.Children.Add(ErstelleStatus("IstFirmenbenutzer", "FirmenText", dienste));

                return leiste;
            }

            private static Grid ErstelleStatus(string sichtbarPfad, string textPfad, IServiceProvider dienste)
            {
                // A Grid without row or column definitions puts both badges in one cell, so
                // whichever one is visible takes the same spot.
                var zeile = new Grid
                {
                    Margin = new Thickness(0, 0, 6, 4)
                };

                zeile.Children.Add(ErstelleAbzeichen(sichtbarPfad, textPfad, "PsBrushFahrtRand", "PsBrushFahrt", dienste));
                // The "!" prefix makes Avalonia bind to the negated flag, so when IstStudio is
                // false the danger-coloured badge shows instead of the Fahrt-coloured one.
                zeile.Children.Add(ErstelleAbzeichen("!" + sichtbarPfad, textPfad, "PsBrushDangerRand", "PsBrushDanger", dienste));

                return zeile;
            }

            private static Border ErstelleAbzeichen(string sichtbarPfad, string textPfad, string randSchluessel, string farbSchluessel, IServiceProvider dienste)
            {
                var rahmen = new Border
                {
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(8, 1, 8, 1),
                    BorderThickness = new Thickness(1)
                };
                SetzeRessource(rahmen, Border.BorderBrushProperty, randSchluessel, dienste);
                // Visibility follows the flag path, while both badges bind the same label path, so
                // only the colours tell the states apart.
                rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

                var text = new TextBlock();
                rahmen.Child = text;
                SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont", dienste);
                text.FontSize = 11;
                SetzeRessource(text, TextBlock.ForegroundProperty, farbSchluessel, dienste);
                text.Bind(TextBlock.TextProperty, new Binding(textPfad));

                return rahmen;
            }

            private static void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel, IServiceProvider dienste)
            {
                // Resources are looked up through the service provider passed to BaueMerkmale, so theme
                // brushes and the font resolve from the surrounding scope.
                var wert = new StaticResourceExtension(schluessel).ProvideValue(dienste);
                ziel.SetValue(eigenschaft, wert);
            }
        }
    }
}
