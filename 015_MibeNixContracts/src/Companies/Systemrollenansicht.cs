using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Companies
{
    /// Eine Zeile der Rollenliste im Adminpanel.
    public sealed class Systemrollenzeile
    {
        /// <summary>
        /// Fields of a list row; Rolle drives the name in Infozeile.
        /// </summary>
        public int UserId { get; init; }
        public string Name { get; init; } = "";
        public string? AvatarUrl { get; init; }
        public Systemrolle Rolle { get; init; }
        public string? Spedition { get; init; }
        /// Wann die Person zuletzt da war, null wenn unbekannt.
        public DateTime? Zuletzt { get; init; }
        /// Wann die Stufe zuletzt geändert wurde, null ohne Eintrag.
        public DateTime? RolleSeit { get; init; }
        /// Wer die Stufe gesetzt hat, null wenn unbekannt.
        public string? RolleVon { get; init; }

        /// Die Zeitangaben als ein Satz, leer solange nichts bekannt ist, die Liste baut ihn direkt ein.
        public string Infozeile
        {
            get
            {
                var teile = new List<string>();
                // Without RolleSeit the part about role and setter is left out, even if RolleVon
                // is set.
                if (RolleSeit is DateTime seit)
                {
                    // An empty name is treated like an unknown one.
                    var von = RolleVon is { Length: > 0 } vorgaenger ? ", gesetzt von " + vorgaenger : "";
                    // Stored times are taken as UTC and shown in the server's local time.
                    teile.Add($"{Systemrollen.Name(Rolle)} seit {DateTime.SpecifyKind(seit, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}{von}");
                }
                if (Zuletzt is DateTime zuletzt)
                    teile.Add($"zuletzt da {DateTime.SpecifyKind(zuletzt, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}");
                // With no known times the result is empty, so no separator is left over.
                return string.Join(" · ", teile);
            }
        }
    }

    /// Der Wunsch, die Stufe einer Benutzerkennung zu setzen, eingehend an das Adminpanel.
    public sealed record Systemrollenwunsch(int UserId, Systemrolle Rolle);
}
