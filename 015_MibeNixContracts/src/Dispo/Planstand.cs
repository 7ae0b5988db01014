namespace MibeNix.Contracts.Dispo;

/// <summary>Wie weit ein Fahrauftrag geplant ist.</summary>
public enum Planstand
{
    Offen,
    Geplant,
    Ueberfaellig,
    Komplett,

    geplant = Geplant,
    ueberfaellig = Ueberfaellig,
}
