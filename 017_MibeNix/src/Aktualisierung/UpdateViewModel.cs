using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Updates;
using MibeNix.Services;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Hier entscheidet sich, wie ein Update bei diesem Nutzer läuft. Gibt es ein Paket oder
/// Einzeldateien zu diesem Stand, übernimmt eine kleine Kopie der App die Erneuerung. Ohne
/// Paket wird die ganze Einrichtung geladen und gestartet.
/// </summary>
public sealed partial class UpdateViewModel : ObservableObject
{
    private readonly UpdateService _updates;

    /// <summary>Wie lange beim Start höchstens auf die Antwort des Servers gewartet wird.</summary>
    private static readonly TimeSpan Startfrist = TimeSpan.FromSeconds(2);

    public UpdateViewModel(UpdateService updates)
    {
        _updates = updates;
        Anzeige = new Updateanzeige();
    }

    /// <summary>Das, was im Updatefenster zu lesen steht.</summary>
    public Updateanzeige Anzeige { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Symboltext))]
    public partial UpdateInfo? Info { get; set; }

    [ObservableProperty] public partial bool HatUpdate { get; set; }

    [ObservableProperty] public partial bool Laeuft { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Symboltext))]
    public partial bool Bereit { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Symboltext))]
    public partial double Vorladeanteil { get; set; }

    /// <summary>Der Text, der in der obersten Leiste erscheint.</summary>
    public string Symboltext => Info is null ? "" : Bereit
        ? $"Version {Info.Version} ist bereit. Klicken zum Aktualisieren."
        : $"Version {Info.Version} wird geladen ({Vorladeanteil:P0}). Klicken zum Aktualisieren.";

    /// <summary>
    /// Geht der kurze Weg überhaupt? Er gilt, wenn es ein Paket oder Einzeldateien gibt und
    /// kein Fehler aus einem früheren Update vorliegt.
    /// </summary>
    private static bool Kurzweg(UpdateInfo info)
        => (info.HatPaket || info.HatEinzeldateien) && Updatefehler.Letzter is null;

    /// <summary>
    /// Schaut nach einem neueren Stand und lädt ihn schon im Hintergrund herunter, damit er
    /// zum Einspielen bereitliegt, wenn der Nutzer auf den Knopf drückt.
    /// </summary>
    public async Task PruefeAsync()
    {
        // Guards both before and after the server call: an install may have started while the
        // search was awaited, and swapping Info or restarting the preload then would pull the
        // ground from under the running handover.
        if (Laeuft) return;
        var neu = await _updates.SucheAsync();
        if (neu is null || Laeuft) return;

        var bisher = Info;
        // The same version with the same checksum is already being preloaded or ready, so the
        // download is not restarted; a changed checksum under the same version counts as new.
        if (bisher is not null && bisher.Version == neu.Version && bisher.Sha256 == neu.Sha256)
            return;

        Info = neu;
        HatUpdate = true;
        LadeVor(neu);
    }

    /// <summary>Bricht ein laufendes Vorladen ab, sobald ein neues beginnt.</summary>
    private CancellationTokenSource? _vorladen;

    /// <summary>Der fertig geladene Inhalt. Er bleibt dieser Instanz, bis er eingespielt ist.</summary>
    private Task<Paketstand?>? _vorrat;

    /// <summary>Der beim Vorladen schon bereitgelegte Helferordner, sonst null.</summary>
    private string? _helferordner;

    /// <summary>Die Fehlermeldung des letzten Vorladens, leer ohne Fehler.</summary>
    private string _vorladefehler = "";

    private void LadeVor(UpdateInfo info)
    {
        // Cancels the previous preload before resetting state, so a late result of the old run can
        // only end as a cancellation and leaves no error text behind.
        _vorladen?.Cancel();
        _vorladen = new CancellationTokenSource();

        Bereit = false;
        Vorladeanteil = 0;
        _vorladefehler = "";
        _helferordner = null;
        Anzeige.Fassung = "Version " + info.Version;
        Anzeige.Dateien.Clear();
        // The task is kept rather than awaited; FuehreAsync awaits it later, so the download runs
        // while the app keeps starting.
        _vorrat = LadeVorAsync(info, _vorladen.Token);
    }

    private async Task<Paketstand?> LadeVorAsync(UpdateInfo info, CancellationToken ct)
    {
        try
        {
            var anteil = new Progress<double>(teil =>
            {
                Vorladeanteil = teil;
                Anzeige.Anteil = teil;
            });

            if (Kurzweg(info))
            {
                var vorrat = Zwischenlager.Vorrat(info.Version, info.Sha256);
                var dateien = new Progress<Dateimeldung>(Anzeige.Lade);
                // The preload folder is keyed on version and checksum, so a later run for the same
                // release finds the same folder again.
                var stand = await Task.Run(() => new Paketlader().HoleAsync(info, anteil, ct, vorrat, dateien), ct);
                // Preparing the helper folder here means the handover later only starts it;
                // UebergibAsync prepares it itself if this is still null.
                _helferordner = await Task.Run(() => Paketlader.Helferordner(stand, null), ct);
                Bereit = true;
                return stand;
            }

            // On the long path the result is not kept: null is returned, and FuehreAsync then
            // takes the setup path, which downloads again through LadeHerunterAsync.
            await Task.Run(() => _updates.LadeHerunterAsync(info, anteil, ct), ct);
            Bereit = true;
        }
        catch (Exception ex)
        {
            // A cancellation stems from a newer preload replacing this one, so it is not reported
            // as a failure.
            _vorladefehler = ex is OperationCanceledException ? "" : ex.Message;
        }
        return null;
    }

    [RelayCommand]
    private async Task InstalliereAsync()
    {
        var info = Info;
        if (info is null || Laeuft) return;
        Laeuft = true;

        var haupt = Application.Current?.MainWindow;
        haupt?.Hide();

        // On success the app is already shutting down, so the main window stays hidden; only a
        // failure brings it back.
        if (await FuehreAsync(info, "Zurück zur App")) return;

        Laeuft = false;
        haupt?.Show();
        haupt?.Activate();
    }

    /// <summary>
    /// Schaut beim Start nach einem neueren Stand. Kommt keiner, oder der Server meldet sich
    /// nicht rechtzeitig, startet die Einrichtung ganz normal.
    /// </summary>
    public async Task<bool> AktualisiereBeimStartAsync()
    {
        // Inside the build folder no update check runs at startup.
        if (UpdateService.AusDemBauordner) return false;

        UpdateInfo? info;
        try
        {
            // The search is limited to Startfrist, two seconds; a timeout lands in the catch and
            // startup continues without an update.
            using var frist = new CancellationTokenSource(Startfrist);
            info = await _updates.SucheAsync(frist.Token);
        }
        catch (Exception)
        {
            return false;
        }
        if (info is null) return false;

        Info = info;
        HatUpdate = true;
        Laeuft = true;
        LadeVor(info);

        // Laeuft stays true during the whole run so that PruefeAsync and InstalliereAsync cannot
        // start a second one.
        var weiter = await FuehreAsync(info, "Ohne Update starten");
        Laeuft = false;
        return weiter;
    }

    /// <summary>
    /// Das ganze Verfahren, aus dem Updatefenster heraus durchgefahren. <b>true</b>, wenn die
    /// Übergabe geklappt hat und die App beendet wird.
    /// </summary>
    private async Task<bool> FuehreAsync(UpdateInfo info, string ausweg)
    {
        Anzeige.NeuerLauf(ausweg);
        Anzeige.Anteil = Vorladeanteil;
        Anzeige.Ueberschrift = "Die neue Version wird geladen";
        Anzeige.StatusText = Bereit ? "Alles ist schon geladen." : "Die Dateien werden geprüft…";
        var fenster = Updatefenster.Zeige(Anzeige);

        try
        {
            // Läuft das Vorladen schon, wird hier nur noch auf sein Ergebnis gewartet.
            if (_vorrat is null) LadeVor(info);
            // A null stand means the long path or a failed preload; both lead to
            // UebergibSetupAsync.
            var stand = _vorrat is null ? null : await _vorrat;

            if (stand is not null ? await UebergibAsync(info, stand) : await UebergibSetupAsync(info))
                return true;
        }
        catch (Exception ex)
        {
            Anzeige.FehlerText = "Das Update ging nicht: " + ex.Message;
        }

        // An exception text takes precedence; otherwise the preload error is shown, and without
        // either a generic message.
        if (Anzeige.FehlerText.Length == 0)
            Anzeige.FehlerText = _vorladefehler.Length > 0
                ? "Das Update ging nicht: " + _vorladefehler
                : "Das Update ging nicht.";
        // The window stays open until the user closes it, so the error stays readable before the
        // app carries on.
        await Anzeige.Geschlossen;
        fenster.Close();
        return false;
    }

    /// <summary>
    /// Die kurze Seite. Die eigene Kopie wird vorbereitet und gestartet. Zeigt sie ihr Fenster,
    /// beendet sich die App, sonst geht es mit dem ganzen Setup weiter.
    /// </summary>
    private async Task<bool> UebergibAsync(UpdateInfo info, Paketstand stand)
    {
        Anzeige.Ueberschrift = "Das Update wird vorbereitet";
        Anzeige.StatusText = "Die App wird für das Einspielen bereitgelegt…";
        if (_helferordner is null) Anzeige.Anteil = 0;

        var anteil = new Progress<double>(teil => Anzeige.Anteil = teil);
        var helfer = _helferordner
            ?? await Task.Run(() => Paketlader.Helferordner(stand, anteil));
        _updates.MerkeStand(info);

        Anzeige.StatusText = Paketlader.BrauchtRechte(Paketlader.Zielordner)
            ? "Bitte die Abfrage von Windows bestätigen…"
            : "Das Einspielen startet…";
        using var uebergabe = Paketlader.Starte(stand, helfer, info.Version);
        // If the helper copy shows no window, the full setup is tried as a fallback instead of
        // giving up.
        if (!await uebergabe.WarteAufFensterAsync()) return await UebergibSetupAsync(info);

        // Only after the helper window has appeared does the app end, so the update is never left
        // without a visible process.
        Application.Current?.Shutdown();
        return true;
    }

    private static readonly TimeSpan Setupfrist = TimeSpan.FromMinutes(3);

    private static readonly TimeSpan Takt = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Die andere Seite. Das ganze Setup wird geladen und gestartet. Die App beendet sich erst,
    /// wenn die Installation einen Fortschritt meldet. Meldet sie einen Fehler oder innerhalb der
    /// Frist gar nichts, schlägt das Update fehl.
    /// </summary>
    private async Task<bool> UebergibSetupAsync(UpdateInfo info)
    {
        Anzeige.Ueberschrift = "Die ganze Version wird geladen";
        Anzeige.StatusText = "Das kurze Update geht hier nicht, es wird die vollständige Installation geladen…";
        Anzeige.Anteil = 0;

        var setupanteil = new Progress<double>(teil => Anzeige.Anteil = teil);
        // No cancellation token is passed: once the user is on this path, the download runs to
        // completion.
        var datei = await Task.Run(() =>
            _updates.LadeHerunterAsync(info, setupanteil));

        _updates.MerkeStand(info);
        Anzeige.StatusText = "Die Installation startet. Bitte die Abfrage von Windows bestätigen…";

        var fortschritt = UpdateService.StarteInstaller(datei, UpdateService.Kanal(false));
        var bis = DateTime.UtcNow + Setupfrist;
        // Polls every 250 ms for up to three minutes; the app only ends once the installer reports
        // progress, and a reported error or silence aborts with an exception that FuehreAsync
        // shows.
        while (UpdateService.LiesFortschritt(fortschritt).Count == 0)
        {
            var fehler = UpdateService.LiesFehler(fortschritt);
            if (fehler is not null && fehler.Length > 0)
                throw new InvalidOperationException(fehler);
            if (DateTime.UtcNow > bis)
                throw new InvalidOperationException("Die Installation hat sich nicht gemeldet.");
            await Task.Delay(Takt);
        }

        Application.Current?.Shutdown();
        return true;
    }
}
