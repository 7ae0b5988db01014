/*
 * Holds overlay sales counts; Umsatztext divides cents as a decimal, so 12345 becomes 123.45,
 * formatted with current-culture separators.
 */
namespace MibeNix.Contracts.Companies;

public sealed class Overlaykennzahlen
{
    public long UmsatzCents { get; init; }
    public long Bezahlt { get; init; }
    public long NichtBezahlt { get; init; }

    public string Umsatztext => $"{UmsatzCents / 100m:N2} €";
}
