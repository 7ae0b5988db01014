namespace MibeNix.Contracts.Niederlassungen;

/// <summary>
/// Eine Niederlassung einer Spedition auf der Karte.
/// </summary>
public sealed record Kartenniederlassung(int Id, int Spiel, string Stadt, string Firma,
    string Spedition, string Kuerzel, bool Eigene)
{
    /// <summary>Wessen Niederlassung das ist.</summary>
    public string Besitzertext => Eigene
        ? Anzeigetext.Text("{0}, eure Niederlassung", Spedition)
        : Anzeigetext.Text("{0}, Partner", Spedition);
}
