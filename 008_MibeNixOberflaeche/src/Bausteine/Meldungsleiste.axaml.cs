using Avalonia.Controls;
using Avalonia.Interactivity;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bausteine;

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
        // The list shows dienst.Offen directly, so the cards follow that collection.
        Zettel.ItemsSource = dienst.Offen;
    }

    private void Weg_Geklickt(object? sender, RoutedEventArgs e)
    {
        // The sender's DataContext is the card's Meldungszettel from the item template; clicks
        // without one are ignored, and before Haenge nothing is removed.
        if ((sender as Control)?.DataContext is Meldungszettel zettel)
            _dienst?.Weg(zettel);
    }
}
