namespace MibeNix.Contracts.Dispo;

/// <summary>Wo ein Fahrauftrag der Dispo steht.</summary>
public enum Fahrauftragszustand
{
    Offen,
    Uebernommen,
    Erledigt,
    Abgebrochen,
    Vergeben = Uebernommen,
    Unterwegs = Uebernommen,
}
