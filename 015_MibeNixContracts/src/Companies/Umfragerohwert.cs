using System;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein roher Wert zu einer Frage einer Umfrage: die Frage, die Sterne, der
/// Freitext, Verfasser und Zeitpunkt, dazu Einordnung, Antwort und Ticket.
/// </summary>
public sealed record Umfragerohwert(
    /// <summary>
    /// Die Frage-Id: der Schlüssel zur Frage in der Umfrage.
    /// </summary>
    int FrageId,
    /// <summary>
    /// Die Anzahl der Sterne; <c>null</c>, wenn keine vergeben wurden.
    /// </summary>
    int? Sterne,
    /// <summary>
    /// Der Freitext zum Stern; leer, wenn dazu keiner gehört.
    /// </summary>
    string Text,
    /// <summary>
    /// Der Anzeigename des Verfassers.
    /// </summary>
    string Von,
    /// <summary>
    /// Der Zeitpunkt des Eintrags, in UTC.
    /// </summary>
    DateTime Am,
    /// <summary>
    /// Die User-Id des Verfassers; 0, wenn keiner bekannt ist.
    /// </summary>
    int UserId = 0,
    /// <summary>
    /// Die Wert-Id; 0, wenn keine bekannt ist.
    /// </summary>
    int WertId = 0,
    /// <summary>
    /// Wie der Wert zuletzt eingeordnet wurde.
    /// </summary>
    Umfrageeinordnung Einordnung = Umfrageeinordnung.Neu,
    /// <summary>
    /// Die Antwort auf den Wert; <c>null</c>, wenn noch keine.
    /// </summary>
    string Antwort = null,
    /// <summary>
    /// Das Ticket zum Wert; <c>null</c> ohne Ticket.
    /// </summary>
    int? TicketId = null);
