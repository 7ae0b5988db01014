/*
 * Request record carrying the feature stage a caller wants to set.
 */
namespace MibeNix.Contracts.Companies;

public sealed record Funktionsstufewunsch(Funktionsstufe Stufe);
