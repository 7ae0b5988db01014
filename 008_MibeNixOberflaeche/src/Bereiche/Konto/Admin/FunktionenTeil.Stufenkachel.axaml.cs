using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Zeigt die Admin-Funktionen als Kacheln. Der Hintergrund einer Kachel folgt
/// dem Zustand der Funktion. Ausführbare Funktionen erscheinen als Knopf, der
/// die Funktion an den Befehl des <see cref="AdminpanelViewModel"/> übergibt.
/// Alle übrigen Funktionen erscheinen als reine Anzeige.
/// </summary>
public partial class FunktionenTeil : UserControl
{
    /// <summary>
    /// Builds one tile of the level ladder. Its data context is one level of the chosen feature
    /// (Funktionsstufenfeld), so every plain binding path below resolves against that level, not
    /// against the admin view model.
    /// </summary>
    private Control BaueFunktionskachel()
    {
        var rahmen = new Border
        {
            BorderThickness = new Thickness(0, 0, 1, 0),
            BorderBrush = Ressource<IBrush>("PsBrushBorder"),
        };

        var raster = new Grid();
        rahmen.Child = raster;

        // Added before the text and the button, so these fills sit underneath them in the grid.
        // Each fill is shown only while its flag is true; if several are true, the last one added
        // covers the others.
        raster.Children.Add(Zustandsflaeche("PsBrushDangerZart", "AnAus"));
        raster.Children.Add(Zustandsflaeche("PsBrushPauseZart", "AnBeta"));
        raster.Children.Add(Zustandsflaeche("PsBrushFahrtZart", "AnAlle"));

        var anzeige = new StackPanel
        {
            Margin = new Thickness(6, 10, 6, 10),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        // The label and the button bind to separate flags, so a tile can show both or neither if
        // the two flags disagree.
        anzeige.Bind(Visual.IsVisibleProperty, new Binding("An"));
        anzeige.Children.Add(Beschriftung("Name", 18, FontWeight.Bold, "PsBrushTextPrimary"));
        anzeige.Children.Add(Beschriftung("Anzahl", 12.5, FontWeight.SemiBold, "PsBrushTextPrimary"));
        raster.Children.Add(anzeige);

        var knopf = new Button
        {
            Theme = Ressource<ControlTheme>("Adminknopf"),
            Padding = new Thickness(6, 10, 6, 10),
            CornerRadius = new CornerRadius(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };
        knopf.Bind(Visual.IsVisibleProperty, new Binding("Frei"));
        // A tile's data context is the level, so the command is looked up on the nearest
        // enclosing UserControl's data context instead.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.FrageFunktionsstufeCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // An empty binding passes the tile's own data context, which is the level itself, as
        // the command parameter.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var inhalt = new StackPanel();
        inhalt.Children.Add(Beschriftung("Name", 18, FontWeight.Bold, "PsBrushTextQuiet"));
        inhalt.Children.Add(Beschriftung("Anzahl", 12.5, null, "PsBrushTextQuiet"));
        knopf.Content = inhalt;
        raster.Children.Add(knopf);

        return rahmen;
    }

    private Border Zustandsflaeche(string pinsel, string sichtbarkeit)
    {
        var flaeche = new Border { Background = Ressource<IBrush>(pinsel) };
        flaeche.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));
        return flaeche;
    }

    private TextBlock Beschriftung(string textPfad, double groesse, FontWeight? gewicht, string pinsel)
    {
        var text = new TextBlock
        {
            FontFamily = Ressource<FontFamily>("PsFont") ?? FontFamily.Default,
            FontSize = groesse,
            Foreground = Ressource<IBrush>(pinsel),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        // With no weight given, the font weight is left at whatever the text block would use
        // otherwise.
        if (gewicht is { } g)
            text.FontWeight = g;
        text.Bind(TextBlock.TextProperty, new Binding(textPfad));
        return text;
    }

    /// <summary>
    /// Returns null when the key is not found or the resource has another type.
    /// </summary>
    private T? Ressource<T>(string schluessel) where T : class => this.FindResource(schluessel) as T;
}
