namespace MibeNix.Contracts.Companies;

/// <summary>Die Regeln, nach denen aufgelöst wird — für Rolle und Grund an einer Stelle.</summary>
public static class Speditionsuebersichtsregeln
{
    /// Nur Grund mit angefangen — ein nackter Klick auf „auflösen" löst nichts auf.
    public const int GrundMindestens = 3;
    /// <summary>
    /// The length is measured after trimming, so a reason of three spaces counts as zero characters
    /// and fails.
    /// </summary>
    public const int GrundHoechstens = 300;

    /// <summary>
    /// Not read by any rule in this class.
    /// </summary>
    public const int Hoechstzahl = 40;

    /// Auflösen ist Chefarbeit.
    public static bool DarfAufloesen(Systemrolle rolle) => rolle >= Systemrolle.Betreuer;

    public static bool GrundTaugt(string grund)
    {
        // A null reason is treated as empty and so always fails the minimum of three.
        var laenge = (grund ?? "").Trim().Length;
        return laenge >= GrundMindestens && laenge <= GrundHoechstens;
    }

    /// Die Ansicht ist Partnerverwaltung aufwärts — ein einfacher Spediteur
    /// ist kein Menschenkenner, er kennt nur sein eigenes Logbuch.
    public static bool DarfSehen(Systemrolle rolle) => rolle >= Systemrolle.Gehilfe;
}
