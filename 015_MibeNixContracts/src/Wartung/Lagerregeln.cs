using System;

namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Lagerkosten und -zeiten für Ersatzteile.
/// </summary>
public static class Lagerregeln
{
    /// <summary>Geht im Spiel als Vollladung durch.</summary>
    public const float MindestgewichtKg = 8000;

    /// <summary>Fracht- oder Lieferaufschlag, bleibt beim Selbstholen aus.</summary>
    public const decimal Lieferaufschlag = 0.20m;

    /// <summary>Dauer der Lieferung nach dem Rüsten.</summary>
    public static readonly TimeSpan Lieferzeit = TimeSpan.FromHours(2);

    /// <summary>Kürzeste Rüstzeit des Lagers.</summary>
    public static readonly TimeSpan Grundruestzeit = TimeSpan.FromMinutes(30);

    /// <summary>Rüstzeit für eine volle Ladung.</summary>
    public static readonly TimeSpan Hoechstruestzeit = TimeSpan.FromHours(2);

    /// <summary>Gewicht eines Teils im Lager.</summary>
    public static float GewichtKg(Ersatzteil teil) => teil switch
    {
        Ersatzteil.Motor => 1200,
        Ersatzteil.Getriebe => 800,
        Ersatzteil.Reifenset => 400,
        Ersatzteil.Sattelplatte => 350,
        Ersatzteil.Windschutzscheibe => 90,
        Ersatzteil.Bremsscheibe => 120,
        Ersatzteil.Bremsbelag => 40,
        Ersatzteil.Bremsventil => 25,
        Ersatzteil.Lichtmaschine => 30,
        Ersatzteil.Luftaufbereitungsanlage => 35,
        Ersatzteil.Querlenker => 60,
        Ersatzteil.Stabilisator => 55,
        _ => 45
    };

    /// <summary>Gewicht von so viel Teilen insgesamt.</summary>
    public static float GewichtKg(Ersatzteil teil, int menge) => GewichtKg(teil) * Math.Max(0, menge);

    /// <summary>
    /// Zeit, die das Lager zum Raussuchen braucht, zwischen Grund- und Höchstrüstzeit nach dem Anteil an einer Vollladung,
    /// auf fünf Minuten gerundet.
    /// </summary>
    public static TimeSpan Ruestzeit(Ersatzteil teil, int menge)
    {
        // A full load counts as reaching the minimum weight; for an engine that is ceil(8000 /
        // 1200) = 7 parts.
        int jeKarte = JeKarte(teil);
        // The share is capped at one full load, and zero or negative quantities get the base time.
        double vollQuote = jeKarte <= 0 ? 0 : Math.Clamp((double)menge / jeKarte, 0, 1);
        // Linear between 30 and 120 minutes; 3 of 7 engines give 30 + 3/7 × 90 ≈ 68.6 minutes.
        double minuten = Grundruestzeit.TotalMinutes + (vollQuote * (Hoechstruestzeit.TotalMinutes - Grundruestzeit.TotalMinutes));
        // Rounded to five minutes: 68.6 / 5 = 13.7, which rounds to 14, giving 70 minutes.
        return TimeSpan.FromMinutes(Math.Round(minuten / 5) * 5);
    }

    /// <summary>Rüstzeit je Bestellweg, beim Selbstholen keine.</summary>
    public static TimeSpan RuestzeitFuer(Bestellweg weg, Ersatzteil teil, int menge)
        => weg == Bestellweg.Selbstholen ? TimeSpan.Zero : Ruestzeit(teil, menge);

    /// <summary>Aufpreis der Lieferung gegenüber dem Selbstholen, nur beim Liefern.</summary>
    public static decimal Umlagerkosten(Ersatzteil teil, int menge, Bestellweg weg)
        => weg != Bestellweg.Liefern ? decimal.Zero : Kosten(teil, menge, Bestellweg.Liefern) - Kosten(teil, menge, Bestellweg.Selbstholen);

    /// <summary>Kosten von so viel Teilen, beim Liefern mit Aufschlag und auf ganze Beträge gerundet.</summary>
    public static decimal Kosten(Ersatzteil teil, int menge, Bestellweg weg)
    {
        // Negative quantities cost nothing instead of a credit.
        decimal kosten = Ersatzteilkatalog.Preis(teil) * Math.Max(0, menge);
        // The surcharge is added before rounding, so 3 × 333 = 999 becomes 1198.8 and rounds to
        // 1199. Collection stays unrounded.
        return weg == Bestellweg.Liefern ? Math.Round(kosten * (1 + Lieferaufschlag), 0, MidpointRounding.AwayFromZero) : kosten;
    }

    /// <summary>Wie viele Teile in eine Vollladung gehen.</summary>
    public static int JeKarte(Ersatzteil teil)
    {
        float gewicht = GewichtKg(teil);
        // Rounding up means a full load may exceed 8000 kg; 7 engines weigh 8400 kg.
        return gewicht <= 0 ? 1 : (int)Math.Ceiling(MindestgewichtKg / gewicht);
    }

    /// <summary>Wie lange die Bestellung beim Kauf braucht, Einbau nicht mitgerechnet.</summary>
    public static string Dauertext(Ersatzteil teil, int menge)
    {
        // Delivery always adds two hours on top of picking, so the total is at least 2 h 30 min.
        TimeSpan dauer = Ruestzeit(teil, menge) + Lieferzeit;
        // Only the minutes part is shown besides whole hours; 3 h 10 min prints as "3 Stunden und
        // 10 Minuten".
        return dauer.Minutes == 0 ? Anzeigetext.Text("{0} Stunden", (int)dauer.TotalHours) : Anzeigetext.Text("{0} Stunden und {1} Minuten", (int)dauer.TotalHours, dauer.Minutes);
    }

    /// <summary>
    /// Ob die Zahl ins Regal passt, mehr als eine Vollladung lässt die Ware nicht ins Lager.
    /// </summary>
    public static bool MengeTaugt(Ersatzteil teil, int menge)
        => menge > 0 && menge <= JeKarte(teil);

    /// <summary>
    /// Hinweis zur Bestellung: unpassende Menge, fehlendes Guthaben oder Preis und Ladung bzw. Lieferdauer.
    /// </summary>
    public static string Hinweis(Ersatzteil teil, int menge, Bestellweg weg, decimal guthaben, bool ats)
    {
        string waehrung = ats ? "$" : "€";
        // The quantity is checked before price and balance, so an invalid amount never shows a
        // shortfall.
        if (!MengeTaugt(teil, menge))
        {
            return Anzeigetext.Text("Zwischen 1 und {0} Teile, mehr passt nicht in ein Regal.", JeKarte(teil));
        }

        // The price depends on the route, so delivery is checked against the price including the
        // surcharge.
        decimal kosten = Kosten(teil, menge, weg);
        if (guthaben < kosten)
        {
            return Anzeigetext.Text("Dafür fehlen {0:N0} {1}.", kosten - guthaben, waehrung);
        }

        // Anything other than delivery shows the weight the driver must carry instead of a
        // delivery time.
        if (weg != Bestellweg.Liefern)
        {
            return Anzeigetext.Text("{0:N0} {1}, ein Fahrer holt sie über die Dispo. ", kosten, waehrung) + Anzeigetext.Text("{0:N1} t Ladung.", GewichtKg(teil, menge) / 1000);
        }
        return Anzeigetext.Text("{0:N0} {1} inklusive Fracht, in etwa {2} im Lager.", kosten, waehrung,
            Dauertext(teil, menge));
    }
}
