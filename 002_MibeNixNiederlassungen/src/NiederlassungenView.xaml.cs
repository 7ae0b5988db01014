/*
 * Code-behind for three WPF views: the branch overview, the per-branch vehicle sheet and the
 * workshop dialog. The vehicle-sheet handler takes the row and the view model, asks the view model
 * to build a workshop-order model, and shows it in a modal Werkstattfenster owned by the current
 * window. Only a true dialog result passes the row and the model's Wunsch to
 * ErteileWerkstattauftragAsync.
 */
using MibeNix.Contracts.Niederlassungen;

using System.Windows;
using System.Windows.Controls;

namespace MibeNix.Niederlassungen;

/// <summary>Steuerbild <c>02 – Niederlassungsuebersicht</c>.</summary>
public partial class NiederlassungenView : UserControl
{
    public NiederlassungenView() => InitializeComponent();
}

/// <summary>Steuerbild <c>03 – Fahrzeugblatt</c> je Niederlassung.</summary>
public partial class NiederlassungsblattView : UserControl
{
    public NiederlassungsblattView() => InitializeComponent();

    private void AufWerkstattauftragGeklickt(object sender, RoutedEventArgs e)
    {
        // The row comes from the clicked element's DataContext and the view model from the
        // control's own, so any other pairing silently does nothing.
        if (sender is not FrameworkElement fw || fw.DataContext is not Fahrzeugzeile z || DataContext is not NiederlassungenViewModel modell)
            return;
        var zweig = modell.BaueWerkstattauftrag(z);
        // A null result from BaueWerkstattauftrag means no dialog opens.
        if (zweig is null) return;
        var fenster = new Werkstattfenster { DataContext = zweig, Owner = Window.GetWindow(this) };
        if (fenster.ShowDialog() == true)
            modell.ErteileWerkstattauftragAsync(z, zweig.Wunsch);
    }
}

/// <summary>Steuerbild <c>05 – Werkstattfenster</c>.</summary>
public partial class Werkstattfenster : Window
{
    public Werkstattfenster() => InitializeComponent();

    private void AufTasteGedrueckt(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Setting DialogResult closes the modal window, so ShowDialog returns false and no order
        // is placed.
        if (e.Key == System.Windows.Input.Key.Escape) DialogResult = false;
    }

    private void AufAbbrechenGeklickt(object sender, RoutedEventArgs e) => DialogResult = false;

    private void AufErteilenGeklickt(object sender, RoutedEventArgs e)
    {
        // The dialog confirms only while the model allows KannErteilen; otherwise the window stays
        // open.
        if (DataContext is not WerkstattauftragViewModel modell || !modell.KannErteilen) return;
        DialogResult = true;
    }
}
