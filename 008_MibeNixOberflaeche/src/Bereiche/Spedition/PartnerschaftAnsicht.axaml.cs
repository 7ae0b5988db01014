/*
 * Code-behind for an Avalonia view that turns left-button presses into commands on its
 * PartnerschaftViewModel DataContext: a pressed tile hands its CompanySummary to WaehleCommand,
 * while a press on the Schleier control runs KlappSchubladeCommand without a parameter. Each
 * handler returns silently when the sender, button or DataContext doesn't fit.
 */
using Avalonia.Controls;
using Avalonia.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    public PartnerschaftAnsicht()
    {
        InitializeComponent();
        Verbinde();
    }

    private void Treffer_Gedrueckt(object? sender, PointerPressedEventArgs e)
    {
        // The tile's own DataContext supplies the partner.
        if (sender is not Control kachel || kachel.DataContext is not CompanySummary partner)
            return;

        // Right or middle presses are ignored.
        if (!e.GetCurrentPoint(kachel).Properties.IsLeftButtonPressed)
            return;

        if (DataContext is not PartnerschaftViewModel partnerschaft)
            return;

        // CanExecute is checked first so a disabled command is never run.
        if (partnerschaft.WaehleCommand.CanExecute(partner))
            partnerschaft.WaehleCommand.Execute(partner);
    }

    private void Schleier_Gedrueckt(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control schleier)
            return;

        if (!e.GetCurrentPoint(schleier).Properties.IsLeftButtonPressed)
            return;

        if (DataContext is not PartnerschaftViewModel partnerschaft)
            return;

        if (partnerschaft.KlappSchubladeCommand.CanExecute(null))
            partnerschaft.KlappSchubladeCommand.Execute(null);
    }
}
