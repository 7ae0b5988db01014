using System.Windows;
using System.Windows.Controls;
using MibeNix.Services;

namespace MibeNix.Bausteine;

/// <summary>Zeigt die offenen Meldungen des Meldungsdienstes als Zettel an.</summary>
public partial class Meldungsleiste : UserControl
{
    private Meldungsdienst? _dienst;

    public Meldungsleiste()
    {
        InitializeComponent();
    }

    /// <summary>Haengt die Leiste an den Dienst und zeigt dessen offene Meldungen.</summary>
    public void Haenge(Meldungsdienst dienst)
    {
        _dienst = dienst;
        Zettel.ItemsSource = dienst.Offen;
    }

    private void Weg_Geklickt(object sender, RoutedEventArgs e)
    {
        if ((sender as FrameworkElement)?.DataContext is Meldungszettel zettel)
            _dienst?.Weg(zettel);
    }
}
