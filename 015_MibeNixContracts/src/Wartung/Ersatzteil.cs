namespace MibeNix.Contracts.Wartung;

/// <summary>Ein Ersatzteil, in der Reihenfolge des Katalogs.</summary>
public enum Ersatzteil
{
    Motor,
    Getriebe,
    Bremsbelag,
    Bremsscheibe,
    Bremsventil,
    Lichtmaschine,
    Luftaufbereitungsanlage,
    Querlenker,
    Reifenset,
    Sattelplatte,
    Stabilisator,
    Windschutzscheibe,
    Schwingungsdaempfer,
}
