/*
 * Shows the Spedition XP proof for the given view model, which becomes its data context; the
 * button only closes the window.
 */
using System.Windows;
using MibeNix.Spedition;

namespace MibeNix.Views;

/// <summary>
///     Fenster zum Spedition-XP-Nachweis.
/// </summary>
public partial class Speditionsxpfenster : Window
{
    public Speditionsxpfenster(SpeditionsxpfensterViewModel modell)
    {
        InitializeComponent();
        DataContext = modell;
    }

    private void SchliessenGeklickt(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
