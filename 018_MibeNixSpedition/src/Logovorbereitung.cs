using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MibeNix.Spedition;

/// <summary>
/// Verkleinert eine gewählte Bilddatei auf höchstens <see cref="Kante"/> Pixel an der längeren Seite
/// und legt sie so ab, dass sie möglichst unter einem Megabyte bleibt.
/// </summary>
public static class Logovorbereitung
{
    public const int Kante = 512;

    /// <summary>Der Weg der vorbereiteten Datei im temporären Verzeichnis.</summary>
    public static string Verkleinere(string quelle)
    {
        var quellbild = BitmapFrame.Create(new Uri(Path.GetFullPath(quelle)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        var laengste = Math.Max(quellbild.PixelWidth, quellbild.PixelHeight);
        BitmapSource bild = laengste > Kante
            ? new TransformedBitmap(quellbild, new ScaleTransform((double)Kante / laengste, (double)Kante / laengste))
            : quellbild;

        var verzeichnis = Path.Combine(Path.GetTempPath(), "MibeNix", "logos");
        Directory.CreateDirectory(verzeichnis);
        var weg = Path.Combine(verzeichnis, $"{Guid.NewGuid():N}.png");
        Speichere(new PngBitmapEncoder(), bild, weg);
        if (new FileInfo(weg).Length <= 1024 * 1024) return weg;

        // Als PNG zu groß: als JPEG ablegen, die Transparenz geht dabei verloren.
        var jpeg = Path.ChangeExtension(weg, ".jpg");
        Speichere(new JpegBitmapEncoder { QualityLevel = 90 }, bild, jpeg);
        return jpeg;
    }

    private static void Speichere(BitmapEncoder kodierer, BitmapSource bild, string weg)
    {
        kodierer.Frames.Add(BitmapFrame.Create(bild));
        using var datei = File.Create(weg);
        kodierer.Save(datei);
    }
}
