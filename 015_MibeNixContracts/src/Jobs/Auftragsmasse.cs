/*
 * Wraps a single float, FrachtKg, in an immutable record with value equality.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Auftragsmasse(float FrachtKg);
