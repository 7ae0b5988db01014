using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Bringt einen Bruchteil eines Maßes als dessen Breite aufs Feld.</summary>
/// <remarks>Das Ergebnis ist eine waagerechte Streckung, auf null bis eins begrenzt.</remarks>
public sealed class Fuellbreite : IValueConverter
{
	/// <summary>
	/// Anything that is not a double, including null, gives width zero; 1.4 becomes 1.
	/// </summary>
	public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> new ScaleTransform(value is double bruchteil ? Math.Clamp(bruchteil, 0, 1) : 0, 1);

	/// <summary>
	/// Only one way: a transform cannot be turned back into a fraction.
	/// </summary>
	public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> throw new NotSupportedException();
}
