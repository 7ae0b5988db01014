/*
 * Code-behind for an Avalonia control whose pointer-press handler discards the poll dialog on the
 * admin view model.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class UmfragenTeil : UserControl
{
    public UmfragenTeil()
    {
        InitializeComponent();
    }

    // Schleier → offenen Umfragedialog verwerfen
    private void AufSchleierGeklickt(object? sender, PointerPressedEventArgs e)
    {
        // Presses do nothing unless the DataContext is that view model and its dialog is showing.
        if (DataContext is MibeNix.ViewModels.AdminpanelViewModel admin && admin.ZeigeUmfragedialog)
        {
            admin.VerwirfUmfragedialogCommand.Execute(null);
        }
    }
}
