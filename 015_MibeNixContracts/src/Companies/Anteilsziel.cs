namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Überschreibung: <paramref name="Firma"/> soll in <paramref name="Partnerschaft"/>
/// um <paramref name="Prozent"/> Prozent beteiligt sein.
/// </summary>
public sealed record Anteilsziel(int Partnerschaft, int Firma, string Name, int Prozent);
