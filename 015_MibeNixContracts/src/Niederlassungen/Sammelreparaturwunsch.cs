namespace MibeNix.Contracts.Niederlassungen;

/// Alle Schaeden eines Betriebsmittels in einem Zug.
public sealed record Sammelreparaturwunsch(
    int FahrzeugId,
    bool IstAnhaenger,
    bool Extern = false);
