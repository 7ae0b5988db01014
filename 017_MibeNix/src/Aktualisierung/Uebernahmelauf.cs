using MibeNix.Services;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Das Einspielen des Updates mit Updatefenster.
/// </summary>
public static class Uebernahmelauf
{
    /// <summary>
    /// Wie lange das Fenster nach dem Erfolg stehen bleibt
    /// </summary>
    static readonly TimeSpan Nachlauf = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Wie lange das Fenster nach einem Fehler stehen bleibt; die bisherige
    /// Fassung ist dann zurückgestellt
    /// </summary>
    static readonly TimeSpan Fehlernachlauf = TimeSpan.FromSeconds(8);

    /// <returns>0 bei Erfolg, 1 wenn das Update nicht ging (die bisherige
    /// Fassung ist dann wieder da und startet)</returns>
    public static async Task<int> FuehreAsync(Uebernahmeauftrag auftrag)
    {
        var anzeige = new Updateanzeige
        {
            Fassung = auftrag.Fassung.Length > 0 ? $"Version {auftrag.Fassung}" : "Update",
            Ueberschrift = "Die neue Version wird eingespielt",
            StatusText = "Die Dateien werden geprüft…"
        };
        // The window is shown before the work starts, so the user sees feedback while the program
        // is still closing.
        Updatefenster fenster = await Updatefenster.ZeigeAsync(anzeige);

        // Jede Meldung kommt über Progress auf den Faden des Fensters,
        // die Arbeit läuft auf einem Arbeitsfaden
        var meldungen = new Progress<Tauschmeldung>(anzeige.Uebernimm);
        // Runs on the thread pool so that the sleeps and retries in Paketuebernahme do not block
        // the window.
        int ergebnis = await Task.Run(() => Paketuebernahme.Fuehre(auftrag, meldungen));

        // The window stays up longer after a failure so that the error text can be read.
        await Task.Delay(ergebnis == 0 ? Nachlauf : Fehlernachlauf);
        fenster.Close();
        return ergebnis;
    }
}
