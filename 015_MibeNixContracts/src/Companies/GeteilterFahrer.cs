namespace MibeNix.Contracts.Companies;

// Ein Fahrer, den wir mit einer Partnerspedition teilen.
public sealed record GeteilterFahrer(int Id, string Name);
