using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Handy-Ansicht.</summary>
public partial class HandyAnsicht : UserControl
{
    public HandyAnsicht()
    {
        // Loads the layout from the XAML file.
        InitializeComponent();
    }

    /// <summary>Klick auf den dunklen Hintergrund der Ueberlagerungen schliesst sie.</summary>
    private void SchliesseUeberlagerung(object? sender, PointerPressedEventArgs e)
    {
        // Without a HandyViewModel as DataContext the click does nothing; both overlays are closed
        // together, whichever one was open.
        if (DataContext is HandyViewModel vm)
        { vm.MenueOffen = false; vm.SchnellOffen = false; }
    }
}
