/*
 * Switches the app between the regular and the Open Beta channel while a progress window shows
 * each step. It asks UpdateService for the newest release of the target channel and stops early if
 * there is none or the app already runs in that channel. Otherwise it downloads the installer,
 * records the release, launches the installer and shuts this app down. Errors appear in the
 * window, and the beta preference is reset to the channel that was being left.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using MibeNix.Aktualisierung;
using MibeNix.Services;

namespace MibeNix.Aktualisierung;

public sealed class Kanalwechsel
{
    private readonly UpdateService _updates;
    private readonly Einstellungen _einstellungen;
    /// <summary>
    /// Set for the whole run of WechsleAsync, so a second call made while one is still running
    /// returns false without opening another window.
    /// </summary>
    private bool _laeuft;
    public Kanalwechsel(UpdateService updates, Einstellungen einstellungen)
    {
        _updates = updates;
        _einstellungen = einstellungen;
    }
    public async Task<bool> WechsleAsync(bool nachBeta)
    {
        if (_laeuft)
        {
            return false;
        }
        _laeuft = true;
        Umstiegsfenster fenster = new Umstiegsfenster(nachBeta);
        Window? hauptfenster = Application.Current?.MainWindow;
        // WPF rejects an Owner window that has never been shown, so the main window is used as
        // owner only once it has loaded.
        if (hauptfenster != null && hauptfenster.IsLoaded)
        {
            fenster.Owner = hauptfenster;
        }
        fenster.Show();
        try
        {
            fenster.ZeigeSchritt("Es wird nachgesehen, welche Fassung bereitsteht.");
            MibeNix.Contracts.Updates.UpdateInfo? info = await _updates.HoleKanalAsync(nachBeta);
            if (info == null)
            {
                fenster.ZeigeFehler("Für diesen Kanal steht gerade keine Fassung bereit.");
                await WarteKurzAsync(fenster);
                return false;
            }
            // The app already runs from the requested channel's folder, so nothing is downloaded
            // and the call counts as success.
            if (UpdateService.LaeuftInDerBeta() == nachBeta)
            {
                fenster.ZeigeSchritt(nachBeta ? ("Du bist schon in der Open Beta, Fassung " + info.Version + ".") : ("Du bist schon in der gewohnten App, Fassung " + info.Version + "."));
                fenster.Fortschritt.Report(1.0);
                await WarteKurzAsync(fenster);
                return true;
            }
            fenster.ZeigeSchritt("Fassung " + info.Version + " wird geladen. Deine Daten bleiben erhalten.");
            string installer = await _updates.LadeHerunterAsync(info, fenster.Fortschritt);
            fenster.ZeigeSchritt(nachBeta ? "Die Open Beta wird eingerichtet. Sie startet gleich, diese App schließt sich." : "Die gewohnte App wird eingerichtet. Sie startet gleich, die Beta schließt sich.");
            fenster.Fortschritt.Report(1.0);
            // Recorded before the installer starts, because the app shuts itself down right
            // afterwards.
            _updates.MerkeStand(info);
            UpdateService.StarteInstaller(installer, nachBeta);
            await BeendeDieseAppAsync(fenster);
            return true;
        }
        catch (Exception fehler)
        {
            // Puts the preference back on the channel the user was leaving; for example, a failed
            // switch to the beta stores false.
            _einstellungen.Vorabversionen = !nachBeta;
            fenster.ZeigeFehler(fehler.Message);
            await WarteKurzAsync(fenster);
            return false;
        }
        finally
        {
            _laeuft = false;
        }
    }
    private static async Task BeendeDieseAppAsync(Window fenster)
    {
        await Task.Delay(TimeSpan.FromSeconds(2.0));
        try
        {
            fenster.Close();
        }
        catch (InvalidOperationException)
        {
        }
        Application.Current?.Shutdown();
    }
    private static async Task WarteKurzAsync(Window fenster)
    {
        // Six seconds give the user time to read the last message, and an
        // InvalidOperationException from Close is ignored.
        await Task.Delay(TimeSpan.FromSeconds(6.0));
        try
        {
            fenster.Close();
        }
        catch (InvalidOperationException)
        {
        }
    }
}
