using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MibeNix.ViewModels;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Views;

// Die Karte der Umfrage. Sie schwebt borderlos auf transparentem Grund und
// verlangt eine Entscheidung: Antworten oder „Später".
public partial class Umfragefenster : Window
{
    // Nach dem Senden schließt sich das Fenster.
    public Umfragefenster()
    {
        InitializeComponent();
    }

    public Umfragefenster(UmfragefensterViewModel modell) : this()
    {
        // The XAML uses compiled bindings against this view model type.
        DataContext = modell;
        // Gesendet may be raised off the UI thread once sending succeeds, so Close is posted to
        // the dispatcher rather than called directly.
        modell.Gesendet += () => Avalonia.Threading.Dispatcher.UIThread.Post(Close);
    }

    // „Später" schließt nur.
    private void AufSpaeter(object sender, RoutedEventArgs e) => Close();
}
