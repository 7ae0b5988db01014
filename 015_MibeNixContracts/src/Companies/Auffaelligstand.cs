namespace MibeNix.Contracts.Companies;

/// <summary>Wie ein auffälliger Fall bearbeitet ist.</summary>
public enum Auffaelligstand
{
    Offen,
    Ok,
    Papierkorb,
    Erledigt = Ok,
}
