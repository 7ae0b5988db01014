namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Eine Zusatzkarte einer Spielsitzung.
/// </summary>
public sealed record Kartendlc(int Spiel, string Schluessel, string Name, bool An = true);

/// <summary>
/// Carries only key and switch state, without the display name.
/// </summary>
public sealed record Kartendlcwunsch(int Spiel, string Schluessel, bool An);
