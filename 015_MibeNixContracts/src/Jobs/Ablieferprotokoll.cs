namespace MibeNix.Contracts.Jobs;

/// <summary>
/// Die Ablieferbestätigung, wie sie zum Protokoll wird: dieselben Angaben,
/// dazu festgehalten, wann und von wem sie bestätigt wurde.
/// </summary>
public sealed record Ablieferprotokoll(
    Ablieferpunkt Punkte,
    string Bemerkung,
    bool Uebersprungen,
    DateTime BestaetigtAm,
    string BestaetigtVon);
