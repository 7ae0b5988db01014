using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using MibeNix.Contracts.Jobs;

namespace MibeNix.Bausteine;

/// <summary>
/// Trägt das Frachtbild vor der Stückbezeichnung; der Platzhalter wird abgeblendet.
/// </summary>
public sealed class FrachtBild : Image
{
    private static readonly Dictionary<string, ImageSource?> Vorrat = new();

    public static readonly DependencyProperty FrachtProperty = DependencyProperty.Register(
        nameof(Fracht), typeof(string), typeof(FrachtBild),
        new PropertyMetadata(null, (d, e) => ((FrachtBild)d).AufAenderung(e.NewValue as string)));

    public string Fracht
    {
        get => (string)GetValue(FrachtProperty);
        set => SetValue(FrachtProperty, value);
    }

    public FrachtBild()
    {
        Stretch = Stretch.Uniform;
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
    }

    private void AufAenderung(string? fracht)
    {
        var name = Frachtbilder.FindeOderPlatzhalter(fracht);
        Source = Hole(name);
        Opacity = name == Frachtbilder.Platzhalter ? 0.45 : 1;
    }

    /// <summary>Aus Assets/Fracht neben dem Programm; fehlt die Datei, bleibt das Bild leer.</summary>
    private static ImageSource? Hole(string name)
    {
        if (Vorrat.TryGetValue(name, out var bild)) return bild;
        var pfad = Path.Combine(AppContext.BaseDirectory, "Assets", "Fracht", name + ".png");
        return Vorrat[name] = File.Exists(pfad) ? new BitmapImage(new Uri(pfad)) : null;
    }
}
