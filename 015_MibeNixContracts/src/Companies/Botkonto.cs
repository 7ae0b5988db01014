/*
 * Detail model for one suspected account: score, reasons, trips, devices, review status and block
 * state. The headline combines name, points and the level from Botregeln.
 */
using System;
using System.Collections.Generic;
namespace MibeNix.Contracts.Companies;

public sealed class Botkonto
{
    public int UserId { get; init; }
    public string Name { get; init; } = "";
    public string? Spedition { get; init; }
    public int Punkte { get; init; }
    public IReadOnlyList<string> Gruende { get; init; } = [];
    public IReadOnlyList<Botfahrt> Fahrten { get; init; } = [];
    public IReadOnlyList<Botgeraet> Geraete { get; init; } = [];
    public Botstand Stand { get; init; }
    public string? Von { get; init; }
    /// <summary>
    /// Unlike the list row, the review time may be absent.
    /// </summary>
    public DateTime? Zeitpunkt { get; init; }
    public bool Gesperrt { get; init; }

    public string Standtext => Botregeln.Standtext(Stand);

    public string Stufe => Botregeln.Stufe(Punkte);

    public string Kopfzeile => $"{Name} · {Punkte} Punkte · {Stufe}";
}
