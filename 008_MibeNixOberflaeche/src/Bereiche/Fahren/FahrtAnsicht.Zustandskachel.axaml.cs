/*
 * Builds the state tile of the trip view in code rather than in markup. A FuncDataTemplate for
 * FahrtViewModel produces a themed Border that holds a heading, an ItemsControl of wear rows and a
 * further block. Each row is a three-column grid whose bar and percent text bind to the row item.
 * The builders ignore the template's data argument, so every binding is a path resolved against
 * the DataContext that Avalonia gives the built control. Any resource that is not a ControlTheme,
 * including a missing key, leaves Theme null through the `as` cast.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Fahrt;
using System;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    private IDataTemplate BaueZustandsVorlage()
    {
        // The lambda discards its item and container arguments, and a new tile is built each time
        // the template is used.
        return new FuncDataTemplate<FahrtViewModel>((_, _) => BaueZustandsKachel());
    }

    private Control BaueZustandsKachel()
    {
        var kachel = new Border
        {
            Theme = this.FindResource("RuhigKachel") as ControlTheme
        };

        var stapel = new StackPanel();
        kachel.Child = stapel;

        var ueberschrift = new TextBlock
        {
            Theme = this.FindResource("PsLabel") as ControlTheme,
            Margin = new Thickness(0, 0, 0, 4)
        };
        // The extension's result may be either a binding or a plain value, so SetzeText handles
        // both.
        SetzeText(ueberschrift, new TextExtension("Zustand").ProvideValue(null!));
        stapel.Children.Add(ueberschrift);

        var liste = new ItemsControl();
        // Rows come from the view model's Verschleiss, and each row's template binds against
        // one Verschleisszeile.
        liste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Verschleiss"));
        liste.ItemTemplate = new FuncDataTemplate<Verschleisszeile>((_, _) => BaueVerschleisszeile());
        stapel.Children.Add(liste);
        stapel.Children.Add(BauePannenhilfe());

        return kachel;
    }

    private Control BaueVerschleisszeile()
    {
        var raster = new Grid
        {
            Margin = new Thickness(0, 3, 0, 3)
        };
        // The name column is fixed at 96 px, the percent column at 48 px, and the bar takes the
        // rest; for example, a 400 px row leaves 256 px for the bar, including its 12 px margins
        // on each side.
        var spalten = new ColumnDefinitions();
        spalten.Add(new ColumnDefinition(new GridLength(96, GridUnitType.Pixel)));
        spalten.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
        spalten.Add(new ColumnDefinition(new GridLength(48, GridUnitType.Pixel)));
        raster.ColumnDefinitions = spalten;

        var name = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(name, 0);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        raster.Children.Add(name);

        // Maximum is 1, so Heil is read as a fraction: a value of 0.75 fills three quarters of the
        // bar.
        var balken = new ProgressBar
        {
            Theme = this.FindResource("RuhigBalken") as ControlTheme,
            Margin = new Thickness(12, 0, 12, 0),
            Maximum = 1
        };
        Grid.SetColumn(balken, 1);
        // Each class is on only while the row's Stufe compares equal to that name, which lets the
        // theme restyle the bar by wear level.
        balken.BindClass("Mittel", StufenBindung("Mittel"), null!);
        balken.BindClass("Schlecht", StufenBindung("Schlecht"), null!);
        balken.BindClass("Unbekannt", StufenBindung("Unbekannt"), null!);
        // OneWay keeps the bar from writing its value back to Heil.
        balken.Bind(ProgressBar.ValueProperty, new Binding("Heil") { Mode = BindingMode.OneWay });
        raster.Children.Add(balken);

        var prozent = new TextBlock
        {
            Theme = this.FindResource("RuhigProzent") as ControlTheme
        };
        Grid.SetColumn(prozent, 2);
        prozent.BindClass("Mittel", StufenBindung("Mittel"), null!);
        prozent.BindClass("Schlecht", StufenBindung("Schlecht"), null!);
        prozent.Bind(TextBlock.TextProperty, new Binding("Prozenttext"));
        raster.Children.Add(prozent);

        return raster;
    }

    private IDataTemplate BaueFahrtVorlage()
    {
        // This follows the same pattern as the state template, but for the trip content.
        return new FuncDataTemplate<FahrtViewModel>((_, _) => BaueFahrtInhalt());
    }

    /// <summary>
    /// Turns the row's Stufe into the bool that BindClass needs by comparing it with the given
    /// stage name under ObjectConverters.Equal.
    /// </summary>
    private static Binding StufenBindung(string stufe)
    {
        return new Binding("Stufe")
        {
            Converter = ObjectConverters.Equal,
            ConverterParameter = stufe
        };
    }

    private static void SetzeText(TextBlock ziel, object? wert)
    {
        // A binding is attached so the text follows later changes; any other value is shown as its
        // string, and null clears the text.
        if (wert is BindingBase bindung)
            ziel.Bind(TextBlock.TextProperty, bindung);
        else
            ziel.Text = wert?.ToString();
    }
}
