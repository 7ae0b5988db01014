/*
 * Turns a file name into a bitmap for Avalonia bindings by loading it from Assets/Wartung under
 * the application directory and decoding it to 160 pixels wide. Each decoded bitmap is cached by
 * name for reuse.
 */
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
public sealed class Teilebild : IValueConverter
{
	/// <summary>
	/// Shared by all instances and never emptied. Only successful decodes are stored, so a missing
	/// or unreadable file is tried again on every call.
	/// </summary>
	private static readonly Dictionary<string, Bitmap> Vorrat = new Dictionary<string, Bitmap>();

	public object Convert(object value, Type zielart, object zusatz, CultureInfo kultur)
	{
		if (!(value is string text) || text.Length == 0)
		{
			return AvaloniaProperty.UnsetValue;
		}
		if (Vorrat.TryGetValue(text, out var value2))
		{
			return value2;
		}
		string text2 = Path.Combine(AppContext.BaseDirectory, "Assets", "Wartung", text);
		if (!File.Exists(text2))
		{
			return AvaloniaProperty.UnsetValue;
		}
		try
		{
			Bitmap arg;
			using (FileStream stream = File.OpenRead(text2))
			{
				arg = Bitmap.DecodeToWidth(stream, 160, BitmapInterpolationMode.HighQuality);
			}
			return Vorrat[text] = arg;
		}
		catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
		{
			return AvaloniaProperty.UnsetValue;
		}
	}

	public object ConvertBack(object value, Type zielart, object zusatz, CultureInfo kultur)
	{
		throw new NotSupportedException();
	}
}
