/*
 * Declares the cockpit building blocks as bit flags, so that any selection of fields fits in one
 * value built with `|`. Standard preselects eight of the thirteen fields. Alle pairs every field
 * with its display name and explanation, in display order.
 */
using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Die Bausteine des Cockpits, gemeinsam für das Cockpitfenster und die Fahrtoverlays.
/// </summary>
[Flags]
public enum Fahrtoverlayfeld
{
    /// <summary>
    /// Keine is the empty selection. `HasFlag(Keine)` is true for any value, so check fields with
    /// `&amp;` instead.
    /// </summary>
    Keine = 0,
    /// <summary>
    /// Each member is a distinct single bit. For example, Strecke | Fracht gives 1 | 4 = 5, and `(5
    /// &amp; Fracht) != 0` then finds Fracht.
    /// </summary>
    Strecke = 1 << 0,
    Firma = 1 << 1,
    Fracht = 1 << 2,
    Tonnage = 1 << 3,
    Frachtschaden = 1 << 4,
    Fortschritt = 1 << 5,
    Ankunftszeit = 1 << 6,
    Erloes = 1 << 7,
    LkwSchaden = 1 << 8,
    Anhaengerschaden = 1 << 9,
    Tank = 1 << 10,
    Tempo = 1 << 11,
    /// <summary>
    /// The highest bit in use is 1 &lt;&lt; 12 = 4096. A new field would take 1 &lt;&lt; 13 and
    /// would appear in the list only once it is added to Alle.
    /// </summary>
    Tempomat = 1 << 12
}

/// <summary>
/// Standard is a const, so it can serve as a compile-time default value.
/// </summary>
public static class Fahrtoverlayfelder
{
    /// <summary>Start und Ziel, Fracht, Gewicht, Fortschritt, Ankunftszeit, Tempo, Tank, Tempomat.</summary>
    public const Fahrtoverlayfeld Standard =
        Fahrtoverlayfeld.Strecke | Fahrtoverlayfeld.Fracht | Fahrtoverlayfeld.Tonnage
        | Fahrtoverlayfeld.Fortschritt | Fahrtoverlayfeld.Ankunftszeit
        | Fahrtoverlayfeld.Tempo | Fahrtoverlayfeld.Tank | Fahrtoverlayfeld.Tempomat;

    /// <summary>Alle Felder in der Reihenfolge der Anzeige, mit Name und Erklärung.</summary>
    public static readonly IReadOnlyList<(Fahrtoverlayfeld Feld, string Name, string Erklaerung)> Alle =
    [
        (Fahrtoverlayfeld.Strecke, "Start und Ziel", "Startstadt und Zielstadt, jede in ihrer Spalte."),
        (Fahrtoverlayfeld.Firma, "Absender und Empfänger", "Absender unter dem Start, Empfänger unter dem Ziel."),
        (Fahrtoverlayfeld.Fracht, "Fracht", "Name der geladenen Ladung."),
        (Fahrtoverlayfeld.Tonnage, "Gewicht", "Gewicht der Ladung in Tonnen."),
        (Fahrtoverlayfeld.Frachtschaden, "Frachtschaden", "Wie stark die Ladung beschädigt ist."),
        (Fahrtoverlayfeld.Fortschritt, "Reststrecke", "Wie viele Kilometer es noch bis zum Ziel sind."),
        (Fahrtoverlayfeld.Ankunftszeit, "Ankunftszeit", "Echte Uhrzeit der Ankunft, gerechnet wie auf dem Armaturenbrett."),
        (Fahrtoverlayfeld.Erloes, "Erlös", "Was der Auftrag einbringt."),
        (Fahrtoverlayfeld.LkwSchaden, "LKW-Schaden", "Der stärkste Verschleiß am LKW, wie auf dem Armaturenbrett."),
        (Fahrtoverlayfeld.Anhaengerschaden, "Anhängerschaden", "Verschleiß am angekuppelten Anhänger."),
        (Fahrtoverlayfeld.Tank, "Tank", "Wie viele Liter noch im Tank sind."),
        (Fahrtoverlayfeld.Tempo, "Tempo", "Aktuelle Geschwindigkeit."),
        (Fahrtoverlayfeld.Tempomat, "Tempomat", "Eingestellter Tempomat neben dem Tempo, solange er an ist."),
    ];
}
