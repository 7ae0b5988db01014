/*
 * Holds one ledger entry of a company account as init-only data, with euro amounts derived from
 * the cent fields by dividing by 100.
 */
namespace MibeNix.Contracts.Companies;

/// Eine Buchung aus dem Konto einer Spedition, zum Zeitpunkt der Kontoführung aufgelöst.
public sealed class Speditionsbuchungszeile
{
    public int Id { get; init; }
    public long AmountCents { get; init; }
    public decimal BetragEuro => AmountCents / 100m;
    public long BalanceCents { get; init; }
    public decimal SaldoEuro => BalanceCents / 100m;
    public string? Reference { get; init; }
    public string? FromLabel { get; init; }
    public string? Type { get; init; }
    public string? DriverName { get; init; }
    public string? Game { get; init; }
    public DateTime CreatedAt { get; init; }

    /// <summary>
    /// Only negative amounts count as spending, so a zero entry counts as income.
    /// </summary>
    public bool IstAusgabe => AmountCents < 0;
}
