using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using MibeNix.Contracts;

namespace MibeNix.Overlay;

/// <summary>
/// Das schwebende Fenster fuer das Overlay. Es steht am gewaehlten Rand des Ziels —
/// oben oder unten, links, mittig oder rechts.
/// </summary>
public partial class Overlayfenster : Window
{
    /// <summary>Legt das Fenster an; aendert sich seine Groesse, rueckt es erneut an seinen Platz.</summary>
    public Overlayfenster()
    {
        InitializeComponent();
        // A size change from new card content (SizeToContent) moves the window again, so a bottom
        // or right anchored overlay stays at its edge.
        SizeChanged += (_, _) => Ruecke(_platz);
    }

    /// <summary>Die Hinweiskarte im Fenster.</summary>
    public Einblendung Einblendung => Karte;

    /// <summary>Die Karte der Fahrzeugmeldung im Fenster.</summary>
    public Fahrzeugmeldung Fahrzeugmeldung => Fahrzeugkarte;

    /// <summary>Die Karte der Sperrmeldung im Fenster.</summary>
    public Fahrzeugmeldung Sperrmeldung => Sperrkarte;

    // ----- Position: am Rand des Ziels -----------------------------------------------

    private const uint OhneGroesse = 0x0001;
    private const uint OhneReihenfolge = 0x0004;
    private const uint OhneAktivierung = 0x0010;
    /// <summary>Abstand vom oberen bzw. unteren Rand des Ziels, als Anteil seiner Hoehe.</summary>
    private const double Randabstand = 0.03;

    private Einblendplatz _platz = Einblendplatz.UntenMitte;
    private int _bildschirm;

    /// <summary>Liefert das Fensterhandle des Spiels, oder null, wenn keines da ist.</summary>
    public Func<nint>? SucheSpielfenster { get; set; }

    /// <summary>Eine Flaeche in Geraetepunkten, der das Overlay ausweicht.</summary>
    public Func<(int links, int oben, int rechts, int unten)?>? Hindernis { get; set; }

    /// <summary>Rückt das Overlay an den gewählten Platz, auf dem gesetzten Bildschirm.</summary>
    public void Ruecke(Einblendplatz platz)
    {
        Ruecke(platz, _bildschirm);
    }

    /// <summary>Rückt das Overlay an den gewählten Platz auf dem gewählten Bildschirm.</summary>
    public void Ruecke(Einblendplatz platz, int bildschirm)
    {
        // Verborgen leaves the last position and monitor untouched and does not move the window.
        if (platz == Einblendplatz.Aus)
            return;

        _platz = platz;
        _bildschirm = bildschirm;

        // This forces layout so ActualWidth/ActualHeight and the native window size include the
        // content just set.
        UpdateLayout();

        // Zuerst in Geraetepunkten; gelingt das nicht, ueber die WPF-Koordinaten.
        if (InEchtenPunkten(platz))
            return;

        // This is the DIP fallback, used when there is no handle yet, no target rectangle, or
        // SetWindowPos fails.
        var breite = ActualWidth;
        var hoehe = ActualHeight;

        var (anLinks, anOben, anBreit, anHoch) = Anker();

        Left = Einblendplaetze.Links(platz)
            ? anLinks
            : Einblendplaetze.Mitte(platz)
                ? anLinks + (anBreit - breite) / 2.0
                : anLinks + anBreit - breite;

        // The top gap is 3 % of the target height. For a 1080-DIP-high target that is 32.4 DIPs
        // from the top, or from the bottom after subtracting the window height.
        Top = Einblendplaetze.Oben(platz)
            ? anOben + anHoch * Randabstand
            : anOben + anHoch - hoehe - anHoch * Randabstand;
    }

