namespace MibeNix.Contracts.Companies;

/// <summary>
/// Das Geschenk hinter einem Türchen: Tag, Art und Wert, bei Geld in Cent.
/// </summary>
public sealed record Adventsgeschenk(int Tag, Adventsart Art, long Wert);
