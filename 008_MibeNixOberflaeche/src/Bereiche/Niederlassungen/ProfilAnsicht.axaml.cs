using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Profil;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Code-Behind der Profil-Ansicht: fängt das Drücken des Kuerzel-Feldes.</summary>
public partial class ProfilAnsicht : UserControl
{
    public ProfilAnsicht()
    {
        InitializeComponent();
        BaueListen();

        // Bereits behandelte Tastenereignisse erreichen einen normalen Bubble-Handler
        // nicht — der Button schluckt etwa die Leertaste als Aktivierung. Daher den
        // Handler im Tunnel-Pfad am Button registrieren.
        Kuerzelknopf.AddHandler<KeyEventArgs>(
            InputElement.KeyDownEvent, AufKuerzelTaste, RoutingStrategies.Tunnel);
    }

    private ProfilViewModel? Modell => DataContext as ProfilViewModel;

    /// <summary>
    /// Lehnt das Profil den Haken ab (nur Beta-Tester), bleibt sein Wert stehen, und die Bindung
    /// gibt denselben Wert nicht noch einmal weiter: nach dem Klick holt der Kasten ihn selbst.
    /// </summary>
    private void AufBetaknopf(object? sender, RoutedEventArgs e)
    {
        // Posted, because the binding writes the click to the profile only after this event.
        if (sender is CheckBox kasten)
            Dispatcher.UIThread.Post(() =>
            {
                if (Modell is { } modell && kasten.IsChecked != modell.Vorabversionen)
                    kasten.SetCurrentValue(ToggleButton.IsCheckedProperty, modell.Vorabversionen);
            });
    }

    private void AufKuerzelKlick(object? sender, RoutedEventArgs e)
    {
        if (Modell is { } modell)
            modell.HoertAufTaste = true;
    }

    private void AufKuerzelTaste(object? sender, KeyEventArgs e)
    {
        // Outside capture mode, key presses pass through untouched.
        if (Modell is not { HoertAufTaste: true } modell)
            return;

        // Reine Zusatztasten zählen nicht als Kuerzel.
        if (IstZusatz(e.Key))
            return;

        // Marking the event handled before the Escape check keeps both Escape and the captured key
        // from activating the button or reaching other handlers. Lone modifiers return earlier,
        // unhandled, so capture stays active.
        e.Handled = true;

        if (e.Key == Key.Escape)
        {
            modell.HoertAufTaste = false;
            return;
        }

        // Control and Meta both set the same flag, so Ctrl and Cmd record identically.
        modell.SetzeKuerzel(new Tastenkuerzel(
            e.Key.ToString(),
            (e.KeyModifiers & (KeyModifiers.Control | KeyModifiers.Meta)) != 0,
            (e.KeyModifiers & KeyModifiers.Alt) != 0,
            (e.KeyModifiers & KeyModifiers.Shift) != 0));

        // Capture ends after a single stored key.
        modell.HoertAufTaste = false;
    }

    private static bool IstZusatz(Key taste) => taste
        is Key.LeftShift or Key.RightShift or Key.LeftCtrl or Key.RightCtrl
        or Key.LeftAlt or Key.RightAlt
        or Key.LWin or Key.RWin;
}
