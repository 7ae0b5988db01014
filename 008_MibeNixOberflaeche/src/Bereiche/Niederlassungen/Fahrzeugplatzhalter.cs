/*
 * Yields true when Fahrzeugbildsuche.Pfad finds no image path for the bound entry, so the
 * placeholder shows until a truck image exists.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using MibeNix.Niederlassungen;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Zeigt den Platzhalter, solange für den Eintrag kein Lkw-Bild vorliegt.</summary>
public sealed class Fahrzeugplatzhalter : IValueConverter
{
	/// <summary>
	/// Only the path is checked, so a path whose file fails to load still hides the placeholder.
	/// </summary>
	public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> Fahrzeugbildsuche.Pfad(value) is null;

	public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur)
		=> throw new NotSupportedException();
}
