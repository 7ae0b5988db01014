/*
 * Shows a news item by binding the window to the given view model; the close button just closes
 * it.
 */
using System.Windows;
using MibeNix.ViewModels;

namespace MibeNix.Views;

public partial class Neuigkeitenfenster : Window
{
    public Neuigkeitenfenster(NeuigkeitViewModel neuigkeit)
    {
        InitializeComponent();
        DataContext = neuigkeit;
    }

    private void SchliessenGeklickt(object sender, RoutedEventArgs e) => Close();
}
