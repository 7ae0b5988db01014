namespace MibeNix.Contracts.Updates;

/// <summary>Ob eine Datei des Pakets neu ist oder eine vorhandene ersetzt.</summary>
public enum Aenderungsart
{
    Neu,
    Ersetzt,
    Hinzugefuegt = Neu,
}
