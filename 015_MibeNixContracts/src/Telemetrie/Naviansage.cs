namespace MibeNix.Contracts.Telemetrie;

public sealed record Ansagefall(string Teil, string Was, int Seite)
{
    /// <summary>
    /// Only the part "ziel" counts as the destination. That case has an empty Was, so every
    /// sentence builder must handle it separately.
    /// </summary>
    public bool IstZiel => Teil == "ziel";
}

/// <summary>
/// Wann und wie eine zuvor angekündigte Abbiegung gesagt wird.
/// </summary>
public sealed class Naviansage
{
    public const double DannMeter = 300.0;
    public const double Abstandssekunden = 3.0;
    public const double Zwischenabstand = 30.0;
    public const double Rundung = 0.8;
    public const double MindesttempoMeterJeSekunde = 2.0;
    private const int Merkgrenze = 64;

    /// <summary>
    /// The stages are ordered from far to near. The cadences below take their subsets by index, and
    /// the stage search assumes this descending order.
    /// </summary>
    public static readonly IReadOnlyList<Ansagestufe> Stufen =
    [
        new(2000, "In 2 Kilometern", "2000"),
        new(1000, "In 1 Kilometer", "1000"),
        new(500, "In 500 Metern", "500"),
        new(200, "In 200 Metern", "200"),
        new(100, "In 100 Metern", "100"),
    ];

    public static readonly Ansagetakt Autobahntakt =
        new([Stufen[0], Stufen[1], Stufen[2]], 7.0, 80.0);
    public static readonly Ansagetakt Bundesstrassentakt =
        new([Stufen[1], Stufen[2], Stufen[3]], 6.0, 40.0);
    public static readonly Ansagetakt Landtakt =
        new([Stufen[2], Stufen[3]], 5.0, 40.0);
    public static readonly Ansagetakt Stadttakt =
        new([Stufen[4]], 3.5, 35.0);

    public const string ZielJetzt = "Du hast dein Ziel erreicht.";
    public const string RechtsEinordnen = "Bitte rechts einordnen.";
    public const string LinksEinordnen = "Bitte links einordnen.";

    /// <summary>Bis zur sechsten Ausfahrt nennt der Kreisverkehr die Nummer.</summary>
    public const int MeisteAusfahrten = 6;

    private static readonly string[] Ordnungen =
        ["erste", "zweite", "dritte", "vierte", "fünfte", "sechste"];

    /// <summary>
    /// Der Ausfall einer Manöverart auf der Bahn.
    /// </summary>
    public static Ansagefall Fall(Manoeverart art, Strassenwechsel wechsel = Strassenwechsel.Keiner, int ausfahrt = 0) => (art, wechsel) switch
    {
        (Manoeverart.RechtsHalten or Manoeverart.Rechts, Strassenwechsel.Ausfahrt) => new("ausfahrt-rechts", "die Ausfahrt rechts nehmen", 1),
        (Manoeverart.LinksHalten or Manoeverart.Links, Strassenwechsel.Ausfahrt) => new("ausfahrt-links", "die Ausfahrt links nehmen", -1),
        (Manoeverart.RechtsHalten or Manoeverart.Rechts, Strassenwechsel.Kreuz) => new("kreuz-rechts", "am Autobahnkreuz rechts halten", 1),
        (Manoeverart.LinksHalten or Manoeverart.Links, Strassenwechsel.Kreuz) => new("kreuz-links", "am Autobahnkreuz links halten", -1),
        (not (Manoeverart.Wenden or Manoeverart.Kreisverkehr or Manoeverart.Ziel), Strassenwechsel.Auffahrt) => new("auffahrt", "auf die Autobahn auffahren", 0),
        (Manoeverart.Kreisverkehr, _) => Kreis(ausfahrt),
        (Manoeverart.Ziel, _) => new("ziel", "", 0),
        _ => new(Navitexte.Pfeil(art), Navitexte.Text(art), 0),
    };

    /// <summary>
    /// Exit numbers outside 1 to 6, including the default 0, fall back to the plain roundabout
    /// sentence without a number. This also keeps the index into Ordnungen in range.
    /// </summary>
    private static Ansagefall Kreis(int ausfahrt) => ausfahrt is < 1 or > MeisteAusfahrten
        ? new("kreis", "in den Kreisverkehr fahren", 0)
        : new($"kreis-{ausfahrt}", $"im Kreisverkehr die {Ordnungen[ausfahrt - 1]} Ausfahrt nehmen", 0);

