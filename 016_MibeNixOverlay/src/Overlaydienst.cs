using System;
using System.Windows.Threading;
using MibeNix.Contracts;

namespace MibeNix.Overlay;

/// <summary>
/// Der Overlay-Dienst: zeichnet die Hinweise zum laufenden Auftrag ueber das Spiel —
/// Start, Fortsetzung, Ablieferung, Abbruch, Pause, Fehler und Meldungen — und laesst
/// sich ueber die Overlay-Regeln abschalten.
/// </summary>
public sealed class Overlaydienst
{
    private readonly IOverlayregeln _regeln;
    private Overlayfenster? _fenster;

    public Overlaydienst(IOverlayregeln regeln)
    {
        _regeln = regeln;
    }

    /// <summary>
    /// Liefert das Fenster des Spiels. Ist es nicht da, nimmt das Overlay den Hauptbildschirm.
    /// </summary>
    public Func<nint>? SucheSpielfenster { get; set; }

    /// <summary>
    /// Eine Flaeche in Geraetepunkten, der das Overlay ausweicht, wenn es sie ueberdecken wuerde.
    /// </summary>
    public Func<(int links, int oben, int rechts, int unten)?>? Hindernis { get; set; }

    /// <summary>
    /// This is true with no Application or once its dispatcher has begun shutting down. In both
    /// cases no window may be created or touched.
    /// </summary>
    private static bool AppGehtZu => System.Windows.Application.Current == null
        || System.Windows.Application.Current.Dispatcher.HasShutdownStarted;

    /// <summary>Nichts zu zeigen, wenn die App schliesst oder das Overlay verborgen ist.</summary>
    private bool KannNicht =>
        AppGehtZu || _regeln.Platz == Einblendplatz.Aus;

    /// <summary>
    /// Legt das Overlay-Fenster vorsorglich an, sobald die Anwendung Zeit hat — ist es beim
    /// ersten Hinweis schon da, erscheint dieser sofort.
    /// </summary>
    public void WaermeVor()
    {
        if (KannNicht)
            return;
        // Idle priority lets startup work finish first. SorgeFuerFenster does nothing if a window
        // already exists, so repeated calls are harmless.
        System.Windows.Application.Current?.Dispatcher.InvokeAsync(SorgeFuerFenster, DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Wird aufgerufen, wenn ein Auftrag angelaufen ist. Zeigt Fracht und Strecke.
    /// </summary>
    public void AuftragGestartet(string fracht, string strecke)
    {
        Zeige(karte => karte.ZeigeAuftragGestartet(fracht, strecke));
    }

    /// <summary>
    /// Ein bereits begonnener Auftrag laeuft weiter. Zeigt Fracht und Strecke.
    /// </summary>
    public void AuftragFortgesetzt(string fracht, string strecke)
    {
        Zeige(karte => karte.ZeigeAuftragFortgesetzt(fracht, strecke));
    }

    /// <summary>Die Fracht ist am Ziel.</summary>
    public void Abgeliefert(string fracht, string strecke)
    {
        Zeige(karte => karte.ZeigeAbgeliefert(fracht, strecke));
    }

    /// <summary>Der Auftrag ist beendet worden, bevor er zugestellt wurde.</summary>
    public void Abgebrochen()
    {
        Zeige(karte => karte.ZeigeAbgebrochen());
    }

    /// <summary>Zeigt, dass pausiert ist.</summary>
    public void Pausiert()
    {
        Zeige(karte => karte.ZeigePausiert());
    }

    /// <summary>
    /// Zeigt einen Fehler mit seinem Grund.
    /// </summary>
    public void Fehler(string grund)
    {
        Zeige(karte => karte.ZeigeFehler(grund));
    }

    /// <summary>Ein beliebiger Hinweis in der gemeinsamen Einblendung.</summary>
    public void Hinweis(string titel, string text)
    {
        Zeige(karte => karte.ZeigeHinweis(titel, text));
    }

    /// <summary>
    /// Zeigt die Fahrzeugmeldung im Overlay.
    /// </summary>
    public void Fahrzeugmeldung(string titel, string text)
    {
        ZeigeImFenster(fenster => fenster.Fahrzeugmeldung.Zeige(titel, text));
    }

    /// <summary>
    /// Blendet die Fahrzeugmeldung aus.
    /// </summary>
    public void FahrzeugmeldungWeg()
    {
        // Hiding the vehicle message without a window does nothing. A closed window is cleared so
        // the next message recreates it.
        System.Windows.Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            try { _fenster?.Fahrzeugmeldung.Blende(); }
            catch (InvalidOperationException) { _fenster = null; }
        });
    }

