using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Ein Ziel mit seiner Einordnung, der Zeile neben dem Namen.
/// <para>
/// <b>REGEL:</b> Die Einordnung kommt samt ihrem Namen
/// fertig an; die Oberfläche deduziert nichts dazu.
/// </para>
/// </summary>
/// <param Name="Text">Das Ziel selbst.</param>
/// <param Name="Einordnung">Innere Umfrage oder öffentliche Meinung.</param>
/// <param Name="Name">Der Anzeigename der <see cref="Einordnung" />.</param>
public sealed record Umfrageziel(
    Umfragetext Text,
    Umfrageeinordnung Einordnung,
    string Name);
