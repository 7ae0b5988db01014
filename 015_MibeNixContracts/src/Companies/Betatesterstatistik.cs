/*
 * Holds weekly counts of new applications, new beta testers and star ratings.
 */
namespace MibeNix.Contracts.Companies;

public sealed record Betatesterstatistikzeile(string Woche, long NeueBewerbungen, long NeueBetaTester, long Sternebewertungen);

public sealed class Betatesterstatistik
{
    public IReadOnlyList<Betatesterstatistikzeile> Wochen { get; init; } = [];
}
