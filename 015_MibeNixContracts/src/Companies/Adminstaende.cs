namespace MibeNix.Contracts.Companies;


/// Die Zahlen des Eingangs, wie die API sie zählt. Die Firma rechnet nur die Anzeige zusammen.
public sealed class Eingang
{
    public int Antraege { get; init; }
    public int Tickets { get; init; }
    public int Fehler { get; init; }

    /// Alles Wartende zusammen, wie die Kachel es zeigt.
    public int Summe => Antraege + Tickets + Fehler;

    /// <summary>
    /// Areas other than Antraege, Tickets and Fehler count 0 here, so they add nothing to Summe.
    /// </summary>
    public int Fuer(Adminbereich bereich) => bereich switch
    {
        Adminbereich.Antraege => Antraege,
        Adminbereich.Tickets => Tickets,
        Adminbereich.Fehler => Fehler,
        _ => 0,
    };
}

/// Worauf der Eingang seine Zahl quittiert.
public sealed record Eingangsquittung(Adminbereich Bereich)
{
}
