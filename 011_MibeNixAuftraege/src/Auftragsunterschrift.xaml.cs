using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Auftraege;

/// <summary>Der Auftragszettel zum Unterschreiben über dem Spiel: bei der Annahme durch den Fahrer, bei der Abgabe durch
/// den Empfänger. Das Fenster wird ohne Topmost nach vorn geholt und mittig über das Spielfenster gesetzt.</summary>
public partial class Auftragsunterschrift : Window
{
    private readonly Zettelformular _formular;
    private Action? _angenommen;
    private Action<Ablieferbestaetigung>? _bestaetige;
    private bool _bemerkungPflicht;
    /// <summary>
    /// Only ever set to true. While the signature runs it blocks a second signature, Esc and the
    /// side button.
    /// </summary>
    private bool _unterschreibt;

    private Auftragsunterschrift(Zettelformular formular)
    {
        InitializeComponent();
        _formular = formular;
    }

    /// <summary>Der Fahrer bekommt seinen Auftrag angeboten: Sein Name steht schon, er unterschreibt mit seinem Namen</summary>
    public static Auftragsunterschrift ZeigeAnnahme(TelemetrieStand stand, string fahrer, Action angenommen, Func<nint> spielfenster, Func<nint, bool>? nachVorn = null)
    {
        Zettelformular formular = new(Zettelschritt.Annahme);
        Auftragsunterschrift papier = new(formular)
        {
            _angenommen = angenommen,
            Anzeige = { Document = JobSlip.Erzeuge(Zettelentwurf.AusStand(stand, fahrer, DateTime.Now), formular: formular) },
            Hinweis = { Text = "Mit deiner Unterschrift in Feld 11 nimmst du den Auftrag an. Esc: später entscheiden." }
        };
        papier.Nebenknopf.Content = "Nicht mitschreiben";
        papier.Hauptknopf.Content = "Unterschreiben und annehmen";
        papier.Oeffne(spielfenster, nachVorn);
        return papier;
    }

    /// <summary>Der Empfänger bestätigt die Abgabe: Vorbehalte und Bemerkung in Feld 10, dann seine Unterschrift</summary>
    public static Auftragsunterschrift ZeigeAbgabe(JobRow zeile, bool bemerkungPflicht, Action<Ablieferbestaetigung> bestaetige, Func<nint> spielfenster, Func<nint, bool>? nachVorn = null)
    {
        Zettelformular formular = new(Zettelschritt.Abgabe);
        Auftragsunterschrift papier = new(formular)
        {
            _bestaetige = bestaetige,
            _bemerkungPflicht = bemerkungPflicht,
        };
        papier.Anzeige.Document = JobSlip.Erzeuge(zeile, formular: formular);
        papier.Hinweis.Text = bemerkungPflicht
            ? "Der Schaden liegt über der Schwelle der Spedition, eine Bemerkung in Feld 10 ist Pflicht."
            : "Vorbehalte in Feld 10 ankreuzen, Bemerkung nach Bedarf. Dann unterschreibt der Empfänger.";
        papier.Nebenknopf.Visibility = Visibility.Collapsed;
        papier.Hauptknopf.Content = "Empfänger unterschreiben lassen";
        // Re-checked on every form change, so the button follows the remark field.
        formular.Geaendert += papier.PruefeHauptknopf;
        // Sets the initial state before anything has been typed.
        papier.PruefeHauptknopf();
        papier.Oeffne(spielfenster, nachVorn);
        return papier;
    }

    /// <summary>
    /// Length &gt; 0 also counts a remark made only of spaces as given.
    /// </summary>
    private void PruefeHauptknopf() => Hauptknopf.IsEnabled =
        !_unterschreibt && (!_bemerkungPflicht || _formular.Bemerkungstext.Length > 0);

