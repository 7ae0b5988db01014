/*
 * Builds in code the visual tree of one dispatch tile for a single chain link, bound to that link
 * as its data context. The tile is a grid holding a destination button, shown when IstOrt, and a
 * route panel, shown when IstFahrt. Theme resources and display texts are resolved through the
 * given service provider. Setze then either binds the result or sets it directly, depending on
 * whether it is a binding. Commands live on the surrounding UserControl's DataContext, reached
 * through Ansichtsbefehl, while the link itself travels along as the command parameter.
 */
namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Code-behind der Disposition: die Kachel eines Kettenglieds, in Code gebaut (keine Markup-Datei hält sie).
/// </summary>
public partial class DispoAnsicht : UserControl
{
    /// <summary>
    /// Kachel einer Firma: Zielknopf mit Ort und Name, daneben die Strecke mit Fracht, Zustand und Bearbeitung.
    /// </summary>
    private static Control BaueFirmenkachel(IServiceProvider dienste)
    {
        // The grid defines no rows or columns, so both children share one cell and overlap. Only
        // the bindings on IstOrt and IstFahrt decide which of them is visible.
        var kachel = new Grid();

        var zielknopf = new Button();
        kachel.Children.Add(zielknopf);
        // Ressource looks up the key via the service provider, and Setze binds or sets whatever
        // comes back. This same pair is used for every themed value in the tile.
        Setze(zielknopf, StyledElement.ThemeProperty, Ressource(dienste, "Zielknopf"));
        zielknopf.Width = 140;
        zielknopf.Padding = new Thickness(4, 0, 4, 0);
        zielknopf.Margin = new Thickness(0);
        zielknopf.VerticalAlignment = VerticalAlignment.Top;
        Setze(zielknopf, ToolTip.TipProperty, Text(dienste, "Frachten ab dieser Firma anzeigen"));
        zielknopf.Bind(Visual.IsVisibleProperty, new Binding("IstOrt"));
        // The tile's own DataContext is the link, so the command has to be fetched from the
        // ancestor UserControl's DataContext instead.
        zielknopf.Bind(Button.CommandProperty, Ansichtsbefehl("ZeigeAngeboteAbCommand"));
        // An empty Binding yields the DataContext itself, so the command receives the clicked link
        // as its parameter.
        zielknopf.Bind(Button.CommandParameterProperty, new Binding());

        var zielinhalt = new StackPanel();
        zielknopf.Content = zielinhalt;

        // The fill uses the surface brush and the 3-pixel stroke uses the accent brush, so the
        // 14-pixel ellipse reads as a ring. The top margin of 25 pushes it down inside the button.
        var punkt = new Ellipse
        {
            Width = 14,
            Height = 14,
            Margin = new Thickness(0, 25, 0, 6),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        zielinhalt.Children.Add(punkt);
        Setze(punkt, Shape.FillProperty, Ressource(dienste, "PsBrushSurface"));
        Setze(punkt, Shape.StrokeProperty, Ressource(dienste, "PsBrushAccentBright"));
        punkt.StrokeThickness = 3;

        var ort = new TextBlock();
        zielinhalt.Children.Add(ort);
        Setze(ort, StyledElement.ThemeProperty, Ressource(dienste, "PsBody"));
        ort.FontWeight = FontWeight.SemiBold;
        ort.HorizontalAlignment = HorizontalAlignment.Center;
        ort.TextTrimming = TextTrimming.CharacterEllipsis;
        // The raw Stadt value passes through the Anzeige.Stadt converter before it is shown.
        ort.Bind(TextBlock.TextProperty, new Binding("Stadt") { Converter = Anzeige.Stadt });

        var firma = new TextBlock();
        zielinhalt.Children.Add(firma);
        Setze(firma, StyledElement.ThemeProperty, Ressource(dienste, "Messname"));
        firma.FontSize = 12;
        firma.HorizontalAlignment = HorizontalAlignment.Center;
        firma.TextTrimming = TextTrimming.CharacterEllipsis;
        firma.Bind(TextBlock.TextProperty, new Binding("Firma"));

        // The width of 230 matches the end point of the route line further down, so the line spans
        // the whole panel.
        var strecke = new StackPanel
        {
            Width = 230,
            VerticalAlignment = VerticalAlignment.Top,
        };
        kachel.Children.Add(strecke);
        // Infotext feeds both this tooltip and the streckentext line below, so both always show
        // the same text.
        strecke.Bind(ToolTip.TipProperty, new Binding("Infotext"));
        strecke.Bind(Visual.IsVisibleProperty, new Binding("IstFahrt"));

        var frachtzeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Height = 26,
        };
        strecke.Children.Add(frachtzeile);

        var frachtbild = new FrachtBild
        {
            Width = 30,
            Height = 22,
            VerticalAlignment = VerticalAlignment.Center,
        };
        frachtzeile.Children.Add(frachtbild);
        // Frachtname drives both the freight picture and the frachtart text next to it.
        frachtbild.Bind(FrachtBild.FrachtProperty, new Binding("Frachtname"));

        var frachtart = new TextBlock();
        frachtzeile.Children.Add(frachtart);
        Setze(frachtart, StyledElement.ThemeProperty, Ressource(dienste, "Streckenfracht"));
        // BindClass switches the style classes "beladen" and "faehrt" on and off with the two
        // booleans. The Streckenfracht theme can then restyle the text for loaded or moving trips.
        // The ladung text and the line repeat the same pair.
        frachtart.BindClass("beladen", new Binding("Beladen"), null);
        frachtart.BindClass("faehrt", new Binding("Faehrt"), null);
        frachtart.Margin = new Thickness(6, 0, 0, 0);
        frachtart.VerticalAlignment = VerticalAlignment.Center;
        frachtart.Bind(TextBlock.TextProperty, new Binding("Frachtname"));

        var ladung = new TextBlock();
        frachtzeile.Children.Add(ladung);
        Setze(ladung, StyledElement.ThemeProperty, Ressource(dienste, "Streckenfracht"));
        ladung.BindClass("beladen", new Binding("Beladen"), null);
        ladung.BindClass("faehrt", new Binding("Faehrt"), null);
        ladung.Margin = new Thickness(6, 0, 0, 0);
        ladung.VerticalAlignment = VerticalAlignment.Center;
        ladung.Bind(TextBlock.TextProperty, new Binding("Tonnentext"));
        // The tonnage text only appears while Beladen is true; the freight name stays visible
        // either way.
        ladung.Bind(Visual.IsVisibleProperty, new Binding("Beladen"));

        var linie = new Line();
        strecke.Children.Add(linie);
        Setze(linie, StyledElement.ThemeProperty, Ressource(dienste, "Streckenlinie"));
        linie.BindClass("beladen", new Binding("Beladen"), null);
        linie.BindClass("faehrt", new Binding("Faehrt"), null);
        // The line runs from (0,6) to (230,6) inside a 12-pixel-high box. That draws it through
        // the vertical middle of the box and across the full panel width.
        linie.StartPoint = new Point(0, 6);
        linie.EndPoint = new Point(230, 6);
        linie.Height = 12;
        linie.Margin = new Thickness(0);

        var streckentext = new TextBlock();
        strecke.Children.Add(streckentext);
        Setze(streckentext, StyledElement.ThemeProperty, Ressource(dienste, "Messname"));
        streckentext.FontSize = 12;
        streckentext.Margin = new Thickness(0, 4, 0, 0);
        streckentext.HorizontalAlignment = HorizontalAlignment.Center;
        streckentext.Bind(TextBlock.TextProperty, new Binding("Infotext"));

        var faehrtGerade = new TextBlock();
        strecke.Children.Add(faehrtGerade);
        Setze(faehrtGerade, StyledElement.ThemeProperty, Ressource(dienste, "Messname"));
        faehrtGerade.FontSize = 12;
        faehrtGerade.FontWeight = FontWeight.SemiBold;
        faehrtGerade.HorizontalAlignment = HorizontalAlignment.Center;
        Setze(faehrtGerade, TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushFahrt"));
        // A fixed text goes through Text and Setze rather than being assigned directly, so a
        // binding returned by TextExtension is attached as a binding.
        Setze(faehrtGerade, TextBlock.TextProperty, Text(dienste, "fährt gerade"));
        faehrtGerade.Bind(Visual.IsVisibleProperty, new Binding("Faehrt"));

        var sammelladung = new TextBlock();
        strecke.Children.Add(sammelladung);
        Setze(sammelladung, StyledElement.ThemeProperty, Ressource(dienste, "Messname"));
        sammelladung.FontSize = 12;
        sammelladung.FontWeight = FontWeight.SemiBold;
        sammelladung.HorizontalAlignment = HorizontalAlignment.Center;
        Setze(sammelladung, TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushAccentBright"));
        Setze(sammelladung, TextBlock.TextProperty, Text(dienste, "Sammelladung, eine Fahrt"));
        Setze(sammelladung, ToolTip.TipProperty, Text(dienste, "Diese Frachten liegen zusammen auf dem Anhänger und fahren in einer Fahrt."));
        // The collective-load note appears only when IstSammelladung is true. Its tooltip explains
        // that these freights ride on one trailer in one trip.
        sammelladung.Bind(Visual.IsVisibleProperty, new Binding("IstSammelladung"));

        var zuladeknoepfe = new ItemsControl
        {
            Margin = new Thickness(0, 4, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        strecke.Children.Add(zuladeknoepfe);
        zuladeknoepfe.Bind(ItemsControl.ItemsSourceProperty, new Binding("Zuladungen"));
        zuladeknoepfe.Bind(Visual.IsVisibleProperty, new Binding("HatZuladungen"));
        // For each item of type Zuladeknopf, a fresh control is built by BaueZuladeknopf. The
        // lambda ignores the item and the name scope and only captures dienste. The built control
        // receives its item as DataContext through the template.
        zuladeknoepfe.ItemTemplate = new FuncDataTemplate<Zuladeknopf>((_, _) => BaueZuladeknopf(dienste));

        var bearbeiten = new ToggleButton();
        strecke.Children.Add(bearbeiten);
        Setze(bearbeiten, StyledElement.ThemeProperty, Ressource(dienste, "Kachelknopf"));
        bearbeiten.HorizontalAlignment = HorizontalAlignment.Center;
        bearbeiten.FontSize = 13;
        Setze(bearbeiten, TemplatedControl.ForegroundProperty, Ressource(dienste, "PsBrushTextMuted"));
        Setze(bearbeiten, ToolTip.TipProperty, Text(dienste, "Fahrt bearbeiten"));
        // TwoWay lets the toggle write Offen back, and the editing panel below shows or
        // hides on that same value.
        bearbeiten.Bind(ToggleButton.IsCheckedProperty, new Binding("Offen") { Mode = BindingMode.TwoWay });
        // The content is resolved through Text like the other fixed texts, so it may end up bound
        // rather than set.
        Setze(bearbeiten, ContentControl.ContentProperty, Text(dienste, "bearbeiten ⌄"));

        var bearbeitung = new StackPanel
        {
            Margin = new Thickness(0, 4, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        strecke.Children.Add(bearbeitung);
        // This panel shares the Offen value with the toggle above, so checking the toggle opens
        // the panel and unchecking closes it.
        bearbeitung.Bind(Visual.IsVisibleProperty, new Binding("Offen"));

        var zuweisung = new StackPanel { Orientation = Orientation.Horizontal };
        bearbeitung.Children.Add(zuweisung);
        // Driver selection and assignment show only when KannFahrerWaehlen is true, and only
        // inside the opened panel.
        zuweisung.Bind(Visual.IsVisibleProperty, new Binding("KannFahrerWaehlen"));

        var auswahl = new ComboBox();
        zuweisung.Children.Add(auswahl);
        Setze(auswahl, StyledElement.ThemeProperty, Ressource(dienste, "PsComboBox"));
        auswahl.Width = 120;
        auswahl.MaxDropDownHeight = 260;
        auswahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fahrerwahl"));
        // Each entry in the dropdown displays the Name of its item from Fahrerwahl.
        auswahl.DisplayMemberBinding = new Binding("Name");
        // The selection goes back into GewaehlterFahrer, which FahrerZuweisenCommand reads from the
        // item it receives as parameter.
        auswahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehlterFahrer") { Mode = BindingMode.TwoWay });

        var zuweisen = new Button();
        zuweisung.Children.Add(zuweisen);
        Setze(zuweisen, StyledElement.ThemeProperty, Ressource(dienste, "PsQuietButton"));
        zuweisen.Margin = new Thickness(6, 0, 0, 0);
        zuweisen.Padding = new Thickness(8, 5, 8, 5);
        Setze(zuweisen, ContentControl.ContentProperty, Text(dienste, "Zuweisen"));
        // The command again comes from the view's DataContext. Its parameter is the link, which
        // carries the selection through GewaehlterFahrer.
        zuweisen.Bind(Button.CommandProperty, Ansichtsbefehl("FahrerZuweisenCommand"));
        zuweisen.Bind(Button.CommandParameterProperty, new Binding());

        var loeschen = new Button();
        bearbeitung.Children.Add(loeschen);
        Setze(loeschen, StyledElement.ThemeProperty, Ressource(dienste, "PsQuietButton"));
        loeschen.Margin = new Thickness(0, 6, 0, 0);
        loeschen.Padding = new Thickness(10, 5, 10, 5);
        loeschen.HorizontalAlignment = HorizontalAlignment.Center;
        Setze(loeschen, ContentControl.ContentProperty, Text(dienste, "Fahrt löschen"));
        Setze(loeschen, TemplatedControl.ForegroundProperty, Ressource(dienste, "PsBrushDanger"));
        // The delete button needs both Offen, from the parent panel, and KannLoeschen to be true
        // before it appears.
        loeschen.Bind(Visual.IsVisibleProperty, new Binding("KannLoeschen"));
        // FahrtLoeschenCommand receives the link as its parameter, just like the other tile
        // commands.
        loeschen.Bind(Button.CommandProperty, Ansichtsbefehl("FahrtLoeschenCommand"));
        loeschen.Bind(Button.CommandParameterProperty, new Binding());

        return kachel;
    }

    /// <summary>
    /// A StaticResourceExtension is created for the key and evaluated with the provider passed into
    /// BaueFirmenkachel, so the lookup context comes from that provider. The result may be a value,
    /// null or a binding.
    /// </summary>
    private static object? Ressource(IServiceProvider dienste, string schluessel) =>
        new StaticResourceExtension(schluessel).ProvideValue(dienste);

    /// <summary>
    /// The text is wrapped in a TextExtension and whatever its ProvideValue returns is passed on
    /// unchanged, for Setze to handle.
    /// </summary>
    private static object? Text(IServiceProvider dienste, string text) =>
        new TextExtension(text).ProvideValue(dienste);

    /// <summary>
    /// The command name is prefixed with "DataContext." and searched on the nearest UserControl
    /// ancestor. For example, "FahrtLoeschenCommand" becomes the path
    /// "DataContext.FahrtLoeschenCommand" on that control.
    /// </summary>
    private static Binding Ansichtsbefehl(string befehl) =>
        new Binding("DataContext." + befehl)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        };

    private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        // Markup extensions can hand back a binding instead of a value. A BindingBase is attached
        // with Bind so the property follows it, while anything else, including null, is stored
        // directly with SetValue.
        if (wert is BindingBase bindung)
        {
            ziel.Bind(eigenschaft, bindung);
        }
        else
        {
            ziel.SetValue(eigenschaft, wert);
        }
    }
}
