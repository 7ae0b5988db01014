namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Eine Spielstrecke: die kürzeste bislang im Spiel befahrene Strecke zwischen zwei Knoten des
/// Wegenetzes.
/// </summary>
/// <param name="Von">Kürzel des Startknotens</param>
/// <param name="Nach">Kürzel des Zielknotens, in eine feste Reihenfolge gebracht</param>
/// <param name="Km">Länge der kürzesten bisher befahrenen Strecke, in Kilometern</param>
public sealed record Spielstrecke(
    string Von,
    string Nach,
    int Km);

/// <summary>Die Meldung befahrener Strecken.</summary>
/// <param name="Spiel">das laufende Spiel, eine ganze Zahl</param>
/// <param name="Strecken">die befahrenen Strecken</param>
public sealed record Spielstreckenmeldung(
    int Spiel,
    Spielstrecke[] Strecken);

/// <summary>Die Antwort auf eine Meldung; <c>Neu</c> ist eine Zahl.</summary>
public sealed record Spielstreckenantwort(int Neu);

/// <summary>
/// Die Prüfung einer gemeldeten Strecke. Die Regeln leben in den Verträgen, damit Spielsoftware und
/// Server sie teilen.
/// </summary>
public static partial class Spielstreckenregeln
{
    /// <summary>Ruhe zwischen zwei Anmeldungen derselben Software.</summary>
    public static readonly TimeSpan Ruhe = TimeSpan.FromMinutes(30);

    /// <summary>Wie viele Strecken eine Meldung <i>hoechstens</i> enthalten darf.</summary>
    public const int Hoechstens = 5000;

    /// <summary>Kürzeste zulässige Länge, in Kilometern.</summary>
    public const int KmAb = 10;

    /// <summary>Längste zulässige Länge, in Kilometern.</summary>
    public const int KmBis = 6000;

    /// <summary>
    /// Lower bound of the ratio of reported kilometres to straight-line kilometres; a route shorter
    /// than 17 times its straight line is rejected.
    /// </summary>
    public const double UmwegAb = 17;
    public const double UmwegBis = 60;
    /// <summary>
    /// Straight lines under half a kilometre are rejected, which also keeps the division in Taugt
    /// away from zero.
    /// </summary>
    public const double LuftlinieAbMeter = 500;

    /// <summary>
    /// One to twelve characters, lower-case letters, digits and underscores only; upper case,
    /// spaces and empty codes fail.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^[a-z0-9_]{1,12}$")]
    private static partial System.Text.RegularExpressions.Regex Kuerzelmuster();

    /// <summary>Ist das Kürzel so gesetzt, wie das Wegenetz ein Kürzel trägt?</summary>
    public static bool KuerzelTaugt(string kuerzel) => Kuerzelmuster().IsMatch(kuerzel);

    /// <summary>
    /// Ist die gemeldete Länge <i>plausibel</i>, gegen die Luftlinie geprüft? Die Länge muss in ihrer
    /// Bandbreite liegen, die Luftlinie lang genug sein und das Verhältnis von Kilometern zu
    /// Luftlinienkilometern zwischen <see cref="UmwegAb"/> und <see cref="UmwegBis"/> liegen.
    /// </summary>
    public static bool Taugt(int km, double luftlinieMeter)
    {
        if (km < KmAb || km > KmBis) return false;
        if (luftlinieMeter < LuftlinieAbMeter) return false;
        // Kilometres per straight-line kilometre: 300 km over 10000 m gives 30, which passes; 300
        // km over 20000 m gives 15, which fails.
        var umweg = km / (luftlinieMeter / 1000.0);
        return umweg >= UmwegAb && umweg <= UmwegBis;
    }

    /// <summary>
    /// Bereinigt eine Meldung: die ungültigen Endpunkte und die Längen außerhalb der Bandbreite fallen
    /// fort, Duplikate werden zusammengefasst, die kürzeste Fassung gewinnt, die Obergrenze gilt.
    /// </summary>
    public static Spielstrecke[] Bereinige(System.Collections.Generic.IEnumerable<Spielstrecke> strecken) =>
        strecken
            .Where(strecke => KuerzelTaugt(strecke.Von) && KuerzelTaugt(strecke.Nach) && strecke.Von != strecke.Nach)
            .Where(strecke => strecke.Km >= KmAb && strecke.Km <= KmBis)
            .GroupBy(strecke => string.CompareOrdinal(strecke.Von, strecke.Nach) < 0
                ? (Von: strecke.Von, Nach: strecke.Nach)
                : (Von: strecke.Nach, Nach: strecke.Von))
            .Select(gruppe => new Spielstrecke(gruppe.Key.Von, gruppe.Key.Nach, gruppe.Min(strecke => strecke.Km)))
            .Take(Hoechstens)
            .ToArray();
}
