namespace MibeNix.Contracts.Telemetrie;

/// <summary>Die Art eines Spielereignisses, als Zahl aus dem Datenspeicher der Erweiterung.</summary>
public enum Spielereignisart
{
    Unbekannt,
    Abgeliefert,
    Abgebrochen,
    Bussgeld,
    Maut,
    Faehre,
    Zug,
    Getankt,
    Angekuppelt,
    Abgekuppelt,
    OhneLicht,
    Spielstart,
    Himmelsrichtung,
    FaehreAb,

    Mautstrecke = Maut,
    UntertunnelMaut = Zug,
    FaehreAn = Faehre,
    HimmelsrichtungsAenderung = Himmelsrichtung,
}
