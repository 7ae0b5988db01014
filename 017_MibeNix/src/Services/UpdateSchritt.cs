/*
 * Declares an immutable record pairing a name with two integers, Nummer and Gesamt, compared by
 * value.
 */
namespace MibeNix.Services;

public sealed record UpdateSchritt(string Name, int Nummer, int Gesamt);
