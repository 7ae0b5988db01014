namespace MibeNix.Contracts.Companies;

/// <summary>Ein Schmuckstück im Katalog, mit Preis in Euro und Dollar.</summary>
public sealed record Schmuckstueck(Schmuckart Art, int Wert, string Name, string Beschreibung, long PreisCents)
{
    /// <summary>
    /// The dollar price is derived from the euro price on every read and is not stored.
    /// </summary>
    public long PreisAtsCents => Schmuckregeln.Dollarpreis(PreisCents);
    /// <summary>
    /// false formats the euro price. The ATS text below passes true with the derived dollar amount.
    /// </summary>
    public string Preistext => MibeNix.Contracts.Finanzen.Steuerregeln.Betragstext(PreisCents, false);
    public string PreisAtsText => MibeNix.Contracts.Finanzen.Steuerregeln.Betragstext(PreisAtsCents, true);
    public string Artname => Schmuckregeln.Artname(Art);
}

/// <summary>Ein Schmuckstück im Besitz eines Fahrers; <see cref="Getragen"/> sagt, ob es angelegt ist.</summary>
public sealed record Schmuckbesitz(Schmuckart Art, int Wert, bool Getragen)
{
    /// <summary>
    /// The name comes from the catalogue rules by kind and value, not from the owned item itself.
    /// </summary>
    public string Name => Schmuckregeln.Name(Art, Wert);
}
