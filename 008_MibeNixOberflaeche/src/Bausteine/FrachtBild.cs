/*
 * Shows the image for a cargo name and dims it when only the placeholder is found. Each change of
 * Fracht looks up a file name through Frachtbilder and takes the bitmap from a cache shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using MibeNix.Contracts.Jobs;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Trägt das Frachtbild vor der Stückbezeichnung; der Platzhalter wird abgeblendet.
/// </summary>
public sealed class FrachtBild : Image
{
    /// <summary>
    /// Keyed by file name and never cleared, so each image is loaded only once.
    /// </summary>
    private static readonly Dictionary<string, Bitmap> Vorrat = new();

    public static readonly StyledProperty<string> FrachtProperty =
        AvaloniaProperty.Register<FrachtBild, string>(nameof(Fracht));

    protected override Type StyleKeyOverride => typeof(Image);

    public string Fracht
    {
        get => GetValue(FrachtProperty);
        set => SetValue(FrachtProperty, value);
    }

    public FrachtBild()
    {
        Stretch = Stretch.Uniform;
        RenderOptions.SetBitmapInterpolationMode(this, BitmapInterpolationMode.HighQuality);
    }

    static FrachtBild()
    {
        // Only a change draws; a control whose Fracht is never set stays empty.
        FrachtProperty.Changed.AddClassHandler<FrachtBild>(
            (bild, e) => bild.AufAenderung(e.NewValue as string));
    }

    private void AufAenderung(string? fracht)
    {
        var name = Frachtbilder.FindeOderPlatzhalter(fracht);
        Source = Hole(name);
        // The placeholder is dimmed to 45 % opacity.
        Opacity = name == "no_image" ? 0.45 : 1;
    }

    private static Bitmap Hole(string name)
    {
        if (Vorrat.TryGetValue(name, out var bild)) return bild;
        return Vorrat[name] = Bilddatei.Lade("Fracht", name);
    }
}
