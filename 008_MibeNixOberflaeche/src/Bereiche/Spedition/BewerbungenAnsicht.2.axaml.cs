/*
 * A pointer press runs the view model's close command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class BewerbungenAnsicht : UserControl
{
    private void AufSchleier(object? sender, PointerPressedEventArgs e)
    {
        // Ignored when DataContext isn't a BewerbungenViewModel or no command is set.
        if (DataContext is BewerbungenViewModel ansicht)
            ansicht.SchliessenBefehl?.Execute(null);
    }
}
