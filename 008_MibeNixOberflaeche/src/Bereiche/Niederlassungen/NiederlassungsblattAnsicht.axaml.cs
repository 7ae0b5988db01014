using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Niederlassungen;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Blatt einer Niederlassung.
/// Der Werkstattauftrag kommt als eigenes Fenster.
/// </summary>
public partial class NiederlassungsblattAnsicht : UserControl
{
    public NiederlassungsblattAnsicht() => InitializeComponent();

    /// <summary>
    /// Klick auf den Schleier schließt das offene Blatt.
    /// </summary>
    private void AufSchleierGeklickt(object? sender, PointerPressedEventArgs e)
    {
        // Ignores the click when no sheet is open.
        if (DataContext is NiederlassungenViewModel vm && vm.BlattOffen)
            vm.SchliesseBlattCommand.Execute(null);
    }

    /// <summary>
    /// Öffnet den Werkstattauftrag für das offene Fahrzeug als modales
    /// Fenster und erteilt ihn, wenn er bestätigt wird.
    /// </summary>
    private async void AufWerkstattauftragGeklickt(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not NiederlassungenViewModel vm) return;
        // The vehicle is captured before the dialog opens, so the order goes to the vehicle shown
        // then, even if the open vehicle changes meanwhile.
        if (vm.OffenesFahrzeug is not Fahrzeugzeile fahrzeug) return;

        var auftrag = vm.BaueWerkstattauftrag(fahrzeug);
        if (auftrag is null) return;

        // ShowDialog needs an owning Window; without one, the click does nothing.
        var eltern = TopLevel.GetTopLevel(this) as Window;
        if (eltern is null) return;

        var fenster = new Werkstattfenster { DataContext = auftrag };
        // The order is placed only when the dialog returns true; closing it without a result
        // yields false, so nothing is ordered.
        if (await fenster.ShowDialog<bool>(eltern))
        {
            await vm.ErteileWerkstattauftragAsync(fahrzeug, auftrag.Wunsch);
        }
    }
}
