namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Grund, warum eine Fahrt auffällt. Rot steht für einen harten Beweis,
/// sonst ist es ein Hinweis.
/// </summary>
public sealed record Auffaelliggrund(bool Rot, string Titel, string Erklaerung);
