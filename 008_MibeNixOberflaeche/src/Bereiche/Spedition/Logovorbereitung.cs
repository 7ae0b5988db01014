using System;
using System.IO;
using Avalonia;
using Avalonia.Media.Imaging;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Verkleinert eine im Auftrag gewählte Bilddatei auf höchstens <see cref="Kante"/> Pixel an
/// der längeren Seite und legt sie so ab, dass sie möglichst unter einem Megabyte bleibt.
/// </summary>
public static class Logovorbereitung
{
	/// <remarks>
	/// Die längere Seite wird auf diese Kante verkleinert; das Seitenverhältnis bleibt erhalten.
	/// </remarks>
	public const int Kante = 512;

	/// <summary>Der Weg der vorbereiteten Datei im temporären Verzeichnis.</summary>
	public static string Verkleinere(string quelle)
	{
		using Bitmap quellbild = new(quelle);

		int breite = quellbild.PixelSize.Width;
		int hoehe = quellbild.PixelSize.Height;

		// Landscape and square images are limited by width. Example: 2048×1024 becomes 512×256.
		if (breite > Kante && breite >= hoehe)
		{
			// Max(1) keeps a very thin image from rounding to zero pixels.
			hoehe = Math.Max(1, (int)Math.Round(hoehe * (double)Kante / breite));
			breite = Kante;
		}
		else if (hoehe > Kante)
		{
			// Portrait images are limited by height. Example: 1000×2000 becomes 256×512.
			int neu = Math.Max(1, (int)Math.Round(breite * (double)Kante / hoehe));
			hoehe = Kante;
			breite = neu;
		}

		using Bitmap? kleiner = breite != quellbild.PixelSize.Width || hoehe != quellbild.PixelSize.Height
			? quellbild.CreateScaledBitmap(new PixelSize(breite, hoehe), BitmapInterpolationMode.HighQuality)
			: null;

		// Images already within the limit are saved unscaled.
		Bitmap bild = kleiner ?? quellbild;

		string verzeichnis = Path.Combine(Path.GetTempPath(), "MibeNix", "logos");
		Directory.CreateDirectory(verzeichnis);

		// A new GUID name keeps repeated calls from overwriting each other's files.
		string weg = Path.Combine(verzeichnis, $"{Guid.NewGuid():N}.png");
		bild.Save(weg, PngBitmapEncoderOptions.Default);

		// The limit is 1 MiB, that is 1,048,576 bytes.
		if (new FileInfo(weg).Length <= Logoregeln.HoechstensBytes)
		{
			return weg;
		}

		// Als PNG zu groß: als JPEG ablegen, die Transparenz geht dabei verloren.
		string jpeg = Path.ChangeExtension(weg, ".jpg");
		bild.Save(jpeg, new Avalonia.Media.Imaging.JpegBitmapEncoderOptions { Quality = 90 });

		return jpeg;
	}
}
