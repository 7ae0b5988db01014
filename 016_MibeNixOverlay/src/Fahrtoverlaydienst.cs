using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;

namespace MibeNix.Overlay;

/// <summary>
/// Das Fahrtoverlay im Spiel: eine durchklickbare Fläche über dem Hauptbildschirm, darauf die
/// Fahrtanzeige in Lage, Größe und Umfang der Einstellungen. Sie steht, solange ein Spiel läuft.
/// </summary>
public sealed class Fahrtoverlaydienst
{
    private const int ErweiterterStil = -20;
    private const int Durchlaessig = 0x20 | 0x80000 | 0x8000000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint fenster, int stelle);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint fenster, int stelle, int wert);

    private readonly Einstellungen _einstellungen;
    private readonly Canvas _flaeche = new();
    private readonly Fahrtoverlayanzeige _anzeige = new();
    private Window? _fenster;

    public Fahrtoverlaydienst(Einstellungen einstellungen, TelemetrieDienst telemetrie)
    {
        _einstellungen = einstellungen;
        _flaeche.Children.Add(_anzeige);
        telemetrie.Geaendert += stand => Application.Current?.Dispatcher.InvokeAsync(() => Zeige(stand));
    }

    private void Zeige(TelemetrieStand stand)
    {
        if (!_einstellungen.FahrtoverlayAn || stand.Zustand == TelemetrieZustand.KeinSpiel)
        {
            _fenster?.Hide();
            return;
        }
        var lage = _einstellungen.Fahrtoverlaylage;
        _anzeige.SetzeLage(lage);
        _anzeige.SetzeSkalierung(Fahrtoverlayregeln.Faktor(_einstellungen.Fahrtoverlaygroesse));
        var ankunft = stand.RestSekunden > 0 ? DateTime.Now.AddSeconds(stand.RestSekunden).ToString("HH:mm") : "";
        _anzeige.ZeigeStand(stand, _einstellungen.Fahrtoverlayinhalt, ankunft);
        _fenster ??= BaueFenster();
        if (!_fenster.IsVisible) _fenster.Show();
        _fenster.UpdateLayout();
        Platziere(lage);
    }

    private Window BaueFenster()
    {
        var fenster = new Window
        {
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false,
            ResizeMode = ResizeMode.NoResize,
            Left = SystemParameters.WorkArea.Left,
            Top = SystemParameters.WorkArea.Top,
            Width = SystemParameters.PrimaryScreenWidth,
            Height = SystemParameters.PrimaryScreenHeight,
            Content = _flaeche,
        };
        // Klicks gehen durch das Overlay ins Spiel, und es nimmt dem Spiel nie den Fokus.
        fenster.SourceInitialized += (_, _) =>
        {
            var griff = new WindowInteropHelper(fenster).Handle;
            SetWindowLong(griff, ErweiterterStil, GetWindowLong(griff, ErweiterterStil) | Durchlaessig);
        };
        return fenster;
    }

    private void Platziere(Fahrtoverlaylage lage)
    {
        var anker = new Ankerflaeche(0, 0, _flaeche.ActualWidth, _flaeche.ActualHeight);
        if (anker.Breite <= 0 || anker.Hoehe <= 0) return;
        var ort = Fahrtoverlaylagen.Platz(lage, _einstellungen.FahrtoverlayX, _einstellungen.FahrtoverlayY, anker,
            _anzeige.ActualWidth, _anzeige.ActualHeight);
        if (ort.Breite is { } breite) _anzeige.Width = breite;
        else _anzeige.ClearValue(FrameworkElement.WidthProperty);
        Canvas.SetLeft(_anzeige, ort.Links);
        Canvas.SetTop(_anzeige, ort.Oben);
    }
}
