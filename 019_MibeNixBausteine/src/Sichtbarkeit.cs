using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.beispiel.example/oberflaeche", "MibeNix.Bausteine")]

namespace MibeNix.Bausteine;

/// <summary>Wahr zeigt, falsch klappt weg; in XAML als <c>{h:BooleanZuSichtbarkeit}</c>.</summary>
public sealed class BooleanZuSichtbarkeit : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider dienste) => this;

    public object Convert(object value, Type ziel, object? hinweis, CultureInfo kultur) =>
        value is true ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object value, Type ziel, object? hinweis, CultureInfo kultur) =>
        value is Visibility.Visible;
}

/// <summary>Wahr klappt weg, falsch zeigt; in XAML als <c>{h:Umkehr}</c>.</summary>
public sealed class Umkehr : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider dienste) => this;

    public object Convert(object value, Type ziel, object? hinweis, CultureInfo kultur) =>
        value is true ? Visibility.Collapsed : Visibility.Visible;

    public object ConvertBack(object value, Type ziel, object? hinweis, CultureInfo kultur) =>
        value is not Visibility.Visible;
}
