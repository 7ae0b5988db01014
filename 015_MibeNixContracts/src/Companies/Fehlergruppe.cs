/*
 * Holds one counted group of alike errors and formats it for display; Zuletzt is treated as UTC
 * and converted to local time in ZuletztOrt.
 */
using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Eine Gruppe gleicher Fehler im Fehlerbild.</summary>
public sealed class Fehlergruppe
{
    public string Bereich { get; init; } = "";
    public string Aktion { get; init; } = "";
    public string Art { get; init; } = "";
    public int Anzahl { get; init; }
    public int Betroffene { get; init; }
    public DateTime Zuletzt { get; init; }

    public string Ueberschrift => $"{Bereich} · {Aktion}";

    /// <summary>
    /// A single affected user is spelled out as one word instead of the number.
    /// </summary>
    public string Untertitel
        => Betroffene == 1 ? $"{Anzahl} mal, ein Nutzer" : $"{Anzahl} mal, {Betroffene} Nutzer";

    public DateTime ZuletztOrt => DateTime.SpecifyKind(Zuletzt, DateTimeKind.Utc).ToLocalTime();
}
