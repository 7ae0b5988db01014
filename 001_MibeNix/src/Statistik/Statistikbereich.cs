/*
 * Weekly measures (km, revenue, trips) and the statistics page sections.
 */
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Statistik;

public enum Wochenmass { Km, Erloes, Fahrten }

/// <summary>Die Bereiche der Statistik.</summary>
public enum Statistikbereich { Ich, Spedition, Speditionen, Spieler }
