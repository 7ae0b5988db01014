using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using MibeNix.Contracts.Companies;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Verknüpft den relativen Logopfad eines Unternehmens mit der Basisadresse der API.
/// </summary>
public sealed class Logoadresse : IValueConverter
{
    /// <summary>
    /// Shared instance, so bindings can reference it statically instead of creating a converter
    /// each time.
    /// </summary>
    public static readonly Logoadresse Wert = new();

    /// <summary>
    /// Anything that is not a string reaches the helper as null.
    /// </summary>
    public object Convert(object? value, Type ziel, object? hinweis, CultureInfo kultur) =>
        Logoregeln.Absolut(AppConfig.ApiBaseUrl, value as string);

    /// <summary>
    /// One-way only; a two-way binding would throw here.
    /// </summary>
    public object ConvertBack(object? value, Type ziel, object? hinweis, CultureInfo kultur) =>
        throw new NotSupportedException();
}

/// <summary>
/// Liefert true, wenn der Wert eine von null verschiedene Ganzzahl ist.
/// </summary>
public sealed class NichtNull : IValueConverter
{
    public static readonly NichtNull Wert = new();

    /// <summary>
    /// Only a boxed int counts; any other type or null gives false.
    /// </summary>
    public object Convert(object? value, Type ziel, object? hinweis, CultureInfo kultur) =>
        value is int wert && wert != 0;

    public object ConvertBack(object? value, Type ziel, object? hinweis, CultureInfo kultur) =>
        throw new NotSupportedException();
}
