/*
 * Data shapes for word filtering: a stored filter word with its creation time and creator, a
 * request to add one, and a count of affected entries.
 */
using System;
namespace MibeNix.Contracts.Companies;

public sealed record Filterergebnis(int Betroffen);

public sealed class Filterwort
{
    public string Wort { get; init; } = "";
    public DateTime Angelegt { get; init; }
    public string? Von { get; init; }

    public DateTime AngelegtOrt => DateTime.SpecifyKind(Angelegt, DateTimeKind.Utc).ToLocalTime();
}

public sealed record Filterwunsch(string Wort);
