using System.Collections.Generic;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Der Start nach dem Anmelden, vor jedem Klick. Damit das Panel gleich zeigt,
/// wo es weitergeht, nicht erst nachdem der Mensch in die Logs geklickt hat.
/// </summary>
public sealed class Adminuebersicht
{
    public int LogsOffen { get; init; }
    public int LogsInArbeit { get; init; }
    public int LogsHeute { get; init; }
    public int OffeneTickets { get; init; }
    public int OffeneAntraege { get; init; }

    // Was gezählt wird, sind offene Logs und die, die jemand in der Hand hat.
    public int LogsWarteschlange => LogsOffen + LogsInArbeit;

    /// <summary>
    /// Only exactly 1 takes the singular; 0 reads "0 Logs in der Warteschlange". The two lines
    /// below follow the same rule.
    /// </summary>
    public string LogsZeile => LogsWarteschlange == 1
        ? "1 Log in der Warteschlange"
        : $"{LogsWarteschlange} Logs in der Warteschlange";

    public string TicketsZeile => OffeneTickets == 1
        ? "1 offenes Ticket"
        : $"{OffeneTickets} offene Tickets";

    public string AntraegeZeile => OffeneAntraege == 1
        ? "1 offener Antrag"
        : $"{OffeneAntraege} offene Anträge";

    /// <summary>
    /// Die Karten unter den Zahlen.
    /// </summary>
    public IReadOnlyList<Adminkachel> Kacheln { get; init; } = System.Array.Empty<Adminkachel>();
}
