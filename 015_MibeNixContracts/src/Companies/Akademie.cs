namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Zeile der Driving-Academy-Tabelle: wie viel ein Fahrer in dem Spiel geschafft hat —
/// oder was das Team je Spiel von Hand bestaetigt hat.
/// </summary>
/// <param name="Spiel">1 ist ATS, sonst ETS2.</param>
/// <param name="Geschafft">Eigene Erfolge in der Driving Academy.</param>
/// <param name="Gesamt">Insgesamt vorhandene Driving-Academy-Erfolge.</param>
/// <param name="Kategorie">0 gar keine, 1 ab einem Drittel, 2 ab zwei Dritteln, 3 alles.</param>
/// <param name="VomTeam">True, wenn ein Admin das Spiel ohne Steam-Ermittlung freigeschaltet hat.</param>
public sealed record Academyzeile(int Spiel, int Geschafft, int Gesamt, int Kategorie, bool VomTeam, DateTime GeprueftAm)
{
    /// <summary>
    /// Any value other than 1 reads as ETS2, including unknown games.
    /// </summary>
    public string Spielname => Spiel == 1 ? "ATS" : "ETS2";

    /// <summary>Die Zeile, wie der Fahrer sie liest.</summary>
    public string Zeile => VomTeam
        ? Anzeigetext.Text("{0}: Kategorie {1}, vom Team bestätigt, {2} % mehr Erlös", Spielname, Kategorie, Academyregeln.Prozent(Kategorie))
        : Anzeigetext.Text("{0}: {1} von {2} Academy-Erfolgen, Kategorie {3}, {4} % mehr Erlös", Spielname, Geschafft, Gesamt, Kategorie, Academyregeln.Prozent(Kategorie));
}

/// <summary>
/// Was ein Fahrer in der Driving Academy nachgewiesen hat, je Spiel.
/// </summary>
/// <param name="Spiele">Das, was bekannt ist — ein Eintrag je Spiel.</param>
/// <param name="Privat">Steam-Profil oder Spieldetails sind nicht oeffentlich.</param>
/// <param name="AntragOffen">Ein Bild liegt beim Team zur Pruefung.</param>
/// <param name="NaechstePruefung">Wann wieder geprueft werden kann.</param>
public sealed record Academystand(
    IReadOnlyList<Academyzeile> Spiele,
    bool Privat,
    bool AntragOffen,
    DateTime? NaechstePruefung = null)
{
    /// <summary>
    /// An empty list is a normal state, not an error.
    /// </summary>
    public bool HatSpiele => Spiele.Count > 0;

    /// <summary>
    /// Privacy takes precedence over an open request, so a private profile with a pending picture
    /// still shows the privacy hint.
    /// </summary>
    public string Hinweis => Privat
        ? Anzeigetext.Text("Dein Steam-Profil oder deine Spieldetails sind nicht öffentlich. Stell sie in Steam auf öffentlich und prüf noch einmal, oder schick uns ein Bild deiner Academy-Ergebnisse.")
        : AntragOffen
            ? Anzeigetext.Text("Dein Bild liegt beim Team zur Prüfung.")
            : Anzeigetext.Text("Wir lesen deine Driving-Academy-Erfolge aus Steam. Je mehr du geschafft hast, desto mehr bringt jeder Auftrag.");
}

/// <summary>
/// Ein Antrag aufs Anerkennen einer Kategorie fuer ein Spiel.
/// </summary>
public sealed record Academyantrag(int Spiel, int Kategorie);

/// <summary>
/// Die Bonusstufen der Academy.
/// </summary>
public static class Academyregeln
{
    public static readonly TimeSpan Wartezeit = TimeSpan.FromMinutes(10);

    public const int SteamEts2 = 227300;
    public const int SteamAts = 270880;

    public const string Merkmal = "(Driving Academy)";

    /// <summary>Zwei MiB Bild hoechstens.</summary>
    public const int HoechstensBytes = 2 * 1024 * 1024;

    public const string Absender = "Driver Academy";

    /// <summary>
    /// Must agree with SteamApp and Spielname, where 1 also means ATS and anything else ETS2.
    /// </summary>
    public static int Gesamt(int spiel) => spiel == 1 ? 10 : 5;

    public static int Kategorie(int geschafft, int gesamt)
    {
        // Zero or negative counts give no tier and never reach the divisions below.
        if (gesamt <= 0 || geschafft <= 0) return 0;
        if (geschafft >= gesamt) return 3;
        // zwei Drittel und mehr
        if (geschafft * 3 >= gesamt * 2) return 2;
        return geschafft * 3 >= gesamt ? 1 : 0;
    }

    /// <summary>
    /// Unknown tiers, including negative ones, earn nothing.
    /// </summary>
    public static int Prozent(int kategorie) => kategorie switch { 3 => 10, 2 => 6, 1 => 3, _ => 0 };

    /// <summary>
    /// A request never yields tier 0. Out-of-range values are pulled to 1 or 3.
    /// </summary>
    public static int Pruefe(int kategorie) => Math.Clamp(kategorie, 1, 3);

    /// <summary>
    /// Der Aufschlag auf einem Transportauftrag: ohne Spedition der volle Zuschlag dem Fahrer,
    /// mit Spedition die abgerundete Haelfte ihr, der Rest dem Fahrer.
    /// </summary>
    public static (long Spedition, long Fahrer) Bonus(long erloesCents, int kategorie, bool mitSpedition)
    {
        if (erloesCents <= 0) return (0, 0);
        // With 12345 cents and tier 2 at 6 %, 740.7 rounds to 741.
        var zuschlag = (long)Math.Round((decimal)(erloesCents * Prozent(kategorie)) / 100m, MidpointRounding.AwayFromZero);
        if (!mitSpedition) return (0, zuschlag);
        // Integer division rounds the company's share down, so an odd surcharge gives the driver
        // the extra cent: 741 splits into 370 and 371.
        var spedition = zuschlag / 2;
        return (spedition, zuschlag - spedition);
    }

    /// <summary>
    /// With a blank origin the destination is ignored.
    /// </summary>
    public static string Bezug(string von, string nach) => string.IsNullOrWhiteSpace(von)
        ? "Driver Academy Bonus"
        : "Driver Academy Bonus " + von + " → " + nach;

    public static int SteamApp(int spiel) => spiel == 1 ? SteamAts : SteamEts2;
}
