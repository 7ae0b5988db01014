namespace MibeNix.Contracts.Niederlassungen;

/// Betriebsmittel in die Werkstatt schicken oder zurueckholen.
public sealed record Werkstattwunsch(
    int FahrzeugId,
    bool IstAnhaenger,
    bool Hinein);
