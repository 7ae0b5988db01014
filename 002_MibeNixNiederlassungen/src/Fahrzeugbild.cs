using MibeNix.Niederlassungen;

using System.Collections.Concurrent;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MibeNix.Niederlassungen;

/// <summary>Bildanzeige für Fahrzeuge — dekodiert mit <c>DecodePixelWidth = 480</c> und hält die Bilder im Vorrat.</summary>
public sealed class Fahrzeugbildwahl : IValueConverter
{
    /// <summary>
    /// Keyed by full file path and shared by the background preloader and the UI bindings, which is
    /// why a concurrent dictionary is used.
    /// </summary>
    static readonly ConcurrentDictionary<string, BitmapImage?> Vorrat = new();

    public static Task LadeVorAsync(IReadOnlyList<object> eintraege) => Task.Run(() =>
    {
        foreach (var eintrag in eintraege)
        {
            var pfad = Fahrzeugbildsuche.Pfad(eintrag);
            if (pfad is not null) Hole(pfad);
        }
    });

    /// <summary>
    /// Returns the stored bitmap when present. A failed load yields null and is not stored, so a
    /// later call reads the file again.
    /// </summary>
    static BitmapImage? Hole(string pfad)
    {
        if (Vorrat.TryGetValue(pfad, out var schon)) return schon;
        try
        {
            var bild = new BitmapImage();
            bild.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not held open once
            // loading finishes.
            bild.CacheOption = BitmapCacheOption.OnLoad;
            bild.DecodePixelWidth = 480;
            bild.UriSource = new Uri(pfad);
            bild.EndInit();
            // Freezing lets a bitmap decoded on the preload thread be used by bindings on the UI
            // thread.
            bild.Freeze();
            // GetOrAdd statt Add: der Hintergrundvorlader und die Bindung an der Oberfläche können die Vorräte füreinander bereits gefüllt haben.
            return Vorrat.GetOrAdd(pfad, bild);
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException or FileFormatException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public object? Convert(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
    {
        var pfad = Fahrzeugbildsuche.Pfad(value);
        var quelle = pfad is null ? null : Hole(pfad);
        // UnsetValue instead of null lets the binding fall back to its own fallback value.
        return quelle ?? DependencyProperty.UnsetValue;
    }

    public object? ConvertBack(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
        => throw new NotSupportedException();
}

/// <summary>Spiegelt <see cref="Fahrzeugbildwahl"/> auf die Sichtbarkeit des Platzhalters — sichtbar nur,
/// wo kein Bild bereitliegt, nicht beides übereinander.</summary>
public sealed class Fahrzeugplatzhalter : IValueConverter
{
    /// <summary>
    /// Visible exactly when no path is found for the item. The placeholder mirrors the path lookup,
    /// not the decode result.
    /// </summary>
    public object? Convert(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
        => Fahrzeugbildsuche.Pfad(value) is null ? Visibility.Visible : Visibility.Collapsed;

    public object? ConvertBack(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
        => throw new NotSupportedException();
}
