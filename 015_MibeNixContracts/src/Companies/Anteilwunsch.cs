namespace MibeNix.Contracts.Companies
{
    /// <summary>
    /// Der gewünschte Anteilssatz in Prozent.
    /// </summary>
    public sealed record Anteilwunsch(int Prozent);
}
