using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Was im Programm an Fehlern anfaellt.</summary>
public sealed class Fehlerbild
{
    /// <summary>Die letzten 24 Stunden</summary>
    public int Tag { get; init; }

    /// <summary>Die letzten sieben Tage</summary>
    public int Woche { get; init; }

    /// <summary>Zur Anzeige unter der neuesten Meldung</summary>
    public string Kopfzeile => $"{Tag} in 24 Stunden · {Woche} in sieben Tagen";

    /// <summary>
    /// Newest reported errors shown to admins.
    /// </summary>
    public IReadOnlyList<Fehlerzeile> Neueste { get; init; } = [];

    /// <summary>Was je Bereich, Aktion und Art am haeufigsten vorgekommen ist</summary>
    public IReadOnlyList<Fehlergruppe> Haeufigste { get; init; } = [];

    /// <summary>Welche Fassungen unter den Nutzern verbreitet sind; „Noch nicht gemeldet" steht fuer Nutzer ohne Fassung.</summary>
    public IReadOnlyList<Fassungsverteilung> Fassungen { get; init; } = [];

    /// <summary>
    /// Empty depends on the newest entries alone, even if counters or groups hold data.
    /// </summary>
    public bool Leer => Neueste.Count == 0;
}
