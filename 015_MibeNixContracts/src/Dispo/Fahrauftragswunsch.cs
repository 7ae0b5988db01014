using System;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Wunsch, einen neuen Fahrauftrag anzulegen.
/// </summary>
public sealed record Fahrauftragswunsch(
    int Spiel,
    string? VonStadt,
    string? VonFirma,
    string? NachStadt,
    string? NachFirma,
    string? Fracht,
    decimal? Tonnen,
    Ladungsart Ladung,
    string? Bemerkung,
    DateTime? FaelligAm,
    int? FahrerId);
