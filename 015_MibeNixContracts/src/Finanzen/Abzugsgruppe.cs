using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Eine Sammlung gleichartiger Abzüge (z. B. 4× Sterben).
/// Dient der übersichtlichen Darstellung großer Abzugslisten.
/// </summary>
public sealed record Abzugsgruppe(string Grund, Abzugsposten[] Posten)
{
    /// <summary>Summe aller Beträge dieser Gruppe in Euro-Cents.</summary>
    public long EuroCents => Posten.Sum(posten => posten.EuroCents);

    /// <summary>
    /// The group sum is formatted the same way as the open amount in Lohnabzug.
    /// </summary>
    public string Summentext => Fahrtkostenregeln.Betrag(EuroCents);
    /// <summary>
    /// The singular has its own text key instead of going through the numbered form.
    /// </summary>
    public string Anzahltext => Posten.Length == 1 ? Anzeigetext.Text("1 Mal") : Anzeigetext.Text("{0} Mal", Posten.Length);
}
