/*
 * Builds one horizontal row in code: the vehicle's location, with a company badge beside it. The
 * row reads Standort, IstBus and Firma from its own data context. The badge's visibility is taken
 * from the view model of the enclosing WartungAnsicht.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Der Reiter <b>Wartung</b> – die Stapler (und Anhänger) dieses Mandanten, genau eine kompakte
/// Zeile pro Fahrzeug.
/// </summary>
public partial class WartungAnsicht : UserControl
{
    /// <summary>
    /// Standort des Fahrzeugs, daneben das Firmenschild, das nur erscheint, wenn das
    /// <see cref="WartungViewModel"/> der Ansicht es zeigen soll.
    /// </summary>
    private Control BaueStandortZeile()
    {
        var zeile = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };

        // If the PsBody resource is missing or is not a ControlTheme, the as cast yields null and
        // no theme is set.
        var standort = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 12.5,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The location passes through the Anzeige.Stadt converter instead of being shown raw.
        standort.Bind(TextBlock.TextProperty, new Binding("Standort")
        {
            Converter = Anzeige.Stadt
        });
        zeile.Children.Add(standort);

        var firmenschild = new Border
        {
            Margin = new Thickness(8, 0, 0, 0),
            Theme = this.FindResource("PsFirmenschild") as ControlTheme
        };
        firmenschild.BindClass("bus", new Binding("IstBus"), null);
        // The row's data context holds vehicle values, so this binding climbs to the nearest
        // WartungAnsicht ancestor to read ZeigeFirmenschild from that view's DataContext.
        firmenschild.Bind(Visual.IsVisibleProperty, new Binding("DataContext.ZeigeFirmenschild")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(WartungAnsicht)
            }
        });

        var firma = new TextBlock
        {
            Theme = this.FindResource("PsFirmenschildText") as ControlTheme
        };
        firma.BindClass("bus", new Binding("IstBus"), null);
        firma.Bind(TextBlock.TextProperty, new Binding("Firma"));
        firmenschild.Child = firma;

        zeile.Children.Add(firmenschild);

        return zeile;
    }
}
