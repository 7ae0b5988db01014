using Avalonia.Controls;
using Avalonia.Input;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Der eigentliche UserControl-Inhalt des Tickets-Bereichs.
/// </summary>
public partial class TicketsTeil : UserControl
{
    public TicketsTeil()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Klick auf den Hintergrund-Schleier schließt die Ticket-Ansicht.
    /// </summary>
    private void AufSchleierGeklickt(object sender, PointerPressedEventArgs e)
    {
        // The DataContext check guards against a missing or different view model, and ZeigeTicket
        // stops a backdrop click from running the close command when no ticket is open.
        if (DataContext is global::MibeNix.ViewModels.AdminpanelViewModel vm
            && vm.ZeigeTicket)
        {
            vm.SchliesseTicketansichtCommand.Execute(null);
        }
    }
}
