using System;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Der deutsche Text ist der Schlüssel. In der Oberfläche steht er als
/// `{t:Text Beschäftigte}`, und angezeigt wird, was die Übersetzung dazu
/// liefert.
///
/// Für einen Text, der mit einer geschweiften Klammer beginnt:
///
///     Text="{t:Text {}{Wert} mg}"
///
/// Die geschweiften Klammern vorn verhindern, dass XAML den Rest als
/// Bindung liest. Die Ableitung hier streift sie wieder ab.
/// </summary>
public sealed class TextExtension : MarkupExtension
{
    private readonly string deutsch;

    /// <summary>
    /// The German text is kept as given; the optional leading braces are removed only in
    /// ProvideValue.
    /// </summary>
    public TextExtension(string deutsch) => this.deutsch = deutsch;

    /// <summary>
    /// Only a leading "{}" is removed, so "{}{Wert} mg" becomes "{Wert} mg". Braces elsewhere in
    /// the text stay as they are.
    /// </summary>
    public override object ProvideValue(IServiceProvider dienste) =>
        Uebersetzung.Text(
            deutsch.StartsWith("{}", StringComparison.Ordinal)
                ? deutsch[2..]
                : deutsch);
}
