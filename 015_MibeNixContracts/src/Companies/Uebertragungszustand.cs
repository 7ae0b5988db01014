namespace MibeNix.Contracts.Companies;

/// <summary>Der Stand einer Übertragungsanfrage.</summary>
public enum Uebertragungszustand
{
    Wartet,
}
