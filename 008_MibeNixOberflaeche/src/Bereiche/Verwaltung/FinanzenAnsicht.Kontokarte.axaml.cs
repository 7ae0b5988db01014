/*
 * Builds an account card in code: a fixed 330 by 206 panel that takes its look from application
 * resources and its texts from bound properties. BaueKontokarte stacks four layers in one Panel: a
 * background border, a translucent gloss, a faint road drawing and a four-row content grid. Later
 * children draw over earlier ones. SetzeRessource ties a property to a resource key, and
 * BindeSpielKlassen switches style classes on the two card surfaces from three boolean flags. No
 * binding names a source, so every one resolves against the DataContext the returned card
 * inherits.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Oberflaeche.Bereiche;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Oberflaeche.Dienste;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    /// <summary>
    /// Binds to the resource observable instead of reading the resource once, so the property
    /// follows later changes to the resource found under that key, such as a theme switch.
    /// </summary>
    private static void SetzeRessource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
    }

    /// <summary>
    /// Each class is set only while its bound flag is true. Nothing here stops several flags from
    /// being true at once, and in that case the border carries several of these classes together.
    /// </summary>
    private static void BindeSpielKlassen(Border rahmen)
    {
        rahmen.BindClass("ats", new Binding("IstAts"), null);
        rahmen.BindClass("ets", new Binding("IstEts"), null);
        rahmen.BindClass("bus", new Binding("IstBus"), null);
    }

    /// <summary>
    /// Creates a fresh control tree on every call and shares no controls between calls, so each
    /// account gets its own card instance.
    /// </summary>
    private static Control BaueKontokarte()
    {
        var karte = new Panel
        {
            Width = 330,
            Height = 206
        };

        // The background is added first so every later layer draws above it. The gloss uses the
        // same 22 corner radius, so its rounded edge matches the background's.
        var grund = new Border();
        grund.Classes.Add("kartengrund");
        BindeSpielKlassen(grund);
        grund.CornerRadius = new CornerRadius(22);
        grund.BorderThickness = new Thickness(1);
        karte.Children.Add(grund);

        var glanz = new Border();
        glanz.Classes.Add("kartenglanz");
        BindeSpielKlassen(glanz);
        glanz.CornerRadius = new CornerRadius(22);
        glanz.Opacity = 0.35;
        // With hit testing off, pointer input passes through the gloss to the elements beneath it.
        // The road drawing does the same.
        glanz.IsHitTestVisible = false;
        karte.Children.Add(glanz);

        // The margin confines the drawing to the right part of the card. 330 minus 140 minus 22
        // gives a box 168 wide, and 206 minus 34 minus 40 gives 132 high. Stretch.Fill scales the
        // geometry to fill that box without keeping its aspect ratio.
        var strasse = new Path
        {
            Margin = new Thickness(140, 34, 22, 40),
            Stretch = Stretch.Fill,
            Opacity = 0.13,
            IsHitTestVisible = false
        };
        SetzeRessource(strasse, Path.DataProperty, "FinBildStrasse");
        SetzeRessource(strasse, Shape.StrokeProperty, "PsBrushTextPrimary");
        strasse.StrokeThickness = 9;
        strasse.StrokeLineCap = PenLineCap.Round;
        karte.Children.Add(strasse);

        // Row 1 is star-sized, so it takes whatever height the header, amount and footer leave
        // over. The chip is aligned to the bottom of that row with a 12 margin, which keeps it
        // just above the amount.
        var inhalt = new Grid
        {
            Margin = new Thickness(22, 20, 22, 18),
            RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto")
        };
        karte.Children.Add(inhalt);

        // This grid has no column definitions, so the title stack and the badge share one cell and
        // overlap. Only their alignment puts the badge at the top right.
        var kopf = new Grid();
        Grid.SetRow(kopf, 0);
        inhalt.Children.Add(kopf);

        var titelStapel = new StackPanel();
        kopf.Children.Add(titelStapel);

        var titel = new TextBlock();
        SetzeRessource(titel, StyledElement.ThemeProperty, "PsMessname");
        titel.FontWeight = FontWeight.SemiBold;
        SetzeRessource(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        titel.Opacity = 0.8;
        titel.Bind(TextBlock.TextProperty, new Binding("Art"));
        titelStapel.Children.Add(titel);

        var unterzeile = new TextBlock();
        SetzeRessource(unterzeile, StyledElement.ThemeProperty, "PsBody");
        unterzeile.Margin = new Thickness(0, 2, 0, 0);
        unterzeile.FontSize = 13;
        unterzeile.TextTrimming = TextTrimming.CharacterEllipsis;
        // The content area is 286 wide (330 minus 22 on each side). Capping the subtitle at 220
        // leaves 66 units on the right, where the badge sits, and longer names end in an ellipsis.
        unterzeile.MaxWidth = 220;
        unterzeile.HorizontalAlignment = HorizontalAlignment.Left;
        unterzeile.Bind(TextBlock.TextProperty, new Binding("Spielname"));
        titelStapel.Children.Add(unterzeile);

        var marke = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Padding = new Thickness(9, 3, 9, 3),
            CornerRadius = new CornerRadius(7)
        };
        SetzeRessource(marke, Border.BackgroundProperty, "PsBrushInputBg");
        marke.BorderThickness = new Thickness(1);
        SetzeRessource(marke, Border.BorderBrushProperty, "PsBrushBorder");
        // The badge is hidden unless HatMarke is true, and it takes no space when hidden.
        marke.Bind(Visual.IsVisibleProperty, new Binding("HatMarke"));
        kopf.Children.Add(marke);

        var markenText = new TextBlock();
        SetzeRessource(markenText, StyledElement.ThemeProperty, "PsMessname");
        markenText.FontWeight = FontWeight.Bold;
        SetzeRessource(markenText, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        markenText.Bind(TextBlock.TextProperty, new Binding("Marke"));
        marke.Child = markenText;

        var chip = new Border
        {
            Width = 38,
            Height = 28,
            Margin = new Thickness(0, 0, 0, 12),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            CornerRadius = new CornerRadius(7)
        };
        Grid.SetRow(chip, 1);
        SetzeRessource(chip, Border.BackgroundProperty, "PsBrushGoldHell");
        inhalt.Children.Add(chip);

        var betrag = new TextBlock();
        Grid.SetRow(betrag, 2);
        SetzeRessource(betrag, TextBlock.FontFamilyProperty, "PsFontDisplay");
        betrag.FontSize = 30;
        betrag.FontWeight = FontWeight.SemiBold;
        SetzeRessource(betrag, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        // At font size 30 the amount stays on one line and is cut with an ellipsis instead of
        // wrapping.
        betrag.TextTrimming = TextTrimming.CharacterEllipsis;
        betrag.Bind(TextBlock.TextProperty, new Binding("Standtext"));
        inhalt.Children.Add(betrag);

        var fuss = new Grid
        {
            Margin = new Thickness(0, 10, 0, 0)
        };
        Grid.SetRow(fuss, 3);
        inhalt.Children.Add(fuss);

        // Both footer texts share one cell of this grid: the holder name is aligned left and the
        // Ibankurz value is aligned right.
        var fussLinks = new TextBlock();
        SetzeRessource(fussLinks, StyledElement.ThemeProperty, "PsMessname");
        fussLinks.FontSize = 12;
        SetzeRessource(fussLinks, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        fussLinks.Opacity = 0.85;
        fussLinks.Bind(TextBlock.TextProperty, new Binding("Inhaber"));
        fuss.Children.Add(fussLinks);

        var fussRechts = new TextBlock();
        SetzeRessource(fussRechts, StyledElement.ThemeProperty, "PsMessname");
        fussRechts.FontSize = 12;
        fussRechts.HorizontalAlignment = HorizontalAlignment.Right;
        SetzeRessource(fussRechts, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        fussRechts.Opacity = 0.85;
        fussRechts.Bind(TextBlock.TextProperty, new Binding("Ibankurz"));
        fuss.Children.Add(fussRechts);

        return karte;
    }
}
