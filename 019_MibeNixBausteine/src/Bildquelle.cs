using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MibeNix.Bausteine;

/// <summary>
/// Wandelt eine Datei oder Adresse in ein Bild; ohne brauchbare Adresse greift der Ersatzwert der Bindung.
/// </summary>
[ValueConversion(typeof(string), typeof(BitmapImage))]
public sealed class Bildquelle : IValueConverter
{
    public object Convert(object value, Type ziel, object? hinweis, CultureInfo kultur)
    {
        if (value is not string pfad || !Uri.TryCreate(pfad.Trim(), UriKind.Absolute, out var adresse))
            return DependencyProperty.UnsetValue;

        var bild = new BitmapImage();
        bild.BeginInit();
        bild.CacheOption = BitmapCacheOption.OnLoad;
        bild.UriSource = adresse;
        bild.EndInit();
        return bild;
    }

    public object ConvertBack(object value, Type ziel, object? hinweis, CultureInfo kultur) =>
        throw new NotSupportedException();
}
