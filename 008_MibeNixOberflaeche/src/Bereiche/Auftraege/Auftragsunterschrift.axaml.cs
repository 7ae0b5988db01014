/*
 * Shows a consignment note as a window in one of two modes, each set up by a static factory that
 * fills in the form, hint text and buttons before showing and activating the window. In acceptance
 * mode, the main button lets the driver's signature field write itself and then calls the
 * acceptance callback. Escape or the secondary button close the window without calling it. In
 * delivery mode, the main button is rechecked on every form change and stays disabled while a
 * required remark is empty. When clicked, it captures the checked points and remark, fades in the
 * stamp and lets the recipient sign. The _unterschreibt flag locks the window once signing begins.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

/// <summary>
/// Der Auftragszettel als randloses Fenster: zur Annahme unterschreibt der Fahrer in Feld 11,
/// zur Abgabe werden Vorbehalte und Bemerkung in Feld 10 eingetragen, der Empfänger unterschreibt
/// und der Stempel wird eingeblendet.
/// </summary>
public partial class Auftragsunterschrift : Window
{
    /// <summary>
    /// The stamp starts fading in 900 ms after the main button is clicked and reaches its final
    /// opacity of 0.85 after another 400 ms.
    /// </summary>
    private static readonly TimeSpan StempelAb = TimeSpan.FromMilliseconds(900);
    private static readonly TimeSpan StempelDauer = TimeSpan.FromMilliseconds(400);
    private const double StempelDeckkraft = 0.85;

    private readonly Zettelformular _formular;
    private Action? _angenommen;
    private Action<Ablieferbestaetigung>? _bestaetige;
    private bool _bemerkungPflicht;
    /// <summary>
    /// Set on the first main-button click and never reset. From then on, both buttons stay
    /// disabled, Escape and the secondary button no longer close the window, and PruefeHauptknopf
    /// cannot re-enable anything.
    /// </summary>
    private bool _unterschreibt;

    /// <summary>
    /// Defaults to an acceptance form. Both callbacks stay null here, so finishing the signature
    /// only closes the window.
    /// </summary>
    public Auftragsunterschrift() : this(new Zettelformular(Zettelschritt.Annahme))
    {
    }

    private Auftragsunterschrift(Zettelformular formular)
    {
        _formular = formular;
        InitializeComponent();
        KeyDown += AufTasteGedrueckt;
    }

    /// <summary>Der Auftrag wird zur Annahme vorgelegt.</summary>
    public static Auftragsunterschrift ZeigeAnnahme(TelemetrieStand stand, string fahrer, Action angenommen)
    {
        Zettelformular zettel = new(Zettelschritt.Annahme);
        Auftragsunterschrift fenster = new(zettel)
        {
            _angenommen = angenommen,
            Anzeige = { Content = Frachtbrief.Erzeuge(Zettelentwurf.AusStand(stand, fahrer, DateTime.Now), null, zettel) },
            Hinweis =
            {
                Text = Uebersetzung.Text(
                    "Mit deiner Unterschrift in Feld 11 nimmst du den Auftrag an. Esc: später entscheiden."),
            }
        };
        fenster.Nebenknopf.Content = Uebersetzung.Text("Nicht mitschreiben");
        fenster.Hauptknopf.Content = Uebersetzung.Text("Unterschreiben und annehmen");
        fenster.Oeffne();
        return fenster;
    }

    /// <summary>Nach der Entladung: Empfang bestätigen und der Spediteur stempelt noch.</summary>
    public static Auftragsunterschrift ZeigeAbgabe(JobRow zeile, bool bemerkungPflicht,
        Action<Ablieferbestaetigung> bestaetige)
    {
        Zettelformular zettel = new(Zettelschritt.Abgabe);
        Auftragsunterschrift fenster = new(zettel)
        {
            _bestaetige = bestaetige,
            _bemerkungPflicht = bemerkungPflicht,
        };
        fenster.Anzeige.Content = Frachtbrief.Erzeuge(zeile, null, zettel);
        fenster.Hinweis.Text = bemerkungPflicht
            ? Uebersetzung.Text(
                "Der Schaden liegt über der Schwelle der Spedition, eine Bemerkung in Feld 10 ist Pflicht.")
            : Uebersetzung.Text(
                "Vorbehalte in Feld 10 ankreuzen, Bemerkung nach Bedarf. Dann unterschreibt der Empfänger.");
        fenster.Nebenknopf.IsVisible = false;
        fenster.Hauptknopf.Content = Uebersetzung.Text("Empfänger unterschreiben lassen");
        // Subscribing before the first check means every edit, such as typing in field 10,
        // re-evaluates the button. The direct call sets the initial state, which is disabled when
        // a remark is required and still empty.
        zettel.Geaendert += fenster.PruefeHauptknopf;
        fenster.PruefeHauptknopf();
        fenster.Oeffne();
        return fenster;
    }

    private void PruefeHauptknopf()
    {
        // For example, with a required remark and empty text the button is disabled, and after one
        // typed character it is enabled.
        Hauptknopf.IsEnabled = !_unterschreibt
            && (!_bemerkungPflicht || _formular.Bemerkungstext.Length > 0);
    }

    private void Oeffne()
    {
        Show();
        Activate();
    }

    private void AufTasteGedrueckt(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape && !_unterschreibt && _formular.Schritt == Zettelschritt.Annahme)
            Close();
    }

    private void AufNebenknopfGeklickt(object? sender, RoutedEventArgs e)
    {
        if (!_unterschreibt)
            Close();
    }

    private void AufHauptknopfGeklickt(object? sender, RoutedEventArgs e)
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
        }
        else
        {
            // Built before the animations start, so it holds the points and remark as they were at
            // click time.
            Ablieferbestaetigung bestaetigung = new(
                _formular.GewaehltePunkte(), _formular.Bemerkungstext, false);
            ZeigeStempel();
            Unterschreibe(_formular.Empfaenger, () =>
            {
                _bestaetige?.Invoke(bestaetigung);
                Close();
            });
        }
    }

    /// <summary>Bildschirm zur Stelle rutschen, dann die Hand schreiben lassen und danach weiter.</summary>
    private static void Unterschreibe(Unterschriftsfeld? feld, Action fertig)
    {
        if (feld is null)
        {
            // With no signature field, the continuation runs synchronously, so the callback and
            // Close happen at once.
            fertig();
            return;
        }

        // The field is scrolled into view before writing so the signature is visible, and it
        // invokes fertig itself when done.
        feld.BringIntoView();
        feld.Schreibe(fertig);
    }

    /// <summary>Der Stempel wird nach kurzer Verzögerung eingeblendet.</summary>
    private void ZeigeStempel()
    {
        DateTime beginn = DateTime.UtcNow;
        // The constructor's handler is empty; the fade is driven by the Tick handler below, about
        // every 16 ms at render priority.
        DispatcherTimer uhr = new(TimeSpan.FromMilliseconds(16), DispatcherPriority.Render,
            (_, _) => { });
        uhr.Tick += (_, _) =>
        {
            // This is an ease-out cubic curve. For example, 1100 ms after the start the factor is
            // (1100−900)/400 = 0.5, giving an opacity of 0.85·(1−0.125) ≈ 0.74. The timer stops
            // once the factor reaches 1, at opacity 0.85.
            double faktor = Math.Clamp(
                (DateTime.UtcNow - beginn - StempelAb) / StempelDauer, 0, 1);
            Stempel.Opacity = StempelDeckkraft * (1 - Math.Pow(1 - faktor, 3));
            if (faktor >= 1)
                uhr.Stop();
        };
        uhr.Start();
    }
}
