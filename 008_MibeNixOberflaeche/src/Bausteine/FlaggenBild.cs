/*
 * Shows the flag of a city for a given game as an image. A change to either Stadt or Spiel, a load
 * of the control, or the static Flaggenquelle.Bereit event leads to Zeichne. Zeichne asks
 * Flaggenquelle for a flag code, takes the bitmap from a cache shared by all instances, and sets
 * the code as tooltip.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

using MibeNix.Bausteine;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Trägt die Flagge einer Stadt je nach Spiel, wie sie <see cref="Flaggenquelle"/> liefert.
/// </summary>
public sealed class FlaggenBild : Image
{
    /// <summary>
    /// Keyed by flag code and shared by every instance; entries are added on first use and never
    /// removed, so each file is read once and then reused.
    /// </summary>
    private static readonly Dictionary<string, Bitmap> Vorrat = new();

    public static readonly StyledProperty<string?> StadtProperty =
        AvaloniaProperty.Register<FlaggenBild, string?>(nameof(Stadt));

    public static readonly StyledProperty<SpielArt> SpielProperty =
        AvaloniaProperty.Register<FlaggenBild, SpielArt>(nameof(Spiel));

    /// <summary>
    /// Returning Image makes the control take the styles written for Image instead of needing its
    /// own.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(Image);

    public string? Stadt
    {
        get => GetValue(StadtProperty);
        set => SetValue(StadtProperty, value);
    }

    public SpielArt Spiel
    {
        get => GetValue(SpielProperty);
        set => SetValue(SpielProperty, value);
    }

    public FlaggenBild()
    {
        Stretch = Stretch.Uniform;
        UseLayoutRounding = true;
        RenderOptions.SetBitmapInterpolationMode(this, BitmapInterpolationMode.HighQuality);
    }

    static FlaggenBild()
    {
        // Both properties redraw, so setting Stadt and then Spiel draws twice, the first time with
        // the old game.
        StadtProperty.Changed.AddClassHandler<FlaggenBild>(
            (bild, _) => bild.Zeichne());
        SpielProperty.Changed.AddClassHandler<FlaggenBild>(
            (bild, _) => bild.Zeichne());
    }

    // Die Kartendaten können erst nach dem Laden bereitstehen; dann wird neu gezeichnet.
    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // The static event is subscribed only while loaded, so unloaded controls are not kept
        // alive by it.
        Flaggenquelle.Bereit += AufKartendaten;
        Zeichne();
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        Flaggenquelle.Bereit -= AufKartendaten;
    }

    /// <summary>
    /// Posting lets Bereit be raised from any thread, since Source and the tooltip must be set on
    /// the UI thread.
    /// </summary>
    private void AufKartendaten() => Dispatcher.UIThread.Post(Zeichne);

    private void Zeichne()
    {
        var kuerzel = Flaggenquelle.Flagge(Spiel, Stadt);
        Source = Hole(kuerzel);
        // The placeholder code gets no tooltip.
        ToolTip.SetTip(this, kuerzel == "no_flag" ? null : kuerzel);
    }

    private static Bitmap Hole(string kuerzel)
    {
        if (Vorrat.TryGetValue(kuerzel, out var bild)) return bild;
        return Vorrat[kuerzel] = Bilddatei.Lade("Flaggen", kuerzel);
    }
}