    /// <summary>
    /// Alle Ansagen, damit der Hersteller den Wortschatz der Stimme vorrechnen kann.
    /// </summary>
    public static readonly IReadOnlyList<Ansagefall> Faelle =
    [
        .. Enumerable.Range(0, 7).Select(n => n switch
        {
            0 => Manoeverart.Rechts, 1 => Manoeverart.Links, 2 => Manoeverart.RechtsHalten,
            3 => Manoeverart.LinksHalten, 4 => Manoeverart.Wenden, 5 => Manoeverart.Ziel,
            _ => Manoeverart.Kreisverkehr,
        }).Select(art => Fall(art)),
        .. Enumerable.Range(1, MeisteAusfahrten).Select(a => Fall(Manoeverart.Kreisverkehr, ausfahrt: a)),
        Fall(Manoeverart.RechtsHalten, Strassenwechsel.Ausfahrt),
        Fall(Manoeverart.LinksHalten, Strassenwechsel.Ausfahrt),
        Fall(Manoeverart.RechtsHalten, Strassenwechsel.Kreuz),
        Fall(Manoeverart.LinksHalten, Strassenwechsel.Kreuz),
        Fall(Manoeverart.RechtsHalten, Strassenwechsel.Auffahrt),
    ];

    /// <summary>Der Satz einer Ankündigung an einer Stufe; ohne Stufe als „Jetzt“.</summary>
    /// <param name="stufe">Die Stufe zur Ankündigung, oder null für „Jetzt“.</param>
    public static string Text(Ansagefall fall, Ansagestufe? stufe)
    {
        // Without a stage the sentence starts with "Jetzt", for example "Jetzt rechts abbiegen."
        if (!fall.IstZiel) return $"{stufe?.Text ?? "Jetzt"} {fall.Was}.";
        return stufe is not null ? $"{stufe.Text} erreichst du dein Ziel." : ZielJetzt;
    }

    /// <summary>„Dann“-Text nach einem Naviwort.</summary>
    public static string Dann(Ansagefall fall) => fall.IstZiel ? "Dann erreichst du dein Ziel." : $"Dann {fall.Was}.";

    /// <summary>
    /// Der Takt des Straßenabschnitts; wo die Klasse ihn nicht festlegt,
    /// nach dem Tempo.
    /// </summary>
    public static Ansagetakt TaktFuer(Strassenklasse klasse, double tempoKmh) => klasse switch
    {
        Strassenklasse.Autobahn => Autobahntakt,
        Strassenklasse.Bundesstrasse => Bundesstrassentakt,
        Strassenklasse.Land or Strassenklasse.Rampe => Landtakt,
        Strassenklasse.Stadt => Stadttakt,
        // Ohne bekannte Klasse entscheidet die Geschwindigkeit des Abschnitts.
        _ => tempoKmh >= 70 ? Autobahntakt : tempoKmh >= 40 ? Landtakt : Stadttakt,
    };

    /// <summary>Ob vor dem Hinweis noch eine Kreuzung liegt, die mindestens <see cref="Zwischenabstand"/> vor ihm kommt.</summary>
    public static bool KreuzungDazwischen(double meterBisHin, double meterBisZwischenkreuzung)
        => meterBisZwischenkreuzung > 0 && meterBisHin - meterBisZwischenkreuzung >= Zwischenabstand;

