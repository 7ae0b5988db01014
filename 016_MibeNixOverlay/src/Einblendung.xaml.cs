using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MibeNix.Overlay;

/// <summary>Die kurze Meldung, die zu Aufträgen und Hinweisen aufspringt.</summary>
public partial class Einblendung : System.Windows.Controls.UserControl
{
    /// <summary>Wie lange die Meldung hoch bleibt, bevor sie herunterfährt.</summary>
    public static readonly TimeSpan Standzeit = TimeSpan.FromSeconds(8);

    private DispatcherTimer? _uhr;

    /// <summary>
    /// Colours code the kind of message: green for start and resume, blue for delivery, amber for
    /// cancel, pause and hints, red for errors, cyan for applications.
    /// </summary>
    private static readonly Color Gruen = Color.FromRgb(74, 222, 128);
    private static readonly Color Blau = Color.FromRgb(96, 165, 250);
    private static readonly Color Cyan = Color.FromRgb(50, 200, 200);
    private static readonly Color Bernstein = Color.FromRgb(251, 191, 36);
    private static readonly Color Rot = Color.FromRgb(252, 165, 165);

    public Einblendung()
    {
        InitializeComponent();
    }

    /// <summary>Der Auftrag ist eingetragen.</summary>
    public void ZeigeAuftragGestartet(string fracht, string strecke) =>
        Zeige("Auftrag gestartet", Text(fracht, strecke, "Dein Auftrag wurde erfasst."), Gruen, fracht);

    /// <summary>Der laufende Auftrag läuft weiter, er wurde nicht neu eingetragen.</summary>
    public void ZeigeAuftragFortgesetzt(string fracht, string strecke) =>
        Zeige("Auftrag läuft weiter", Text(fracht, strecke, "Der Auftrag wurde wieder aufgenommen."), Gruen, fracht);

    /// <summary>Die Lieferung ist abgeschlossen.</summary>
    public void ZeigeAbgeliefert(string fracht, string strecke) =>
        Zeige("Auftrag abgeliefert", Text(fracht, strecke, "Die Lieferung ist eingetragen."), Blau, fracht);

    /// <summary>Der Auftrag ist als abgebrochen eingetragen.</summary>
    public void ZeigeAbgebrochen() =>
        Zeige("Auftrag abgebrochen", "Der Auftrag wurde als abgebrochen eingetragen.", Bernstein, null);

    /// <summary>Die Verbindung zum Spiel fehlt, der Auftrag wartet.</summary>
    public void ZeigePausiert() =>
        Zeige("Auftrag pausiert", "Keine Verbindung zum Spiel. Der Auftrag wartet.", Bernstein, null);

    /// <summary>Der Auftrag konnte nicht eingetragen werden.</summary>
    public void ZeigeFehler(string grund) =>
        Zeige("Auftrag nicht eingetragen", grund.Length > 0 ? grund : "Beim Eintragen ist etwas schiefgegangen.", Rot, null);

    /// <summary>Eine allgemeine Meldung.</summary>
    public void ZeigeHinweis(string ueberschrift, string beschreibung) =>
        Zeige(ueberschrift, beschreibung, Bernstein, null);

    /// <summary>Eine neue Bewerbung ist eingegangen.</summary>
    public void ZeigeBewerbung(string bewerber, string nachricht) =>
        Zeige("Bewerbung von " + bewerber, nachricht.Length > 0 ? nachricht : "Eine neue Bewerbung ist eingegangen.", Cyan, null);

    /// <summary>Setzt die Meldung und fährt sie gleich aus.</summary>
    private void Zeige(string ueberschrift, string beschreibung, Color farbe, string? fracht)
    {
        // New brushes each time, so the border and heading always carry the colour of the latest
        // message.
        Karte.BorderBrush = new SolidColorBrush(farbe);
        Ueberschrift.Foreground = new SolidColorBrush(farbe);
        Ueberschrift.Text = ueberschrift;
        Beschreibung.Text = beschreibung;
        // The picture is set or cleared on every message, so a cargo picture from an earlier job
        // message never stays under a later one without cargo.
        SetzeBild(fracht);
        Visibility = Visibility.Visible;
        // The timer starts last, after the content is in place, so the full standing time counts
        // from the visible message.
        StarteUhr();
    }

    /// <summary>Das Bild der Ladung links, fehlt es, spart die Meldung den Platz.</summary>
    private void SetzeBild(string? fracht)
    {
        // Null and empty cargo both collapse the frame, so the text column takes the whole width.
        if (fracht == null || fracht.Length <= 0)
        {
            Bildrahmen.Visibility = Visibility.Collapsed;
            return;
        }

        Frachtbild.Fracht = fracht;
        Bildrahmen.Visibility = Visibility.Visible;
    }

    /// <summary>Die Standzeit beginnt von vorn.</summary>
    private void StarteUhr()
    {
        // The old timer is stopped before it is replaced; otherwise its pending tick would hide a
        // newer message early.
        _uhr?.Stop();
        _uhr = new DispatcherTimer { Interval = Standzeit };
        _uhr.Tick += (_, _) =>
        {
            Blende();
        };
        _uhr.Start();
    }

    /// <summary>Ein Klick auf die Meldung räumt sie weg, die Spielerin muss sie nicht abwarten.</summary>
    private void AufKlick(object sender, MouseButtonEventArgs e) => Blende();

    /// <summary>Blendet die Meldung aus und hält die Uhr an.</summary>
    public void Blende()
    {
        // Clearing the field lets a later message start a fresh timer, and a second call, by click
        // or tick, does nothing further.
        _uhr?.Stop();
        _uhr = null;
        Visibility = Visibility.Collapsed;
    }

    /// <summary>Fracht und Strecke stehen in zwei Zeilen, fehlt eines, bleibt die andere.</summary>
    private static string Text(string fracht, string strecke, string ersatz)
    {
        // With both parts empty the fallback text is shown, so the message body is never blank.
        if (fracht.Length == 0 && strecke.Length == 0) return ersatz;
        if (fracht.Length == 0) return strecke;
        if (strecke.Length == 0) return fracht;
        return fracht + "\n" + strecke;
    }
}
