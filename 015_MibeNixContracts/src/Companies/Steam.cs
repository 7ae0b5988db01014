/*
 * Data shapes for blocking Steam accounts: a preview before blocking, a stored block with reason,
 * time and creator, and the request carrying id and reason.
 */
using System;
namespace MibeNix.Contracts.Companies;

public sealed class Steamvorschau
{
    public bool SchonGesperrt { get; init; }
    public string SteamId { get; init; } = "";
    public string SteamName { get; init; } = "";
    public string KontoName { get; init; } = "";
}

public sealed class Steamsperre
{
    public string SteamId { get; init; } = "";
    public string Name { get; init; } = "";
    public string Grund { get; init; } = "";
    public DateTime Gesperrt { get; init; }
    public string? Von { get; init; }

    public DateTime GesperrtOrt => DateTime.SpecifyKind(Gesperrt, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// The creator is appended only when Von is non-empty.
    /// </summary>
    public string Untertitel => Von is { Length: > 0 } ? Grund + " · von " + Von : Grund;
}

public sealed record Steamsperrwunsch(string SteamId, string Grund);