    /// <summary>
    /// Die auszusprechenden Texte zu einem Hinweis, höchstens einmal je
    /// (Hinweis, Stufe). Leer, wenn nichts zu sagen ist: jenseits der
    /// Ankündigungsweite, zwischen den Stufen oder schon gesagt.
    /// </summary>
    public IReadOnlyList<string> Naechste(Manoever hinweis, double meterBisHin, double tempoKmh, Manoever? danach = null, double meterBisDanach = double.PositiveInfinity, double meterBisZwischenkreuzung = double.NegativeInfinity)
    {
        if (hinweis is null || !double.IsFinite(meterBisHin) || meterBisHin < 0) return [];
        // A key with stage 0 marks the "Jetzt" announcement. Once that has been said for this
        // hint, nothing more is announced for it, including earlier stages that were never
        // reached.
        if (_gesagt.Contains((hinweis.Restmeter, 0.0))) return [];

        var takt = TaktFuer(hinweis.Klasse, tempoKmh);
        // This converts km/h to m/s with a floor of 2 m/s, so standing still or crawling still
        // yields a finite time to the turn. For example, 36 km/h gives 10 m/s, and 0 km/h gives 2
        // m/s.
        var tempo = Math.Max(tempoKmh / 3.6, MindesttempoMeterJeSekunde);
        // "Jetzt" applies when either the time limit or the distance limit of the cadence is
        // reached, whichever comes first.
        bool jetzt = meterBisHin / tempo <= takt.JetztSekunden || meterBisHin <= takt.JetztMeter;
        // Ein „Jetzt“ fällt weg, solange vor dem Hinweis noch eine andere
        // Kreuzung liegt.
        bool gesagt = jetzt && !KreuzungDazwischen(meterBisHin, meterBisZwischenkreuzung);
        // Stages are looked up only outside the "Jetzt" zone. A suppressed "Jetzt" therefore
        // yields no stage, and the call returns empty.
        var stufe = jetzt ? null : Stufe(takt, meterBisHin, tempo);
        if (!gesagt && stufe is null) return [];

        // Each hint is identified by its remaining route metres at the manoeuvre, paired with the
        // stage distance, or 0 for "Jetzt". Each pair is spoken at most once.
        var schluessel = (hinweis.Restmeter, stufe?.Meter ?? 0);
        if (_gesagt.Contains(schluessel)) return [];
        // Merkliste gedeckelt, damit sie auf langen Fahrten nicht wächst.
        if (_gesagt.Count > Merkgrenze) { _gesagt.Clear(); _eingeordnet.Clear(); }
        // The key is recorded before the text is built, so a repeated call with the same distance
        // stays silent.
        _gesagt.Add(schluessel);

        var fall = Fall(hinweis.Art, hinweis.Wechsel, hinweis.Ausfahrt);
        var ausgabe = new List<string> { Text(fall, stufe) };
        // Einordnen beim ersten Nennen, nur an Ausfahrt und Autobahnkreuz.
        if (stufe is not null && fall.Seite is not 0 &&
            hinweis.Wechsel is Strassenwechsel.Ausfahrt or Strassenwechsel.Kreuz &&
            _eingeordnet.Add(hinweis.Restmeter))
            ausgabe.Add(fall.Seite > 0 ? RechtsEinordnen : LinksEinordnen);
        // "Dann" is added only when the following manoeuvre comes at most 300 m after this one.
        // With the default infinite distance it is never added.
        if (danach is not null && meterBisDanach - meterBisHin <= DannMeter)
            ausgabe.Add(Dann(Fall(danach.Art, danach.Wechsel, danach.Ausfahrt)));
        return ausgabe;
    }

    /// <summary>
    /// Die Stufe, in deren Bereich die Entfernung liegt, sofern sie nicht
    /// schon deutlich unterschritten ist und bis zum „Jetzt“ noch genug Zeit
    /// zum Sprechen bleibt.
    /// </summary>
    private static Ansagestufe? Stufe(Ansagetakt takt, double meter, double tempo)
    {
        var stufen = takt.Stufen;
        for (var i = 0; i < stufen.Count; i++)
        {
            // Each stage covers the range from its own distance down to, but not including, the
            // next stage's distance. The last stage reaches down to the "Jetzt" distance.
            var unter = i + 1 < stufen.Count ? stufen[i + 1].Meter : takt.JetztMeter;
            if (meter > stufen[i].Meter || meter <= unter) continue;

            // Deutlich unter der Stufe ist es für sie zu spät.
            if (meter < stufen[i].Meter * Rundung) return null;
            // The stage is spoken only if at least 3 s of driving remain before the "Jetzt" point.
            // That point is the larger of the "Jetzt" distance and the distance covered in the
            // "Jetzt" time at the current speed.
            return (meter - Math.Max(takt.JetztMeter, takt.JetztSekunden * tempo)) / tempo >= Abstandssekunden ? stufen[i] : null;
        }

        return null;
    }

    /// <summary>
    /// Alle Sätze, die zu hören sein können.
    /// </summary>
    public static IReadOnlyList<string> AlleTexte { get; } =
    [
        .. Faelle.SelectMany(fall => Stufen.Select(stufe => Text(fall, stufe))
            .Append(Text(fall, null))
            .Append(Dann(fall))),
        RechtsEinordnen, LinksEinordnen,
    ];

    public void Vergiss() { _gesagt.Clear(); _eingeordnet.Clear(); }

    /// <summary>
    /// The hint part of the key has the same float type as Restmeter, so lookups compare the exact
    /// value from the route.
    /// </summary>
    private readonly HashSet<(float, double)> _gesagt = new();
    private readonly HashSet<float> _eingeordnet = new();
}
