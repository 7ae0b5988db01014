/*
 * Assigns a truck or trailer to FahrerId, with optional Kennzeichen and Eigenname.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Fahrzeugzuweisung(int FahrzeugId, bool Anhaenger, int? FahrerId,
    string? Kennzeichen = null, string? Eigenname = null);
