namespace MibeNix.Contracts.Companies;

/// <summary>Fahrerzuweisung angefragt.</summary>
public sealed record Fahrerzuweisung(int FahrzeugId, bool IstAnhaenger, int FahrerId, string Grund);

/// <summary>Pannenbehebung angefragt.</summary>
public sealed record Pannenbehebung(int FahrzeugId, bool IstAnhaenger, string Grund);

/// <summary>Fahrzeugausbau dieser Spedition angefragt.</summary>
public sealed record Ausbaukorrektur(int Lkwplaetze, int Anhaengerplaetze,
    int Werkstattplaetze, int Lagerstufen, bool Tankstelle, string Grund);
