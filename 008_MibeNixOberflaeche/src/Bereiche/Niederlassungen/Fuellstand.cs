using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Bringt einen Bruchteil des Feldes als dessen Stand in der Höhe ins Bild.</summary>
/// <remarks>Das Ergebnis ist eine senkrechte Streckung, auf null bis eins begrenzt.</remarks>
public sealed class Fuellstand : IValueConverter
{
	/// <summary>
	/// Anything that is not a double gives height zero; -0.2 becomes 0, and the width stays whole.
	/// </summary>
	public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> new ScaleTransform(1, value is double bruchteil ? Math.Clamp(bruchteil, 0, 1) : 0);

	/// <summary>
	/// Only one way: a height scale is not turned back into a fraction.
	/// </summary>
	public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> throw new NotSupportedException();
}
