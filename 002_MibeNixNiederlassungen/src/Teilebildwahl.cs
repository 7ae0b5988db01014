/*
 * WPF converter that maps a relative file name to a 160-pixel-wide bitmap from Assets/Wartung
 * under the application directory. Decoded images are cached by that name. Non-string or empty
 * input, a missing file or a failed load returns UnsetValue, so the binding falls back to its
 * default.
 */
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MibeNix.Niederlassungen;

/// <summary>Bildanzeige für die Teilekarte — mit kleinerer Pixelbreite.</summary>
public sealed class Teilebildwahl : IValueConverter
{
    /// <summary>
    /// Keyed by the relative name as passed in; only successful loads are stored, so failures are
    /// tried again on the next call.
    /// </summary>
    static readonly Dictionary<string, BitmapImage?> Vorrat = new();

    public object? Convert(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
    {
        if (value is not string relativ || relativ.Length == 0) return DependencyProperty.UnsetValue;
        if (Vorrat.TryGetValue(relativ, out var schon)) return schon;
        var pfad = Path.Combine(AppContext.BaseDirectory, "Assets", "Wartung", relativ);
        if (!File.Exists(pfad)) return DependencyProperty.UnsetValue;
        try
        {
            var bild = new BitmapImage();
            bild.BeginInit();
            // OnLoad reads the file completely in EndInit, so load errors surface inside this try
            // and the file is not kept open.
            bild.CacheOption = BitmapCacheOption.OnLoad;
            bild.UriSource = new Uri(pfad);
            bild.DecodePixelWidth = 160;
            bild.EndInit();
            // Freezing makes the bitmap immutable and shareable across threads.
            bild.Freeze();
            return Vorrat[relativ] = bild;
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException or FileFormatException or UnauthorizedAccessException)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public object? ConvertBack(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
        => throw new NotSupportedException();
}
