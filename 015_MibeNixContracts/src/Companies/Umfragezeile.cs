using System;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Umfrage in der Auswahlliste der Umfrageauswertung: Titel, ob sie
/// noch läuft, Beginn und die Anzahl Antworten. Die Anzeigetexte liefern
/// <see cref="Stand" />, <see cref="Antwortentext" />,
/// <see cref="Datumtext" /> und <see cref="Auswahltext" />.
/// </summary>
public sealed record Umfragezeile(
    /// <summary>
    /// Die Umfrage-Id.
    /// </summary>
    int Id,
    /// <summary>
    /// Der Titel der Umfrage.
    /// </summary>
    string Titel,
    /// <summary>
    /// Ob die Umfrage noch läuft; False heißt geschlossen.
    /// </summary>
    bool Aktiv,
    /// <summary>
    /// Wann die Umfrage erstellt wurde.
    /// </summary>
    DateTime ErstelltAm,
    /// <summary>
    /// Wie viele Antworten bisher zur Umfrage eingegangen sind.
    /// </summary>
    int Antworten)
{
    /// <summary>
    /// «läuft» oder «geschlossen»: der Stand der Zeile.
    /// </summary>
    public string Stand => Aktiv ? "läuft" : "geschlossen";

    /// <summary>
    /// Die Antwortenzahl als Wort: «eine Antwort» oder «12 Antworten».
    /// </summary>
    public string Antwortentext => Antworten == 1 ? "eine Antwort" : $"{Antworten} Antworten";

    /// <summary>
    /// Das Beginn-Datum in Ortszeit.
    /// </summary>
    public string Datumtext => $"seit {ErstelltAm.ToLocalTime():dd.MM.yyyy}";

    /// <summary>
    /// Der Auswahltext: der Titel, bei laufender Umfrage mit Markierung.
    /// </summary>
    public string Auswahltext => Aktiv ? $"{Titel} (läuft)" : Titel;
}
