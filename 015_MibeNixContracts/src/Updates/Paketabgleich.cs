namespace MibeNix.Contracts.Updates;

/// <summary>
/// Der Abgleich der Paketliste gegen die auf dem Gerät liegenden Common-Dateien.
/// </summary>
public static class Paketabgleich
{
    /// <summary>
    /// Alle Änderungen, sortiert nach Größe: Die umfangreichsten stehen oben in der
    /// Übersicht. Bei gleicher Größe nach Pfad.
    /// </summary>
    /// <remarks>
    /// "vorhanden" bildet den Pfad (mit "/" als Trenner) auf die Prüfsumme ab.
    /// </remarks>
    public static IReadOnlyList<Aenderung> Vergleiche(Paketliste neu, IReadOnlyDictionary<string, string> vorhanden)
    {
        var liste = new List<Aenderung>();
        foreach (var datei in neu.Dateien)
        {
            // The key is lower-cased with forward slashes, so "vorhanden" must use keys in the
            // same form or every file shows as new.
            if (!vorhanden.TryGetValue(Schluessel(datei.Pfad), out var vorliegend)) liste.Add(new Aenderung(datei.Pfad, Aenderungsart.Neu, datei.Groesse));
            else if (!string.Equals(vorliegend, datei.Sha256, StringComparison.OrdinalIgnoreCase)) liste.Add(new Aenderung(datei.Pfad, Aenderungsart.Ersetzt, datei.Groesse));
        }
        // Identical files are left out; the largest change comes first, ties ordered by path
        // ignoring case.
        return liste.OrderByDescending(aenderung => aenderung.Groesse).ThenBy(aenderung => aenderung.Pfad, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>Bildet einen Dateipfad auf den Schlüssel des Abgleichs ab.</summary>
    public static string Schluessel(string pfad) => pfad.Replace('\\', '/').TrimStart('/').ToLowerInvariant();
}
