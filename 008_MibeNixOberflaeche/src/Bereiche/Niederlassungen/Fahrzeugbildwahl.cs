using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using MibeNix.Niederlassungen;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Holt die Lkw-Bilder der Fahrzeugwahl als herunterskalierte Bilder ins Bild.</summary>
/// <remarks>Jedes Bild wird auf eine Breite von 480 Punkten verkleinert geladen und nach seinem Pfad vorgehalten;
/// was sich nicht lesen lässt, bleibt leer.</remarks>
public sealed class Fahrzeugbildwahl : IValueConverter
{
	/// <summary>Die Bilder, die schon geholt sind, nach ihrem Pfad.</summary>
	private static readonly ConcurrentDictionary<string, Bitmap?> Vorrat = new();

	/// <summary>Lädt die Bilder der Einträge im Hintergrund vor.</summary>
	public static Task LadeVorAsync(IReadOnlyList<object> eintraege) => Task.Run(() =>
	{
		// Entries without a path are skipped; the list is walked on a worker thread, not on the UI
		// thread.
		foreach (object eintrag in eintraege)
		{
			if (Fahrzeugbildsuche.Pfad(eintrag) is { } pfad)
			{
				// Only fills the store; a later conversion takes the same bitmap from it.
				_ = Hole(pfad);
			}
		}
	});

	/// <summary>Bringt das Bild aus dem Vorrat oder lädt es von der Festplatte.</summary>
	private static Bitmap? Hole(string pfad) => Vorrat.GetOrAdd(pfad, Lade);

	/// <summary>
	/// May run more than once for one path when calls race, since GetOrAdd can call the factory
	/// twice; only one result is kept.
	/// </summary>
	private static Bitmap? Lade(string pfad)
	{
		try
		{
			using FileStream datei = File.OpenRead(pfad);
			// Decoded to 480 wide to keep memory low; the height follows the image's proportions.
			return Bitmap.DecodeToWidth(datei, 480);
		}
		catch (Exception passend) when (passend is IOException or UnauthorizedAccessException or ArgumentException)
		{
			// An unreadable file is stored as null, so it is not tried again for that path.
			return null;
		}
	}

	/// <summary>
	/// With no path or no image, UnsetValue leaves the target property at its default.
	/// </summary>
	public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> Fahrzeugbildsuche.Pfad(value) is { } pfad && Hole(pfad) is { } bild ? bild : AvaloniaProperty.UnsetValue;

	public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> throw new NotSupportedException();
}
