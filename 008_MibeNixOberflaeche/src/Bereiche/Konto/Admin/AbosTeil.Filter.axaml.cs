using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AbosTeil : UserControl
{
    private IDataTemplate ResttextVorlage()
    {
        return new FuncDataTemplate<Abokarte>((_, _) =>
        {
            var raster = new Grid();
            // Both hints bind the same Resttext and stack in one Grid cell; only the
            // colour differs, and RestNormal and RestGelb decide which one shows.
            raster.Children.Add(ErstelleHinweis("PsBrushTextQuiet", "RestNormal"));
            raster.Children.Add(ErstelleHinweis("PsBrushPause", "RestGelb"));
            return raster;
        });
    }

    private TextBlock ErstelleHinweis(string vordergrund, string sichtbarkeit)
    {
        var hinweis = new TextBlock
        {
            FontFamily = (FontFamily)Ressource("PsFont")!,
            FontSize = 12.5,
            Foreground = (IBrush?)Ressource(vordergrund),
            TextWrapping = TextWrapping.Wrap
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Resttext"));
        hinweis.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));
        return hinweis;
    }

    private static ITemplate<Panel?> ErstelleKachelFlaeche()
    {
        return new FuncTemplate<Panel?>(() => new WrapPanel());
    }

    private IDataTemplate ErstelleSchalterVorlage()
    {
        return new FuncDataTemplate<object>((_, _) =>
        {
            var schalter = new Button
            {
                Theme = (ControlTheme?)Ressource("PsHuelle"),
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 6, 6)
            };
            // The binding climbs to the nearest UserControl ancestor because the button's own
            // DataContext is the item, not the panel's view model; every button thus runs the one
            // shared WaehleAbofilterCommand.
            schalter.Bind(Button.CommandProperty, new Binding("DataContext.WaehleAbofilterCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // The item's Filter is passed as the parameter, so the command learns which choice was
            // clicked.
            schalter.Bind(Button.CommandParameterProperty, new Binding("Filter"));

            var raster = new Grid();
            schalter.Content = raster;
            // Two overlapping Borders in one cell give the selected and unselected looks;
            // Ungewaehlt and Gewaehlt pick which is visible instead of restyling one
            // Border.
            raster.Children.Add(ErstelleReiter("PsBrushBorder", null, "PsBrushTextQuiet", "Ungewaehlt"));
            raster.Children.Add(ErstelleReiter("PsBrushAccent", "PsBrushReiterAktiv", "PsBrushAccentBright", "Gewaehlt"));
            return schalter;
        });
    }

    private Border ErstelleReiter(string rahmen, string? hintergrund, string vordergrund, string sichtbarkeit)
    {
        var reiter = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(12, 5),
            BorderThickness = new Thickness(1),
            BorderBrush = (IBrush?)Ressource(rahmen)
        };
        // A null background key leaves Background unset, so the unselected tab keeps the default.
        if (hintergrund is not null)
        {
            reiter.Background = (IBrush?)Ressource(hintergrund);
        }
        reiter.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));

        var beschriftung = new TextBlock
        {
            FontFamily = (FontFamily)Ressource("PsFont")!,
            FontSize = 12,
            Foreground = (IBrush?)Ressource(vordergrund)
        };
        beschriftung.Bind(TextBlock.TextProperty, new Binding("Text"));
        reiter.Child = beschriftung;
        return reiter;
    }
}
