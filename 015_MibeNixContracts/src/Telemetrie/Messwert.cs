#nullable enable
namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Ein einzelner Messwert mit Anzeigetext, Anteil und Stufe.
/// </summary>
public sealed record Messwert(string Name, string Text, float Anteil, string Stufe, bool Unbekannt = false);
