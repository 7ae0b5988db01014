namespace MibeNix.Contracts.Statistik;

/// <summary>Eine Kennzahl in der Zeile oben. Ohne Vergleich ist die Zelle leer, die Spalte bleibt stehen.</summary>
public sealed record Kennkachel(string Name, string Wert, string Vergleich = "", Vergleichsrichtung Richtung = Vergleichsrichtung.Gleich, bool IstGeld = false)
{
    /// <summary>
    /// An empty text means no comparison, which is what Veraenderung returns for a previous value
    /// of zero or below.
    /// </summary>
    public bool HatVergleich => Vergleich.Length > 0;
}
