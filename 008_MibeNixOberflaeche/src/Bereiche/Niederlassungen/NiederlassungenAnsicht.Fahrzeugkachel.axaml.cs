/*
 * Builds, in code, the clickable tile that shows one vehicle in this branch view.
 * BaueFahrzeugKachel assembles a Button holding a 140-high image area above a stack of text lines.
 * Nearly every value binds to the tile's DataContext, the vehicle item, while the open command and
 * the Gemischt flag come from the enclosing NiederlassungenAnsicht through AnsichtsBindung.
 * Themes, brushes, geometries and converters are looked up by key from this view once, while the
 * tile is built, and stored as plain values. BauePlakette makes the small outlined badges.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class NiederlassungenAnsicht : UserControl
{
    /// <summary>
    /// Returns a new, independent control tree on each call; dienste is only needed to resolve
    /// badge texts in BauePlakette.
    /// </summary>
    private Control BaueFahrzeugKachel(IServiceProvider dienste)
    {
        var kachel = new Button();
        SetzeRessource(kachel, ThemeProperty, "NlKachel");
        // The tile's own DataContext is the vehicle, so the command is read from the view's
        // DataContext through AnsichtsBindung and not from the item.
        kachel.Bind(Button.CommandProperty, AnsichtsBindung("OeffneFahrzeugCommand"));
        // An empty Binding passes the vehicle item itself as the parameter to OeffneFahrzeugCommand, so
        // the command knows which vehicle to open.
        kachel.Bind(Button.CommandParameterProperty, new Binding());

        var inhalt = new StackPanel();
        kachel.Content = inhalt;

        // Bildbereich mit Platzhalter, Fahrzeugbild und Plaketten
        var bildbereich = new Panel { Height = 140 };
        // Children of a Panel overlap in the order they are added, so the placeholder lies at the
        // bottom, the image above it, and badges and damage marker on top.
        inhalt.Children.Add(bildbereich);

        // Only the top corners are rounded, and with the same radius as the image frame, so the
        // placeholder and picture share one outline.
        var platzhalter = new Border { CornerRadius = new CornerRadius(17, 17, 0, 0) };
        SetzeRessource(platzhalter, Border.BackgroundProperty, "PsBrushInputBg");
        bildbereich.Children.Add(platzhalter);

        var lkw = new Path
        {
            Width = 70,
            Height = 36,
            Stretch = Stretch.Uniform,
            Opacity = 0.35,
            StrokeThickness = 1.4
        };
        SetzeRessource(lkw, Shape.StrokeProperty, "PsBrushTextQuiet");
        SetzeRessource(lkw, Path.DataProperty, "PsIconLkw");
        // The binding has no path, so the NlPlatzhalter converter receives the whole vehicle item
        // and decides from it whether the truck icon shows.
        lkw.Bind(IsVisibleProperty, new Binding { Converter = Konverter("NlPlatzhalter") });
        platzhalter.Child = lkw;

        // ClipToBounds keeps the UniformToFill picture, which can be larger than the 140-high
        // area, from drawing outside this frame.
        var bildrahmen = new Border
        {
            CornerRadius = new CornerRadius(17, 17, 0, 0),
            ClipToBounds = true
        };
        bildbereich.Children.Add(bildrahmen);

        var bild = new Image { Stretch = Stretch.UniformToFill };
        // Like the placeholder, the NlFahrzeugbild converter gets the whole item and turns it into
        // the image source.
        bild.Bind(Image.SourceProperty, new Binding { Converter = Konverter("NlFahrzeugbild") });
        bildrahmen.Child = bild;

        // Anchored top-left inside the image area with a 10 margin; the damage marker uses the
        // same margin at top-right.
        var plaketten = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(10),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        bildbereich.Children.Add(plaketten);

        var firmenschild = new Border { Margin = new Thickness(0, 0, 6, 0) };
        SetzeRessource(firmenschild, ThemeProperty, "PsFirmenschild");
        // The "bus" class is switched on while IstBusherkunft is true, so the PsFirmenschild theme
        // can restyle the badge; visibility comes from the view's Gemischt, not from the vehicle.
        firmenschild.BindClass("bus", new Binding("IstBusherkunft"), null);
        firmenschild.Bind(IsVisibleProperty, AnsichtsBindung("Gemischt"));
        plaketten.Children.Add(firmenschild);

        var firmenschildText = new TextBlock();
        SetzeRessource(firmenschildText, ThemeProperty, "PsFirmenschildText");
        firmenschildText.BindClass("bus", new Binding("IstBusherkunft"), null);
        firmenschildText.Bind(TextBlock.TextProperty, new Binding("Herkunftsschild"));
        firmenschild.Child = firmenschildText;

        // Background and border keys select the soft and strong pause brushes; the text key goes
        // through BauePlakette's text lookup.
        var miete = BauePlakette(dienste, "MIETE", "PsBrushPauseZart", "PsBrushPause");
        miete.Bind(IsVisibleProperty, new Binding("IstMiete"));
        plaketten.Children.Add(miete);

        var stillstand = BauePlakette(dienste, "STEHT STILL", "PsBrushDangerZart", "PsBrushDanger");
        // Left margin separates this badge from the rent badge when both are visible.
        stillstand.Margin = new Thickness(6, 0, 0, 0);
        stillstand.Bind(IsVisibleProperty, new Binding("StehtStill"));
        plaketten.Children.Add(stillstand);

        var schaden = new Border
        {
            Margin = new Thickness(10),
            Padding = new Thickness(8, 3, 8, 3),
            CornerRadius = new CornerRadius(4),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        SetzeRessource(schaden, Border.BackgroundProperty, "PsBrushSurfaceDicht");
        // The tooltip lists Schadensnamen while the badge itself shows only the dot and the short
        // Schadenstext.
        schaden.Bind(ToolTip.TipProperty, new Binding("Schadensnamen"));
        schaden.Bind(IsVisibleProperty, new Binding("HatSchaeden"));
        bildbereich.Children.Add(schaden);

        var schadenZeile = new StackPanel { Orientation = Orientation.Horizontal };
        schaden.Child = schadenZeile;

        var schadenpunkt = new Ellipse();
        SetzeRessource(schadenpunkt, ThemeProperty, "NlSchadenpunkt");
        schadenpunkt.VerticalAlignment = VerticalAlignment.Center;
        // Adds four class bindings, s0 to s3; each passes Schadenstufe with its own level text to
        // Gleich.Wert. For Schadenstufe 2, the binding for "s2" gets parameter "2", so the
        // NlSchadenpunkt theme can colour the dot by level.
        for (var stufe = 0; stufe <= 3; stufe++)
        {
            schadenpunkt.BindClass("s" + stufe, new Binding("Schadenstufe")
            {
                Converter = Gleich.Wert,
                ConverterParameter = stufe.ToString()
            }, null);
        }
        schadenZeile.Children.Add(schadenpunkt);

        var schadenText = new TextBlock { Margin = new Thickness(6, 0, 0, 0) };
        schadenText.Bind(TextBlock.TextProperty, new Binding("Schadenstext"));
        SetzeRessource(schadenText, TextBlock.FontFamilyProperty, "PsFont");
        schadenText.FontSize = 11;
        schadenText.FontWeight = FontWeight.Bold;
        SetzeRessource(schadenText, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        schadenZeile.Children.Add(schadenText);

        // Angaben unter dem Bild
        var angaben = new StackPanel { Margin = new Thickness(14, 12, 14, 14) };
        inhalt.Children.Add(angaben);

        var bezeichnung = new TextBlock();
        bezeichnung.Bind(TextBlock.TextProperty, new Binding("Anzeigename"));
        SetzeRessource(bezeichnung, TextBlock.FontFamilyProperty, "PsFont");
        bezeichnung.FontSize = 13.5;
        bezeichnung.FontWeight = FontWeight.SemiBold;
        // Trimming keeps long names on one line with an ellipsis instead of widening the tile.
        bezeichnung.TextTrimming = TextTrimming.CharacterEllipsis;
        SetzeRessource(bezeichnung, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        angaben.Children.Add(bezeichnung);

        var warnung = new TextBlock { Margin = new Thickness(0, 3, 0, 0) };
        warnung.Bind(TextBlock.TextProperty, new Binding("Pruefhinweis"));
        SetzeRessource(warnung, TextBlock.FontFamilyProperty, "PsFont");
        warnung.FontSize = 11;
        warnung.FontWeight = FontWeight.SemiBold;
        warnung.TextWrapping = TextWrapping.Wrap;
        SetzeRessource(warnung, TextBlock.ForegroundProperty, "PsBrushDanger");
        // The due-check text is shown only while PruefungFaellig is true; it wraps because the
        // hint can be long.
        warnung.Bind(IsVisibleProperty, new Binding("PruefungFaellig"));
        angaben.Children.Add(warnung);

        var schild = new Kennzeichenschild
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 8, 0, 0),
            Schildhoehe = 26
        };
        // OneWay keeps the plate control from writing back to the item's Kennzeichen, whatever
        // default mode its property declares.
        schild.Bind(Kennzeichenschild.KennzeichenProperty, new Binding("Kennzeichen") { Mode = BindingMode.OneWay });
        schild.Bind(Kennzeichenschild.LandProperty, new Binding("Land"));
        angaben.Children.Add(schild);

        // Columns: icon at natural size, driver name taking the remaining width and trimmed,
        // warning at natural size on the right edge.
        var fahrerZeile = new Grid
        {
            Margin = new Thickness(0, 9, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        angaben.Children.Add(fahrerZeile);

        var person = new Path();
        SetzeRessource(person, ThemeProperty, "NlStrich");
        person.Width = 13;
        person.Height = 13;
        SetzeRessource(person, Shape.StrokeProperty, "PsBrushTextQuiet");
        SetzeRessource(person, Path.DataProperty, "NlBildPerson");
        fahrerZeile.Children.Add(person);

        var fahrer = new TextBlock();
        Grid.SetColumn(fahrer, 1);
        fahrer.Margin = new Thickness(6, 0, 0, 0);
        fahrer.Bind(TextBlock.TextProperty, new Binding("Fahrer"));
        fahrer.VerticalAlignment = VerticalAlignment.Center;
        SetzeRessource(fahrer, TextBlock.FontFamilyProperty, "PsFont");
        fahrer.FontSize = 12;
        fahrer.TextTrimming = TextTrimming.CharacterEllipsis;
        SetzeRessource(fahrer, TextBlock.ForegroundProperty, "PsBrushTextMuted");
        fahrerZeile.Children.Add(fahrer);

        var fahrerWarnung = new TextBlock();
        Grid.SetColumn(fahrerWarnung, 2);
        fahrerWarnung.Margin = new Thickness(6, 0, 0, 0);
        fahrerWarnung.Bind(TextBlock.TextProperty, new Binding("FahrerWarnung"));
        fahrerWarnung.VerticalAlignment = VerticalAlignment.Center;
        SetzeRessource(fahrerWarnung, TextBlock.FontFamilyProperty, "PsFont");
        fahrerWarnung.FontSize = 11;
        fahrerWarnung.FontWeight = FontWeight.SemiBold;
        SetzeRessource(fahrerWarnung, TextBlock.ForegroundProperty, "PsBrushDanger");
        fahrerWarnung.Bind(IsVisibleProperty, new Binding("HatFahrerWarnung"));
        fahrerZeile.Children.Add(fahrerWarnung);

        var auftrag = new TextBlock { Margin = new Thickness(0, 6, 0, 0) };
        auftrag.Bind(TextBlock.TextProperty, new Binding("Werkstattstatus"));
        SetzeRessource(auftrag, TextBlock.FontFamilyProperty, "PsFont");
        auftrag.FontSize = 11;
        auftrag.TextWrapping = TextWrapping.Wrap;
        SetzeRessource(auftrag, TextBlock.ForegroundProperty, "PsBrushAccent");
        // Each status line below is hidden by its own flag, so the tile's height grows only with
        // the lines that apply.
        auftrag.Bind(IsVisibleProperty, new Binding("HatWerkstattauftrag"));
        angaben.Children.Add(auftrag);

        var rueckgabe = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
        rueckgabe.Bind(TextBlock.TextProperty, new Binding("Fertigtext"));
        SetzeRessource(rueckgabe, TextBlock.FontFamilyProperty, "PsFont");
        rueckgabe.FontSize = 11;
        SetzeRessource(rueckgabe, TextBlock.ForegroundProperty, "PsBrushAccent");
        rueckgabe.Bind(IsVisibleProperty, new Binding("InReparatur"));
        angaben.Children.Add(rueckgabe);

        var notiz = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
        notiz.Bind(TextBlock.TextProperty, new Binding("Abstellort"));
        SetzeRessource(notiz, TextBlock.FontFamilyProperty, "PsFont");
        notiz.FontSize = 11;
        notiz.TextWrapping = TextWrapping.Wrap;
        SetzeRessource(notiz, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
        // A null or empty Abstellort hides the note, so no empty line with its top margin is left.
        notiz.Bind(IsVisibleProperty, new Binding("Abstellort") { Converter = StringConverters.IsNotNullOrEmpty });
        angaben.Children.Add(notiz);

        return kachel;
    }

    /// <summary>
    /// The same farbe key colours both border and text, while hintergrund only fills the badge.
    /// </summary>
    private Border BauePlakette(IServiceProvider dienste, string text, string hintergrund, string farbe)
    {
        var plakette = new Border
        {
            Padding = new Thickness(7, 2, 7, 2),
            CornerRadius = new CornerRadius(5)
        };
        SetzeRessource(plakette, Border.BackgroundProperty, hintergrund);
        plakette.BorderThickness = new Thickness(1);
        SetzeRessource(plakette, Border.BorderBrushProperty, farbe);

        var beschriftung = new TextBlock();
        // The result of TextExtension may be a binding or a plain value, and SetzeWert handles
        // both.
        SetzeWert(beschriftung, TextBlock.TextProperty, new TextExtension(text).ProvideValue(dienste));
        SetzeRessource(beschriftung, TextBlock.FontFamilyProperty, "PsFont");
        beschriftung.FontSize = 10;
        beschriftung.FontWeight = FontWeight.Bold;
        SetzeRessource(beschriftung, TextBlock.ForegroundProperty, farbe);
        plakette.Child = beschriftung;

        return plakette;
    }

    /// <summary>
    /// Builds a binding that searches up from the target for the nearest NiederlassungenAnsicht and
    /// reads a path on its DataContext; for example "Gemischt" becomes "DataContext.Gemischt".
    /// Until the tile sits below such a view, the binding has no source.
    /// </summary>
    private static Binding AnsichtsBindung(string pfad)
    {
        return new Binding("DataContext." + pfad)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(NiederlassungenAnsicht)
            }
        };
    }

    /// <summary>
    /// The as-cast yields null when the key holds something other than an IValueConverter; the
    /// binding is then built without a converter.
    /// </summary>
    private IValueConverter? Konverter(string schluessel)
    {
        return this.FindResource(schluessel) as IValueConverter;
    }

    /// <summary>
    /// The key is searched from this view upward through its resource scopes. The found object is
    /// set once as a local value on the target, not bound as a dynamic resource.
    /// </summary>
    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        ziel.SetValue(eigenschaft, this.FindResource(schluessel));
    }

    /// <summary>
    /// A BindingBase is attached as a live binding on the target, since SetValue would store the
    /// binding object itself as the value; anything else, null included, is set directly.
    /// </summary>
    private static void SetzeWert(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
