using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>Eine Auswahlmoeglichkeit in der Filterzeile.</summary>
public sealed record Auffaelligfilterchip(Auffaelligfilter Filter, string Text, bool Gewaehlt)
{
    /// <summary>Das Gegenteil von <see cref="Gewaehlt"/>.</summary>
    public bool Ungewaehlt => !Gewaehlt;
}
