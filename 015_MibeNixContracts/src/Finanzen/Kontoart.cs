namespace MibeNix.Contracts.Finanzen;

/// <summary>Von welchem Konto Geld geht: Privatkonto oder Speditionskonto.</summary>
public enum Kontoart
{
    Privat,
    Speditionskonto,
    Spedition = Speditionskonto,
}
