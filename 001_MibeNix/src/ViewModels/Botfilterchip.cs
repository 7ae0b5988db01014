using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>Ein Filter-Kästchen: welcher Filter, ob gewählt.</summary>
public sealed record Botfilterchip(Botfilter Filter, string Text, bool Gewaehlt)
{
    /// <summary>
    /// Always the opposite of Gewaehlt, so the two can never disagree.
    /// </summary>
    public bool Ungewaehlt => !Gewaehlt;
}
