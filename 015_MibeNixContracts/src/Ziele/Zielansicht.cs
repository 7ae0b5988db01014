using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Ziele
{
    /// <summary>Der Hintergrund der gezeigten Zusammenfassung.</summary>
    public sealed record Zielansicht(IReadOnlyList<Zieltafel> Tafeln)
    {
        /// <summary>Noch kein Ziel.</summary>
        public static Zielansicht Leer => new(Array.Empty<Zieltafel>());

        /// <summary>Ob überhaupt ein Ziel läuft; sonst schweigt die Ansicht.</summary>
        public bool HatZiel => Tafeln.Count > 0;

        /// <summary>Die Sammlung eines einzelnen Spiels, falls es eins gibt.</summary>
        public Zieltafel? Fuer(string spiel)
        {
            // The name is normalised first, so the lookup matches the short game key however the
            // caller spells it.
            var gesucht = Waehrung.Normalisiere(spiel);
            // If two tables share a game, only the first one counts.
            return Tafeln.FirstOrDefault(t => t.Spiel == gesucht);
        }

        /// <summary>Ob für das Spiel schon eins läuft; dann ist die Rubrik im Senden gesperrt.</summary>
        public bool LaeuftSchon(string spiel)
        {
            var sammlung = Fuer(spiel);
            // A missing table and a table without a goal both count as not running, so the game
            // stays free.
            return sammlung?.Ziel?.Laeuft == true;
        }

        /// <summary>Die Spiele, für die noch kein Ziel läuft, in fester Reihenfolge.</summary>
        public IReadOnlyList<string> FreieSpiele =>
            new[] { "ETS2", "ATS" }.Where(s => !LaeuftSchon(s)).ToList();
    }
}
