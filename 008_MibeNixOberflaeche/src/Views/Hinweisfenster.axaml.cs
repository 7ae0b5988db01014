// Dünne View des schlanken Hinweisfensters: die reine Darstellung
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace MibeNix.Oberflaeche.Views;

public partial class Hinweisfenster : Window
{
    public Hinweisfenster()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the named controls exist before the title is
    /// copied into the window caption and the heading.
    /// </summary>
    public Hinweisfenster(string titel, string text) : this()
    {
        Title = titel;
        Ueberschrift.Text = titel;
        Inhalt.Text = text;
    }

    /// <summary>
    /// Closes the window without a result value.
    /// </summary>
    private void AufOk(object sender, RoutedEventArgs e) => Close();
}
