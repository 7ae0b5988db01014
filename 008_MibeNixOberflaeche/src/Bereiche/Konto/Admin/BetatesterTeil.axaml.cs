using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
///   Code-Behind des Betatester-Bereichs: klickt man bei offener Detail-Schublade auf den
///   Schleier, klappt die Detail-Schublade wieder zu.
/// </summary>
public partial class BetatesterTeil : UserControl
{
    public BetatesterTeil() => InitializeComponent();

    private void AufSchleierGeklickt(object? sender, PointerPressedEventArgs e)
    {
        // If DataContext is unset or not an AdminpanelViewModel, the cast yields null and the
        // click is ignored.
        AdminpanelViewModel? vm = DataContext as AdminpanelViewModel;
        // Closing runs only while the drawer is shown, so overlay clicks at other times do
        // nothing.
        if (vm is not null && vm.ZeigeBetaSchublade)
            vm.SchliesseBetatesterdetailCommand.Execute(null);
    }
}
