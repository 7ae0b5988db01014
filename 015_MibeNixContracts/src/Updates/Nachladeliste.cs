namespace MibeNix.Contracts.Updates;

/// <summary>Was fehlt und was ausgetauscht werden muss, bis der Haben so aussieht wie der Bauplan verlangt.</summary>
public sealed record Nachladeliste(
    Teildatei[] Neu,
    Teildatei[] Geaendert,
    string[] Ueberfluessig)
{
    /// <summary>Ob es gleich nichts zu tun gibt.</summary>
    public bool NichtsZuTun => Neu.Length == 0 && Geaendert.Length == 0 && Ueberfluessig.Length == 0;

    /// <summary>Wie viele Stücke geholt werden müssen.</summary>
    public int Anzahl => Neu.Length + Geaendert.Length;

    /// <summary>Wie viel Bytes zu holen sind.</summary>
    public long Groesse => (Neu.Concat(Geaendert)).Sum(d => d.Groesse);
}
