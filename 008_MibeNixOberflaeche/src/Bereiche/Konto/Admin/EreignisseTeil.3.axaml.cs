/*
 * Builds the clickable card for one area of the admin events view in code. The card is a themed
 * button holding a title, a large value and a status badge, with an accent frame laid over it.
 * Text, value, status and visibility all bind to the card's DataContext, using the properties
 * Titel, Wert, StatusText and the Ist… flags. The click command instead comes from the surrounding
 * UserControl. Several variants of the value and of the badge share one grid cell, each in its own
 * brush, and their bound flags decide which of them appear.
 */
using MibeNix.ViewModels;
using MibeNix.Contracts;
using MibeNix.Gemeinsam;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>UserControl.</summary>
public partial class EreignisseTeil : UserControl
{
    /// <summary>
    /// FindResource searches upward from this control. A missing key, or a resource of a different
    /// type, yields null here rather than an exception.
    /// </summary>
    private T? Ressource<T>(string schluessel) where T : class
        => this.FindResource(schluessel) as T;

    /// <summary>
    /// Falls back to FontFamily.Default so the text still renders when the font key is absent.
    /// </summary>
    private FontFamily Schrift(string schluessel)
        => Ressource<FontFamily>(schluessel) ?? FontFamily.Default;

    private Control BaueBereichKarte()
    {
        var knopf = new Button
        {
            Theme = Ressource<ControlTheme>("PsHuelle"),
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 10, 0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        ToolTip.SetTip(knopf, "Nur diesen Bereich zeigen");
        // The card's DataContext is the area item, so the command is read from the DataContext of
        // the nearest UserControl ancestor through the "DataContext." path prefix.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(AdminpanelViewModel.NurBereichZeigenCommand))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // A path-less Binding passes the card's own DataContext, the area item, as the command
        // parameter.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var titel = new TextBlock
        {
            Theme = Ressource<ControlTheme>("PsLabel"),
            FontSize = 11,
            Margin = new Thickness(0),
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));

        // A Grid without row or column definitions stacks its children in one cell. All three
        // coloured values overlap, and IstNormal, IstPause and IstKritisch control which are
        // visible.
        var werte = new Grid { Margin = new Thickness(0, 4, 0, 6) };
        werte.Children.Add(BaueWert("PsBrushTextPrimary", "IstNormal"));
        werte.Children.Add(BaueWert("PsBrushPause", "IstPause"));
        werte.Children.Add(BaueWert("PsBrushDanger", "IstKritisch"));

        // The four badges overlap in the same way. Each pairs a border brush with a text brush and
        // is shown by its own flag.
        var marken = new Grid();
        marken.Children.Add(BaueMarke("PsBrushFahrtRand", "PsBrushFahrt", "IstFahrt"));
        marken.Children.Add(BaueMarke("PsBrushPauseRand", "PsBrushPause", "IstPause"));
        marken.Children.Add(BaueMarke("PsBrushDangerRand", "PsBrushDanger", "IstKritisch"));
        marken.Children.Add(BaueMarke("PsBrushBorder", "PsBrushTextQuiet", "IstNeutral"));

        var inhalt = new StackPanel();
        inhalt.Children.Add(titel);
        inhalt.Children.Add(werte);
        inhalt.Children.Add(marken);

        var tafel = new Border
        {
            Theme = Ressource<ControlTheme>("Tafel"),
            Margin = new Thickness(0),
            Padding = new Thickness(12),
            Background = Ressource<IBrush>("PsBrushSurface"),
            Child = inhalt,
        };

        // Added after tafel, so it is drawn on top. With hit testing off, clicks on the frame
        // still reach the button.
        var auswahlRahmen = new Border
        {
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            BorderBrush = Ressource<IBrush>("PsBrushAccent"),
            IsHitTestVisible = false,
        };
        auswahlRahmen.Bind(Visual.IsVisibleProperty, new Binding("IstAusgewaehlt"));

        var raster = new Grid();
        raster.Children.Add(tafel);
        raster.Children.Add(auswahlRahmen);
        knopf.Content = raster;

        return knopf;
    }

    /// <summary>
    /// farbe is a brush resource key, and sichtbarkeit names the bool property that toggles
    /// visibility.
    /// </summary>
    private TextBlock BaueWert(string farbe, string sichtbarkeit)
    {
        var wert = new TextBlock
        {
            FontFamily = Schrift("PsFontDisplay"),
            FontSize = 22,
            FontWeight = FontWeight.SemiBold,
            Foreground = Ressource<IBrush>(farbe),
        };
        wert.Bind(TextBlock.TextProperty, new Binding("Wert"));
        wert.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));
        return wert;
    }

    /// <summary>
    /// rand and farbe are resource keys for the border and text brushes. Every badge shows the same
    /// StatusText.
    /// </summary>
    private Border BaueMarke(string rand, string farbe, string sichtbarkeit)
    {
        var text = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 11,
            Foreground = Ressource<IBrush>(farbe),
        };
        text.Bind(TextBlock.TextProperty, new Binding("StatusText"));

        var marke = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            BorderBrush = Ressource<IBrush>(rand),
            Child = text,
        };
        marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));
        return marke;
    }
}
