/*
 * Serves as the view model behind the update window. It holds the file rows, the overall fraction,
 * the status and error texts, and a close signal. Lade takes download messages and Uebernimm takes
 * swap messages: a message carrying a list rebuilds the rows through Zeige, and any other message
 * updates a single row. NeuerLauf should come before each run so that Geschlossen hands out a
 * fresh task.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Updates;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Was das Updatefenster anzeigt: die Liste der Dateien, den Fortschritt, den Status und einen Fehler, falls einer auftritt.
/// </summary>
public sealed partial class Updateanzeige : ObservableObject
{
    /// <summary>Die Aufbereitung wartet hierauf, statt das Fenster selbst zu schliessen.</summary>
    private TaskCompletionSource _schliessen = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public ObservableCollection<DateiSchritt> Dateien { get; } = [];

    [ObservableProperty] private string _fassung = "Update";
    [ObservableProperty] private string _ueberschrift = "Die neue Version wird geladen";
    [ObservableProperty] private string _statusText = "";
    [ObservableProperty] private string _umfang = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatFehler))]
    private string _fehlerText = "";

    [ObservableProperty] private double _anteil;
    [ObservableProperty] private string _aktuell = "";
    [ObservableProperty] private string _ausweg = "Schließen";

    public bool HatFehler => FehlerText.Length > 0;

    public Task Geschlossen => _schliessen.Task;

    public void NeuerLauf(string ausweg)
    {
        // A completed TaskCompletionSource cannot be reset, so each run gets a new one; code that
        // read Geschlossen before this call keeps awaiting the previous run's task.
        _schliessen = new(TaskCreationOptions.RunContinuationsAsynchronously);
        Ausweg = ausweg;
        FehlerText = "";
        Anteil = 0;
    }

    /// <summary>
    /// TrySetResult lets repeated clicks on the close button pass without throwing once the task is
    /// already completed.
    /// </summary>
    [RelayCommand]
    private void Schliesse() => _schliessen.TrySetResult();

    /// <summary>Baut die Liste aller Dateien mit dem gegebenen Zustand neu auf und fasst ihren Umfang zusammen.</summary>
    public void Zeige(IReadOnlyList<Aenderung> aenderungen, string zustand)
    {
        Dateien.Clear();
        foreach (var aenderung in aenderungen)
        {
            Dateien.Add(new DateiSchritt(aenderung.Name, DateiSchritt.Groessentext(aenderung.Groesse), aenderung.Pfad)
            {
                Zustand = zustand,
            });
        }

        var summe = DateiSchritt.Groessentext(aenderungen.Sum(aenderung => aenderung.Groesse));
        // With zero changes the text ignores the size sum entirely.
        Umfang = aenderungen.Count switch
        {
            0 => "Alles ist schon aktuell",
            1 => $"1 Datei, {summe}",
            _ => $"{aenderungen.Count} Dateien, {summe}",
        };
    }

    public void Lade(Dateimeldung meldung)
    {
        if (meldung.Liste is { } liste)
        {
            Zeige(liste, "wartet");
            StatusText = "Die geänderten Dateien werden geladen…";
            return;
        }

        // Rows are matched by path, and the first match wins; a message for an unknown path
        // changes nothing.
        var schritt = Dateien.FirstOrDefault(datei => datei.Pfad == meldung.Pfad);
        if (schritt is null)
            return;
        schritt.Anteil = meldung.Anteil;
        // Any fraction of 1 or more counts as finished.
        schritt.Fertig = meldung.Anteil >= 1;
        schritt.Zustand = schritt.Fertig ? "geladen" : $"lädt {meldung.Anteil:P0}";
        Aktuell = "Gerade: " + schritt.Name + " · " + schritt.Zustand;
    }

    public void Uebernimm(Tauschmeldung meldung)
    {
        if (meldung.Liste is { } liste)
            Zeige(liste, "wartet");

        // Empty text leaves both status and error untouched, and an earlier error text stays until
        // NeuerLauf clears it.
        if (meldung.Text.Length > 0)
        {
            if (meldung.Fehler)
                FehlerText = meldung.Text;
            else
                StatusText = meldung.Text;
        }

        // An index outside the rows, such as -1, means no particular file; then only a positive
        // fraction moves the overall bar directly.
        if (meldung.Datei >= 0 && meldung.Datei < Dateien.Count)
        {
            var schritt = Dateien[meldung.Datei];
            schritt.Anteil = meldung.Anteil;
            schritt.Fertig = meldung.Anteil >= 1;
            schritt.Zustand = schritt.Fertig ? "eingespielt" : $"wird eingespielt {meldung.Anteil:P0}";
            Aktuell = $"Gerade: {schritt.Name} · {schritt.Zustand} · {meldung.Datei + 1} von {Dateien.Count}";
            // Finished files count whole, plus the current file's share, so index 2 of 4 rows at
            // 0.5 gives (2 + 0.5) / 4 = 0.625.
            Anteil = (meldung.Datei + meldung.Anteil) / Dateien.Count;
        }
        else if (meldung.Anteil > 0)
        {
            Anteil = meldung.Anteil;
        }
    }
}
