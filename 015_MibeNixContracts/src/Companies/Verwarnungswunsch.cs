namespace MibeNix.Contracts.Companies;

/// <summary>Spruch und Zeiger auf die Fahrt.</summary>
/// <param name="FahrtId">Die Fahrt, auf die sich der Spruch bezieht. Optional.</param>
public sealed record Verwarnungswunsch(string Text, int? FahrtId);
