/*
 * Monthly net pay and fixed costs in cents, which cap rent in Lebenskostenregeln.Wohnung.
 */
namespace MibeNix.Contracts.Finanzen;

public sealed record Lebensumstand(long NettoCents, long FixkostenCents);
