namespace MibeNix.Contracts.Companies;

/// <summary>Ein Eingriff in ein Benutzerkonto, wie ihn Akte und Knöpfe anbieten.</summary>
public enum Benutzereingriff
{
    Keiner,
    Nachricht,
    NamenAendern,
    ZweitenLoginVerbieten,
    Sperre,
    Finanzauszug,
    Verwarnen,
    Rollenwechsel,
    Ticket,
    Logs,
    Firmensteckbrief,

    NachrichtSchicken = Nachricht,
    Benachrichtigen = Nachricht,
    Umbenennen = NamenAendern,
    Zweitfenster = ZweitenLoginVerbieten,
    Sperren = Sperre,
    Finanzen = Finanzauszug,
    TicketOeffnen = Ticket,
    /// <summary>
    /// Both this and TicketOeffnen equal Ticket, value 8.
    /// </summary>
    Fallanzeigen = Ticket,
    LogsOeffnen = Logs,
}
