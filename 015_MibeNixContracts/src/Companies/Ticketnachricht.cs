using System;

namespace MibeNix.Contracts.Companies
{
    /// Eine Nachricht im Chat eines Tickets.
    public sealed class Ticketnachricht
    {
        /// <summary>
        /// Plain data of a message; Text is never null, only empty.
        /// </summary>
        public int Id { get; init; }
        public string Absender { get; init; } = "";
        public string Text { get; init; } = "";
        /// Ob die Nachricht vom Team kommt.
        public bool VomTeam { get; init; }
        /// Wann die Nachricht geschrieben wurde, in UTC.
        public DateTime Geschrieben { get; init; }
        /// Die Zeitangabe in der Ortszeit des Betrachters.
        public DateTime Ortszeit => DateTime.SpecifyKind(Geschrieben, DateTimeKind.Utc).ToLocalTime();
        /// Der Kopf: der Absender, bei Nachrichten des Teams mit dem Vermerk Team.
        public string Kopf => !VomTeam ? Absender : Anzeigetext.Text("{0} · Team", Absender);
        /// Ein beigelegtes Bild, falls vorhanden.
        public string? Bild { get; init; }
        /// <summary>
        /// An empty string counts as no picture.
        /// </summary>
        public bool HatBild => Bild is { Length: > 0 };
        /// Ob die Nachricht einen Text hat.
        public bool HatText => Text.Trim().Length > 0;
    }
}
