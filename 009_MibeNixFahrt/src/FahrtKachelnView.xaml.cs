using System.Windows;
using System.Windows.Controls;

namespace MibeNix.Fahrt;

public partial class FahrtKachelnView : UserControl
{
    /// <summary>Die eine abgetrennte Fahrt-Tafel.</summary>
    private static Fahrtfenster? _fenster;
    /// <summary>Gerade betrachtete Fahrt.</summary>
    private FahrtViewModel? _betrachtet;
    /// <summary>Meldet allen Ansichten, dass die Tafel umgehängt wurde.</summary>
    private static event Action? Umgehaengt;

    public FahrtKachelnView()
    {
        InitializeComponent();

        // The last FahrtViewModel is kept when DataContext is missing, so the matching
        // Betrachte(…, false) can still reach it.
        Inhalt.Loaded += (_, _) => { _betrachtet = DataContext as FahrtViewModel ?? _betrachtet; _betrachtet?.Betrachte(Inhalt, true); };
        // Moving Inhalt into the window can raise Unloaded while it is loaded again elsewhere;
        // viewing ends only if it is really out of the tree.
        Inhalt.Unloaded += (_, _) => { if (!Inhalt.IsLoaded) _betrachtet?.Betrachte(Inhalt, false); };
        // Umgehaengt is static, so every loaded view gets each detach and return; the handler is
        // removed on Unloaded so unloaded views are not kept alive by it.
        Loaded += (_, _) => { Umgehaengt += ZeigeTafel; ZeigeTafel(); };
        Unloaded += (_, _) => Umgehaengt -= ZeigeTafel;
    }

    /// <summary>Der Tafel-Inhalt steht hier, solange kein Fenster offen ist oder das Fenster ihn selbst trägt;
    /// trägt das Fenster einen anderen Inhalt, steht hier der Hinweis, dass die Tafel noch offen ist.</summary>
    private void ZeigeTafel()
    {
        bool zu = _fenster != null;
        // ab is true only for the view whose own Inhalt sits in the window; every other view sees
        // zu without ab and shows the hint instead.
        bool ab = ReferenceEquals(_fenster?.Inhalt.Content, Inhalt);
        Inhalt.Visibility = zu && !ab ? Visibility.Collapsed : Visibility.Visible;
        Tafelhinweis.Visibility = zu && !ab ? Visibility.Visible : Visibility.Collapsed;
        Abtrennknopf.Visibility = ab ? Visibility.Collapsed : Visibility.Visible;
        Zurueckknopf.Visibility = ab ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AufAbtrennen(object sender, RoutedEventArgs e)
    {
        // _fenster is static: there is at most one detached panel across all views, and a second
        // click only brings it to the front.
        if (_fenster != null)
        {
            _fenster.Activate();
            return;
        }
        if (Inhalt.Parent is not Grid rahmen)
            return;

        FahrtViewModel? fahrt = DataContext as FahrtViewModel;
        // Inhalt must leave its Grid before it becomes the window's content, because an element
        // can have only one parent.
        rahmen.Children.Remove(Inhalt);
        Fahrtfenster fenster = new() { DataContext = fahrt };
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
            // The window lets go of Inhalt first; otherwise the Grid could not take it back.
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
        // Other views are told before Show so they switch to the hint right away.
        Umgehaengt?.Invoke();
        ZeigeTafel();
        fenster.Show();
        if (fahrt != null)
            fahrt.Abgetrennt = true;
    }

    private void AufZurueckholen(object sender, RoutedEventArgs e) => _fenster?.Close();
}
