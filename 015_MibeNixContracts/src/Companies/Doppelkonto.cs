/*
 * Describes several accounts that share one feature, and builds a heading and subtitle from the
 * stored kind, feature, count and names.
 */
namespace MibeNix.Contracts.Companies;

/// <summary>Mehrere Konten, die dasselbe Merkmal teilen.</summary>
public sealed class Doppelkonto
{
    public int Anzahl { get; init; }
    public string Ueberschrift => $"{Art}: {Merkmal}";
    /// <summary>
    /// For example, Anzahl 3 with Namen "A, B" gives "3 Konten · A, B".
    /// </summary>
    public string Untertitel => $"{Anzahl} Konten · {Namen}";
    public string Merkmal { get; init; } = "";
    public string Art { get; init; } = "";
    public string Namen { get; init; } = "";
}
