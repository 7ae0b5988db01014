namespace MibeNix.Contracts.Companies;

/// <summary>Was eine Spedition mit einem Partner teilt.</summary>
public enum Teilart
{
    Tour,
    Frachtmarkt,
    Trailer,
    Lkw,
}

/// <summary>Wie weit eine geteilte Sache ist.</summary>
public enum Teilstand
{
    Angeboten,
    Angenommen,
    Abgelehnt,
    Zurueckgezogen,
    Unterwegs,
    Abgerechnet,
}

/// <summary>Wer einen Schaden an geteilter Fracht zahlt.</summary>
public enum Schadenzahler
{
    Besitzer,
    Geber,
    Fahrer,
}
