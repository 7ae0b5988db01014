namespace MibeNix.Contracts.Companies;

/// <summary>Eine Zeile im Abo-Block einer Spediteursakte.</summary>
/// <param name="Produkt">Name des Abos.</param>
/// <param name="Stand">Kurzer Satz zum Stand des Abos.</param>
/// <param name="Farbe">Grün, gelb oder grau.</param>
public sealed record Abozeile(string Produkt, string Stand, Aktenfarbe Farbe)
{
    /// <summary>
    /// IstGrau is true for every value other than green or yellow, so exactly one of the three
    /// flags is true.
    /// </summary>
    public bool IstGruen => Farbe == Aktenfarbe.Gruen;

    public bool IstGelb => Farbe == Aktenfarbe.Gelb;

    public bool IstGrau => Farbe is not (Aktenfarbe.Gruen or Aktenfarbe.Gelb);
}
