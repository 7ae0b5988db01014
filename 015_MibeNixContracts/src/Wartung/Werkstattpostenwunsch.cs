namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Ein Posten eines Werkstattauftrags, bei einem Schaden mit dessen Id.
/// </summary>
public sealed record Werkstattpostenwunsch(Werkstattpostenart Art, int? SchadenId = null);

/// <summary>
/// Ein Werkstattauftrag für ein Fahrzeug oder einen Anhänger, in der eigenen oder einer fremden Werkstatt.
/// </summary>
public sealed record Werkstattauftragswunsch(int FahrzeugId, bool IstAnhaenger, bool Extern, Werkstattpostenwunsch[] Posten);
