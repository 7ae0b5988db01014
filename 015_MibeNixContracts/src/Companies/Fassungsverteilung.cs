using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;

namespace MibeNix.Contracts.Companies;

/// <summary>Welche Fassung wie verbreitet ist.</summary>
public sealed class Fassungsverteilung
{
    /// <summary>Leer heisst: ein Nutzer ohne gemeldete Fassung.</summary>
    public string Fassung { get; init; } = "";

    public int Anzahl { get; init; }

    /// <summary>
    /// An empty version stands for users who have not reported one.
    /// </summary>
    public string Name => Fassung.Length > 0 ? $"Fassung {Fassung}" : "Noch nicht gemeldet";

    /// <summary>
    /// Singular only for exactly one.
    /// </summary>
    public string Anzahltext => Anzahl == 1 ? "1 Nutzer" : $"{Anzahl} Nutzer";
}
