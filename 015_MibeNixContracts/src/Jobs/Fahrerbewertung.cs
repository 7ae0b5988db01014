/*
 * Holds one driver's aggregated driving-style figures, as built by Fahrstilregeln.Berechne, and
 * turns them into display texts, a score tier, a colour tier and one row per criterion, with every
 * text going through Anzeigetext.Text. While there are fewer than Fahrstilregeln.MindestFahrten
 * rated trips the figures count as not meaningful, so score, tier and row shares give way to "new"
 * texts, -1 or null.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Fahrerbewertung(
    int Punkte,
    int Fahrten,
    double ZuSchnellProzent,
    double VollbremsungenJe100Km,
    double? LiterJe100Km,
    double Ladungsschaden,
    double BussgelderJe1000Km,
    double OhneLichtJe1000Km,
    int AutoparkProzent,
    int AutoloadProzent,
    double Gesamtkm = 0,
    int Gesamtfahrten = 0)
{
    /// <summary>
    /// Negative totals are shown as 0 km, and Gesamtkm stays 0 when the caller leaves it out.
    /// </summary>
    public string Gesamtkmtext => Anzeigetext.Text("{0:N0} km", Math.Max(0, Gesamtkm));
    public bool Aussagekraeftig => Fahrten >= Fahrstilregeln.MindestFahrten;
    public string Stufe => Fahrstilregeln.Stufe(Punkte);

    public string Kurztext => Aussagekraeftig
        ? Anzeigetext.Text("{0} von 100 Punkten, {1} ({2} Fahrten)", Punkte, Stufe, Fahrten)
        : Fahrten switch
        {
            0 => Anzeigetext.Text("Noch keine bewertete Fahrt"),
            1 => Anzeigetext.Text("Erst eine bewertete Fahrt, noch kein Urteil"),
            _ => Anzeigetext.Text("Erst {0} bewertete Fahrten, noch kein Urteil", Fahrten)
        };

    /// <summary>Stimmungsstufe für die Farbe: 0 = ruppig, 1 = durchwachsen, 2 = sauber, 3 = sehr sauber, -1 = noch keine Urteil.</summary>
    public int Farbstufe => !Aussagekraeftig
        ? -1
        : Punkte >= 90 ? 3 : Punkte >= 75 ? 2 : Punkte >= 55 ? 1 : 0;

    public string Punktetext => Aussagekraeftig ? Punkte.ToString() : Anzeigetext.Text("neu");
    /// <summary>
    /// Counts down to the verdict: with MindestFahrten 3, two trips read "noch 1 Fahrt bis zum
    /// Urteil" and one trip reads "noch 2 Fahrten bis zum Urteil".
    /// </summary>
    public string Stufentext => Aussagekraeftig
        ? Stufe
        : Fahrten switch
        {
            0 => Anzeigetext.Text("noch keine Fahrt"),
            _ when Fahrstilregeln.MindestFahrten - Fahrten == 1 => Anzeigetext.Text("noch 1 Fahrt bis zum Urteil"),
            _ => Anzeigetext.Text("noch {0} Fahrten bis zum Urteil", Fahrstilregeln.MindestFahrten - Fahrten)
        };

    /// <summary>
    /// Takes the larger value, so the shown count never drops below the rated trips even when
    /// Gesamtfahrten keeps its default 0.
    /// </summary>
    public int Fahrtengesamt => Math.Max(Gesamtfahrten, Fahrten);
    public string Fahrtentext => Fahrtengesamt == 1
        ? Anzeigetext.Text("1 Fahrt")
        : Anzeigetext.Text("{0:N0} Fahrten", Fahrtengesamt);

    /// <summary>
    /// Each row repeats one deduction term of Berechne with the same factor and cap, so its share
    /// tells how much of that term's maximum is still kept. Example: 25 % too fast gives (0.25 -
    /// 0.1) * 100 = 15 of at most 40, a share of 0.625. Consumption has no share while it is
    /// unmeasured.
    /// </summary>
    public IReadOnlyList<Bewertungszeile> Zeilen =>
    [
        new Bewertungszeile(Anzeigetext.Text("Zu schnell"),
            Anzeigetext.Text("{0:N0} % der Fahrzeit über dem Tempolimit", ZuSchnellProzent),
            Anteil(Math.Max(0, ZuSchnellProzent / 100 - Fahrstilregeln.ZuSchnellFrei) * 100, Fahrstilregeln.Sparverbrauch)),
        new Bewertungszeile(Anzeigetext.Text("Vollbremsungen"),
            Anzeigetext.Text("{0:N1} je 100 km", VollbremsungenJe100Km),
            Anteil(VollbremsungenJe100Km * 3, 20)),
        new Bewertungszeile(Anzeigetext.Text("Verbrauch"),
            LiterJe100Km is double literText ? Anzeigetext.Text("{0:N1} l je 100 km", literText) : Anzeigetext.Text("noch nicht gemessen"),
            LiterJe100Km is double liter ? Anteil(Math.Max(0, liter - Fahrstilregeln.Sparverbrauch), 10) : null),
        new Bewertungszeile(Anzeigetext.Text("Ladungsschaden"),
            Anzeigetext.Text("{0:N1} % im Schnitt", Ladungsschaden),
            Anteil(Ladungsschaden * 1.5, 20)),
        new Bewertungszeile(Anzeigetext.Text("Bußgelder"),
            Anzeigetext.Text("{0:N1} je 1.000 km", BussgelderJe1000Km),
            Anteil(BussgelderJe1000Km * 5, 15)),
        new Bewertungszeile(Anzeigetext.Text("Ohne Licht"),
            Anzeigetext.Text("{0:N1} je 1.000 km", OhneLichtJe1000Km),
            Anteil(OhneLichtJe1000Km * 5, 10)),
        new Bewertungszeile(Anzeigetext.Text("Autopark"),
            Anzeigetext.Text("{0} % der Fahrten", AutoparkProzent),
            Anteil(AutoparkProzent / 100.0 * 5, 5)),
        new Bewertungszeile(Anzeigetext.Text("Autoload"),
            Anzeigetext.Text("{0} % der Fahrten", AutoloadProzent),
            Anteil(AutoloadProzent / 100.0 * 5, 5))
    ];

    /// <summary>
    /// Maps a deduction to the fraction of its cap that is left, from 1 for no deduction down to 0
    /// once the cap is reached, and negative deductions count as 0. Example: 4 full brakings per
    /// 100 km give 12 of 20, a share of 0.4. Below the minimum trip count it returns null.
    /// </summary>
    private double? Anteil(double abzug, double hoechstens) => Aussagekraeftig ? 1 - Math.Clamp(abzug, 0, hoechstens) / hoechstens : null;

    /// <summary>
    /// Puts each row on its own line with only its name and value text, leaving out the shares.
    /// </summary>
    public string Detailtext => string.Join("\n", Zeilen.Select(zeile => $"{zeile.Name}: {zeile.Wert}"));
}
