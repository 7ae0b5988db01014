/*
 * Wraps one FrachtSchadenProzent float in an immutable record with value equality.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Auftragsschaden(float FrachtSchadenProzent);
