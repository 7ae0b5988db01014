/*
 * Immutable value-equal record of a started job, with positional route, cargo, revenue and truck
 * data plus optional init-only details set through object initializers.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Auftragsstart(
    string Fracht,
    string VonStadt,
    string NachStadt,
    string VonFirma,
    string NachFirma,
    float GeplantKm,
    float FrachtKg,
    decimal Erloes,
    string LkwMarke,
    string LkwName,
    int Spiel,
    int Fahrzeugart)
{
    public bool EigenerAnhaenger { get; init; }

    public bool Schnellauftrag { get; init; }

    public bool Busfahrt { get; init; }

    /// <summary>
    /// Nullable, so null means no passenger count was supplied.
    /// </summary>
    public int? Fahrgaeste { get; init; }

    /// <summary>
    /// No constructor parameter sets this list, so it stays null unless an initializer assigns it.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> Halte { get; init; }

    public string VonStadtKennung { get; init; }

    public string NachStadtKennung { get; init; }
}
