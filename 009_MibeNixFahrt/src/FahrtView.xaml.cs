using System.Windows;
using System.Windows.Controls;
using MibeNix.Fahrt;

namespace MibeNix.Fahrt;

public partial class FahrtView : UserControl
{
    /// <summary>Die eine abgetrennte Fahrt-Tafel: es gibt höchstens ein solches Fenster.</summary>
    private static Fahrtfenster? _fenster;
    /// <summary>Die Fahrt, deren Inhalt gerade betrachtet wird. Bleibt stehen, wenn der Datenkontext fehlt,
    /// damit sich die Betrachtung mit ihr wieder beenden lässt.</summary>
    private FahrtViewModel? _betrachtet;
    /// <summary>Meldet allen Ansichten, dass die Tafel umgehängt wurde.</summary>
    private static event Action? Umgehaengt;

    public FahrtView()
    {
        InitializeComponent();

        Inhalt.Loaded += (_, _) => { _betrachtet = DataContext as FahrtViewModel ?? _betrachtet; _betrachtet?.Betrachte(Inhalt, true); };
        Inhalt.Unloaded += (_, _) => { if (!Inhalt.IsLoaded) _betrachtet?.Betrachte(Inhalt, false); };
        Loaded += (_, _) => { Umgehaengt += ZeigeTafel; ZeigeTafel(); };
        Unloaded += (_, _) => Umgehaengt -= ZeigeTafel;
    }

    /// <summary>
    /// Der Tafel-Inhalt steht hier, solange kein Fenster offen ist oder das Fenster ihn selbst trägt; trägt das
    /// Fenster einen anderen Inhalt, steht hier der Hinweis, dass die Tafel noch offen ist.
    /// </summary>
    private void ZeigeTafel()
    {
        bool zu = _fenster != null;
        bool ab = ReferenceEquals(_fenster?.Inhalt.Content, Inhalt);
        Inhalt.Visibility = zu && !ab ? Visibility.Collapsed : Visibility.Visible;
        Tafelhinweis.Visibility = zu && !ab ? Visibility.Visible : Visibility.Collapsed;
        Abtrennknopf.Visibility = ab ? Visibility.Collapsed : Visibility.Visible;
        Zurueckknopf.Visibility = ab ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AufAbtrennen(object sender, RoutedEventArgs e)
    {
        if (_fenster != null)
        {
            _fenster.Activate();
            return;
        }
        if (Inhalt.Parent is not Grid rahmen)
            return;

        FahrtViewModel? fahrt = DataContext as FahrtViewModel;

        // Der Inhalt zieht ins eigene Fenster um.
        rahmen.Children.Remove(Inhalt);
        Fahrtfenster fenster = new() { DataContext = fahrt };

        // Gemerkte Lage und Größe übernehmen.
        Fensterlage? lage = fahrt?.Fensterlage?.Lies();
        if (lage != null)
        {
            fenster.WindowStartupLocation = WindowStartupLocation.Manual;
            fenster.Left = lage.Links;
            fenster.Top = lage.Oben;
            fenster.Width = lage.Breite;
            fenster.Height = lage.Hoehe;
        }

        fenster.Inhalt.Content = Inhalt;

        // Die Lage merken, solange das Fenster noch steht, und nach dem Schließen den Inhalt zurückhängen.
        fenster.Closing += (_, _) => { if (fenster.WindowState == WindowState.Normal) fahrt?.Fensterlage?.Merke(new Fensterlage(fenster.Left, fenster.Top, fenster.Width, fenster.Height)); };
        fenster.Closed += (_, _) =>
        {
            fenster.Inhalt.Content = null;
            if (!rahmen.Children.Contains(Inhalt))
                rahmen.Children.Insert(0, Inhalt);
            _fenster = null;
            Umgehaengt?.Invoke();
            ZeigeTafel();
            if (fahrt != null)
                fahrt.Abgetrennt = false;
        };
        _fenster = fenster;
        Umgehaengt?.Invoke();
        ZeigeTafel();
        fenster.Show();
        if (fahrt != null)
            fahrt.Abgetrennt = true;
    }

    private void AufZurueckholen(object sender, RoutedEventArgs e) => _fenster?.Close();
}
