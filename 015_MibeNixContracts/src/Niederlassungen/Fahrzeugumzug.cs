/*
 * Moves a truck, or a trailer when Anhaenger is set, to NiederlassungId.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Fahrzeugumzug(int FahrzeugId, bool Anhaenger, int NiederlassungId);
