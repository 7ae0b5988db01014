using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace MibeNix.Oberflaeche.Views;

// Setzt die Klasse "laeuft" auf der Bühne, solange das Stammfenster aktiv, sichtbar und nicht
// minimiert ist und der Halter selbst sichtbar ist. Hängt sich beim Einhängen ans Stammfenster
// und entfernt sich beim Aushängen wieder, also nichts bleibt hängen.
public static class Schneeruhe
{
    public static void Haenge(Control halter, Control buehne)
    {
        Window? fenster = null;

        void pruefe()
        {
            buehne.Classes.Set("laeuft",
                fenster != null && fenster.IsActive && fenster.IsVisible && fenster.WindowState != WindowState.Minimized && halter.IsEffectivelyVisible);
        }

        void aenderung(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            // The same handler serves both halter and window, so IsVisible from either triggers a
            // recheck.
            if (e.Property == WindowBase.IsActiveProperty
                || e.Property == Window.WindowStateProperty
                || e.Property == Visual.IsVisibleProperty)
            {
                pruefe();
            }
        }

        halter.PropertyChanged += aenderung;

        halter.AttachedToVisualTree += (a, b) =>
        {
            // A top level that is not a Window leaves this null, and the class stays off.
            fenster = TopLevel.GetTopLevel(halter) as Window;
            if (fenster != null)
            {
                fenster.PropertyChanged += aenderung;
            }
            pruefe();
        };

        halter.DetachedFromVisualTree += (a, b) =>
        {
            if (fenster != null)
            {
                // Unsubscribe before clearing the field so the old window no longer holds this
                // handler and a later attach to another window starts with one subscription.
                fenster.PropertyChanged -= aenderung;
            }
            fenster = null;
            // With no window the condition is false, so detaching always removes "laeuft".
            pruefe();
        };
    }
}
