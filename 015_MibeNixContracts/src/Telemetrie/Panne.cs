namespace MibeNix.Contracts.Telemetrie;

/// <summary>Wo der LKW mit einer Panne steht.</summary>
public enum Pannenstand
{
    Keine,
    Liegen,
    Bestellt,
    Notlauf,

    Frei = Keine,
    Liegt = Liegen,
}

/// <summary>Warum der LKW liegen geblieben ist.</summary>
public enum Pannengrund
{
    Keine,
    TankLeer,
    Oeldruck,
    Motorschaden,
    Batterie,

    Keiner = Keine,
    Kraftstoff = TankLeer,
}
