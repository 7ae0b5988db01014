using System;
using Avalonia.Controls;
using MibeNix.Contracts.Companies;
using MibeNix;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionsausweisAnsicht : UserControl
{
}


/// <summary>
/// Macht aus der Logoangabe einer Spedition die absolute Adresse unter
/// `ApiBaseUrl`. Taugt der Dateiname nicht, ergibt sich null.
/// </summary>
public sealed class Speditionslogoadresse : Avalonia.Data.Converters.IValueConverter
{
    public object? Convert(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
    {
        var dateiname = Logoregeln.Datei(value as string);
        // The null check runs first, so NameTaugt is never called with null. A missing or
        // non-string value gives null, and the bound image gets no address.
        if (dateiname is null || !Logoregeln.NameTaugt(dateiname))
            return null;

        return Logoregeln.Absolut(AppConfig.ApiBaseUrl, value as string);
    }

    /// <summary>
    /// Only one-way bindings can use this converter, because converting back always throws.
    /// </summary>
    public object? ConvertBack(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
        => throw new NotSupportedException();
}
