namespace MibeNix.Contracts.Companies;

// Der Wunsch, mit einer bestimmten Spedition Partner zu werden, samt Nachricht.
public sealed record Partnerwunsch(int SpeditionId, string Nachricht);
