using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

// Modales Fenster: der Spediteur erteilt hier einen Werkstattauftrag.
public partial class Werkstattfenster : Window
{
    public Werkstattfenster()
    {
        InitializeComponent();
    }

    private void AufTasteGedrueckt(object? sender, KeyEventArgs e)
    {
        // Escape schließt: Abbruch, kein Ergebnis
        if (e.Key == Key.Escape)
        {
            // false is the cancel result, same as the Cancel button.
            Close(false);
        }
    }

    private void AufAbbrechenGeklickt(object? sender, RoutedEventArgs e)
    {
        // kein Ergebnis
        Close(false);
    }

    private void AufErteilenGeklickt(object? sender, RoutedEventArgs e)
    {
        // Erteilt wird nur, wenn das ViewModel es zulässt
        if (DataContext is not MibeNix.Niederlassungen.WerkstattauftragViewModel daten
            || !daten.KannErteilen)
        {
            // Guard as well as the button's binding: a click or stale enable state must not close
            // with true unless the view model is present and allows the order.
            return;
        }

        Close(true);
    }
}
