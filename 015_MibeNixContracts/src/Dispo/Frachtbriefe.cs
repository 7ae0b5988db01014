using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Dispo;

/// <summary>Ein geprüftes Ziel für eine vorgeschlagene Frachtfuhre.</summary>
public sealed record Frachtziel(string Stadt, int Km, long PreisCents, string[] Firmen, string Zeichen = "€")
{
    /// <summary>
    /// The price is stored in cents and shown in whole units, e.g. 123456 cents shows as 1,235 with
    /// N0 rounding.
    /// </summary>
    public string Text => Anzeigetext.Text("{0}, {1:N0} km, {2:N0} {3}", Stadtanzeige.Name(Stadt), Km, PreisCents / 100m, Zeichen);
}

public sealed record Frachtwahl(string Fracht, Frachtziel[] Ziele);

public sealed record Frachtstart(string Firma, Frachtwahl[] Ladungen);

/// <summary>Der Ort, an dem der Anhänger abhiert: eine Stadt mit allen passenden Firmen.</summary>
public sealed record Frachtabhier(int AnhaengerId, int Spiel, string Stadt, string Firma, decimal Tonnen, Frachtstart[] Starts)
{
    /// <summary>
    /// The place name is built from city and company together.
    /// </summary>
    public string Ort => Disporegeln.Ort(Stadt, Firma);
}
