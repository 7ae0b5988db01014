using Avalonia.Controls;
using Avalonia.Input;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Der Anzeigebereich für die Abos im Adminpanel.
/// </summary>
public partial class AbosTeil : UserControl
{
    /// <summary>
    /// Erstellt einen Bereich, der einen Überblick über die Abos verschafft.
    /// </summary>
    public AbosTeil()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handler for presses on the dimmed overlay; only acts while the drawer is shown, so clicks
    /// with the drawer closed change nothing.
    /// </summary>
    private void AufSchleierGeklickt(object? sender, PointerPressedEventArgs e)
    {
        // Command runs without a parameter.
        if (DataContext is AdminpanelViewModel modell && modell.ZeigeAboSchublade)
            modell.SchliesseAboakteCommand.Execute(null);
    }
}
