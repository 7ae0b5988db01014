/*
 * Survey window bound to its view model; it closes itself once the model reports sending, or when
 * the user chooses later.
 */
using System.Windows;
using MibeNix.ViewModels;

namespace MibeNix.Views;

public partial class Umfragefenster : Window
{
    public Umfragefenster(UmfragefensterViewModel modell)
    {
        InitializeComponent();
        DataContext = modell;
        // BeginInvoke moves the close onto the window's thread and runs it after the current
        // handler has finished.
        modell.Gesendet += () => Dispatcher.BeginInvoke(Close);
    }

    private void SpaeterGeklickt(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
