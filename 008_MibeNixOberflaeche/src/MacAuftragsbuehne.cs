using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using IO = System.IO;
using MibeNix.Ansage;
using Avalonia.Threading;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Fahrt;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using MibeNix.Services;

namespace MibeNix.Oberflaeche;

/// <summary>
/// Die Auftragsbühne der Mac-Oberfläche: Abfrage- und Meldungsbild über den Avalonia-Dialog
/// <see cref="Auftragsunterschrift"/> und die mac-Ansage über <c>say</c>.
/// </summary>
public sealed class MacAuftragsbuehne : IAuftragsbuehne
{
    private readonly MacProfileinstellungen _einstellungen;
    private Auftragsunterschrift? _abfrage;
    private Process? _ansage;

    public MacAuftragsbuehne(MacProfileinstellungen einstellungen) => _einstellungen = einstellungen;

    /// <summary>Die Ansagestimme zur Schlüsselnummer: <c>Flo</c> für die männliche, sonst <c>Anna</c>.</summary>
    private string Stimme => Ansagestimmen.AusNummer(_einstellungen.Ansagestimmenummer) is not Ansagestimme.Maennlich
        ? "Anna" : "Flo (Deutsch (Deutschland))";

    public void ZeigeAnnahme(TelemetrieStand stand, string fahrer, Action annehmen) =>
        Dispatcher.UIThread.Post(() => _abfrage = Auftragsunterschrift.ZeigeAnnahme(stand, fahrer, annehmen));

    public void ZeigeAbgabe(JobRow zeile, bool bemerkungPflicht, Action<Ablieferbestaetigung>? bestaetigen) =>
        Dispatcher.UIThread.Post(() => Auftragsunterschrift.ZeigeAbgabe(zeile, bemerkungPflicht, bestaetigen));

    public void SchliesseAbfrage() =>
        Dispatcher.UIThread.Post(() => { _abfrage?.Close(); _abfrage = null; });

    public void Sag(string text)
    {
        if (_einstellungen.AnsagenAn) Probe(text);
    }

    /// <summary>Die laufende Ansage beenden — samt ihrer <c>say</c>-Kinder, sonst spricht die alte Ansage in
    /// die neue hinein. Stumm, wer nicht mehr da ist.</summary>
    private void Beende()
    {
        if (_ansage is { HasExited: false })
        {
            // Killing only the shell would leave say or afplay running, so its children are ended
            // first, with at most half a second of waiting.
            using var pkill = Process.Start(new ProcessStartInfo("pkill", ["-P", _ansage.Id.ToString()]) { UseShellExecute = false });
            pkill?.WaitForExit(500);
            _ansage.Kill();
        }
    }

    /// <summary>
    /// The process can exit between the check and the kill, which throws InvalidOperationException;
    /// that is swallowed.
    /// </summary>
    public void Schweig() { try { Beende(); } catch (InvalidOperationException) { } }

    /// <summary>Die Ansage mit <c>say</c> synthetisieren, mit <c>afplay</c> abspielen und die Datei wegräumen,
    /// mit dem Text als Argument statt in die Shell-Zeile eingewoben: der Ansagetext kann Anführungszeichen enthalten.</summary>
    public void Probe(string text)
    {
        try
        {
            Beende();
            // The old handle is released before _ansage is replaced.
            _ansage?.Dispose();
            var aiff = IO.Path.Combine(IO.Path.GetTempPath(), $"ps-ansage-{Guid.NewGuid():N}.aiff");
            var p = new ProcessStartInfo("/bin/sh") { UseShellExecute = false };
            p.ArgumentList.Add("-c");
            // The rm runs after the semicolon, so the temporary file is removed even when say or
            // afplay fails.
            p.ArgumentList.Add("say -v \"$1\" -o \"$2\" \"$3\" && afplay -v \"$4\" \"$2\"; rm -f \"$2\"");
            // This fills $0 for sh, so the next arguments become $1 to $4.
            p.ArgumentList.Add("ps");
            p.ArgumentList.Add(Stimme);
            p.ArgumentList.Add(aiff);
            p.ArgumentList.Add(text);
            // Volume is a percentage turned into a factor for afplay, e.g. 75 becomes "0.75", with
            // a dot whatever the locale.
            p.ArgumentList.Add((_einstellungen.Ansagelautstaerke / 100.0).ToString("0.00", CultureInfo.InvariantCulture));
            _ansage = Process.Start(p);
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException) { }
    }

    // Die Statusmeldungen der Bühne zeigt das mac-Gesicht nicht.
    public void Gestartet() { }

    public void Fortgesetzt(string fracht, string strecke) { }

    public void Abgeliefert() { }

    public void Abgebrochen() { }

    public void Pausiert() { }

    public void Fehler(string grund) { }

    public void Sperrmeldung(string titel, string grund) { }

    public void SperrmeldungWeg() { }

    public void Bewerbung(string bewerber, string nachricht) { }
}
