/*
 * Avalonia window that displays one NeuigkeitViewModel through data binding and closes itself when
 * its close handler fires.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using MibeNix.Oberflaeche;
using MibeNix.ViewModels;
namespace MibeNix.Oberflaeche.Views;

public partial class Neuigkeitenfenster : Window
{
    public Neuigkeitenfenster() => InitializeComponent();

    /// <summary>
    /// Chains to the parameterless constructor so the XAML loads before the view model is set as
    /// binding source.
    /// </summary>
    public Neuigkeitenfenster(NeuigkeitViewModel neuigkeit) : this() => DataContext = neuigkeit;

    /// <summary>
    /// Ignores sender and event arguments and simply closes the window.
    /// </summary>
    private void AufSchliessen(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
}
