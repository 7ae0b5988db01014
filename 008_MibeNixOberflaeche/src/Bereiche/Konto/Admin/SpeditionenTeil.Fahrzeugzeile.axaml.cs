using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Ein Fahrzeug im Fuhrpark der Firmenseite: Kennzeichen, Name, Stand
/// sowie Fahrer und Standort.
/// </summary>
public partial class SpeditionenTeil : UserControl
{
    /// <summary>
    /// Baut die Zeile eines Fahrzeugs: Kennzeichen, Name, Stand (bei einer
    /// Panne rot eingefärbt) sowie Fahrer mit Standort in Klammern.
    /// </summary>
    private static Control BaueFahrzeugangaben()
    {
        var zeile = new Border
        {
            Padding = new Thickness(0, 8, 0, 8),
            BorderThickness = new Thickness(0, 0, 0, 1),
        };
        SetzeRessource(zeile, Border.BorderBrushProperty, "PsBrushBorder");

        var gitter = new Grid { ColumnDefinitions = new ColumnDefinitions("130,140,90,*") };
        zeile.Child = gitter;

        var kennzeichen = new TextBlock();
        gitter.Children.Add(kennzeichen);
        SetzeRessource(kennzeichen, StyledElement.ThemeProperty, "Leise");
        kennzeichen.Bind(TextBlock.TextProperty, new Binding("Kennzeichen"));

        var name = Zelle(gitter, 1, "PsBrushTextPrimary");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        var standNormal = Zelle(gitter, 2, "PsBrushFahrt");
        standNormal.Bind(TextBlock.TextProperty, new Binding("Standtext"));
        // Both status cells share column 2 and bind to opposite values of StandRot, so exactly one
        // is visible at a time and each keeps its fixed colour without a converter.
        standNormal.Bind(Visual.IsVisibleProperty, new Binding("!StandRot"));

        var standRot = Zelle(gitter, 2, "PsBrushDanger");
        standRot.Bind(TextBlock.TextProperty, new Binding("Standtext"));
        // Only a vehicle with a breakdown (StandRot) shows its state in the danger colour.
        standRot.Bind(Visual.IsVisibleProperty, new Binding("StandRot"));

        var fahrerUndStandort = Zelle(gitter, 3, "PsBrushTextQuiet");
        fahrerUndStandort.TextWrapping = TextWrapping.Wrap;
        // The inline text is built as Fahrer + " (" + Standort + ")", for example "Ben Kowalski
        // (Berlin)"; without a driver only the brackets with the branch remain.
        var laeufe = fahrerUndStandort.Inlines!;

        var fahrerLauf = new Run();
        // OneWay is set explicitly so that updates in the row item flow to the Run and never back.
        fahrerLauf.Bind(Run.TextProperty, new Binding("Fahrer") { Mode = BindingMode.OneWay });
        laeufe.Add(fahrerLauf);
        laeufe.Add(new Run(" ("));

        var standortLauf = new Run();
        standortLauf.Bind(Run.TextProperty, new Binding("Standort") { Mode = BindingMode.OneWay });
        laeufe.Add(standortLauf);
        laeufe.Add(new Run(")"));

        return zeile;
    }

    private static TextBlock Zelle(Grid gitter, int spalte, string farbe)
    {
        var zelle = new TextBlock();
        gitter.Children.Add(zelle);
        Grid.SetColumn(zelle, spalte);
        SetzeRessource(zelle, TextBlock.FontFamilyProperty, "PsFont");
        zelle.FontSize = 13;
        SetzeRessource(zelle, TextBlock.ForegroundProperty, farbe);
        return zelle;
    }

    /// <summary>
    /// Binding to the resource observable, rather than reading the resource once, makes the value
    /// follow later resource or theme changes; it resolves from the element's position in the tree.
    /// </summary>
    private static void SetzeRessource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        => ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
}

/// <summary>
/// Wandelt eine Pfadangabe als Text in eine Avalonia-Geometrie um.
/// Null bei leerem oder ungültigem Text.
/// </summary>
public sealed class StreckeZuGeometrie : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Non-string values and the empty string yield null, so the target shows no shape.
        if (value is not string text || text.Length <= 0)
        {
            return null;
        }
        try
        {
            return Geometry.Parse(text);
        }
        catch (Exception exc) when (exc is FormatException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>
    /// Conversion runs one way only, from text to geometry.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
