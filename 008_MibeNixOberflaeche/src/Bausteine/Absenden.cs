using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Hängt einen Befehl an ein Feld: Enter ohne Zusatztaste führt ihn aus. Die Taste wird im Tunnel
/// des Felds empfangen und nur dann als behandelt markiert, wenn der Befehl gerade ausgeführt werden darf.
/// </summary>
public sealed class Absenden : AvaloniaObject
{
    /// <summary>Der Befehl, den Enter im Feld auslöst.</summary>
    public static readonly AttachedProperty<ICommand> BefehlProperty =
        AvaloniaProperty.RegisterAttached<Absenden, Control, ICommand>("Befehl");

    static Absenden()
    {
        BefehlProperty.Changed.AddClassHandler<Control>(AufBefehlGeaendert);
    }

    public static void SetBefehl(Control ziel, ICommand wert) => ziel.SetValue(BefehlProperty, wert);
    public static ICommand GetBefehl(Control ziel) => ziel.GetValue(BefehlProperty);

    private static void AufBefehlGeaendert(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        // Removing first keeps only one handler when the command is set again; a null value just
        // removes it.
        element.RemoveHandler(InputElement.KeyDownEvent, AufTaste);
        if (e.NewValue is ICommand)
        {
            // Tunnel routing sees Enter before the field itself, so a multiline box does not add a
            // line break when the command runs.
            element.AddHandler(InputElement.KeyDownEvent, AufTaste, RoutingStrategies.Tunnel);
        }
    }

    private static void AufTaste(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return || e.KeyModifiers != KeyModifiers.None)
        {
            return;
        }
        // If the command may not run, Enter stays unhandled and the field handles it as usual.
        if (sender is not Control element || GetBefehl(element) is not { } befehl || !befehl.CanExecute(null))
        {
            return;
        }
        befehl.Execute(null);
        e.Handled = true;
    }
}
