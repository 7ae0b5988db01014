using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Die eigene Werkstatt setzt, was im Regal liegt. Die Fremde bringt das Teil mit und rechnet einen Aufpreis dazu.
/// </summary>
public static class Werkstattregeln
{
    /// <summary>Aufpreis der fremden Werkstatt.</summary>
    public const decimal Aufschlag = 0.60m;

    /// <summary>Kosten in der fremden Werkstatt für ein Teil, Katalogpreis plus Aufpreis. Kaufmännisch gerundet.</summary>
    public static decimal Externpreis(Ersatzteil teil)
        => decimal.Round(Ersatzteilkatalog.Preis(teil) * (1 + Aufschlag), 0, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Preis der fremden Werkstatt für ein Teil als Text, mit der Währung des Lkw.
    /// </summary>
    public static string Externtext(Ersatzteil teil, bool ats)
        => $"Extern · {Externpreis(teil):N0} {(ats ? "$" : "€")}";

    /// <summary>Summe der Preise der fremden Werkstatt für alle Teile.</summary>
    public static decimal ExternpreisGesamt(IEnumerable<Ersatzteil> teile)
        => teile.Sum(Externpreis);

    /// <summary>Die Summe als Text für die Liste, mit der Währung des Lkw.</summary>
    public static string ExterntextGesamt(IEnumerable<Ersatzteil> teile, bool ats)
        => $"Alle extern · {ExternpreisGesamt(teile):N0} {(ats ? "$" : "€")}";

    /// <summary>Hinweis zum Unterschied zwischen eigener und fremder Werkstatt.</summary>
    public static string Hinweis
        => $"In der eigenen Werkstatt kostet die Reparatur nur das Teil aus dem Lager. " +
           $"Eine fremde Werkstatt bringt es mit und nimmt {Aufschlag * 100:N0} % Aufschlag.";
}
