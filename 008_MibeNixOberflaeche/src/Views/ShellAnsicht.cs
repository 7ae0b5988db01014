/*
 * Builds controls in code for item templates in the shell view, each from a static factory that
 * takes the template's service provider. Both button factories share one pattern: the button shows
 * its own data item as text, takes its command from the DataContext of the element named
 * Zielblock, and passes that item back as the command parameter. The grid factory lays its
 * children out in a single row, and the text factory shows the item through a converter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using System;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Views
{
    public partial class ShellAnsicht : UserControl
    {
        private static class Vorlagen
        {
            public static object BaueArbeitstageSchaltflaeche(IServiceProvider dienste)
            {
                var schaltflaeche = new Button();
                // The theme comes from a resource observable, so the button picks up the style
                // once the resource resolves in its tree and follows later changes to it.
                schaltflaeche.Bind(StyledElement.ThemeProperty, schaltflaeche.GetResourceObservable("PsQuietButton"));
                schaltflaeche.Margin = new Thickness(0, 0, 4, 0);
                schaltflaeche.Padding = new Thickness(6, 4, 6, 4);
                schaltflaeche.FontSize = 11;
                schaltflaeche.HorizontalAlignment = HorizontalAlignment.Left;
                // A Binding with no path binds to the DataContext itself; "{0:N0}" gives group
                // separators and no decimals, e.g. 1234 becomes "1,234" under en-US.
                schaltflaeche.Bind(ContentControl.ContentProperty, new Binding
                {
                    StringFormat = "{0:N0}"
                });
                // The item's own DataContext is the item, so the command must come from the named
                // ancestor's DataContext instead.
                schaltflaeche.Bind(Button.CommandProperty, new Binding
                {
                    ElementName = "Zielblock",
                    Path = "DataContext.ArbeitstageBis_AB"
                });
                // Binding to the DataContext itself hands the clicked item to the command.
                schaltflaeche.Bind(Button.CommandParameterProperty, new Binding());
                return schaltflaeche;
            }

            public static object BaueZeilenraster(IServiceProvider dienste)
            {
                var raster = new UniformGrid();
                // At Template priority, a local value set later still overrides this row count.
                raster.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
                return raster;
            }

            public static object BaueTageSchaltflaeche(IServiceProvider dienste)
            {
                var schaltflaeche = new Button();
                schaltflaeche.Bind(StyledElement.ThemeProperty, schaltflaeche.GetResourceObservable("PsQuietButton"));
                schaltflaeche.Margin = new Thickness(0, 0, 4, 0);
                schaltflaeche.Padding = new Thickness(6, 4, 6, 4);
                schaltflaeche.FontSize = 11;
                schaltflaeche.HorizontalAlignment = HorizontalAlignment.Left;
                schaltflaeche.Bind(ContentControl.ContentProperty, new Binding
                {
                    StringFormat = (string)new TextExtension("in {0} Tagen").ProvideValue(dienste)
                });
                schaltflaeche.Bind(Button.CommandProperty, new Binding
                {
                    ElementName = "Zielblock",
                    Path = "DataContext.BenutzerdefiniertesDatum_AB"
                });
                schaltflaeche.Bind(Button.CommandParameterProperty, new Binding());
                return schaltflaeche;
            }

            public static object BaueBonusartText(IServiceProvider dienste)
            {
                var text = new TextBlock();
                text.Bind(TextBlock.TextProperty, new Binding
                {
                    Converter = Anzeige.Bonusart
                });
                return text;
            }
        }
    }
}
