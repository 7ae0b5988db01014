/*
 * Main window that hides itself in the notification area on close when background running is set;
 * only a tray "Beenden" or a session ending lets it close for real. Once it has a window handle it
 * hooks the Anti-AFK shortcut, and a second program start brings it forward through the
 * Einmalstart subscription. Two seasonal overlay windows track its position, state, visibility and
 * the model flags, and are recomputed from all of these events. The title group in the header is
 * re-laid out in a single deferred pass whenever the window, tab bar, company bar or the group
 * itself changes size.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using MibeNix.Services;
using MibeNix.ViewModels;
using Forms = System.Windows.Forms;

namespace MibeNix.Views;

/// <summary>
///     Hauptfenster des Programms. Soll es im Hintergrund weiterlaufen, verschwindet es beim Schließen in den
///     Infobereich der Taskleiste. Beendet wird über das Symbol der Leiste oder beim Abmelden.
/// </summary>
public partial class ShellWindow
{
    /// <summary>
    ///     Mindestabstand der Titelgruppe zur Reiterleiste und zur Firmenleiste.
    /// </summary>
    private const double Titelabstand = 12;

    /// <summary>
    ///     Zeitraum, in dem ein zweiter Klick auf den Postfachknopf noch als Schließen des offenen Postfachs zählt.
    /// </summary>
    private static readonly TimeSpan Klicksperre = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Null only when the parameterless constructor is used, so every handler that reads it returns
    /// early in that case.
    /// </summary>
    private readonly Einstellungen? _einstellungen;
    /// <summary>
    /// Created in AufFensterbereit, because the hook needs the native handle, which does not exist
    /// before SourceInitialized.
    /// </summary>
    private Kuerzelwache? _wache;
    private Forms.NotifyIcon? _symbol;
    private Halloweenaufsatz? _aufsatz;
    private Weihnachtsaufsatz? _weihnachtsaufsatz;
    private IDisposable? _wecker;
    /// <summary>
    /// Set by the session ending or by the tray "Beenden"; OnClosing then lets the close go through
    /// instead of hiding the window.
    /// </summary>
    private bool _wirklichBeenden;
    /// <summary>
    /// Ensures the balloon hint appears only on the first hide, not on later ones.
    /// </summary>
    private bool _hinweisGezeigt;

    /// <summary>
    /// MinValue keeps the first click on the mailbox button from ever falling inside Klicksperre.
    /// </summary>
    private DateTime _postfachZu = DateTime.MinValue;

    /// <summary>
    /// True while an OrdneTitel pass is queued, so further triggers add no second pass.
    /// </summary>
    private bool _titelGeplant;

    /// <summary>
    /// Leaves _einstellungen null, which turns the settings-driven handlers into no-ops.
    /// </summary>
    public ShellWindow()
    {
        InitializeComponent();
    }

    public ShellWindow(Einstellungen einstellungen) : this()
    {
        _einstellungen = einstellungen;

        // Deferred to SourceInitialized because the WindowInteropHelper handle is only valid from
        // then on.
        SourceInitialized += AufFensterbereit;

        // Ein weiterer Programmstart holt dieses Fenster nach vorn.
        _wecker = Einmalstart.Horche(() => Dispatcher.BeginInvoke(HoleAusDerLeiste));

        // Runs only on a real close, because OnClosing cancels hiding closes; it releases the
        // hook, tray icon and start listener and closes both overlays.
        Closed += (_, _) =>
        {
            _wache?.Dispose();
            _symbol?.Dispose();
            _wecker?.Dispose();
            _aufsatz?.Close();
            _weihnachtsaufsatz?.Close();
        };

        // Beim Abmelden nicht im Hintergrund halten, sondern wirklich beenden.
        Application.Current.SessionEnding += (_, _) => _wirklichBeenden = true;

        // Wird das Fenster wieder sichtbar, verschwindet das Symbol aus der Leiste.
        IsVisibleChanged += (_, _) =>
        {
            // Covers the window becoming visible by some path other than HoleAusDerLeiste, so the
            // tray icon never stays beside a shown window.
            if (IsVisible && _symbol?.Visible == true) _symbol.Visible = false;
            RichteAufsatzAus();
        };

        // Der Aufsatz folgt dem Fenster, wenn es bewegt oder in der Größe geändert wird.
        LocationChanged += (_, _) => RichteAufsatzAus();
        SizeChanged += (_, _) => RichteAufsatzAus();

        // Ordnet die Titelschrift neu, wenn sich die Breite des Fensters ändert.
        SizeChanged += (_, _) => PlaneTitel();

        // Die Ordnung reagiert auch auf Änderungen der Reiter- und Firmenleiste und der Titelgruppe selbst.
        Loaded += (_, _) =>
        {
            // Three size triggers plus the window's own can fire together, and PlaneTitel merges
            // them into one layout pass.
            Reiter.SizeChanged += (_, _) => PlaneTitel();
            Firmenleiste.SizeChanged += (_, _) => PlaneTitel();
            Titelgruppe.SizeChanged += (_, _) => PlaneTitel();
            PlaneTitel();
        };

        // Minimising or maximising hides the overlays, since they are shown only in the Normal
        // state.
        StateChanged += (_, _) => RichteAufsatzAus();
        // Snow and lights run only while the window is active, so they must be rechecked on every
        // activation change.
        Activated += (_, _) => RichteWeihnachtsaufsatzAus();
        Deactivated += (_, _) => RichteWeihnachtsaufsatzAus();

        DataContextChanged += AufModell;

        SetzeDarstellung();

        // Dispatcher.Invoke runs SetzeDarstellung on the window's thread, whichever thread raises
        // the event.
        _einstellungen.DarstellungGeaendert += () => Dispatcher.Invoke(SetzeDarstellung);
    }

    /// <summary>
    ///     Plant die Ordnung der Titelschrift über den Dispatcher ein, damit nach jeder Änderung genau ein
    ///     Durchlauf läuft, auch wenn mehrere Ereignisse kurz nacheinander eintreffen.
    /// </summary>
    private void PlaneTitel()
    {
        if (_titelGeplant) return;

        _titelGeplant = true;
        // Loaded priority is below the layout and render priority, so pending layout finishes
        // first and the ActualWidth values read in OrdneTitel are current.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
        {
            // Cleared before OrdneTitel so that a size change caused by collapsing the title text
            // can queue one follow-up pass.
            _titelGeplant = false;
            OrdneTitel();
        });
    }

    /// <summary>
    ///     Legt die Titelgruppe mittig in den Kopf. Passt sie dort nicht, entfällt zuerst der Titeltext; reicht der
    ///     Platz in der Mitte nicht, rückt die Gruppe links neben die Reiterleiste. Passt auch das nicht, wird die
    ///     Gruppe ausgeblendet.
    /// </summary>
    private void OrdneTitel()
    {
        // Before loading, or with a header of zero width, there is nothing to measure against, so
        // the current layout is kept.
        if (!IsLoaded || Titelgruppe.Parent is not FrameworkElement kopf || kopf.ActualWidth <= 0) return;

        // Both are made visible first so the measurement below gives the full width of the group
        // including its text.
        Titeltext.Visibility = Visibility.Visible;
        Titelgruppe.Visibility = Visibility.Visible;
        // An unbounded measure yields the group's natural width, not the width it currently has.
        Titelgruppe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        var breite = Titelgruppe.DesiredSize.Width;
        // Width the group would have with the title text collapsed.
        var breiteMinus = breite - Titeltext.DesiredSize.Width;

        // Right edge of the tab bar in header coordinates; a hidden tab bar counts as 0, which
        // leaves the left side free.
        var reiterende = Reiter.IsVisible
            ? Reiter.TranslatePoint(new Point(Reiter.ActualWidth, 0), kopf).X
            : 0;
        var firmenanfang = Firmenleiste.TranslatePoint(new Point(0, 0), kopf).X;
        var mitte = kopf.ActualWidth / 2;

        // Worked example: header 1000 wide, tabs ending at 300, company bar starting at 800 gives
        // a centre of 500 and min(200, 300) - 12 = 188, so a centred group fits up to 376 wide.
        var halb = Math.Min(mitte - reiterende, firmenanfang - mitte) - Titelabstand;

        // With the same numbers, 800 - 300 - 24 = 476 is the room left between the bars for a
        // left-aligned group.
        var gedeckt = firmenanfang - reiterende - Titelabstand * 2;

        bool Passt(double titelbreite) => titelbreite / 2 <= halb;
        bool PasstDurcheinander(double trageBreite) => trageBreite <= gedeckt;

        // Tried in order: centred with text, centred without text, left-aligned with text,
        // left-aligned without text, otherwise hidden.
        if (Passt(breite))
        {
            StelleTitel(null);
        }
        else if (Passt(breiteMinus))
        {
            Titeltext.Visibility = Visibility.Collapsed;
            StelleTitel(null);
        }
        else if (PasstDurcheinander(breite))
        {
            // Left placement starts one Titelabstand to the right of the tab bar's end.
            StelleTitel(reiterende + Titelabstand);
        }
        else if (PasstDurcheinander(breiteMinus))
        {
            Titeltext.Visibility = Visibility.Collapsed;
            StelleTitel(reiterende + Titelabstand);
        }
        else
        {
            Titelgruppe.Visibility = Visibility.Collapsed;
        }
    }

    private void StelleTitel(double? links)
    {
        // Null means centred with no margin; a number means left-aligned with that value as the
        // left margin.
        Titelgruppe.HorizontalAlignment = links is null ? HorizontalAlignment.Center : HorizontalAlignment.Left;
        Titelgruppe.Margin = new Thickness(links ?? 0, 0, 0, 0);
    }

    /// <summary>
    ///     Überträgt die gewählte Schriftgröße als Skalierung auf die Oberfläche.
    /// </summary>
    private void SetzeDarstellung()
    {
        if (_einstellungen is null) return;

        // Both axes get the same factor, so the interface scales uniformly.
        var faktor = Contracts.Telemetrie.Darstellungsregeln.Faktor(_einstellungen.Schriftgroesse);
        Darstellung.ScaleX = faktor;
        Darstellung.ScaleY = faktor;
    }

    /// <summary>
    ///     Legt den Tasten-Haken an, sobald das Fenster einen Bildschirmplatz hat, und folgt Änderungen des Kürzels.
    /// </summary>
    private void AufFensterbereit(object? sender, EventArgs e)
    {
        if (_einstellungen is null) return;

        _wache = new Kuerzelwache(new WindowInteropHelper(this).Handle);
        _wache.Gedrueckt += Schalte;
        // Registers the current shortcut straight away; later changes pass through the handler
        // below.
        _wache.Setze(_einstellungen.AntiAfkKuerzel);

        // The lambda checks _wache with ?. and runs Setze on the window's thread whichever thread
        // raises the change.
        _einstellungen.AntiAfkGeaendert +=
            () => Dispatcher.Invoke(() => _wache?.Setze(_einstellungen.AntiAfkKuerzel));
    }

    /// <summary>
    ///     Schaltet Anti-AFK um und spielt den Signalton, wenn er eingeschaltet ist.
    /// </summary>
    private void Schalte()
    {
        if (_einstellungen is null) return;

        // Reads and writes the setting, so the toggle always starts from the stored state.
        var anNachher = !_einstellungen.AntiAfkAn;
        _einstellungen.AntiAfkAn = anNachher;

        // The tone gets the new state, so it can differ between switching on and switching off.
        if (_einstellungen.AntiAfkTonAn) Signalton.Schalte(anNachher);
    }

    /// <summary>
    ///     Schließt das aufgeklappte Menü, sobald einer seiner Befehle geklickt wird.
    /// </summary>
    private void AufMenuezeile(object sender, RoutedEventArgs e)
    {
        // Any menu command closes the menu through the model flag, not through the menu control.
        if (DataContext is ShellViewModel modell) modell.MenueOffen = false;
    }

    /// <summary>
    ///     Merkt sich, wann das Postfach geschlossen wurde: Schließt ein Klick auf den Knopf das Postfach von außen,
    ///     soll derselbe Klick es nicht gleich wieder öffnen.
    /// </summary>
    private void AufPostfachZu(object? sender, EventArgs e) => _postfachZu = DateTime.UtcNow;

    /// <summary>
    /// If the mailbox closed less than 250 ms ago, this click is taken to be the one that closed it
    /// and leaves it closed; for example, a click 100 ms after closing keeps it shut, while one 400
    /// ms after toggles it open.
    /// </summary>
    private void AufPostfach(object sender, RoutedEventArgs e)
    {
        if (DataContext is not ShellViewModel modell) return;

        if (DateTime.UtcNow - _postfachZu < Klicksperre) modell.Postfach.Offen = false;
        else modell.Postfach.Offen = !modell.Postfach.Offen;
    }

    /// <summary>
    ///     Lauscht auf Änderungen des jeweils gesetzten Modells und richtet die Aufsätze danach aus.
    /// </summary>
    private void AufModell(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Detaching from the old model stops its property changes from still driving this window.
        if (e.OldValue is ShellViewModel vorher) vorher.PropertyChanged -= AufModellwert;
        if (e.NewValue is ShellViewModel nachher) nachher.PropertyChanged += AufModellwert;

        RichteAufsatzAus();
    }

    private void AufModellwert(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ShellViewModel.ZeigeHalloween))
            RichteAufsatzAus();

        if (e.PropertyName == nameof(ShellViewModel.ZeigeWeihnachten))
            RichteWeihnachtsaufsatzAus();
    }

    /// <summary>
    ///     Schaltet Schnee und Lichterkette ab, solange das Fenster verkleinert, verborgen oder inaktiv ist, und zeigt
    ///     den Weihnachtsaufsatz, solange die Weihnachtsseite läuft und das Fenster sichtbar und normal steht.
    /// </summary>
    private void RichteWeihnachtsaufsatzAus()
    {
        // Animations stop when the window is minimised, hidden or merely inactive, a stricter
        // condition than for showing the overlay.
        var draussen = WindowState == WindowState.Minimized || !IsVisible || !IsActive;
        Schneedeko.IsEnabled = !draussen;
        Lichterkette.IsEnabled = !draussen;

        // Shown only in the Normal state, so it stays hidden while maximised as well as while
        // minimised.
        var sollZeigen = IsVisible && WindowState == WindowState.Normal
            && DataContext is ShellViewModel modell && modell.ZeigeWeihnachten;

        if (!sollZeigen)
        {
            _weihnachtsaufsatz?.Hide();
            return;
        }

        // Created once and then reused through Hide and Show; the owner keeps it tied to this
        // window.
        _weihnachtsaufsatz ??= new Weihnachtsaufsatz { Owner = this };
        // Positioned before Show, so it never appears at a stale place.
        _weihnachtsaufsatz.Folge(this);

        if (!_weihnachtsaufsatz.IsVisible) _weihnachtsaufsatz.Show();
    }

    /// <summary>
    ///     Zeigt den Halloween-Aufsatz über der Oberkante des Fensters, solange die Halloweenseite läuft und das Fenster
    ///     sichtbar und weder verkleinert noch maximiert ist.
    /// </summary>
    private void RichteAufsatzAus()
    {
        // Every path that realigns the Halloween overlay also realigns the Christmas overlay.
        RichteWeihnachtsaufsatzAus();

        var sollZeigen = IsVisible && WindowState == WindowState.Normal
            && DataContext is ShellViewModel modell && modell.ZeigeHalloween;

        if (!sollZeigen)
        {
            _aufsatz?.Hide();
            return;
        }

        // Created lazily and reused across Hide and Show, like the Christmas overlay.
        _aufsatz ??= new Halloweenaufsatz { Owner = this };
        _aufsatz.Folge(this);

        if (!_aufsatz.IsVisible) _aufsatz.Show();
    }

    private void OnMinimise(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void OnToggleMaximise(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
        // Goes through OnClosing, which may only hide the window.
        Close();
    }

    /// <summary>
    ///     Soll das Programm im Hintergrund weiterlaufen und wird es nicht wirklich beendet, wird das Fenster nur
    ///     verborgen.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
        if (_einstellungen is { ImHintergrundWeiterlaufen: true } && !_wirklichBeenden)
        {
            // Cancelling keeps the window and its resources alive, so the Closed cleanup does not
            // run.
            e.Cancel = true;
            VerbirgInDerLeiste();
            return;
        }

        base.OnClosing(e);
    }

    /// <summary>
    ///     Verbirgt das Fenster und zeigt das Symbol im Infobereich; beim ersten Mal mit einem Hinweis.
    /// </summary>
    private void VerbirgInDerLeiste()
    {
        // The icon is built once and only made visible again on later hides.
        _symbol ??= BaueSymbol();
        _symbol.Visible = true;

        Hide();

        if (_hinweisGezeigt) return;

        _hinweisGezeigt = true;
        // The balloon is shown for 4000 ms, and only on the first hide.
        _symbol.ShowBalloonTip(4000, "MibeNix",
            "Läuft im Hintergrund weiter. Doppelklick auf das Symbol öffnet das Fenster.",
            Forms.ToolTipIcon.None);
    }

    private Forms.NotifyIcon BaueSymbol()
    {
        var symbol = new Forms.NotifyIcon
        {
            Text = "MibeNix Verwaltungssystem"
        };

        var quelle = Application.GetResourceStream(new Uri("pack://application:,,,/Assets/Icons/MibeNix.ico"));
        // Without a resource stream the icon stays without an image.
        if (quelle != null) symbol.Icon = new System.Drawing.Icon(quelle.Stream);

        symbol.DoubleClick += (_, _) => HoleAusDerLeiste();

        var menue = new Forms.ContextMenuStrip();
        menue.Items.Add("Öffnen", null, (_, _) => HoleAusDerLeiste());
        // The flag is set before Close so OnClosing does not turn this exit into another hide.
        menue.Items.Add("Beenden", null, (_, _) =>
        {
            _wirklichBeenden = true;
            Close();
        });
        symbol.ContextMenuStrip = menue;

        return symbol;
    }

    /// <summary>
    /// Called from the tray icon and, through the dispatcher, when another program start wakes this
    /// one.
    /// </summary>
    public void HoleAusDerLeiste()
    {
        Show();
        // Show alone would leave a minimised window minimised, so the state is restored
        // explicitly.
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();

        if (_symbol != null) _symbol.Visible = false;
    }
}
