namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was eine Spedition ändern will, was vom Bestand stehen bleiben soll.
///
/// null heißt stehen bleiben, der leere Text heißt löschen — beim Tag genauso
/// wie bei der Beschreibung, die Seite hat sonst keine Art, nach einem
/// gelöschten Tag zu fragen.
/// </summary>
public sealed record Speditionsverwaltungswunsch(string? Name, string? Tag, string? Description);
