namespace MibeNix.Contracts.Wartung;

/// <summary>Wie bestellte Teile ins Lager kommen: geliefert oder selbst geholt.</summary>
public enum Bestellweg
{
    Liefern,
    Selbstholen,
    Bringen = Liefern,
    Holen = Selbstholen,
}

/// <summary>Wo eine Teilebestellung steht.</summary>
public enum Bestellzustand { WirdZusammengestellt, Bereit, Angekommen }
