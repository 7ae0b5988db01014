using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Umfrage samt ihren Zielen, wie der Dienst sie gibt.
/// <para>
/// <b>REGEL:</b> Die Ziele kommen in der festgelegten Folge;
/// die Oberfläche deduziert daraus nichts, sie wählt nur
/// aus, was zu zeigen ist.
/// </para>
/// </summary>
/// <param Name="Text">Die Umfrage.</param>
/// <param Name="Ziele">Ihre Ziele, nach Dienstfolge.</param>
public sealed record Umfragekarte(
    Umfragetext Text,
    IReadOnlyList<Umfrageziel> Ziele);
