namespace MibeNix.Contracts.Companies;

/// Was an unserem Eingang steht: die Zahlen der Bereiche, die Fassung der API und die Posten.
public sealed class Eingangsliste
{
    /// <summary>
    /// These two may be null, unlike the other counts, and Fuer never returns them.
    /// </summary>
    public int? InDerApp { get; init; }
    public int? Fahren { get; init; }
    public int Auffaellig { get; init; }
    public int Bewerbungen { get; init; }

    /// <summary>
    /// Only Auffaellig and BetaTester are counted here; every other area gives 0.
    /// </summary>
    public int Fuer(Adminbereich bereich) => bereich switch
    {
        Adminbereich.Auffaellig => Auffaellig,
        Adminbereich.BetaTester => Bewerbungen,
        _ => 0,
    };

    /// <summary>
    /// Stays empty when the version is unknown, and Apizeile then drops the version.
    /// </summary>
    public string Fassung { get; init; } = "";

    public IReadOnlyList<Eingangsposten> Posten { get; init; } = Array.Empty<Eingangsposten>();
}

/// Was ein Bereich an Auffälligem sichtbar machen kann.
public sealed record Eingangsposten(Adminbereich Bereich, string Titel, Kachelton Ton, DateTime Zeit);
