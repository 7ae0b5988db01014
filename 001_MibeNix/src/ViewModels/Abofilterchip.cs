using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.ViewModels;

/// <summary>Ein Filterchip: Filterschluessel, Anzeigetext und ob er gewaehlt ist.</summary>
public sealed record Abofilterchip(string Filter, string Text, bool Gewaehlt)
{
    /// <summary>
    /// The negation of Gewaehlt, for bindings that need the opposite flag.
    /// </summary>
    public bool Ungewaehlt => !Gewaehlt;
}
