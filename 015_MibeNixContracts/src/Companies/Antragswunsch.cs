namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Bitte um Aenderung eines Namens.
/// </summary>
public sealed record Antragswunsch(string Name);

/// <summary>
/// Was geschieht, wenn jemand aus dem Team eine Anfrage entscheidet: ob sie angenommen oder abgelehnt
/// wird, und warum.
/// </summary>
public sealed record Antragsentscheidung(bool Annehmen, string Grund)
{
}
