/*
 * Builds the HandyAbrechnungAnsicht control tree in code. A scroll area holds a header with two
 * segment toggles and a display text, a row of game toggles, several status texts, the item list
 * and a button to load more. Every control gets its data from the view's DataContext through
 * bindings on paths such as OffeneAnsicht or Daten.Gefilterteauftraege, so the layout keeps no
 * state of its own. Translated texts come from TextExtension, resolved with the given service
 * provider. Themes and templates are looked up on the view first and then on the application.
 */
namespace MibeNix.Oberflaeche.Handy;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

public partial class HandyAbrechnungAnsicht : UserControl
{
    private static void BaueOberflaeche(IServiceProvider dienste, HandyAbrechnungAnsicht ansicht)
    {
        // All children are added between this call and EndInit further down, so initialisation
        // notifications are held back until the tree is complete.
        ansicht.BeginInit();

        var ressourcen = (ResourceDictionary)ansicht.Resources;
        // These factories run only when the key is first looked up. They must be registered before
        // ItemTemplate looks up "Handyauftrag" below. Otherwise the lookup would fall through to
        // the application and could return null.
        ressourcen.AddDeferred("Handykarte", ErstelleHandykarte);
        ressourcen.AddDeferred("Handyauftrag", ErstelleHandyauftrag);

        // This style applies to every Button inside the view, including those created by the item
        // templates, and gives each a minimum height of 44.
        ansicht.Styles.Add(new Style(x => x.OfType<Button>())
        {
            Setters = { new Setter(Layoutable.MinHeightProperty, 44d) }
        });

        // Turning off horizontal scrolling keeps the content width fixed to the viewport, which is
        // what lets the TextWrapping.Wrap text blocks below actually wrap.
        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        ansicht.Content = scroll;

        var inhalt = new StackPanel
        {
            Margin = new Thickness(0, 4, 0, 16)
        };
        scroll.Content = inhalt;

        // Kopfzeile: Umschalter links, Anzeige rechts
        var kopf = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 8)
        };
        inhalt.Children.Add(kopf);

        var umschalter = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
        kopf.Children.Add(umschalter);

        // Each RadioButton has its own GroupName, so Avalonia does not uncheck one when another is
        // checked. Which toggle is on is decided only through the TwoWay bindings to the context
        // properties.
        var offen = new RadioButton
        {
            Theme = SucheRessource(ansicht, "PsSegment") as ControlTheme,
            GroupName = "AuftraegeOffen"
        };
        SetzeWert(offen, ContentControl.ContentProperty, Text(dienste, "Abzurechnen"));
        offen.Bind(ToggleButton.IsCheckedProperty, new Binding("OffeneAnsicht") { Mode = BindingMode.TwoWay });
        umschalter.Children.Add(offen);

        var logbuch = new RadioButton
        {
            Theme = SucheRessource(ansicht, "PsSegment") as ControlTheme,
            GroupName = "AuftraegeLogbuch"
        };
        SetzeWert(logbuch, ContentControl.ContentProperty, Text(dienste, "Logbuch"));
        logbuch.Bind(ToggleButton.IsCheckedProperty, new Binding("Logbuch") { Mode = BindingMode.TwoWay });
        umschalter.Children.Add(logbuch);

        var anzeige = new TextBlock
        {
            Theme = SucheRessource(ansicht, "PsMessname") as ControlTheme,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The display goes in the Auto column, and the toggles keep the star column 0, so the
        // toggles take all the width the display leaves free.
        Grid.SetColumn(anzeige, 1);
        anzeige.Bind(TextBlock.TextProperty, new Binding("Daten.Anzeige"));
        kopf.Children.Add(anzeige);

        // Spielauswahl
        var spiele = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 10)
        };
        inhalt.Children.Add(spiele);

        // The ETS2 and ATS labels are literal strings and are not passed through Text, unlike the
        // other toggle labels.
        var ets2 = new RadioButton
        {
            Theme = SucheRessource(ansicht, "PsSegment") as ControlTheme,
            GroupName = "AbrechnungEts2",
            Content = "ETS2"
        };
        ets2.Bind(ToggleButton.IsCheckedProperty, new Binding("Ets2Kreuz") { Mode = BindingMode.TwoWay });
        spiele.Children.Add(ets2);

        var ats = new RadioButton
        {
            Theme = SucheRessource(ansicht, "PsSegment") as ControlTheme,
            GroupName = "AbrechnungAts",
            Content = "ATS"
        };
        ats.Bind(ToggleButton.IsCheckedProperty, new Binding("AtsKreuz") { Mode = BindingMode.TwoWay });
        spiele.Children.Add(ats);

        var bus = new RadioButton
        {
            Theme = SucheRessource(ansicht, "PsSegment") as ControlTheme,
            GroupName = "AbrechnungBus"
        };
        SetzeWert(bus, ContentControl.ContentProperty, Text(dienste, "Bus"));
        bus.Bind(Visual.IsVisibleProperty, new Binding("BusSichtbar"));
        bus.Bind(ToggleButton.IsCheckedProperty, new Binding("BusKreuz") { Mode = BindingMode.TwoWay });
        spiele.Children.Add(bus);

        var tagesueberschrift = new TextBlock
        {
            Theme = SucheRessource(ansicht, "PsMessname") as ControlTheme,
            Margin = new Thickness(4, 0, 0, 8),
            TextWrapping = TextWrapping.Wrap
        };
        tagesueberschrift.Bind(Visual.IsVisibleProperty, new Binding("Daten.IstAbzurechnen"));
        tagesueberschrift.Bind(TextBlock.TextProperty, new Binding("Daten.Tagesueberschrift"));
        inhalt.Children.Add(tagesueberschrift);

        var fehler = new TextBlock
        {
            Theme = SucheRessource(ansicht, "PsError") as ControlTheme,
            Margin = new Thickness(4, 0, 0, 8),
            TextWrapping = TextWrapping.Wrap
        };
        // StringConverters.IsNotNullOrEmpty shows the error line only when Fehlertext is a
        // non-empty string. A null or "" value hides it.
        fehler.Bind(Visual.IsVisibleProperty, new Binding("Daten.Fehlertext") { Converter = StringConverters.IsNotNullOrEmpty });
        fehler.Bind(TextBlock.TextProperty, new Binding("Daten.Fehlertext"));
        inhalt.Children.Add(fehler);

        var keineOffenen = new TextBlock
        {
            Theme = SucheRessource(ansicht, "PsMessname") as ControlTheme,
            Margin = new Thickness(4, 0, 0, 8),
            TextWrapping = TextWrapping.Wrap
        };
        SetzeWert(keineOffenen, TextBlock.TextProperty, Text(dienste, "Keine offenen Touren aus den letzten 90 Tagen."));
        // BoolConverters.And shows this text only when both values are true. For example,
        // IstVerstecktamBildschirm true with OffeneAnsicht false keeps it hidden. The text below
        // uses Logbuch instead, so which empty message appears follows the active toggle.
        keineOffenen.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding("Daten.IstVerstecktamBildschirm"),
                new Binding("OffeneAnsicht")
            }
        });
        inhalt.Children.Add(keineOffenen);

        var keineTouren = new TextBlock
        {
            Theme = SucheRessource(ansicht, "PsMessname") as ControlTheme,
            Margin = new Thickness(4, 0, 0, 8),
            TextWrapping = TextWrapping.Wrap
        };
        SetzeWert(keineTouren, TextBlock.TextProperty, Text(dienste, "Keine Touren aus den letzten 90 Tagen."));
        keineTouren.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding("Daten.IstVerstecktamBildschirm"),
                new Binding("Logbuch")
            }
        });
        inhalt.Children.Add(keineTouren);

        var auftraege = new ItemsControl();
        auftraege.Bind(ItemsControl.ItemsSourceProperty, new Binding("Daten.Gefilterteauftraege"));
        // The `as` cast yields null if the resource is missing or is not a data template.
        auftraege.ItemTemplate = SucheRessource(ansicht, "Handyauftrag") as IDataTemplate;
        inhalt.Children.Add(auftraege);

        var mehrLaden = new Button
        {
            Theme = SucheRessource(ansicht, "PsQuietButton") as ControlTheme,
            Margin = new Thickness(0, 4, 0, 0),
            Padding = new Thickness(10, 10, 10, 10),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        SetzeWert(mehrLaden, ContentControl.ContentProperty, Text(dienste, "Mehr laden"));
        mehrLaden.Bind(Visual.IsVisibleProperty, new Binding("Daten.HatWeitereDaten"));
        // Visibility and command are bound separately: HatWeitereDaten only hides the button, and
        // MehrLadenBefehl decides what a click does.
        mehrLaden.Bind(Button.CommandProperty, new Binding("Daten.MehrLadenBefehl"));
        inhalt.Children.Add(mehrLaden);

        ansicht.EndInit();

        // The name scope is attached after EndInit and marked complete at once. No names are
        // registered in it here.
        var namensraum = new NameScope();
        NameScope.SetNameScope(ansicht, namensraum);
        namensraum.Complete();
    }

    /// <summary>
    /// ProvideValue may return a binding or a plain value, depending on the extension. This is why
    /// callers pass the result through SetzeWert and not straight to a property.
    /// </summary>
    private static object? Text(IServiceProvider dienste, string schluessel)
    {
        return new TextExtension(schluessel).ProvideValue(dienste);
    }

    /// <summary>
    /// Looks in the view's own resource lookup first, then in the application resources. Returns
    /// null when neither has the key, and the callers' `as` casts turn that into a null Theme or
    /// template.
    /// </summary>
    private static object? SucheRessource(HandyAbrechnungAnsicht ansicht, string schluessel)
    {
        if (ansicht.TryFindResource(schluessel, out var wert))
            return wert;
        if (Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out wert))
            return wert;
        return null;
    }

    private static void SetzeWert(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        // A binding is attached with Bind so the target follows later changes of the source. Any
        // other value, null included, is stored once with SetValue.
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
