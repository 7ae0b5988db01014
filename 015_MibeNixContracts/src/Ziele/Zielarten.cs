namespace MibeNix.Contracts.Ziele;

/// <summary>Worin ein Speditionsziel gemessen wird.</summary>
public enum Zielart
{
    Geld,
    Kilometer,
}

/// <summary>Wo ein Speditionsziel steht.</summary>
public enum Zielzustand
{
    Laeuft,
    Erreicht,
    Abgelaufen,
}
