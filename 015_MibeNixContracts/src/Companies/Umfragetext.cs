using System;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Textwert zu einer Umfrage: Verfasser, Zeitpunkt und Inhalt, dazu
/// Einordnung, Antwort und Ticket sowie die Anzeigetexte und Prüfungen,
/// die die Oberfläche dafür braucht.
/// </summary>
public sealed partial record Umfragetext(
    /// <summary>
    /// Der Anzeigename des Verfassers.
    /// </summary>
    string Von,
    /// <summary>
    /// Der Zeitpunkt des Eintrags, in UTC.
    /// </summary>
    DateTime Am,
    /// <summary>
    /// Der geschriebene Inhalt.
    /// </summary>
    string Text,
    /// <summary>
    /// Die User-Id des Verfassers; 0, wenn keiner bekannt ist.
    /// </summary>
    int UserId = 0,
    /// <summary>
    /// Die Wert-Id; 0, wenn keine bekannt ist.
    /// </summary>
    int Id = 0,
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
    int? TicketId = null)
{
    /// <summary>
    /// Von und Am zusammen als Kopfzeile des Textwerts, in Ortszeit.
    /// </summary>
    public string Kopf => $"{Von}, {Am.ToLocalTime():dd.MM.yyyy HH:mm}";

    /// <summary>
    /// Ob der Wert einen wirklichen Absender trägt — nur dann gibt es einen,
    /// dem eine Antwort geht.
    /// </summary>
    public bool KannAntworten => UserId > 0;

    /// <summary>
    /// Ob der Wert eine Id hat — nur dann lässt er sich einordnen.
    /// </summary>
    public bool KannEinordnen => Id > 0;

    /// <summary>
    /// Ob der Wert schon eine Antwort hat.
    /// </summary>
    public bool HatAntwort => !string.IsNullOrWhiteSpace(Antwort);

    /// <summary>
    /// Die Antwort als Anzeigezeile; leer beim Wert ohne Antwort.
    /// </summary>
    public string Antwortzeile => HatAntwort ? $"Antwort: {Antwort}" : "";

    /// <summary>
    /// Der Knopf am Wert: «Antworten» beim ersten Mal, sonst «Nochmal antworten».
    /// </summary>
    public string Antwortknopf => HatAntwort ? "Nochmal antworten" : "Antworten";

    /// <summary>
    /// Ob aus dem Wert ein Ticket werden kann: als Fehler eingeordnet, noch
    /// ohne Ticket, mit Absender und einordbar.
    /// </summary>
    public bool KannTicket => Einordnung == Umfrageeinordnung.Fehler
        && TicketId == null
        && KannAntworten
        && KannEinordnen;

    /// <summary>
    /// Das Ticket als Anzeigezeile; leer ohne Ticket.
    /// </summary>
    public string Tickettext => TicketId is { } t ? $"Ticket {t}" : "";
}
