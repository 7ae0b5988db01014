using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MibeNix.Bausteine;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;

namespace MibeNix.Profil;

/// <summary>
/// Die Oberflaeche des Profils. Im Code dahinter wohnt das Hoeren auf eine Taste, mit der
/// der Spieler ein Tastenkuerzel festlegt.
/// </summary>
public partial class ProfilView : UserControl
{
    /// <summary>
    /// Baut die Oberflaeche.
    /// </summary>
    public ProfilView()
    {
        InitializeComponent();
    }

    private ProfilViewModel? Modell => DataContext as ProfilViewModel;

    private void AufKuerzelKlick(object sender, RoutedEventArgs e)
    {
        if (Modell is not null) Modell.HoertAufTaste = true;
    }

    /// <summary>Ein Klick auf die Bildmarke einer Ticketnachricht zeigt das Bild groß.</summary>
    private void AufBildGeklickt(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: Ticketzeile zeile })
            return;
        Bildschau.Zeige(zeile.Bildpfad, Window.GetWindow(this));
        e.Handled = true;
    }

    private void AufKuerzelTaste(object sender, KeyEventArgs e)
    {
        var modell = Modell;
        if (modell is null || !modell.HoertAufTaste) return;

        // Solange gehoert wird, schlucken wir die Taste selbst — sie wird das neue Kuerzel.
        var taste = e.Key == Key.System ? e.SystemKey : e.Key;
        // A modifier on its own does not end listening. It stays unhandled, and listening waits
        // for the main key.
        if (IstZusatz(taste)) return;
        // The key is swallowed so that Space or Enter does not also click the button.
        e.Handled = true;
        if (taste == Key.Escape)
        {
            modell.HoertAufTaste = false;
            return;
        }
        // The modifiers are read at the moment the main key is pressed. For example, Ctrl+Shift+F9
        // gives (true, false, true).
        var mit = (Keyboard.Modifiers.HasFlag(ModifierKeys.Control), Keyboard.Modifiers.HasFlag(ModifierKeys.Alt),
            Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
        modell.SetzeKuerzel(new Tastenkuerzel(taste.ToString(), mit.Item1, mit.Item2, mit.Item3));
        modell.HoertAufTaste = false;
    }

    private static bool IstZusatz(Key taste) => taste is
        Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift
        or Key.System or Key.LWin or Key.RWin;
}
