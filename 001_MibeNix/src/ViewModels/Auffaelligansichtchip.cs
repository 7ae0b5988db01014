using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>Eine Auswahlmöglichkeit für die Ansicht.</summary>
public sealed record Auffaelligansichtchip(bool Bot, string Text, bool Gewaehlt)
{
    /// <summary>Das Gegenteil von <see cref="Gewaehlt"/>.</summary>
    public bool Ungewaehlt => !Gewaehlt;
}
