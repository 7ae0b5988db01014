namespace MibeNix.Contracts.Jobs;

/// <param name="FrachtKg">Masse der Fracht in kg.</param>
public sealed record Ablieferungsvorschau(
    string Fracht,
    string VonStadt,
    string NachStadt,
    float FrachtKg,
    float FrachtSchadenProzent,
    float AnhaengerSchadenProzent);
