namespace MibeNix.Contracts.Companies;

/// Eine Änderung, die an einer Spedition vorgenommen wurde — von der Seite festgehalten, nicht von der Zeit erraten.
public sealed class Speditionsprotokollzeile
{
    public int Id { get; init; }
    public string Von { get; init; } = "";
    public string Spalte { get; init; } = "";
    public string? Vorher { get; init; }
    public string? Nachher { get; init; }
    public DateTime Zeitpunkt { get; init; }
    public string? Bezug { get; init; }

    /// <summary>
    /// The display text is built from column, old value and new value; both values may be null.
    /// </summary>
    public string Text => Speditionsverlauf.Text(Spalte, Vorher, Nachher);
}
