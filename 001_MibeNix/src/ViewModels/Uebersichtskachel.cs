using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Eine Kachel der Zentralenübersicht, so wie sie gezeigt wird.
/// <para>
/// <b>REGEL:</b> Name und Erklärung kommen vom Dienst
/// unverändert, die Zahl ist fertig geformt und die Oberfläche
/// formuliert nichts neu.
/// </para>
/// </summary>
/// <param Name="Bereich">Der Bereich der Kachel.</param>
/// <param Name="Name">Der Anzeigename.</param>
/// <param Name="Zahl">Die Zahl, leer wenn keine gezeigt wird.</param>
/// <param Name="Zeile">Die Erklärung.</param>
/// <param Name="Ton">Der Ton der Zahl.</param>
public sealed record Uebersichtskachel(
    Adminbereich Bereich,
    string Name,
    string Zahl,
    string Zeile,
    Kachelton Ton)
{
    /// <summary>Ob die Kachel eine Zahl zeigt.</summary>
    public bool HatZahl => Zahl.Length > 0;
    /// <summary>Ob die Zahl rot, als Achtung, erscheint.</summary>
    public bool IstAchtung => Ton == Kachelton.Achtung;
    /// <summary>Ob die Zahl gelb erscheint – Hinweis, kein Fehler.</summary>
    public bool IstHinweis => Ton == Kachelton.Hinweis;
}
