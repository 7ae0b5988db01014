using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MibeNix.Views;

/// <summary>
/// Die Lauftext-Werbeleiste: zeigt die Mac-Ausgabe des Verwaltungssystems,
/// bleibt stehen, solange der Zeiger darüberliegt, und öffnet bei einem Klick
/// die Internetseite der Ausgabe.
/// </summary>
public partial class Macwerbung : UserControl
{
    public const string Adresse = "https://app.verwaltung.example/";
    private static readonly TimeSpan Blende = TimeSpan.FromMilliseconds(160);
    /// <summary>
    /// At 55 units per second a 550-unit section takes 10 seconds per cycle.
    /// </summary>
    private const double Tempo = 55; // Geräteeinheiten je Sekunde
    private Storyboard? _lauf;
    private double _abschnitt;

    public Macwerbung()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            // Der Zustand ist am Fenster und nicht am Steuerelement, darum abonnieren.
            if (Window.GetWindow(this) is { } fenster)
            {
                // Minimising changes the window's state, not the control's, so only this event
                // lets the band stop and rebuild.
                fenster.StateChanged += AufFensterzustand;
            }
            BaueBand();
        };
        // Baut sich neu, sobald das Steuerelement neue Maße bekommt oder seine
        // Sichtbarkeit wechselt.
        SizeChanged += (_, _) => BaueBand();
        IsVisibleChanged += (_, _) => BaueBand();
        Unloaded += (_, _) =>
        {
            if (Window.GetWindow(this) is { } fenster)
            {
                // Unsubscribing keeps a closed-over window from holding this control alive and
                // calling into it.
                fenster.StateChanged -= AufFensterzustand;
            }
            Halte();
        };
    }

    private void AufFensterzustand(object? sender, EventArgs e) => BaueBand();

    private TextBlock Abschnitt()
    {
        var abschnitt = new TextBlock
        {
            FontFamily = (FontFamily)FindResource("PsFont"),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = (Brush)FindResource("PsBrushTextMuted"),
            Padding = new Thickness(0, 0, 48, 0),
            Effect = null,
        };
        abschnitt.Inlines.Add(new System.Windows.Documents.Run("NEU")
        {
            Foreground = (Brush)FindResource("PsBrushAccent"),
            FontWeight = FontWeights.Bold,
        });
        abschnitt.Inlines.Add(new System.Windows.Documents.Run("   Das MibeNix Verwaltungssystem gibt es jetzt auch für den Mac")
        {
            Foreground = (Brush)FindResource("PsBrushTextPrimary"),
            FontWeight = FontWeights.SemiBold,
        });
        abschnitt.Inlines.Add(new System.Windows.Documents.Run("   ·   Gleiches Konto, gleiche Spedition   ·   Jetzt herunterladen auf app.verwaltung.example   ·   Jetzt auch als Handy-App für Android"));
        return abschnitt;
    }

    private void BaueBand()
    {
        // Every rebuild starts by stopping the old storyboard and clearing the band, so repeated
        // size or visibility events never stack animations.
        Halte();
        Band.Children.Clear();
        // Unsichtbar, ohne Breite oder im minimierten Fenster läuft kein Lauf.
        if (!IsVisible || ActualWidth <= 0 || Window.GetWindow(this) is { WindowState: WindowState.Minimized })
        {
            return;
        }

        // Die endlose Schleife läuft als gecachte Bitmap ohne erneutes Messen.
        Band.CacheMode ??= new BitmapCache();
        var abschnitt = Abschnitt();
        abschnitt.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        _abschnitt = abschnitt.DesiredSize.Width;
        // A zero-width section would make the copy count divide by zero and the animation last
        // zero seconds.
        if (_abschnitt <= 0)
        {
            return;
        }

        Band.Children.Add(abschnitt);
        // One copy more than fills the width: at 1000 units wide and 400 per section, ceil(2.5)+1
        // gives 4 copies, so the gap never shows while the band slides one section left.
        var gebraucht = (int)Math.Ceiling(ActualWidth / _abschnitt) + 1;
        for (var i = 1; i < gebraucht; i++)
        {
            Band.Children.Add(Abschnitt());
        }

        // Das Band läuft als Transformation nach links; nach genau einem
        // Abschnitt ist es deckungsgleich zum Anfang — nahtlos.
        var animation = new DoubleAnimation(0, -_abschnitt, TimeSpan.FromSeconds(_abschnitt / Tempo))
        {
            RepeatBehavior = RepeatBehavior.Forever,
        };
        Storyboard.SetTarget(animation, Band);
        Storyboard.SetTargetProperty(animation,
            new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));
        _lauf = new Storyboard { Children = { animation } };
        // Controllable begin is required so Pause, Resume and Stop can address this storyboard
        // later.
        _lauf.Begin(this, true);
        // A rebuild while the pointer is over the band must keep it paused, matching OnMausDrauf.
        if (IsMouseOver)
        {
            _lauf.Pause(this);
        }
    }

    private void Halte()
    {
        _lauf?.Stop(this);
        _lauf = null;
    }

    /// <summary>
    /// Pauses rather than stops so the band resumes from the same position.
    /// </summary>
    private void OnMausDrauf(object sender, MouseEventArgs e)
    {
        _lauf?.Pause(this);
        Hinweis.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, Blende));
    }

    private void OnMausWeg(object sender, MouseEventArgs e)
    {
        _lauf?.Resume(this);
        Hinweis.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, Blende));
    }

    private void OnKlick(object sender, MouseButtonEventArgs e)
    {
        // Only shell and state failures are swallowed; other exceptions still surface.
        try
        {
            // Die Windows-Shell reicht die Adresse an den Standardbrowser weiter.
            Process.Start(new ProcessStartInfo(Adresse) { UseShellExecute = true });
        }
        catch (Exception dasWarNichts) when (dasWarNichts is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // Kein Browser verdrahtet — die Leiste ist nur Werbung, kein Anlass zum Absturz.
        }
    }
}
