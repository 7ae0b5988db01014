/*
 * Builds one branch entry of the list in code rather than XAML: a two-column grid with a
 * country-band plate on the left and a stack of location, company and stock texts on the right.
 * Each displayed value is a binding resolved against the entry's inherited DataContext. Themes,
 * brushes, fonts and geometries are looked up once while the entry is built and assigned directly,
 * so a resource changed afterwards is not picked up.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Oberflaeche.Bausteine;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class NiederlassungenAnsicht : UserControl
{
    // Eintrag einer Niederlassung: Laenderband, Firmenschild, Ort, Firma und Bestand.
    private Control BaueNiederlassungsEintrag()
    {
        // The Auto column sizes to the plate; the star column gives the text stack all remaining
        // width.
        var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };

        var schild = new Kennzeichenschild();
        zeile.Children.Add(schild);
        schild.NurBand = true;
        schild.Schildhoehe = 40d;
        schild.VerticalAlignment = VerticalAlignment.Center;
        // The plate's country follows the item's Land property.
        schild.Bind(Kennzeichenschild.LandProperty, new Binding("Land"));

        var angaben = new StackPanel();
        zeile.Children.Add(angaben);
        Grid.SetColumn(angaben, 1);
        angaben.Margin = new Thickness(12, 0, 0, 0);

        var kopf = new DockPanel();
        angaben.Children.Add(kopf);

        var firmenschild = new Border();
        // The badge is docked right and added before the location text, so the location text, as
        // the DockPanel's last child, fills the remaining width and trims with an ellipsis instead
        // of pushing the badge out.
        kopf.Children.Add(firmenschild);
        DockPanel.SetDock(firmenschild, Dock.Right);
        firmenschild.Margin = new Thickness(8, 0, 0, 0);
        firmenschild.Theme = Ressource<ControlTheme>("PsFirmenschild");
        // The "bus" style class is set while Busunternehmen is true; the badge and its text both
        // get it so each theme can restyle its own part.
        firmenschild.BindClass("bus", new Binding("Busunternehmen"), null);
        firmenschild.Bind(IsVisibleProperty, new Binding("ZeigeFirmenschild"));

        var firmenkuerzel = new TextBlock();
        firmenschild.Child = firmenkuerzel;
        firmenkuerzel.Theme = Ressource<ControlTheme>("PsFirmenschildText");
        firmenkuerzel.BindClass("bus", new Binding("Busunternehmen"), null);
        firmenkuerzel.Bind(TextBlock.TextProperty, new Binding("Firmenschild"));

        var ort = new TextBlock();
        kopf.Children.Add(ort);
        // Ort passes through the Anzeige.Stadt converter before display.
        ort.Bind(TextBlock.TextProperty, new Binding("Ort") { Converter = Anzeige.Stadt });
        // Only the font has a fallback; the other lookups here stay null if their key is missing.
        ort.FontFamily = Ressource<FontFamily>("PsFont") ?? FontFamily.Default;
        ort.FontSize = 14.5;
        ort.FontWeight = FontWeight.SemiBold;
        ort.TextTrimming = TextTrimming.CharacterEllipsis;
        ort.Foreground = Ressource<IBrush>("PsBrushTextPrimary");

        var firma = new TextBlock();
        angaben.Children.Add(firma);
        firma.Bind(TextBlock.TextProperty, new Binding("Firma"));
        firma.Margin = new Thickness(0, 1, 0, 0);
        firma.Theme = Ressource<ControlTheme>("PsMessname");
        firma.FontSize = 11.5;
        firma.TextTrimming = TextTrimming.CharacterEllipsis;
        firma.BindClass("firmafehlt", new Binding("FirmaFehlt"), null);

        var bestand = new StackPanel();
        angaben.Children.Add(bestand);
        bestand.Orientation = Orientation.Horizontal;
        bestand.Margin = new Thickness(0, 5, 0, 0);
        // The "!" negates Leer, so the stock row is hidden for an empty branch.
        bestand.Bind(IsVisibleProperty, new Binding("!Leer"));

        bestand.Children.Add(BaueSymbol("PsIconLkw"));
        bestand.Children.Add(BaueAnzahl("LkwPlatztext", new Thickness(4, 0, 10, 0)));
        bestand.Children.Add(BaueSymbol("NlBildAnhaenger"));
        bestand.Children.Add(BaueAnzahl("AnhaengerPlatztext", new Thickness(4, 0, 10, 0)));
        bestand.Children.Add(BaueSymbol("NlBildWerkzeug"));
        // The last count has no right margin because nothing follows it.
        bestand.Children.Add(BaueAnzahl("Werkstattplatztext", new Thickness(4, 0, 0, 0)));

        return zeile;
    }

    private Path BaueSymbol(string bild)
    {
        var symbol = new Path();
        symbol.Theme = Ressource<ControlTheme>("NlStrich");
        symbol.Width = 12d;
        symbol.Height = 12d;
        symbol.Stroke = Ressource<IBrush>("PsBrushTextQuiet");
        // The argument is a resource key naming a geometry, not a file path.
        symbol.Data = Ressource<Geometry>(bild);
        return symbol;
    }

    private TextBlock BaueAnzahl(string pfad, Thickness abstand)
    {
        var anzahl = new TextBlock();
        anzahl.Bind(TextBlock.TextProperty, new Binding(pfad));
        anzahl.Margin = abstand;
        anzahl.Theme = Ressource<ControlTheme>("PsMessname");
        return anzahl;
    }

    private T? Ressource<T>(string schluessel) where T : class
        => this.FindResource(schluessel) as T;
}
