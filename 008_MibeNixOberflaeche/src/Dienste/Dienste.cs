/*
 * Adapts the app's services to Avalonia and the desktop: a dispatcher timer repeats a step, the
 * entry assembly supplies a version string, notice, news and advent-calendar windows open over the
 * main window, and notification sounds play through afplay on macOS. The main window is looked up
 * from the desktop lifetime on every call, so the helpers still work, unparented, when it is
 * missing or hidden. The sound helper keeps one static cached temp-file path across calls.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using MibeNix.Oberflaeche.Views;
using MibeNix.Services;
using MibeNix.ViewModels;
using System.Diagnostics;
using System.IO;

namespace MibeNix.Oberflaeche.Dienste;

/// <summary>
/// Die System-Uhr zum Takt für den Anzeiger.
/// </summary>
public sealed class AvaloniaTakt : ITakt
{
    private DispatcherTimer? _uhr;

    public void Starte(TimeSpan abstand, Action schritt)
    {
        // Stops any running timer first, so repeated calls leave only one timer ticking; the step
        // runs on the UI thread via the dispatcher.
        Stoppe();
        _uhr = new DispatcherTimer(DispatcherPriority.Normal) { Interval = abstand };
        _uhr.Tick += (_, _) => schritt();
        _uhr.Start();
    }

    public void Stoppe()
    {
        _uhr?.Stop();
        _uhr = null;
    }
}

public static class Fassungstext
{
    /// <summary>
    /// Major.Minor.Build der gestarteten Anwendung.
    /// </summary>
    public static string Jetzt
    {
        get
        {
            Version v = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0);
            return $"{v.Major}.{v.Minor}.{v.Build}";
        }
    }
}

/// <summary>
/// Zeigt Hinweis-, Neuigkeiten- und Adventskalenderfenster an.
/// </summary>
public sealed class Hinweisgeber : IHinweisgeber
{
    // Im Desktop-Betrieb das Hauptfenster.
    private static Avalonia.Controls.Window? Hauptfenster
        => (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

    public async Task ZeigeAsync(string titel, string text)
    {
        Hinweisfenster fenster = new(titel, text);
        Avalonia.Controls.Window? eltern = Hauptfenster;
        // A modal dialog needs a visible owner; without one the window opens modeless and the
        // returned task completes at once rather than when the window closes.
        if (eltern is not null && eltern.IsVisible)
        {
            await fenster.ShowDialog(eltern);
        }
        else
        {
            fenster.Show();
        }
    }

    public async Task ZeigeNeuigkeitAsync(NeuigkeitViewModel neuigkeit)
    {
        Neuigkeitenfenster fenster = new(neuigkeit);
        Avalonia.Controls.Window? eltern = Hauptfenster;
        if (eltern is not null && eltern.IsVisible)
        {
            await fenster.ShowDialog(eltern);
        }
        else
        {
            fenster.Show();
        }
    }

    public async Task ZeigeAdventskalenderAsync(AdventskalenderViewModel kalender)
    {
        Adventskalenderfenster fenster = new(kalender);
        Avalonia.Controls.Window? eltern = Hauptfenster;
        if (eltern is not null && eltern.IsVisible)
        {
            await fenster.ShowDialog(eltern);
        }
        else
        {
            fenster.Show();
        }
    }

    /// <summary>
    /// Wartet, bis das Hauptfenster aktiv ist.
    /// </summary>
    public Task WarteBisVornAsync()
    {
        Avalonia.Controls.Window? fenster = Hauptfenster;
        // Completes immediately when there is no main window or it is already active; otherwise
        // the task stays pending until the next Activated event.
        if (fenster is null || fenster.IsActive)
        {
            return Task.CompletedTask;
        }
        TaskCompletionSource vorn = new();
        // Einmalig: der Handler meldet sich nach der ersten Aktivierung ab.
        EventHandler? beiAktivierung = null;
        beiAktivierung = (_, _) =>
        {
            fenster.Activated -= beiAktivierung;
            vorn.TrySetResult();
        };
        fenster.Activated += beiAktivierung;
        return vorn.Task;
    }
}

public sealed class MacSignalton : ISignalton
{
    private static string? _pling;

    public void Meldung()
        => Spiele(Pling());

    private static string Pling()
    {
        // Reuses the cached temp file only while it still exists, so a deleted file is written
        // again on the next call.
        if (_pling is not null && File.Exists(_pling))
        {
            return _pling;
        }
        string datei = Path.Combine(Path.GetTempPath(), "mibenix-benachrichtigung.wav");
        // If writing fails, the built-in Glass sound is returned and nothing is cached, so the
        // next call tries writing again.
        try
        {
            File.WriteAllBytes(datei, Benachrichtigungston.Wav());
            _pling = datei;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return "/System/Library/Sounds/Glass.aiff"; }
        return datei;
    }

    public void Ticketmeldung()
        => Spiele("/System/Library/Sounds/Hero.aiff");

    // afplay ist die Bordmittel-Schnittstelle auf dem Mac; auf jedem anderen
    // Betriebssystem bleibt die Meldung still.
    private static void Spiele(string datei)
    {
        // A missing file is skipped silently instead of being handed to afplay.
        if (!OperatingSystem.IsMacOS() || !File.Exists(datei))
        {
            return;
        }

        // The process is not waited on; disposing it only releases the handle while playback
        // continues, and a failed start is swallowed.
        try
        {
            ProcessStartInfo start = new("afplay")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            // Sets the volume to 0.6, then passes the path as its own argument so spaces need no
            // quoting.
            start.ArgumentList.Add("-v");
            start.ArgumentList.Add("0.6");
            start.ArgumentList.Add(datei);
            using Process? prozess = Process.Start(start);
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException) { }
    }
}
