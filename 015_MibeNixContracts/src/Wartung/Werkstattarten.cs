namespace MibeNix.Contracts.Wartung;

/// <summary>Die Verschleißwerte eines Fahrzeugs, wie das Spiel sie führt.</summary>
public enum Verschleisskanal
{
    Motor,
    Getriebe,
    Kabine,
    Fahrgestell,
    Reifen,
    Aufbau,
}

/// <summary>Was ein Posten eines Werkstattauftrags tut.</summary>
public enum Werkstattpostenart
{
    Schaden,
    Motorservice,
    Fahrwerkservice,
    Getriebeservice,
    Kabinenservice,
    Reifenwechsel,
    Aufbauservice,
    Anhaengerservice,
    Anhaengerreifen,
    Sicherheitspruefung,
    Hauptuntersuchung,
}

/// <summary>Wie weit ein Werkstattauftrag ist.</summary>
public enum Werkstattzustand
{
    Offen,
    InArbeit,
    Fertig,

    Wartet = Offen,
}
