/*
 * Bundles the buyable trucks and trailers with the available Guthaben.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Fahrzeugmarkt(Kauffahrzeug[] Lkw, Kauffahrzeug[] Anhaenger, decimal Guthaben);
