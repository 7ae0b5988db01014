/*
 * Carries only the id of the vehicle this request concerns.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Mietabloese(int FahrzeugId);
