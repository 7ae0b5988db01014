namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Eintrag in der Akte am Kundenkonto.
/// </summary>
public sealed class Akteneintrag
{
    public string Text { get; init; } = "";
    public DateTime Zeitpunkt { get; init; }
    public Aktenfarbe Farbe { get; init; }

    /// <summary>Wie lange es her ist, als Text.</summary>
    public string Wann => Aktenregeln.Wann(Zeitpunkt, DateTime.UtcNow);

    // Statt Konverter im XAML: einmal hier, aus Aktenfarbe abgeleitet.
    public bool IstGruen => Farbe == Aktenfarbe.Gruen;
    /// <summary>
    /// Exactly one of these flags is true for each defined colour; they only compare Farbe.
    /// </summary>
    public bool IstGelb => Farbe == Aktenfarbe.Gelb;
    public bool IstRot => Farbe == Aktenfarbe.Rot;
    public bool IstCyan => Farbe == Aktenfarbe.Cyan;
    public bool IstGrau => Farbe == Aktenfarbe.Grau;
}
