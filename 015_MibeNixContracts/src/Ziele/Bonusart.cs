namespace MibeNix.Contracts.Ziele;

/// <summary>Wie sich die Spedition für ein erreichtes Ziel bedankt.</summary>
public enum Bonusart
{
    Keiner,
    AnteilVomBeitrag,
    TopfNachAnteil,
    AnteilProz = AnteilVomBeitrag,
    FesterTopf = TopfNachAnteil,
}
