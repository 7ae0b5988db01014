/*
 * Builds the list of check points shown under a request and folds them into one traffic-light
 * level. Fuer reads the request's type, its trimmed new name, NameVergeben and Aenderungen. It
 * adds one Antragspruefpunkt per check, using the length limits and day window from Antragsregeln.
 * Ampel then takes the highest level, so a single Schlecht point outweighs any number of Gut ones.
 * Academy requests get no points at all, which leaves their Ampel at Gut.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>Eine Zeile in der Prueffarbe unter einer Anfrage.</summary>
public sealed class Antragspruefpunkt
{
    public string Titel { get; init; } = "";
    public string Text { get; init; } = "";
    public Pruefstufe Stufe { get; init; }
    /// <summary>
    /// At most one of these three flags is true, so a view can pick a style without comparing the
    /// enum itself.
    /// </summary>
    public bool IstGut => Stufe == Pruefstufe.Gut;
    public bool IstWarnung => Stufe == Pruefstufe.Warnung;
    public bool IstSchlecht => Stufe == Pruefstufe.Schlecht;
}

/// <summary>
/// Was der Turm am Namen auffaelliges sieht, bevor der Haken gesetzt wird.
/// </summary>
public static class Antragspruefung
{
    /// <summary>
    /// Only user and company name requests get the name checks; a logo request gets just the
    /// change-count point.
    /// </summary>
    public static IReadOnlyList<Antragspruefpunkt> Fuer(Namensantrag antrag)
    {
        var punkte = new List<Antragspruefpunkt>();
        // Returns the empty list, not null, so Ampel falls back to Gut through DefaultIfEmpty.
        if (antrag.IstAcademy) return punkte;

        if (antrag.IstNamensantrag)
        {
            // All checks below use the trimmed name, so spaces at the start or end never count
            // toward the length and never trigger the double-space warning.
            var name = antrag.NeuerName.Trim();
            var speditionsname = antrag.Art == Antragsart.Speditionsname;
            int mindestens = speditionsname ? Antragsregeln.SpeditionMindestens : Antragsregeln.NameMindestens,
                hoechstens = speditionsname ? Antragsregeln.SpeditionHoechstens : Antragsregeln.NameHoechstens;
            // Example: the company name "Ab" has length 2, which is below SpeditionMindestens 3,
            // so Länge is Schlecht.
            punkte.Add(Punkt(name.Length < mindestens || name.Length > hoechstens ? Pruefstufe.Schlecht : Pruefstufe.Gut,
                "Länge", $"{name.Length} Zeichen, erlaubt {mindestens} bis {hoechstens}"));
            punkte.Add(HatSonderschrift(name) ? Punkt(Pruefstufe.Schlecht, "Sonderschrift",
                "enthält Zierbuchstaben, die nicht jeder lesen oder suchen kann") : Punkt(Pruefstufe.Gut, "Normale Schrift", "nur gewöhnliche Buchstaben"));
            punkte.Add(HatDoppelteLeerzeichen(name) ? Punkt(Pruefstufe.Warnung, "Doppelte Leerzeichen",
                "wird beim Annehmen auf eins gekürzt") : Punkt(Pruefstufe.Gut, "Leerzeichen", "in Ordnung"));
            if (speditionsname)
                punkte.Add(antrag.NameVergeben ? Punkt(Pruefstufe.Schlecht, "Name vergeben",
                    "gibt es schon als Spedition oder steht in einem anderen Antrag") : Punkt(Pruefstufe.Gut, "Name frei", "keine andere Spedition heißt so"));
        }

        // Two or more changes and exactly one change both give a warning; only zero or a negative
        // count is Gut.
        var aenderungen = antrag.Aenderungen switch
        {
            >= 2 => Punkt(Pruefstufe.Warnung, "Oft geändert", $"{antrag.Aenderungen} Mal in den letzten {Antragsregeln.Aenderungstage} Tagen"),
            1 => Punkt(Pruefstufe.Warnung, "Schon geändert", $"einmal in den letzten {Antragsregeln.Aenderungstage} Tagen"),
            _ => Punkt(Pruefstufe.Gut, "Erste Änderung", $"in den letzten {Antragsregeln.Aenderungstage} Tagen nicht geändert"),
        };
        punkte.Add(aenderungen);
        return punkte;
    }

    /// <summary>Die Farbe über allem: was irgendwo rot ist, fällt nicht dadurch zurück, dass der Rest passt.</summary>
    public static Pruefstufe Ampel(IEnumerable<Antragspruefpunkt> punkte) =>
        punkte.Select(punkt => punkt.Stufe).DefaultIfEmpty(Pruefstufe.Gut).Max();

    /// <summary>
    /// \s matches any whitespace, so a tab next to a space or a line break also counts as doubled.
    /// </summary>
    public static bool HatDoppelteLeerzeichen(string text) =>
        System.Text.RegularExpressions.Regex.IsMatch(text ?? "", @"\s{2,}");

    /// <summary>Zeichen aus gestylten Alphabeten oder Lautschrift, in Bloecken, die in einem normalen Namen nichts zu suchen haben.</summary>
    public static bool HatSonderschrift(string text) =>
        (text ?? "").EnumerateRunes().Any(zeichen => IstZierschrift(zeichen.Value));

    /// <summary>
    /// HatSonderschrift passes whole code points from EnumerateRunes, so ranges above 0xFFFF, which
    /// a string stores as surrogate pairs, are compared as single values.
    /// </summary>
    private static bool IstZierschrift(int wert) => wert is
        >= 0x0250 and <= 0x02AF or   // Lautschrift
        >= 0x2460 and <= 0x24FF or   // eingekreiste Ziffern, ⓘ und so
        >= 0x1F100 and <= 0x1F1FF or // umrandete Buchstaben und Ziffern
        >= 0x1D400 and <= 0x1D7FF or // gestylte Alphabete
        >= 0xFF01 and <= 0xFF5E or   // Vollbreit-Versionen
        >= 0x1D00 and <= 0x1DBF or   // phonetische Zusatzzeichen
        >= 0x2070 and <= 0x209F;     // hoch- und tiefgestellt

    private static Antragspruefpunkt Punkt(Pruefstufe stufe, string titel, string text) =>
        new() { Stufe = stufe, Titel = titel, Text = text };
}
