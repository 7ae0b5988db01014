/*
 * Builds in code the control tree for one route entry of the phone dispatch view. A start row and
 * a segment row share one Panel, and the entry's IstStart and IstStrecke flags decide which of
 * them shows. The segment row holds cargo, time and driver lines, status notes, load buttons and a
 * toggle that opens an area for choosing a driver or deleting the trip. Text and brushes bind to
 * the entry that is the data context. Commands are taken from the enclosing HandyDispoAnsicht's
 * DataContext through AnsichtsBindung, and the entry itself is passed as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Handy-Dispo: schmale Streckenstriche statt Tabelle.
/// </summary>
public partial class HandyDispoAnsicht : UserControl
{
    /// <summary>
    /// Each call creates a new tree and caches nothing, so every item gets its own controls bound
    /// to its own data context.
    /// </summary>
    private Control BaueStreckenEintrag()
    {
        // A Panel lays its children over each other in the same space instead of stacking them, so
        // the two rows rely on their visibility bindings to avoid overlapping.
        var eintrag = new Panel();

        // Startpunkt
        var startZeile = new Grid { ColumnDefinitions = new ColumnDefinitions("26,*") };
        startZeile.Bind(Visual.IsVisibleProperty, new Binding("IstStart"));
        eintrag.Children.Add(startZeile);

        // The 14-pixel circle is centred in the 26-pixel first column, the same column width the
        // segment row uses for its stroke, so the start marker sits on the line.
        var startPunkt = new Ellipse
        {
            Width = 14,
            Height = 14,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            StrokeThickness = 3
        };
        Setze(startPunkt, Shape.FillProperty, Ressource("PsBrushSurfaceDicht"));
        Setze(startPunkt, Shape.StrokeProperty, Ressource("PsBrushAccentBright"));
        startZeile.Children.Add(startPunkt);

        var startKnopf = new Button
        {
            Padding = new Thickness(6, 4, 6, 4),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        Grid.SetColumn(startKnopf, 1);
        Setze(startKnopf, StyledElement.ThemeProperty, Ressource("PsKlappknopf"));
        // Enabling depends on the view-level DarfBearbeiten flag, not on a property of the entry.
        startKnopf.Bind(InputElement.IsEnabledProperty, AnsichtsBindung("DarfBearbeiten"));
        startKnopf.Bind(Button.CommandProperty, AnsichtsBindung("StartBearbeitenCommand"));
        // An empty Binding points at the data context itself, so StartBearbeitenCommand receives
        // the whole entry object rather than a single field.
        startKnopf.Bind(Button.CommandParameterProperty, new Binding());
        startZeile.Children.Add(startKnopf);

        var startText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        startKnopf.Content = startText;

        var startOrt = new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        Setze(startOrt, StyledElement.ThemeProperty, Ressource("PsBody"));
        // StartOrt passes through the Anzeige.Stadt converter before display, and the text wraps
        // when it is long.
        startOrt.Bind(TextBlock.TextProperty, new Binding("StartOrt") { Converter = Anzeige.Stadt });
        startText.Children.Add(startOrt);

        var startAdresse = new TextBlock();
        Setze(startAdresse, StyledElement.ThemeProperty, Ressource("Klein"));
        startAdresse.Bind(TextBlock.TextProperty, new Binding("StartAdresse"));
        // The address line is hidden when StartAdresse is null or empty, so no blank gap is left
        // under the place name.
        startAdresse.Bind(Visual.IsVisibleProperty, new Binding("StartAdresse") { Converter = StringConverters.IsNotNullOrEmpty });
        startText.Children.Add(startAdresse);

        // Strecke
        var streckenZeile = new Grid { ColumnDefinitions = new ColumnDefinitions("26,*") };
        streckenZeile.Bind(Visual.IsVisibleProperty, new Binding("IstStrecke"));
        eintrag.Children.Add(streckenZeile);

        var strich = new Border();
        Setze(strich, StyledElement.ThemeProperty, Ressource("Streckenstrich"));
        // The style classes "beladen" and "faehrt" are switched on and off with the bound
        // IstBeladen and Faehrt values, so the stroke's look follows the load and driving state.
        strich.BindClass("beladen", new Binding("IstBeladen"), null!);
        strich.BindClass("faehrt", new Binding("Faehrt"), null!);
        streckenZeile.Children.Add(strich);

        var angaben = new StackPanel { Margin = new Thickness(6, 6, 0, 10) };
        Grid.SetColumn(angaben, 1);
        streckenZeile.Children.Add(angaben);

        var frachtZeile = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        angaben.Children.Add(frachtZeile);

        // The image's own Fracht property carries the cargo value. It sits in the Auto column, and
        // the text beside it takes the remaining width.
        var frachtBild = new FrachtBild { Width = 36, Height = 27, VerticalAlignment = VerticalAlignment.Center };
        frachtBild.Bind(FrachtBild.FrachtProperty, new Binding("Fracht"));
        frachtZeile.Children.Add(frachtBild);

        var frachtText = new TextBlock { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(frachtText, 1);
        Setze(frachtText, StyledElement.ThemeProperty, Ressource("Streckenfracht"));
        // The cargo text gets the same class bindings as the stroke, so both change together.
        frachtText.BindClass("beladen", new Binding("IstBeladen"), null!);
        frachtText.BindClass("faehrt", new Binding("Faehrt"), null!);
        // Separate runs let the cargo kind and the amount share one text block with a literal
        // space between them, for example a kind and an amount such as "12".
        var frachtArt = new Run();
        frachtArt.Bind(Run.TextProperty, new Binding("Fracht") { Mode = BindingMode.OneWay });
        frachtText.Inlines!.Add(frachtArt);
        frachtText.Inlines.Add(new Run { Text = " " });
        var frachtMenge = new Run();
        frachtMenge.Bind(Run.TextProperty, new Binding("Frachtmenge") { Mode = BindingMode.OneWay });
        frachtText.Inlines.Add(frachtMenge);
        frachtZeile.Children.Add(frachtText);

        var zeit = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
        Setze(zeit, StyledElement.ThemeProperty, Ressource("Klein"));
        zeit.Bind(TextBlock.TextProperty, new Binding("Zeitfenster"));
        angaben.Children.Add(zeit);

        var fahrer = new TextBlock { Margin = new Thickness(0, 2, 0, 0), FontStyle = FontStyle.Italic };
        Setze(fahrer, StyledElement.ThemeProperty, Ressource("Klein"));
        fahrer.Bind(TextBlock.TextProperty, new Binding("FahrerName"));
        fahrer.Bind(Visual.IsVisibleProperty, new Binding("HatFahrer"));
        angaben.Children.Add(fahrer);

        var faehrtGerade = new TextBlock { Margin = new Thickness(0, 2, 0, 0), FontWeight = FontWeight.SemiBold };
        Setze(faehrtGerade, StyledElement.ThemeProperty, Ressource("Klein"));
        Setze(faehrtGerade, TextBlock.ForegroundProperty, Ressource("PsBrushFahrt"));
        Setze(faehrtGerade, TextBlock.TextProperty, Uebersetzung("fährt gerade"));
        faehrtGerade.Bind(Visual.IsVisibleProperty, new Binding("Faehrt"));
        angaben.Children.Add(faehrtGerade);

        var sammelladung = new TextBlock { Margin = new Thickness(0, 2, 0, 0), FontWeight = FontWeight.SemiBold };
        Setze(sammelladung, StyledElement.ThemeProperty, Ressource("Klein"));
        Setze(sammelladung, TextBlock.ForegroundProperty, Ressource("PsBrushAccentBright"));
        Setze(sammelladung, TextBlock.TextProperty, Uebersetzung("Sammelladung, eine Fahrt"));
        sammelladung.Bind(Visual.IsVisibleProperty, new Binding("IstSammelladung"));
        angaben.Children.Add(sammelladung);

        // The template ignores its item argument because the ItemsControl gives each generated
        // control its item as data context, so BaueZuladeknopf needs no parameters.
        var zuladeknoepfe = new ItemsControl
        {
            Margin = new Thickness(0, 8, 0, 0),
            ItemTemplate = new FuncDataTemplate<Zuladeknopf>((knopf, _) => BaueZuladeknopf())
        };
        zuladeknoepfe.Bind(ItemsControl.ItemsSourceProperty, new Binding("Zuladeknoepfe"));
        zuladeknoepfe.Bind(Visual.IsVisibleProperty, new Binding("ZeigeZuladeknoepfe"));
        angaben.Children.Add(zuladeknoepfe);

        var bearbeiten = new ToggleButton
        {
            Margin = new Thickness(0, 8, 0, 0),
            MinHeight = 44,
            Padding = new Thickness(14, 8, 14, 8),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        Setze(bearbeiten, StyledElement.ThemeProperty, Ressource("PsAufklappknopf"));
        Setze(bearbeiten, ContentControl.ContentProperty, Uebersetzung("Fahrt bearbeiten"));
        // The toggle, the delete button and the delete hint all use IstLoeschbar, so they appear
        // and disappear together.
        bearbeiten.Bind(Visual.IsVisibleProperty, new Binding("IstLoeschbar"));
        // TwoWay writes the toggle state back into the entry's IstAufgeklappt, and the expanded
        // area below shows or hides from that same property.
        bearbeiten.Bind(ToggleButton.IsCheckedProperty, new Binding("IstAufgeklappt") { Mode = BindingMode.TwoWay });
        angaben.Children.Add(bearbeiten);

        // Aufgeklappter Bereich
        var aufgeklappt = new StackPanel();
        aufgeklappt.Bind(Visual.IsVisibleProperty, new Binding("IstAufgeklappt"));
        angaben.Children.Add(aufgeklappt);

        var fahrerBereich = new StackPanel();
        // The driver choice is shown only while the entry is expanded and KannFahrerWaehlen is
        // true.
        fahrerBereich.Bind(Visual.IsVisibleProperty, new Binding("KannFahrerWaehlen"));
        aufgeklappt.Children.Add(fahrerBereich);

        var fahrerFeld = new TextBlock();
        Setze(fahrerFeld, StyledElement.ThemeProperty, Ressource("Feldname"));
        Setze(fahrerFeld, TextBlock.TextProperty, Uebersetzung("Wer fährt diese Fahrt"));
        fahrerBereich.Children.Add(fahrerFeld);

        var fahrerWahl = new ComboBox
        {
            MaxDropDownHeight = 320,
            DisplayMemberBinding = new Binding("Name")
        };
        Setze(fahrerWahl, StyledElement.ThemeProperty, Ressource("PsComboBox"));
        fahrerWahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("FahrerAuswahl"));
        // TwoWay stores the chosen item in the entry's GewaehlterFahrer. The entry is also what
        // the assign button passes to FahrerZuweisenCommand.
        fahrerWahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehlterFahrer") { Mode = BindingMode.TwoWay });
        fahrerBereich.Children.Add(fahrerWahl);

        var zuweisen = new Button
        {
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        Setze(zuweisen, StyledElement.ThemeProperty, Ressource("PsQuietButton"));
        Setze(zuweisen, ContentControl.ContentProperty, Uebersetzung("Fahrer zuweisen"));
        zuweisen.Bind(Button.CommandProperty, AnsichtsBindung("FahrerZuweisenCommand"));
        zuweisen.Bind(Button.CommandParameterProperty, new Binding());
        fahrerBereich.Children.Add(zuweisen);

        var loeschen = new Button
        {
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        Setze(loeschen, StyledElement.ThemeProperty, Ressource("PsQuietButton"));
        // The delete button's foreground brush is set separately from its quiet-button theme.
        Setze(loeschen, TemplatedControl.ForegroundProperty, Ressource("PsBrushDanger"));
        Setze(loeschen, ContentControl.ContentProperty, Uebersetzung("Fahrt löschen"));
        loeschen.Bind(Visual.IsVisibleProperty, new Binding("IstLoeschbar"));
        loeschen.Bind(Button.CommandProperty, AnsichtsBindung("FahrtLoeschenCommand"));
        loeschen.Bind(Button.CommandParameterProperty, new Binding());
        aufgeklappt.Children.Add(loeschen);

        var loeschHinweis = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
        Setze(loeschHinweis, StyledElement.ThemeProperty, Ressource("Klein"));
        Setze(loeschHinweis, TextBlock.TextProperty, Uebersetzung("Löschen nimmt alle Fahrten dahinter mit."));
        loeschHinweis.Bind(Visual.IsVisibleProperty, new Binding("IstLoeschbar"));
        aufgeklappt.Children.Add(loeschHinweis);

        return eintrag;
    }

    /// <summary>
    /// The relative source walks up from the entry to the first HandyDispoAnsicht and reads the
    /// path below its DataContext. For example, "FahrtLoeschenCommand" resolves to
    /// DataContext.FahrtLoeschenCommand on the view. This only resolves once the entry sits inside
    /// such a view.
    /// </summary>
    private static Binding AnsichtsBindung(string pfad) => new($"DataContext.{pfad}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(HandyDispoAnsicht) }
    };

    /// <summary>
    /// Creates the text markup extension in code and asks it for its value without a service
    /// provider. The result can be a binding or a plain object, and Setze accepts either.
    /// </summary>
    private static object? Uebersetzung(string text) => new TextExtension(text).ProvideValue(null!);

    /// <summary>
    /// Bindings go through Bind and stay live, while every other value, null included, is written
    /// once with SetValue. This lets resource and translation results be applied without checking
    /// their kind first.
    /// </summary>
    private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
