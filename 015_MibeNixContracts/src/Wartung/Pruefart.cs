namespace MibeNix.Contracts.Wartung;

/// <summary>Die Prüfung eines Fahrzeugs: Sicherheitsprüfung oder Hauptuntersuchung.</summary>
public enum Pruefart
{
    Sicherheitspruefung,
    Hauptuntersuchung,
}
