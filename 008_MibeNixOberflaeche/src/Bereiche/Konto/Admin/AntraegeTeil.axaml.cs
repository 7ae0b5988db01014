using Avalonia.Controls;
using Avalonia.Input;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AntraegeTeil : UserControl
{
    public AntraegeTeil()
    {
        InitializeComponent();
    }

    // Klick auf den Schleier hinter der aufgeklappten
    // Ablehnungsmappe schließt sie ohne Aktion.
    private void AufSchleierGeklickt(object sender, PointerPressedEventArgs e)
    {
        // The overlay only triggers discarding while the rejection dialog is open; with another
        // DataContext type or no dialog, the click does nothing.
        if (DataContext is AdminpanelViewModel rg && rg.ZeigeAblehnung)
        {
            rg.VerwirfAblehnungCommand.Execute(null);
        }
    }
}
