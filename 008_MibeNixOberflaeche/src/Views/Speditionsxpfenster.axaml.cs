using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Spedition;
namespace MibeNix.Oberflaeche.Views;
/// <summary>
/// Kleines Fenster für die Spedition-XP: Beförderungsstand und nächste
/// Belohnung.
/// </summary>
public partial class Speditionsxpfenster : Window
{
    public Speditionsxpfenster()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sets the view model as DataContext; the compiled bindings in the markup (Aktiv,
    /// HatReiter, IstSpeditionsreiter) assume a SpeditionsxpfensterViewModel.
    /// </summary>
    public Speditionsxpfenster(SpeditionsxpfensterViewModel modell) : this()
    {
        DataContext = modell;
    }

    /// <summary>
    /// Wired to the close button, which is both default and cancel, so Enter and Escape also close.
    /// </summary>
    private void AufSchliessen(object? sender, RoutedEventArgs e) => Close();
}
