using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Statistik;

/// <summary>
/// Pures Regelwerk für das Dashboard (Heute/Gestern-Vergleich, Filter
/// Kraftfahrer/Busfahrer, Zugehörigkeit des Fahrers, letzte Fahrten).
///
/// Hält die Daten-Verdrahtung aus: was "heute" ist, welche Fahrten ein Tab zeigt, wer unter
/// den Fahrern einem Firmen-Tab gehört, welche Touren zuletzt kamen. Dadurch lässt sich alles
/// unter dotnet test prüfen.
/// </summary>
public static class Dashboardregeln
{
    /// <summary>Wie viele Fahrten unter "Letzte Aufträge" stehen.</summary>
    public const int LetzteTouren = 3;

    /// <summary>
    /// Summe der beendeten Fahrten eines Kalendertags (Ende in UTC, verglichen in Ortszeit).
    /// Währung: $, wenn alle Fahrten des Tages aus Spiel 1 stammen, sonst €.
    /// </summary>
    public static Tageswerte Heute(IEnumerable<Fahrtzeile> touren, DateTime jetzt)
    {
        // Beendet is read as UTC whatever its Kind says, then compared as a local date with
        // jetzt.Date; trips without an end never count.
        var tage = touren.Where(tour => tour.Beendet is { } ende && DateTime.SpecifyKind(ende, DateTimeKind.Utc).ToLocalTime().Date == jetzt.Date).ToList();
        // An empty day gets €, since All on an empty list would be true and would otherwise give
        // $.
        var waehrung = tage.Count > 0 && tage.All(tour => tour.Spiel == 1) ? "$" : "€";
        // With no trips on that day, all sums are 0.
        return new Tageswerte(
            Fahrten: tage.Count,
            Km: tage.Sum(tour => tour.Km),
            Erloes: tage.Sum(tour => tour.Erloes),
            Zeichen: waehrung);
    }

    /// <summary>Der Kalendertag vor <paramref name="jetzt"/>.</summary>
    public static Tageswerte Gestern(IEnumerable<Fahrtzeile> touren, DateTime jetzt)
        => Heute(touren, jetzt.AddDays(-1));

    /// <summary>
    /// Unterschied mit Vorzeichen, ohne Nachkommastellen, auf Wunsch mit Einheit.
    /// </summary>
    public static string Unterschied(decimal heute, decimal gestern, string einheit = "")
    {
        // Only the difference is formatted; N0 rounds it, so a change of 0.4 shows as "+0" while
        // equal values show "±0".
        var aenderung = heute - gestern;
        var zeichen = aenderung > 0 ? "+" : aenderung < 0 ? "-" : "±";
        // The sign is written separately and the absolute value formatted, so negatives do not
        // carry the culture's own minus sign as well.
        var text = $"{zeichen}{Math.Abs(aenderung):N0}";
        return string.IsNullOrEmpty(einheit) ? text : text + " " + einheit;
    }

    /// <summary>
    /// Pfeilrichtung der Vergleichsbox: positiv rauf, 0 gleich, negativ ab.
    /// </summary>
    public static int Richtung(decimal heute, decimal gestern) => heute.CompareTo(gestern);

    /// <summary>Nur Busfahrten oder nur die übrigen Fahrten.</summary>
    public static IEnumerable<Fahrtzeile> Nur(IEnumerable<Fahrtzeile> touren, bool busfahrten) =>
        touren.Where(tour => tour.Busfahrt == busfahrten);

    /// <summary>
    /// Gehört der Fahrer dieser Fahrt zu diesem Firmen-Tab?
    ///
    /// <para>
    /// Gehört der Fahrer der Firma des gewählten Tabs an, gehört er dazu; gehört er der Firma
    /// des anderen Tabs an, nicht. Sonst entscheidet das Fahrzeug:
    /// <c>busfahrzeug == (gewaehlt == Busunternehmen)</c>.
    /// </para>
    /// </summary>
    public static bool ZeigeFahrer(
        int fahrerFirma,
        bool busfahrzeug,
        Firmenart gewaehlt,
        int? speditionId,
        int? busunternehmenId)
    {
        // The tab's own company and the other tab's company are picked once by tab type, so the
        // two checks below stay symmetric.
        var busTab = gewaehlt == Firmenart.Busunternehmen;
        var tabFirma = busTab ? busunternehmenId : speditionId;
        var anderFirma = busTab ? speditionId : busunternehmenId;
        // A match with the tab's own company wins even if the vehicle would point to the other
        // tab; company ids of 0 or less never match.
        if (fahrerFirma > 0 && tabFirma is { } tab && fahrerFirma == tab)
            return true;
        // A driver belonging to the other tab's company is hidden here, whatever the vehicle.
        if (fahrerFirma > 0 && anderFirma is { } ander && fahrerFirma == ander)
            return false;
        // Without a company match, bus vehicles go to the bus tab and all others to the haulage
        // tab.
        return busfahrzeug == busTab;
    }

    /// <summary>Die letzten Fahrten nach Ende; Fahrten ohne Ende zuletzt.</summary>
    public static IReadOnlyList<Fahrtzeile> Letzte(IEnumerable<Fahrtzeile> touren) =>
        touren.OrderByDescending(tour => tour.Beendet ?? DateTime.MinValue)
            .Take(LetzteTouren)
            .ToList();
}

/// <summary>Summen der Fahrten eines Kalendertags.</summary>
public sealed record Tageswerte(int Fahrten, double Km, decimal Erloes, string Zeichen);
