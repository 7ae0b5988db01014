using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Spalte der Zielübersicht samt ihren Karten.
/// <para>
/// <b>REGEL:</b> Die Spalte kommt vom Dienst in der
/// vorgeordneten Folge, die Oberfläche sortiert nichts.
/// </para>
/// </summary>
/// <param Name="Einordnung">Die Spalte.</param>
/// <param Name="Titel">Der Oberbegriff.</param>
/// <param Name="Karten">Die Umfragen, jede mit ihren Zielen.</param>
public sealed record Umfragespaltenblock(
    Umfrageeinordnung Einordnung,
    string Titel,
    IReadOnlyList<Umfragekarte> Karten)
{
    /// <summary>Wie viele Umfragen in der Spalte stehen.</summary>
    public int Anzahl => Karten.Count;

    /// <summary>Ob die Spalte leer ist.</summary>
    public bool Leer => Karten.Count == 0;
}
