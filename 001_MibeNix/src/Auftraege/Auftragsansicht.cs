using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftraege;

/// <summary>Welchen Anteil der eingelesenen Aufträge eine Ansicht zeigt.</summary>
public enum Statusansicht
{
    /// <summary>
    /// Shows every loaded job without filtering by status.
    /// </summary>
    Alle,
    NurOffene,
    /// <summary>Was gerade am Spielstand hängt.</summary>
    InFahrt,
}

/// <summary>
/// Die Oberfläche, die zu den Aufträgen gehört: Liste, Belegwahl und Zettel.
/// </summary>
public interface IAuftragsoberflaeche
{
    /// <summary>Baut eine gefilterte Liste über alle Aufträge.</summary>
    IAuftragsliste Liste(ObservableCollection<Auftragskarte> alle, Predicate<Auftragskarte> filter);

    Task<string?> WaehleBelegAsync();

    /// <summary>
    /// Shows a sample of the delivery note for one row.
    /// </summary>
    void ZeigeZettelprobe(JobRow zeile);

    /// <summary>
    /// Returns the note as an object that the UI can display.
    /// </summary>
    object Zettel(JobRow zeile, Ablieferprotokoll protokoll);
}

/// <summary>Eine gefilterte Liste der Aufträge.</summary>
public interface IAuftragsliste
{
    IEnumerable Eintraege { get; }
    bool IsEmpty { get; }
    /// <summary>
    /// Re-applies the filter after entries have changed.
    /// </summary>
    void Refresh();
}
