/*
 * Builds an admin status view in code. A grid is shown only while IstLage is true, and its scroll
 * area takes Lage as DataContext, so every later binding path resolves against that object. Under
 * an intro line it stacks three colored banners, three rows of four stat tiles, and two
 * side-by-side lists. The small builder methods each create one kind of control and style it
 * through Setze, which looks a resource key up once, at build time. Resources must therefore be
 * assigned before any builder runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class LageTeil : UserControl
{
    /// <summary>
    /// Resources is set before any child is built because Setze looks keys up right away through
    /// this control. Building children first would miss the admin styles unless they were also
    /// application resources.
    /// </summary>
    private void InitializeComponent()
    {
        var ressourcen = new ResourceDictionary();
        ressourcen.MergedDictionaries.Add(AdminStile.Laden());
        Resources = ressourcen;

        var wurzel = new Grid();
        wurzel.Bind(IsVisibleProperty, new Binding("IstLage"));

        var rollen = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(0, 0, 6, 0)
        };
        rollen.Bind(DataContextProperty, new Binding("Lage"));
        wurzel.Children.Add(rollen);

        var stapel = new StackPanel();
        rollen.Content = stapel;

        var einleitung = new TextBlock
        {
            Margin = new Thickness(0, 0, 0, 16),
            MaxWidth = 760,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Setze(einleitung, ThemeProperty, "PsBody");
        einleitung.Bind(TextBlock.TextProperty, new Binding("Standzeile"));
        stapel.Children.Add(einleitung);

        stapel.Children.Add(Meldung("PsBrushFahrtZart", "PsBrushFahrtRand", "PsBrushFahrt", "AmpelGut"));
        stapel.Children.Add(Meldung("PsBrushPauseZart", "PsBrushPauseRand", "PsBrushPause", "AmpelHinweis"));
        stapel.Children.Add(Meldung("PsBrushDangerZart", "PsBrushDangerRand", "PsBrushDanger", "AmpelWarnung"));

        stapel.Children.Add(Abschnitt("JETZT IN DER APP", new Thickness(0, 8, 0, 8)));
        stapel.Children.Add(Tafelreihe(
            Tafel("IN DER APP", "Online", "PsBrushTextPrimary",
                Hinweis("Wie viele Leute die App gerade offen haben, egal ob sie fahren.")),
            Tafel("FAHREN GERADE", "Fahren", "PsBrushFahrt",
                Hinweis("Spiel läuft, ein Auftrag ist angenommen und nicht pausiert.")),
            Tafel("PAUSIERT", "Pausiert", "PsBrushPause",
                Hinweis("Auftrag läuft, aber das Spiel steht in der Pause oder im Menü.")),
            Tafel("IM SPIEL OHNE AUFTRAG", "ImSpielOhneAuftrag", "PsBrushTextPrimary",
                Hinweis("Spiel läuft, aber kein Auftrag. Fährt leer oder sucht gerade Fracht."))));

        var abgebrochenHinweis = Hinweis(null);
        abgebrochenHinweis.Bind(TextBlock.TextProperty, new Binding("Abbruchzeile"));

        stapel.Children.Add(Abschnitt("FAHRTEN", new Thickness(0, 22, 0, 8)));
        stapel.Children.Add(Tafelreihe(
            Tafel("HEUTE BEGONNEN", "FahrtenHeute", "PsBrushTextPrimary",
                Hinweis("Alle Aufträge, die seit Mitternacht (UTC) gestartet wurden.")),
            Tafel("HEUTE ABGEBROCHEN", "AbgebrocheneHeute", "PsBrushTextPrimary", abgebrochenHinweis),
            Tafel("OFFEN IN DER DATENBANK", "LaufendeFahrten", "PsBrushTextPrimary",
                Hinweis("Begonnen, aber nicht abgeliefert. Mehr als „Fahren gerade“, weil auch Leute zählen, die das Spiel mitten in der Tour zugemacht haben.")),
            Tafel("WARTEN AUF ABRECHNUNG", "OffeneAbrechnungen", "PsBrushTextPrimary",
                Hinweis("Abgeliefert, aber von der Spedition noch nicht abgerechnet. Das ist Sache der Speditionen, kein Fehler."))));

        stapel.Children.Add(Abschnitt("KONTEN", new Thickness(0, 22, 0, 8)));
        stapel.Children.Add(Tafelreihe(
            Tafel("BENUTZER", "Benutzer", "PsBrushTextPrimary",
                Hinweis("Alle echten Konten, ohne KI-Fahrer.")),
            Tafel("NEU DIESE WOCHE", "NeueBenutzerWoche", "PsBrushTextPrimary",
                Hinweis("In den letzten 7 Tagen angemeldet.")),
            Tafel("GESPERRT", "Gesperrte", "PsBrushTextPrimary",
                Hinweis("Konten mit aktiver Sperre.")),
            Tafel("SPEDITIONEN", "Speditionen", "PsBrushTextPrimary",
                Hinweis("Alle Speditionen und Busunternehmen zusammen."))));

        stapel.Children.Add(Fahrtenlisten());

        Content = wurzel;
    }

    private Grid Fahrtenlisten()
    {
        // Left panel gets 13 parts, a fixed 12-pixel gap, then right panel 10 parts. For example
        // at 712 px, the 700 left over split into about 396 and 304.
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("13*,12,10*"),
            Margin = new Thickness(0, 12, 0, 0)
        };

        var unterwegsHinweis = new TextBlock
        {
            FontSize = 12.5,
            Margin = new Thickness(0, 4, 0, 8),
            Text = "Die schnellsten 25 Fahrer mit Auftrag. Pausierte stehen unten."
        };
        Setze(unterwegsHinweis, TextBlock.FontFamilyProperty, "PsFont");
        Setze(unterwegsHinweis, TextBlock.ForegroundProperty, "PsBrushTextQuiet");

        // The lambda never passes the item on, so BaueLageZeile builds each row without it, and
        // any per-item values have to reach the row through its own bindings.
        var unterwegs = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Lagezeile>((zeile, _) => BaueLageZeile())
        };
        unterwegs.Bind(ItemsControl.ItemsSourceProperty, new Binding("Unterwegs"));

        // No Grid.SetColumn call here, so this panel stays in column 0.
        var links = new Border
        {
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new StackPanel { Children = { Beschriftung("GERADE UNTERWEGS"), unterwegsHinweis, unterwegs } }
        };
        Setze(links, ThemeProperty, "Tafel");
        Setze(links, Border.BackgroundProperty, "PsBrushSurface");
        raster.Children.Add(links);

        var anzahl = new TextBlock { FontSize = 11 };
        Setze(anzahl, TextBlock.FontFamilyProperty, "PsFont");
        Setze(anzahl, TextBlock.ForegroundProperty, "PsBrushPause");
        // The badge number comes from its own path, LiegtGesamt, not from the item count of the
        // Liegt list below.
        anzahl.Bind(TextBlock.TextProperty, new Binding("LiegtGesamt"));

        var marke = new Border
        {
            Margin = new Thickness(6, 0, 0, 0),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center,
            Child = anzahl
        };
        // Only the border brush is set, so the panel surface shows through the badge.
        Setze(marke, Border.BorderBrushProperty, "PsBrushPauseRand");

        var kopf = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { Beschriftung("LIEGENGEBLIEBEN"), marke }
        };

        var erklaerung = new TextBlock
        {
            FontSize = 12.5,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 6, 0, 6),
            Text = "Fahrten, die seit über 24 Stunden offen sind. Meist ist das Spiel mitten in der Tour zugegangen und der Fahrer kam nicht zurück. Bei „kein Lebenszeichen“ kann das Team die Fahrt abbrechen."
        };
        Setze(erklaerung, TextBlock.FontFamilyProperty, "PsFont");
        Setze(erklaerung, TextBlock.ForegroundProperty, "PsBrushTextQuiet");

        var leer = new TextBlock
        {
            FontSize = 12.5,
            Text = "Nichts liegt, alle offenen Fahrten sind frisch."
        };
        Setze(leer, TextBlock.FontFamilyProperty, "PsFont");
        Setze(leer, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        // The empty message is switched by its own flag. It does not react to the list's item
        // count, so the view model has to keep NichtsLiegt and Liegt in step.
        leer.Bind(IsVisibleProperty, new Binding("NichtsLiegt"));

        // Rows come from BaueZeile, which, as on the left, is not given the item.
        var liegengeblieben = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Liegengeblieben>((fahrt, _) => BaueZeile())
        };
        liegengeblieben.Bind(ItemsControl.ItemsSourceProperty, new Binding("Liegt"));

        var rechts = new Border
        {
            Margin = new Thickness(0),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new StackPanel { Children = { kopf, erklaerung, leer, liegengeblieben } }
        };
        Setze(rechts, ThemeProperty, "Tafel");
        Setze(rechts, Border.BackgroundProperty, "PsBrushSurface");
        // Column 2 skips the 12-pixel gap column 1.
        Grid.SetColumn(rechts, 2);
        raster.Children.Add(rechts);

        return raster;
    }

    /// <summary>
    /// The three banners are all built with this method, and each one is shown or hidden by its own
    /// bool path. Several can show at once. They all bind Ampelkopf and Ampelsatz from the
    /// same DataContext, so any visible banner shows the same text.
    /// </summary>
    private Border Meldung(string zartPinsel, string randPinsel, string punktPinsel, string sichtbarPfad)
    {
        // As the DockPanel's first child the dot docks left by default, and the text, as last
        // child, fills the rest.
        var punkt = new Ellipse
        {
            Width = 8,
            Height = 8,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Setze(punkt, Shape.FillProperty, punktPinsel);

        var text = new TextBlock
        {
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        Setze(text, TextBlock.FontFamilyProperty, "PsFont");

        var titel = new Run { FontWeight = FontWeight.SemiBold };
        Setze(titel, TextElement.ForegroundProperty, "PsBrushTextPrimary");
        // OneWay keeps the banner strictly reading the view model's text.
        titel.Bind(Run.TextProperty, new Binding("Ampelkopf") { Mode = BindingMode.OneWay });

        var zeile = new Run { FontSize = 12.5 };
        Setze(zeile, TextElement.ForegroundProperty, "PsBrushTextQuiet");
        zeile.Bind(Run.TextProperty, new Binding("Ampelsatz") { Mode = BindingMode.OneWay });

        text.Inlines!.Add(titel);
        // The literal space keeps the bold head and the quieter sentence apart in the wrapped
        // text.
        text.Inlines.Add(" ");
        text.Inlines.Add(zeile);

        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(0, 0, 0, 14),
            BorderThickness = new Thickness(1),
            Child = new DockPanel { Children = { punkt, text } }
        };
        Setze(rahmen, Border.BackgroundProperty, zartPinsel);
        Setze(rahmen, Border.BorderBrushProperty, randPinsel);
        // The caller picks the flag, such as AmpelGut for the green banner, which is what decides
        // which banners appear.
        rahmen.Bind(IsVisibleProperty, new Binding(sichtbarPfad));
        return rahmen;
    }

    private TextBlock Abschnitt(string text, Thickness rand)
    {
        var ueberschrift = new TextBlock { FontSize = 13, Margin = rand, Text = text };
        Setze(ueberschrift, TextBlock.FontFamilyProperty, "PsFont");
        Setze(ueberschrift, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        return ueberschrift;
    }

    /// <summary>
    /// Tile i goes to column i*2, so the four tiles used in this file land in columns 0, 2, 4 and
    /// 6, and the odd columns stay 12-pixel gaps.
    /// </summary>
    private static Grid Tafelreihe(params Border[] tafeln)
    {
        var reihe = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*,12,*,12,*") };
        for (var i = 0; i < tafeln.Length; i++)
        {
            Grid.SetColumn(tafeln[i], i * 2);
            reihe.Children.Add(tafeln[i]);
        }
        return reihe;
    }

    /// <summary>
    /// wertPinsel is a resource key resolved through Setze, not a brush. The hint sits below a
    /// one-pixel top rule drawn by the trenner border.
    /// </summary>
    private Border Tafel(string titel, string wertPfad, string wertPinsel, TextBlock hinweis)
    {
        var wert = new TextBlock
        {
            FontSize = 28,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 4, 0, 0)
        };
        Setze(wert, TextBlock.FontFamilyProperty, "PsFontDisplay");
        Setze(wert, TextBlock.ForegroundProperty, wertPinsel);
        // Numbers bound here are shown as their text form, for example 12 becomes "12".
        wert.Bind(TextBlock.TextProperty, new Binding(wertPfad));

        var trenner = new Border
        {
            Margin = new Thickness(0, 6, 0, 0),
            Padding = new Thickness(0, 6, 0, 0),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = hinweis
        };
        Setze(trenner, Border.BorderBrushProperty, "PsBrushBorder");

        var tafel = new Border
        {
            Margin = new Thickness(0),
            Child = new StackPanel { Children = { Beschriftung(titel), wert, trenner } }
        };
        Setze(tafel, ThemeProperty, "Tafel");
        Setze(tafel, Border.BackgroundProperty, "PsBrushSurface");
        return tafel;
    }

    private TextBlock Beschriftung(string text)
    {
        var beschriftung = new TextBlock { FontSize = 11, Margin = new Thickness(0), Text = text };
        // The locally set FontSize outranks any font size the PsLabel theme sets, because local
        // values win over style setters.
        Setze(beschriftung, ThemeProperty, "PsLabel");
        return beschriftung;
    }

    /// <summary>
    /// With null no Text is assigned, leaving the property free for a binding, as the
    /// abgebrochenHinweis tile does with Abbruchzeile.
    /// </summary>
    private TextBlock Hinweis(string? text)
    {
        var hinweis = new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap };
        Setze(hinweis, TextBlock.FontFamilyProperty, "PsFont");
        Setze(hinweis, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        if (text != null)
        {
            hinweis.Text = text;
        }
        return hinweis;
    }

    /// <summary>
    /// Stores the resource value found at this moment, so a later change to that resource does not
    /// update the property the way a dynamic resource reference would.
    /// </summary>
    private void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        ziel.SetValue(eigenschaft, Ressource(schluessel));
    }

    /// <summary>
    /// Looks first in this control's own resources and any ancestors, then in the application. It
    /// returns null if neither has the key, and Setze then writes null into the property.
    /// </summary>
    private object? Ressource(string schluessel)
    {
        return this.TryFindResource(schluessel, out var wert)
            ? wert
            : Application.Current?.FindResource(schluessel);
    }
}
