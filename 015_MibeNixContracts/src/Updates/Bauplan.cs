namespace MibeNix.Contracts.Updates;

/// <summary>Der Bauplan einer Veröffentlichung: welche Version, von wo, und aus welchen Stücken sie besteht.</summary>
public sealed record Bauplan(
    string Version,
    string Wurzel,
    Teildatei[] Dateien)
{
    /// <summary>Die Größe aller Stücke zusammen, in Bytes.</summary>
    public long Gesamtgroesse => Dateien.Sum(d => d.Groesse);

    /// <summary>Ein Bauplan ohne jedes Stück.</summary>
    public static Bauplan Leer => new("", "", Array.Empty<Teildatei>());
}
