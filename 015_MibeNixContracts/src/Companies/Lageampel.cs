namespace MibeNix.Contracts.Companies;

/// <summary>Die Ampel im Kopf der Lage.</summary>
public enum Lageampel { Gut, Hinweis, Warnung }
