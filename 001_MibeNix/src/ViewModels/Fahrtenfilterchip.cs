#nullable enable

using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Ein Knopf im Fahrtenfilter.
/// </summary>
public sealed record Fahrtenfilterchip(Fahrtenfilter Filter, string Text, bool Gewaehlt)
{
    /// <summary>
    /// This is the inverse flag, so bindings can style unselected chips without a converter.
    /// </summary>
    public bool Ungewaehlt => !Gewaehlt;
}

/// <summary>
/// Ein Reiter im Antragsmenü.
/// </summary>
public sealed record Antragsreiterchip(Antragsreiter Reiter, string Text, bool Gewaehlt)
{
    public bool Ungewaehlt => !Gewaehlt;
}

/// <summary>
/// Ein Knopf im Ticketfilter.
/// </summary>
public sealed record Ticketfilterchip(Ticketfilter Filter, string Text, bool Gewaehlt)
{
    public bool Ungewaehlt => !Gewaehlt;
}
