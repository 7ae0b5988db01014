using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Ziele;

/// <summary>Feste Regeln rund um die Ziele von Speditionsaktionen: damit Server und alle Apps
/// dieselben Regeln haben, was ein Ziel fachlich zählt und was sein Bonus in Cents ausmacht.</summary>
public static class Zielregeln
{
    /// <summary>Die kleinste Zielsumme, in Geld bzw. in Kilometern.</summary>
    public const decimal Kleinstziel = 1000m;

    /// <summary>Die größte Zielsumme, in Geld bzw. in Kilometern.</summary>
    public const decimal Hoechstziel = 1_000_000_000m;

    /// <summary>Der kürzeste Zeitraum, in dem ein Ziel laufen darf.</summary>
    public static readonly TimeSpan Kuerzeste = TimeSpan.FromHours(1);

    /// <summary>Der längste Zeitraum, in dem ein Ziel laufen darf (ein Jahr).</summary>
    public static readonly TimeSpan Laengste = TimeSpan.FromDays(365);

    /// <summary>Der größte zulässige Bonusanteil, in Prozent.</summary>
    public const decimal HoechsterAnteil = 100m;

    /// <summary>Das Speditionsziel ist immer gleich benannt — nur der Zielwert ändert sich.</summary>
    public const string Titel = "Speditionsziel";

    /// <summary>80 Zeichen (A10, D11: Titel 1–80).</summary>
    public const int TitelMaximum = 80;

    /// <summary>Wie viele Tage ein beendetes Ziel noch stehen bleibt, ohne dass eine Frist läuft
    /// (D52).</summary>
    public const int NachleseTage = 7;

    /// <summary>Der Fortschritt, von 0 bis 1.</summary>
    public static double Fortschritt(long erreichtCents, long zielCents)
        => zielCents > 0 ? Math.Clamp(erreichtCents / (double)zielCents, 0.0, 1.0) : 0.0;

    /// <summary>Darf eine Zielsumme so? (Geld: 1.000 bis 1.000.000.000 oder 1.000 km bis 1.000.000.000 km —
    /// gleiche Grenze für beide Einheiten.)</summary>
    public static bool ZielGeht(decimal ziel) => ziel is >= Kleinstziel and <= Hoechstziel;

    /// <summary>Die Zielsumme als Cents bzw. Hundertstelkilometer (kaufmännisch gerundet).</summary>
    public static long AlsCents(decimal ziel) => (long)Math.Round(ziel * 100m, MidpointRounding.AwayFromZero);

    /// <summary>Darf das Ziel von <paramref name="bisherCents"/> (Cents/Hundertstelkilometer) auf <paramref name="neu"/>
    /// steigen? Nur eine Erhöhung, die in den Grenzen bleibt, ist erlaubt.</summary>
    public static bool ErhoehungGeht(long bisherCents, decimal neu) => ZielGeht(neu) && AlsCents(neu) > bisherCents;

    /// <summary>Ist der Zeitraum bis zur Frist erlaubt (D11: 1 Stunde bis 1 Jahr)?</summary>
    public static bool FristGeht(DateTime laeuftBis, DateTime jetzt)
    {
        // Both ends are inclusive, so exactly one hour or exactly 365 days is allowed; both times
        // must use the same clock for the difference to mean anything.
        var zeitraum = laeuftBis - jetzt;
        return zeitraum >= Kuerzeste && zeitraum <= Laengste;
    }

    /// <summary>Die Restzeit als Text, etwa „Noch 2 Tage".</summary>
    public static string Restzeittext(DateTime laeuftBis, DateTime jetzt)
    {
        var rest = laeuftBis - jetzt;
        if (rest <= TimeSpan.Zero)
            return Anzeigetext.Text("Die Zeit ist abgelaufen");
        // Whole days are shown only from two days on, so 1.9 days is shown as 45 hours.
        if (rest.TotalDays >= 2)
            return Anzeigetext.Text("Noch {0} Tage", (int)rest.TotalDays);
        if (rest.TotalHours >= 2)
            return Anzeigetext.Text("Noch {0} Stunden", (int)rest.TotalHours);
        // With less than a minute left this still shows one minute rather than zero, because only
        // a rest of zero or less counts as expired.
        return Anzeigetext.Text("Noch {0} Minuten", Math.Max(1, (int)rest.TotalMinutes));
    }

