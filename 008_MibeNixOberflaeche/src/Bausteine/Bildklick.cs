using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Ein Linksklick auf ein Element mit gesetztem Pfad zeigt das Bild groß. Dazu bekommt das Element
/// einen Handzeiger und, falls es noch keinen hat, einen Hinweis als Tooltip.
/// </summary>
public sealed class Bildklick : AvaloniaObject
{
    /// <summary>Pfad des Bilds, das ein Klick groß zeigt; leer schaltet den Klick ab.</summary>
    public static readonly AttachedProperty<string> PfadProperty =
        AvaloniaProperty.RegisterAttached<Bildklick, Control, string>("Pfad");

    static Bildklick()
    {
        PfadProperty.Changed.AddClassHandler<Control>(AufPfadGeaendert);
    }

    public static void SetPfad(Control ziel, string wert) => ziel.SetValue(PfadProperty, wert);
    public static string GetPfad(Control ziel) => ziel.GetValue(PfadProperty);

    private static void AufPfadGeaendert(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        // Removing first keeps only one handler when the path changes and also detaches it when
        // the path is cleared.
        element.PointerReleased -= AufKlick;
        if (e.NewValue is not string pfad || pfad.Length == 0)
        {
            element.Cursor = null;
            return;
        }
        element.Cursor = new Cursor(StandardCursorType.Hand);
        element.PointerReleased += AufKlick;
        // An existing tooltip stays; the hint is set only when there is none.
        ToolTip.SetTip(element, ToolTip.GetTip(element) ?? Uebersetzung.Text("Klick zeigt das Bild groß"));
    }

    private static void AufKlick(object? sender, PointerReleasedEventArgs e)
    {
        // Only the left button shows the image; other buttons stay unhandled.
        if (sender is not Control element || e.InitialPressMouseButton != MouseButton.Left)
        {
            return;
        }
        // The result is not awaited; the handler returns at once, and the window is null if the
        // element is not in a Window.
        Bildschau.ZeigeAsync(GetPfad(element), TopLevel.GetTopLevel(element) as Window);
        e.Handled = true;
    }
}
