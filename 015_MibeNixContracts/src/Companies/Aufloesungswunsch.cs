namespace MibeNix.Contracts.Companies;

/// Was aufgelöst werden soll: der Name zur Bestätigung und der Grund, unter dem es festgehalten wird.
public sealed record Aufloesungswunsch(string Name, string Grund);
