namespace MibeNix.Contracts.Companies;

/// <summary>Ein LKW aus dem Katalog der Privat-LKW, Preis in Cent.</summary>
public sealed record Privatkatalogwagen(int Id, int Spiel, string Name, long PreisCents)
{
    /// <summary>Spiel 1 ist ATS.</summary>
    public bool Ats => Spiel == 1;
}
