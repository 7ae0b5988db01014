namespace MibeNix.Contracts.Updates;

/// <summary>Ein Bereich des Baums mit allem, was sich in ihm geändert hat.</summary>
public sealed record Neuerungsbereich(
    string Name,
    IReadOnlyList<Neuerungspunkt> Punkte)
{
    /// <summary>Wie viele Änderungen hier liegen.</summary>
    public int Anzahl => Punkte.Count;

    /// <summary>"1 Änderung" oder "n Änderungen", fertig für die Überschrift.</summary>
    public string AnzahlText => Anzahl == 1 ? "1 Änderung" : $"{Anzahl} Änderungen";
}
