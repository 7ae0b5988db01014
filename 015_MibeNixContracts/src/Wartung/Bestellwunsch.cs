/*
 * Two immutable requests: one orders a spare part in a given quantity for a branch by a chosen
 * route, the other moves parts between two branches.
 */
namespace MibeNix.Contracts.Wartung;

public sealed record Bestellwunsch(
    int NiederlassungId,
    Ersatzteil Teil,
    int Menge,
    Bestellweg Weg,
    string? VonStadt = null,
    string? VonFirma = null);


public sealed record Umlagerwunsch(
    int VonNiederlassungId,
    int NachNiederlassungId,
    Ersatzteil Teil,
    int Menge,
    Bestellweg Weg);
