using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Fahrt;

/// <summary>
/// Der Lkw im Abschnitt: das Bild, das zu Marke und Modell des gewählten Fahrzeugs passt. Ohne Marke und Modell
/// oder ohne passende Datei liefert er keinen Wert, und die Bindung fällt auf ihren Ersatz zurück.
/// </summary>
public sealed class Lkwbildwahl : IValueConverter
{
    /// <summary>Bitmaps, die geladen stehen: jede Datei nur einmal von der Platte ziehen.</summary>
    private static readonly Dictionary<Lkwbildwunsch, BitmapImage> Vorrat = [];

    public object? Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
    {
        Lkwbildwunsch? wunsch = value as Lkwbildwunsch;
        // UnsetValue, not null, lets the binding use its FallbackValue.
        if (wunsch == null || (wunsch.Marke.Length == 0 && wunsch.Modell.Length == 0))
            return DependencyProperty.UnsetValue;

        if (!Vorrat.TryGetValue(wunsch, out BitmapImage? bild))
        {
            bild = Lade(wunsch);
            // A failed load is cached as null too, so a missing picture is not searched on disk
            // again.
            Vorrat[wunsch] = bild;
        }
        return bild ?? DependencyProperty.UnsetValue;
    }

    private static BitmapImage? Lade(Lkwbildwunsch wunsch)
    {
        string? pfad = Pfad(wunsch);
        if (pfad == null)
            return null;
        try
        {
            var bild = new BitmapImage();
            bild.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not held open.
            bild.CacheOption = BitmapCacheOption.OnLoad; // die Datei danach freigeben
            bild.DecodePixelWidth = 480; // kleiner dekodiert, spart Speicher
            bild.UriSource = new Uri(pfad);
            bild.EndInit();
            // A frozen bitmap can be shared by every binding through the static cache.
            bild.Freeze(); // unveränderlich und aus jedem Thread lesbar
            return bild;
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException or FileFormatException or UnauthorizedAccessException)
        {
            // An unreadable or malformed file counts as no picture, like a missing one.
            return null;
        }
    }

    /// <summary>Die erste vorhandene Bilddatei im Fahrzeugordner des Spiels.</summary>
    private static string? Pfad(Lkwbildwunsch wunsch)
    {
        // The folder is given with '/' and is turned into the platform separator before combining.
        string verzeichnis = Path.Combine(AppContext.BaseDirectory, "Assets", "Fahrzeuge", Fahrzeugbild.Ordner(wunsch.Spiel, false).Replace('/', Path.DirectorySeparatorChar));
        // Candidates are tried in the given order; the first existing file wins.
        foreach (string kandidat in Fahrzeugbild.Dateien(wunsch.Marke, wunsch.Modell))
        {
            string pfad = Path.Combine(verzeichnis, kandidat);
            if (File.Exists(pfad))
                return pfad;
        }
        return null;
    }

    public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur) => throw new NotSupportedException();
}
