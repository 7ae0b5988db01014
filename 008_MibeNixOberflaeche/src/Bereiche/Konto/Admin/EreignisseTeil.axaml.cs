/*
 * Avalonia user control whose pointer-press handler runs the admin view model's close-event-group
 * command while its event drawer is open.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class EreignisseTeil : UserControl
{
    public EreignisseTeil()
    {
        InitializeComponent();
    }

    private void AufSchleierGeklickt(object sender, PointerPressedEventArgs e)
    {
        // Acts only when DataContext is an AdminpanelViewModel with the drawer open; otherwise the
        // press is ignored.
        if (DataContext is AdminpanelViewModel ansicht && ansicht.EreignisschubladeOffen)
            ansicht.SchliesseEreignisgruppeCommand.Execute(null);
    }
}
