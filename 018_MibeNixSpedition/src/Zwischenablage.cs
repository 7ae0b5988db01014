using System.Windows;

namespace MibeNix.Spedition;

/// <summary>
/// Die System-Zwischenablage unter <see cref="IZwischenablage"/>.
/// </summary>
/// <remarks>
/// <see cref="Clipboard.SetText(string)"/> verlangt einen STA-Faden; ein
/// Aufruf aus einem Hintergrundfaden bekommt davon eine Ausnahme.
/// </remarks>
public sealed class Zwischenablage : IZwischenablage
{
    /// <inheritdoc/>
    public void Kopiere(string text) => Clipboard.SetText(text);
}