    /// <summary>
    /// Rückt das Overlay in Geraetepunkten ueber SetWindowPos. Liefert false, wenn das Fenster
    /// noch kein Handle hat, kein Ziel bekannt ist oder das Verschieben misslingt.
    /// </summary>
    private bool InEchtenPunkten(Einblendplatz platz)
    {
        var fenster = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        if (fenster == IntPtr.Zero)
            return false;
        if (Ankerpunkte() is not Rahmen rahmen || !GetWindowRect(fenster, out var eigener))
            return false;

        // The window's own size comes from the native rectangle so everything in this path stays
        // in device pixels, regardless of DPI scaling.
        var breit = eigener.Rechts - eigener.Links;
        var hoch = eigener.Unten - eigener.Oben;

        var links = Einblendplaetze.Links(platz)
            ? rahmen.Links
            : Einblendplaetze.Mitte(platz)
                ? rahmen.Links + (rahmen.Rechts - rahmen.Links - breit) / 2
                : rahmen.Rechts - breit;

        // The gap is truncated to whole pixels. For a 1440-pixel-high target: (int)(1440 × 0.03) =
        // 43.
        var abstand = (int)((rahmen.Unten - rahmen.Oben) * Randabstand);
        var oben = Einblendplaetze.Oben(platz)
            ? rahmen.Oben + abstand
            : rahmen.Unten - hoch - abstand;

        // Ueberdeckt das Fenster das Hindernis, rueckt es senkrecht daran vorbei:
        // oben darunter, unten darueber.
        if (Hindernis?.Invoke() is (var hLinks, var hOben, var hRechts, var hUnten)
            && links < hRechts && links + breit > hLinks
            && oben < hUnten && oben + hoch > hOben)
        {
            // The window moves only vertically, by half the edge gap: below the obstacle when
            // placed at the top, above it when placed at the bottom. Horizontal overlap is still
            // checked in the condition.
            oben = Einblendplaetze.Oben(platz) ? hUnten + abstand / 2 : hOben - hoch - abstand / 2;
        }

        // Zero width and height are ignored because of OhneGroesse. The flags keep the z-order and
        // do not steal focus from the game.
        return SetWindowPos(fenster, IntPtr.Zero, links, oben, 0, 0, OhneGroesse | OhneReihenfolge | OhneAktivierung);
    }

    /// <summary>
    /// Das Ziel in Geraetepunkten: der gewaehlte Bildschirm, sonst das Spielfenster, sonst
    /// der Hauptbildschirm.
    /// </summary>
    private Rahmen? Ankerpunkte()
    {
        // A selected monitor takes priority over the game window. The game window is only the
        // fallback when the monitor index gives no screen.
        if (Bildschirme.Nimm(_bildschirm) is { } schirm)
            return Als(schirm);

        var spiel = SucheSpielfenster?.Invoke() ?? IntPtr.Zero;
        if (spiel != IntPtr.Zero && GetWindowRect(spiel, out var rahmen))
            return rahmen;

        return Bildschirme.Haupt() is { } haupt ? Als(haupt) : (Rahmen?)null;
    }

    private static Rahmen Als(Bildschirm schirm)
    {
        return new Rahmen
        {
            Links = schirm.Links,
            Oben = schirm.Oben,
            Rechts = schirm.Links + schirm.Breite,
            Unten = schirm.Oben + schirm.Hoehe,
        };
    }

    /// <summary>
    /// The field order must match the Win32 RECT (left, top, right, bottom), because GetWindowRect
    /// fills this struct directly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Rahmen
    {
        public int Links, Oben, Rechts, Unten;
    }

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr fenster, out Rahmen rahmen);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(
        IntPtr fenster, IntPtr danach, int links, int oben, int breite, int hoehe, uint schalter);

    /// <summary>
    /// Das Ziel in WPF-Koordinaten: der gewaehlte Bildschirm, sonst das Spielfenster, sonst
    /// der Hauptbildschirm, zuletzt die Arbeitsflaeche.
    /// </summary>
    private (double links, double oben, double breit, double hoch) Anker()
    {
        if (Bildschirme.Nimm(_bildschirm) is { } schirm)
            return InDips(schirm);

        var spiel = SucheSpielfenster?.Invoke() ?? IntPtr.Zero;
        if (spiel != IntPtr.Zero && GetWindowRect(spiel, out var rahmen))
            return InDips(rahmen.Links, rahmen.Oben, rahmen.Rechts, rahmen.Unten);

        if (Bildschirme.Haupt() is { } haupt)
            return InDips(haupt);

        // This is the last fallback. It is already in DIPs and does not cover the taskbar area.
        return (SystemParameters.WorkArea.Left, SystemParameters.WorkArea.Top,
                SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);
    }

    private (double links, double oben, double breit, double hoch) InDips(Bildschirm schirm)
    {
        return InDips(schirm.Links, schirm.Oben, schirm.Links + schirm.Breite, schirm.Oben + schirm.Hoehe);
    }

    private (double links, double oben, double breit, double hoch) InDips(int links, int oben, int rechts, int unten)
    {
        // Without a presentation source (window not yet shown), Identity is used and device pixels
        // are treated as DIPs one to one.
        var gewechselt = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice
                         ?? Matrix.Identity;
        var lo = gewechselt.Transform(new Point(links, oben));
        var ru = gewechselt.Transform(new Point(rechts, unten));
        // Both corners are converted, and width and height are taken from their difference. At 150
        // % scaling, a 1920-pixel width becomes 1280 DIPs.
        return (lo.X, lo.Y, ru.X - lo.X, ru.Y - lo.Y);
    }

}