    /// <summary>Gibt den Mauszeiger frei und zeigt das Fenster. Nach vorn geholt wird es über <paramref name="nachVorn"/>,
    /// niemals über Topmost.</summary>
    private void Oeffne(Func<nint>? spielfenster, Func<nint, bool>? nachVorn)
    {
        // Zero releases any cursor confinement, such as one set by a game, so the mouse can reach
        // the slip.
        ClipCursor(nint.Zero);
        Show();
        Activate();
        // The handle only exists once Show has created the window.
        nint selbst = new WindowInteropHelper(this).Handle;
        if (selbst != nint.Zero && nachVorn is not null)
            nachVorn(selbst);
        // Nach dem Layout mittig über das Spielfenster setzen; ohne Spielfenster mittig in die Arbeitsfläche
        Dispatcher.InvokeAsync(() => Zentriere(spielfenster), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
    }

    private void Zentriere(Func<nint>? spielfenster)
    {
        nint spiel = spielfenster?.Invoke() ?? 0;
        if (spiel == 0 || !GetWindowRect(spiel, out Rahmen rahmen))
        {
            Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - ActualWidth) / 2;
            Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - ActualHeight) / 2;
            return;
        }
        // WorkArea und das WPF-Fenster rechnen in geräteunabhängigen Einheiten, GetWindowRect in physischen Pixeln;
        // ohne Umrechnung säße der Zettel bei Anzeigeskalierung neben der Mitte.
        Matrix m = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
        // Dividing by 2d avoids integer truncation. Example at 150 % scaling: a game window from 0
        // to 2560 px has its centre at 1280 px, which becomes 853.3 units.
        Point mitte = m.Transform(new Point((rahmen.Links + rahmen.Rechts) / 2d, (rahmen.Oben + rahmen.Unten) / 2d));
        Left = mitte.X - ActualWidth / 2;
        Top = mitte.Y - ActualHeight / 2;
    }

    private void AufTasteGedrueckt(object sender, KeyEventArgs e)
    {
        // Only acceptance can be postponed with Esc. A delivery has to end with the recipient's
        // signature.
        if (e.Key == Key.Escape && !_unterschreibt && _formular.Schritt == Zettelschritt.Annahme)
            Close();
    }

    private void AufNebenknopfGeklickt(object sender, RoutedEventArgs e)
    {
        // During delivery this button is collapsed. During acceptance, closing here skips the
        // acceptance callback.
        if (!_unterschreibt)
            Close();
    }

    private void AufHauptknopfGeklickt(object sender, RoutedEventArgs e)
    {
        if (_unterschreibt)
            return;
        _unterschreibt = true;
        Hauptknopf.IsEnabled = false;
        Nebenknopf.IsEnabled = false;
        if (_formular.Schritt == Zettelschritt.Annahme)
        {
            Unterschreibe(_formular.Fahrer, () =>
            {
                _angenommen?.Invoke();
                Close();
            });
            return;
        }
        // Die Bestätigung wird vor dem Unterschreiben aus den Angaben in Feld 10 zusammengestellt
        Ablieferbestaetigung bestaetigung = new(_formular.GewaehltePunkte(), _formular.Bemerkungstext, false);
        // The stamp animation runs alongside the signature and does not wait for it.
        ZeigeStempel();
        Unterschreibe(_formular.Empfaenger, () =>
        {
            _bestaetige?.Invoke(bestaetigung);
            Close();
        });
    }

    /// <summary>Holt das Feld in den sichtbaren Bereich und lässt es unterschreiben; ohne Feld geht es gleich weiter.</summary>
    private static void Unterschreibe(Unterschriftsfeld? feld, Action fertig)
    {
        // Without a field the callback runs synchronously, before this method returns.
        if (feld is null)
        {
            fertig();
            return;
        }
        feld.BringIntoView();
        feld.Schreibe(fertig);
    }

    /// <summary>Blendet den roten Stempel nach kurzer Verzögerung ein.</summary>
    private void ZeigeStempel()
    {
        // Fades from 0 to 0.85 over 400 ms after a 900 ms delay, so it is fully shown at 1.3 s.
        DoubleAnimation aufdruck = new(0, 0.85, TimeSpan.FromMilliseconds(400))
        {
            BeginTime = TimeSpan.FromMilliseconds(900),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        Stempel.BeginAnimation(OpacityProperty, aufdruck);
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint fenster, out Rahmen rahmen);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool ClipCursor(nint rahmen);

    /// <summary>
    /// The field order must match the Win32 RECT layout: left, top, right, bottom.
    /// </summary>
    private struct Rahmen
    {
        public int Links, Oben, Rechts, Unten;
    }
}
