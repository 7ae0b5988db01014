/*
 * Row model for a bot-suspicion list. Init-only properties hold the stored values, computed
 * properties turn them into display text, and status text and level come from Botregeln.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace MibeNix.Contracts.Companies;

public sealed class Botverdachtzeile
{
    public int UserId { get; init; }
    public string Name { get; init; } = "";
    public string? Spedition { get; init; }
    public int Punkte { get; init; }
    public IReadOnlyList<string> Gruende { get; init; } = [];
    public int? LetzteFahrt { get; init; }
    public Botstand Stand { get; init; }
    public string? Von { get; init; }
    public DateTime Zeitpunkt { get; init; }

    /// <summary>
    /// Zeitpunkt is treated as UTC whatever its Kind and converted to the machine's local time.
    /// </summary>
    public DateTime ZeitpunktOrt => DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime();

    public string Standtext => Botregeln.Standtext(Stand);

    public bool IstOffen => Stand == Botstand.Offen;
    public bool IstStark => Punkte >= 60;

    public string Stufe => Botregeln.Stufe(Punkte);

    public string Gruendezeile => string.Join(", ", Gruende);

    public string Untertitel =>
        $"{Punkte} Punkte · {(Spedition is { Length: > 0 } ? Spedition : "ohne Spedition")} · Nummer {UserId}";

    /// <summary>
    /// Open entries show since when they have been open. Decided entries show the status, the
    /// decider (or "Team" when Von is null or empty) and the date only.
    /// </summary>
    public string Prueferzeile =>
        Stand == Botstand.Offen
            ? $"seit {ZeitpunktOrt:dd.MM.yyyy HH:mm}"
            : $"{Standtext} von {(Von is { Length: > 0 } ? Von : "Team")} am {ZeitpunktOrt:dd.MM.yyyy}";
}
