/*
 * Wraps a single Pausiert flag in an immutable record with value equality.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Auftragspause(bool Pausiert);
