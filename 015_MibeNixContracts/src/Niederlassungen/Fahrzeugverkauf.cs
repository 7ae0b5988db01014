/*
 * Names a vehicle to sell; Anhaenger separates trailers from trucks.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Fahrzeugverkauf(int FahrzeugId, bool Anhaenger);