    /// <summary>Ist der Bonuswert selbst zulässig? Bei <see cref="Bonusart.Keiner"/>
    /// zählt er nicht; bei einem Anteil nur bis 100 %.</summary>
    public static bool BonuswertGeht(Bonusart art, decimal wert) => art switch
    {
        Bonusart.Keiner => true,
        Bonusart.AnteilVomBeitrag => wert > 0 && wert <= HoechsterAnteil,
        Bonusart.TopfNachAnteil => wert > 0 && wert <= Hoechstziel,
        _ => false,
    };

    /// <summary>Zählt eine Fahrt fürs Ziel? Ein negativer Schaden zählt nie.</summary>
    public static bool Zaehlt(decimal frachtschaden, bool nurOhneFrachtschaden, decimal hoechstSchaden)
    {
        // A negative damage value is never counted, even when there is no damage limit.
        if (frachtschaden < 0)
            return false;
        if (nurOhneFrachtschaden)
            return frachtschaden <= 0;
        // A limit of zero or less means there is no limit; otherwise the damage may equal the
        // limit and still count.
        return hoechstSchaden <= 0 || frachtschaden <= hoechstSchaden;
    }

    /// <summary>Darf der Bericht auf dieses Ziel? Nur, wenn das Spiel des Auftrags nach der
    /// Normalisierung dem Spiel des Ziels entspricht (D11).</summary>
    public static bool PasstZumSpiel(string spielDesAuftrags, string spielDesZiels)
        => Waehrung.Normalisiere(spielDesAuftrags) == Waehrung.Normalisiere(spielDesZiels);

    /// <summary>Der Bonus eines Mitfahrers in Cents: <see cref="Bonusart.AnteilVomBeitrag"/> ist bei Geld
    /// <paramref name="wert"/> Prozent seines eigenen <paramref name="eigenerBeitrag"/>, bei Kilometern
    /// <paramref name="wert"/> je gefahrenem Kilometer; <see cref="Bonusart.TopfNachAnteil"/> teilt den Topf
    /// <paramref name="wert"/> nach dem Anteil des eigenen Beitrags am <paramref name="gesamtbeitrag"/> auf (D11).</summary>
    public static long Bonus(Bonusart art, decimal wert, long eigenerBeitrag, long gesamtbeitrag, Zielart zielart = Zielart.Geld)
    {
        // Members with no or a negative contribution never receive a bonus, in every bonus type.
        if (eigenerBeitrag <= 0)
            return 0;
        return art switch
        {
            Bonusart.AnteilVomBeitrag when zielart == Zielart.Kilometer => (long)Math.Round(
                eigenerBeitrag / 100d * (double)wert * 100d, MidpointRounding.AwayFromZero),
            Bonusart.AnteilVomBeitrag => (long)Math.Round(eigenerBeitrag * (double)wert / 100,
                MidpointRounding.AwayFromZero),
            Bonusart.TopfNachAnteil when gesamtbeitrag > 0 => (long)Math.Round(
                (double)wert * 100d * eigenerBeitrag / gesamtbeitrag, MidpointRounding.AwayFromZero),
            _ => 0,
        };
    }

    /// <summary>Wie <see cref="Verteile"/>, nur dass ein Topf im Verhältnis des erreichten Teils
    /// zum Ziel gekürzt wird.</summary>
    public static IReadOnlyList<(int UserId, long Cents)> VerteileAnteilig(Bonusart art, decimal wert,
        IReadOnlyList<Zielbeitrag> beitraege, Zielart zielart, long erreicht, long ziel)
    {
        // A pot is scaled by how much of the goal was reached, clamped to 0..1; with goal 1000
        // reached 600, a pot of 500 becomes 300 before it is split. A goal of zero or less pays no
        // pot at all.
        if (art == Bonusart.TopfNachAnteil)
            wert = ziel > 0 ? wert * Math.Clamp((decimal)erreicht / ziel, 0m, 1m) : 0m;
        return Verteile(art, wert, beitraege, zielart);
    }

    /// <summary>Der Bonus jedes Beitragenden, in Cents; wer keinen Bonus bekommt, fehlt in der
    /// Liste.</summary>
    public static IReadOnlyList<(int UserId, long Cents)> Verteile(Bonusart art, decimal wert,
        IReadOnlyList<Zielbeitrag> beitraege, Zielart zielart = Zielart.Geld)
    {
        // The total counts only positive entries, so it is the base that
        // shares of the pot are measured against.
        var gesamt = beitraege.Sum(b => Math.Max(0L, b.Cents));
        return beitraege
            .Select(b => (UserId: b.UserId, Wert: Bonus(art, wert, b.Cents, gesamt, zielart)))
            .Where(paar => paar.Wert > 0)
            .ToList();
    }
}
