/*
 * Appends pipe-separated lines (kind|text|number|total) to a progress file named by a path. Bereit
 * also sets a named event derived from that path. With a null or blank path, every call does
 * nothing.
 */
using System.IO;
using System.Text;
using System.Threading;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Der eingespielte Teil schreibt Zeilen in die Datei, die der Prozess übergibt,
/// das Fenster bleibt auf dem Laufenden
/// </summary>
public sealed class Fortschrittsmelder
{
    private string? datei;

    public Fortschrittsmelder(string? datei)
    {
        this.datei = datei;
    }

    public void Schritt(string name, int nummer, int gesamt)
        => Schreibe($"FILE|{name}|{nummer}|{gesamt}");

    public void Fehler(string text)
        => Schreibe($"FEHLER|{text}|0|0");

    public void Bereit()
    {
        Schreibe("BEREIT|Fenster offen|0|0");
        if (string.IsNullOrWhiteSpace(datei)) return;
        // The event is set only if another process has already created it; otherwise nothing is
        // signalled.
        if (EventWaitHandle.TryOpenExisting(Uebergabe.Signalname(datei), out EventWaitHandle? melder))
            using (melder) melder.Set();
    }

    private void Schreibe(string zeile)
    {
        if (string.IsNullOrWhiteSpace(datei)) return;
        // IO and access errors are swallowed, so a failed report never stops the caller.
        try { File.AppendAllText(datei, zeile + '\n', Encoding.UTF8); }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException) { }
    }
}