    /// <summary>
    /// Zeigt eine Sperrmeldung im Overlay.
    /// </summary>
    public void Sperrmeldung(string titel, string text)
    {
        ZeigeImFenster(fenster => fenster.Sperrmeldung.Zeige(titel, text));
    }

    /// <summary>Die Sperre ist fort — die Sperrmeldung blendet aus.</summary>
    public void SperrmeldungWeg()
    {
        System.Windows.Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            try { _fenster?.Sperrmeldung.Blende(); }
            catch (InvalidOperationException) { _fenster = null; }
        });
    }

    /// <summary>
    /// Zeigt eine Bewerbung mit Bewerber und Nachricht.
    /// </summary>
    public void Bewerbung(string bewerber, string nachricht)
    {
        Zeige(karte => karte.ZeigeBewerbung(bewerber, nachricht));
    }

    /// <summary>
    /// Blendet die eben gezeigte Einblendung aus.
    /// </summary>
    public void Verbirg()
    {
        System.Windows.Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            try { _fenster?.Einblendung.Blende(); }
            catch (InvalidOperationException) { /* schon geschlossen */ }
        });
    }

    /// <summary>Zeigt das Overlay einmal probeweise — fuer die Schaltflaeche im Panel.</summary>
    public void ZeigeProbe()
    {
        Zeige(karte => karte.ZeigeAuftragGestartet("Medizinische Impfstoffe", "Hamburg → Aalborg"));
    }

    /// <summary>
    /// Fuellt die gemeinsame Einblendung des Fensters mit <paramref name="was"/>.
    /// </summary>
    private void Zeige(Action<Einblendung> was)
    {
        ZeigeImFenster(fenster => was(fenster.Einblendung));
    }

    /// <summary>
    /// Stellt sicher, dass das Fenster da ist, wendet <paramref name="was"/> darauf an und
    /// rueckt es an den eingestellten Platz. Wird das Fenster dabei geschlossen, wird es
    /// beim naechsten Mal neu angelegt.
    /// </summary>
    private void ZeigeImFenster(Action<Overlayfenster> was)
    {
        if (KannNicht)
            return;

        // Position and monitor are read on the calling thread, so the dispatched work uses the
        // settings as they were when the notice was requested, not as they are when it runs.
        var platz = _regeln.Platz;
        var bildschirm = _regeln.Bildschirm;

        // All window work is queued on the UI dispatcher, so these methods may be called from any
        // thread. Normal priority runs ahead of the idle-priority pre-creation in WaermeVor.
        System.Windows.Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            // This creates the window on first use. If creation failed or the app is shutting
            // down, _fenster stays null and the notice is dropped.
            SorgeFuerFenster();
            var fenster = _fenster;
            if (fenster == null)
                return;
            try
            {
                was(fenster);
                // The window is positioned after the card content is set, so the position uses the
                // size that the new content produces.
                fenster.Ruecke(platz, bildschirm);
            }
            catch (InvalidOperationException) { _fenster = null; }
        }, DispatcherPriority.Normal);
    }

    private void SorgeFuerFenster()
    {
        // The field is dropped during shutdown so no later call reuses a window that is being torn
        // down.
        if (AppGehtZu)
        {
            _fenster = null;
            return;
        }
        if (_fenster != null)
            return;

        try
        {
            var neu = new Overlayfenster
            {
                SucheSpielfenster = SucheSpielfenster,
                Hindernis = Hindernis,
            };
            var hauptfenster = System.Windows.Application.Current?.MainWindow;
            // The main window becomes the owner only once it is loaded. Setting an unloaded
            // window, or the overlay itself, as owner would not work.
            if (hauptfenster != null && hauptfenster.IsLoaded && hauptfenster != neu)
                neu.Owner = hauptfenster;
            // Show runs before the field is assigned. If Show throws, the field keeps no
            // half-built window.
            neu.Show();
            _fenster = neu;
        }
        catch (InvalidOperationException)
        {
            _fenster = null;
        }
    }
}
