namespace MibeNix.Contracts.Niederlassungen;

/// Ausbau einer Niederlassung; die Art entscheidet.
public sealed record Ausbauwunsch(
    int NiederlassungId,
    Ausbauart Art);
