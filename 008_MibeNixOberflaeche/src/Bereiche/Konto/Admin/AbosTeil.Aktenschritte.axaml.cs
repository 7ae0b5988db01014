/*
 * Builds the control tree for one row of the subscription's step list entirely in code, wiring
 * every displayed value and visibility flag through bindings with relative paths that resolve
 * against the step item set as the row's data context. BaueSchrittZeile assembles the row from the
 * helpers below. Plakette makes the type badges, Wertzeile makes the optional value lines and
 * Adminknopf makes the action buttons. Every theme colour, font and style is fetched by key
 * through Setze, so a missing resource just leaves the default in place.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Die Schritte der Aboakte: je Ereignis eine Zeile mit Zeitpunkt, farbiger Art-Plakette und Text. Ist eine IP hinterlegt, steht sie samt „Zeigen"-Schaltfläche darunter; ist eine Zahlungs-ID hinterlegt, steht sie samt „Kopieren"-Schaltfläche darunter.</summary>
public partial class AbosTeil : UserControl
{
    /// <summary>Baut eine Schrittzeile: Zeitpunkt links, rechts Art-Plaketten, Text, IP und Zahlungs-ID.</summary>
    private static Control BaueSchrittZeile()
    {
        // Column 0 of the row grid holds the timestamp; its width comes from the fixed 90-pixel
        // column defined further down.
        var zeit = new TextBlock { FontSize = 12.5 };
        Grid.SetColumn(zeit, 0);
        Setze(zeit, TextBlock.FontFamilyProperty, "PsFont");
        Setze(zeit, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        zeit.Bind(TextBlock.TextProperty, new Binding("Zeittext"));

        var plaketten = new Grid
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Top,
        };
        // Docked left inside the header DockPanel, so the description added after it fills the
        // remaining width and wraps beside the badges.
        DockPanel.SetDock(plaketten, Dock.Left);
        // All five badges share one Grid cell and bind the same Artname text; only the one whose
        // flag is true is meant to show, so the flags must stay mutually exclusive or badges
        // overlap.
        plaketten.Children.Add(Plakette("PsBrushFahrtRand", "PsBrushFahrt", "ChipGruen"));
        plaketten.Children.Add(Plakette("PsBrushAccent", "PsBrushAccentBright", "ChipCyan"));
        plaketten.Children.Add(Plakette("PsBrushPauseRand", "PsBrushPause", "ChipGelb"));
        plaketten.Children.Add(Plakette("PsBrushDangerRand", "PsBrushDanger", "ChipRot"));
        plaketten.Children.Add(Plakette("PsBrushUeberfaelligRand", "PsBrushUeberfaellig", "ChipLila"));

        // As the last child of the DockPanel it takes all leftover space, which is what lets
        // TextWrapping actually wrap instead of growing the row sideways.
        var beschreibung = new TextBlock { FontSize = 13, TextWrapping = TextWrapping.Wrap };
        Setze(beschreibung, TextBlock.FontFamilyProperty, "PsFont");
        Setze(beschreibung, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Text"));

        var kopf = new DockPanel();
        kopf.Children.Add(plaketten);
        kopf.Children.Add(beschreibung);

        var zeigen = Adminknopf("Zeigen", "ZeigeAboIpCommand");
        // The reveal button only shows while the address is hidden; once KannIpZeigen turns false
        // it disappears and the value stays shown.
        zeigen.Bind(Visual.IsVisibleProperty, new Binding("KannIpZeigen"));

        var rechts = new StackPanel();
        Grid.SetColumn(rechts, 1);
        rechts.Children.Add(kopf);
        // Each value line hides itself as a whole through its flag path (HatIp, HatZahlungsid), so
        // an absent IP or payment ID leaves no empty label behind.
        rechts.Children.Add(Wertzeile("IP ", "Iptext", "HatIp", zeigen));
        rechts.Children.Add(Wertzeile("Zahlungs-ID ", "Zahlungsid", "HatZahlungsid", Adminknopf("Kopieren", "KopiereAboZahlungsidCommand")));

        // A fixed 90-pixel first column keeps timestamps aligned across rows; the star column
        // gives everything else the rest of the width.
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(90, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
            },
        };
        raster.Children.Add(zeit);
        raster.Children.Add(rechts);

        // Only a bottom border is drawn, which makes consecutive rows read as a list separated by
        // single lines.
        var zeile = new Border
        {
            Padding = new Thickness(0, 7, 0, 7),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        Setze(zeile, Border.BorderBrushProperty, "PsBrushBorder");
        zeile.Child = raster;
        return zeile;
    }

    /// <summary>
    /// Both keys are resource keys for brushes, and sichtbarPfad names the boolean on the step item
    /// that decides whether this badge colour is the one shown.
    /// </summary>
    private static Border Plakette(string randSchluessel, string textSchluessel, string sichtbarPfad)
    {
        var text = new TextBlock { FontSize = 11 };
        Setze(text, TextBlock.FontFamilyProperty, "PsFont");
        Setze(text, TextBlock.ForegroundProperty, textSchluessel);
        text.Bind(TextBlock.TextProperty, new Binding("Artname"));

        var plakette = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
        };
        Setze(plakette, Border.BorderBrushProperty, randSchluessel);
        plakette.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));
        plakette.Child = text;
        return plakette;
    }

    /// <summary>
    /// Builds a horizontal line of label, selectable value and action button. The label text is
    /// literal, while the value and the line's visibility come from the two binding paths.
    /// </summary>
    private static StackPanel Wertzeile(string beschriftung, string wertPfad, string sichtbarPfad, Button knopf)
    {
        var zeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 4, 0, 0),
        };
        zeile.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var titel = new TextBlock { FontSize = 12.5 };
        Setze(titel, TextBlock.FontFamilyProperty, "PsFont");
        Setze(titel, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        titel.VerticalAlignment = VerticalAlignment.Center;
        titel.Text = beschriftung;

        // SelectableTextBlock lets the value be marked and copied by hand. The font list falls
        // back from Consolas to Menlo for a monospaced look on either platform.
        var wert = new SelectableTextBlock();
        Setze(wert, StyledElement.ThemeProperty, "PsKopierbar");
        wert.FontFamily = new FontFamily("Consolas, Menlo");
        wert.FontSize = 12;
        wert.VerticalAlignment = VerticalAlignment.Center;
        wert.Bind(TextBlock.TextProperty, new Binding(wertPfad));

        zeile.Children.Add(titel);
        zeile.Children.Add(wert);
        zeile.Children.Add(knopf);
        return zeile;
    }

    private static Button Adminknopf(string text, string befehl)
    {
        var knopf = new Button();
        Setze(knopf, StyledElement.ThemeProperty, "Adminknopf");
        knopf.Padding = new Thickness(9, 3, 9, 3);
        knopf.FontSize = 12;
        knopf.Margin = new Thickness(8, 0, 0, 0);
        knopf.Content = text;
        // The row's own data context is the step item, so the command is looked up on the
        // DataContext of the nearest UserControl ancestor instead, e.g.
        // "DataContext.ZeigeAboIpCommand".
        knopf.Bind(Button.CommandProperty, new Binding("DataContext." + befehl)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // An empty Binding passes the row's own data context, the step item, as the parameter,
        // telling the shared command which step was clicked.
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        // When there is no running Application or the key is not found, nothing is set and the
        // property keeps its default, so a misspelled key fails silently.
        if (Application.Current is { } app && app.TryFindResource(schluessel, out var wert))
            ziel.SetValue(eigenschaft, wert);
    }
}
