using System.Globalization;

namespace MibeNix.Contracts.Statistik;

/// <summary>Die Zahlen für die Schaltzentrale des Fahrers.</summary>
public static class Statistikcockpit
{
    /// <summary>Wochen ohne Saison für den Verlauf.</summary>
    public const int WochenOhneSaison = 13;

    /// <summary>Vergleichswert in Prozent und Richtung für den farbigen Pfeil. Wert kommt schon fertig.</summary>
    public static (string Wert, Vergleichsrichtung Richtung) Veraenderung(double jetzt, double vorher, bool kleinerIstBesser = false)
    {
        // No base to divide by, so no percentage and a neutral direction.
        if (vorher <= 0)
            return ("", Vergleichsrichtung.Gleich);
        var prozent = (jetzt - vorher) / vorher * 100;
        // Under half a percent counts as unchanged. Otherwise 1 when the change goes the preferred
        // way, 2 when not; kleinerIstBesser flips which sign is preferred.
        var besser = Math.Abs(prozent) < 0.5 ? 0 : prozent > 0 != kleinerIstBesser ? 1 : 2;
        return (Anzeigetext.Text("{0}{1:N0} % zur Vorsaison", prozent > 0 ? "+" : "", prozent), (Vergleichsrichtung)besser);
    }

    /// <summary>Geldwert, großer Wert in Millionen.</summary>
    public static string Geld(decimal betrag, string zeichen)
        => Math.Abs(betrag) >= 10000000 ? Anzeigetext.Text("{0:N1} Mio. {1}", betrag / 1000000, zeichen) : $"{betrag:N0} {zeichen}";

    /// <summary>Erlös je Kilometer, leer ohne Kilometer.</summary>
    public static string JeKm(decimal erloes, double km, string zeichen)
        => km > 0 ? $"{erloes / (decimal)km:N2} {zeichen}" : "";

    /// <summary>Der Zeitraum einer Woche: die Saison oder die letzten dreizehn ISO-Wochen samt der laufenden.</summary>
    public static (DateTime Von, DateTime Bis) Wochenzeitraum(Saison? saison, DateTime jetztUtc)
    {
        if (saison is not null) return (saison.Beginn, saison.Ende);
        // Steps back to Monday: Sunday (0) goes back 6 days, Monday (1) stays.
        var montag = jetztUtc.Date.AddDays(-(((int)jetztUtc.DayOfWeek + 6) % 7));
        // Twelve earlier weeks plus the running one; the end is the next Monday and is exclusive.
        return (montag.AddDays(-(7 * (WochenOhneSaison - 1))), montag.AddDays(7));
    }

    /// <summary>Je ISO-Woche im Zeitraum eine Reihe; Wochen ohne Daten zählen mit null.</summary>
    public static Statistikwoche[] Wochen(DateTime vonUtc, DateTime bisUtc, DateTime jetztUtc, IEnumerable<Wochenroh> daten)
    {
        // A year and week pair that appears twice makes ToDictionary throw.
        var nachKw = daten.ToDictionary(woche => (woche.Jahr, woche.Kw));
        var wochen = new List<Statistikwoche>();
        for (var tag = vonUtc.Date; tag < bisUtc; tag = tag.AddDays(7))
        {
            var jahr = ISOWeek.GetYear(tag);
            var kw = ISOWeek.GetWeekOfYear(tag);
            // The start of the ISO week that holds this day, also where the next step begins.
            var montag = ISOWeek.ToDateTime(jahr, kw, DayOfWeek.Monday);
            // Skips a week already added, so each ISO week appears once even when the range starts
            // mid-week.
            if (wochen.Count == 0 || wochen[^1].Jahr != jahr || wochen[^1].Kw != kw)
            {
                nachKw.TryGetValue((jahr, kw), out var woche);
                // Weeks whose Monday lies after now are marked, so they can be told apart from
                // weeks with no data.
                wochen.Add(new Statistikwoche(jahr, kw, woche?.Km ?? 0, woche?.Erloes ?? 0, woche?.Fahrten ?? 0, montag > jetztUtc));
            }
            // Snapping to Monday makes the next step land on the following Monday.
            tag = montag;
        }
        return wochen.ToArray();
    }

    /// <summary>Der Platz in der Rangliste, oben angefangen. Wertgleiche Fahrer teilen sich den Platz.</summary>
    public static int Platz(double meinWert, IEnumerable<double> alleWerte)
        => alleWerte.Count(wert => wert > meinWert) + 1;

    /// <summary>Wie viele Prozent der übrigen aktiven Fahrer weniger Kilometer haben.</summary>
    public static int BesserAlsProzent(double meineKm, IReadOnlyCollection<double> aktiveKm)
        => aktiveKm.Count <= 1 ? 0 : (int)Math.Round(aktiveKm.Count(km => km < meineKm) * 100.0 / (aktiveKm.Count - 1));

    /// <summary>Der Zug auf der Rangliste, positiv ist aufgerückt, null ist noch nicht bekannt oder keine Veränderung.</summary>
    public static int Bewegung(long platzVorwoche, int platzJetzt) => platzVorwoche > 0 ? (int)platzVorwoche - platzJetzt : 0;

    /// <summary>
    /// The minus sign is dropped, so a fall of 3 shows as "▼3".
    /// </summary>
    public static string Bewegungstext(int bewegung) => bewegung > 0 ? "▲" + bewegung : bewegung < 0 ? "▼" + -bewegung : "";

    /// <summary>Seit wann der Fahrer nichts mehr eingetragen hat, in Tagen beschrieben, nicht als Datum. Vergleich über Tagesgrenzen in der Ortszeit, nicht über Stunden.</summary>
    public static string Zuletzttext(DateTime? zuletztUtc, DateTime jetztUtc)
    {
        if (zuletztUtc is not { } letzter) return Anzeigetext.Text("noch nie");
        // Counts calendar days in local time: yesterday 23:00 to today 01:00 is one day,
        // "gestern".
        var tage = (jetztUtc.ToLocalTime().Date - letzter.ToLocalTime().Date).Days;
        return tage switch
        {
            <= 0 => Anzeigetext.Text("heute"),
            1 => Anzeigetext.Text("gestern"),
            _ => Anzeigetext.Text("vor {0} Tagen", tage)
        };
    }

    /// <summary>
    /// Unlike Zuletzttext this counts elapsed hours, not calendar days; no entry at all also counts
    /// as long ago.
    /// </summary>
    public static bool LangeNicht(DateTime? zuletztUtc, DateTime jetztUtc)
        => zuletztUtc is not { } letzter || (jetztUtc - letzter).TotalDays > 14;

    /// <summary>Die ersten beiden Buchstaben oder Ziffern des Namens, groß geschrieben.</summary>
    public static string Kuerzel(string name)
    {
        var zeichen = name.Where(char.IsLetterOrDigit).Take(2).ToArray();
        // A name with no letter or digit gets "?".
        return zeichen.Length > 0 ? new string(zeichen).ToUpperInvariant() : "?";
    }

    public static Statistiksumme Summe(IReadOnlyCollection<Spielerzeile> zeilen)
        => new(Statistikwerte.Fahrten(zeilen), Statistikwerte.Km(zeilen), Statistikwerte.Erloes(zeilen), Statistikwerte.Schaden(zeilen), zeilen.Count(zeile => zeile.Fahrten > 0));
}
