/*
 * XAML markup extension returning a fixed string, given either positionally to the constructor or
 * through the Wert property.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Liefert den angegebenen Text als String.
/// </summary>
public class TextExtension : MarkupExtension
{
    public TextExtension() { }

    public TextExtension(string wert)
    {
        Wert = wert;
    }

    public string Wert { get; set; } = "";

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The stored text is returned unchanged, whatever the service provider offers.
        return Wert;
    }
}
