using System.Globalization;

namespace MibeNix.Contracts.Finanzen;

public static class Steuerregeln
{
    /// <summary>Der erste Steuermonat. Davor abgeschlossene Touren wurden noch je Tour abgezogen.</summary>
    public static readonly DateTime Stichtag = new(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Der erste Monat, der kein Probemonat mehr ist.</summary>
    public static readonly DateTime ErsterEchterMonat = new(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Bis zu diesem Tag des Folgemonats wird die Erklärung abgegeben.</summary>
    public const int Fristtag = 7;

    /// <summary>15 % bis 1 000 000, 25 % bis 10 000 000, 35 % bis 50 000 000, 45 % darüber.</summary>
    private static readonly Steuerstufe[] Ets2 =
    [
        new Steuerstufe(100_000_000, 0.15m),
        new Steuerstufe(1_000_000_000, 0.25m),
        new Steuerstufe(5_000_000_000, 0.35m),
        new Steuerstufe(long.MaxValue, 0.45m),
    ];

    /// <summary>Dieselben Sätze mit einem Zehntel der Grenzen.</summary>
    private static readonly Steuerstufe[] Ats =
    [
        new Steuerstufe(10_000_000, 0.15m),
        new Steuerstufe(100_000_000, 0.25m),
        new Steuerstufe(500_000_000, 0.35m),
        new Steuerstufe(long.MaxValue, 0.45m),
    ];

    /// <summary>
    /// Game 1 takes the ATS steps; every other value falls back to the ETS2 steps.
    /// </summary>
    public static IReadOnlyList<Steuerstufe> Stufen(int spiel) => spiel == 1 ? Ats : Ets2;

    public static bool IstAbzugJeTour(DateTime abgeschlossen) => abgeschlossen < Stichtag;

    /// <summary>Umsatz minus Ausgaben, nie unter null. Ohne <paramref name="alleAusgaben"/> zählt nur die Hälfte der Ausgaben.</summary>
    public static long ZuVersteuernCents(long umsatzCents, long ausgabenCents, bool alleAusgaben = true)
    {
        var ausgaben = Math.Max(0, ausgabenCents);
        // Without all expenses only half counts, rounded down by integer division: 1 001 cents of
        // expenses reduce the profit by 500.
        return Math.Max(0, Math.Max(0, umsatzCents) - (alleAusgaben ? ausgaben : ausgaben / 2));
    }

    /// <summary>Jede Stufe versteuert nur den Teil bis zu ihrer Grenze.</summary>
    public static long SteuerCents(long zuVersteuernCents, int spiel)
    {
        var betrag = Math.Max(0, zuVersteuernCents);
        long unten = 0;
        var steuer = 0m;
        foreach (var stufe in Stufen(spiel))
        {
            // Stops once the amount lies below the current lower bound, so no step adds tax for an
            // empty range.
            if (betrag <= unten) break;
            // Only the slice between the previous bound and this step's bound is taxed at this
            // rate. For ETS2 and 150 000 000 cents: 100 000 000 × 0.15 plus 50 000 000 × 0.25
            // gives 27 500 000 cents.
            steuer += (Math.Min(betrag, stufe.BisCents) - unten) * stufe.Satz;
            unten = stufe.BisCents;
        }
        return (long)Math.Round(steuer, MidpointRounding.AwayFromZero);
    }

    public static Steuerrechnung Rechne(long umsatzCents, long ausgabenCents, int spiel, bool alleAusgaben = true)
    {
        var zuVersteuern = ZuVersteuernCents(umsatzCents, ausgabenCents, alleAusgaben);
        return new Steuerrechnung(umsatzCents, ausgabenCents, zuVersteuern, SteuerCents(zuVersteuern, spiel));
    }

    /// <summary>Ohne Abgabe wird die Steuer mit Aufschlag geschätzt. Fehlt mehr als die Toleranz,
    /// kommt die Hälfte des Fehlbetrags als Strafe dazu.</summary>
    public static Steuerbescheidrechnung Bescheid(Steuerrechnung echt, Steuerrechnung? angegeben)
    {
        if (angegeben is null)
            return new Steuerbescheidrechnung((long)Math.Round(echt.SteuerCents * (1 + Schaetzaufschlag), MidpointRounding.AwayFromZero), 0, 0, false, true);
        var fehlbetrag = echt.SteuerCents - angegeben.SteuerCents;
        // Stating too much tax is never evasion; only a shortfall above 5 % of the real tax is.
        // With a real tax of 10 000 cents, a shortfall of 500 is tolerated, one of 501 is not.
        var hinterzogen = fehlbetrag > 0 && fehlbetrag > echt.SteuerCents * Toleranz;
        var strafe = hinterzogen ? (long)Math.Round(fehlbetrag * Hinterziehungsstrafe, MidpointRounding.AwayFromZero) : 0;
        return new Steuerbescheidrechnung(echt.SteuerCents, angegeben.SteuerCents, strafe, hinterzogen, false);
    }

    /// <summary>Höchstens so viel Prozent gehen in die Rücklage.</summary>
    public const int RuecklageHoechstens = 50;

    /// <summary>Wer die Steuer nicht hat, zahlt sie in drei Monatsraten und zahlt dafür 5 %.</summary>
    public const int Ratenmonate = 3;

    public const int Zinsteiler = 6;

    public const string ArtSteuer = "Steuer";
    public const string ArtStrafe = "Steuerstrafe";
    public const string ArtRate = "Steuerrate";
    public const string ArtRuecklage = "Steuerruecklage";
    public const string ArtEinlage = "Einlage";

    /// <summary>Der Monat beginnt am ersten, im UTC-Jahr.</summary>
    public static DateTime Monatsanfang(DateTime zeit) => new(zeit.Year, zeit.Month, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Der Abgabetag des Folgemonats.</summary>
    public static DateTime Fristende(DateTime monat) => Monatsanfang(monat).AddMonths(1).AddDays(Fristtag);

    /// <summary>Der erste volle Monat nach der Gründung: ein Monat, der genau am Ersten beginnt, zählt selbst; sonst der Folgemonat.</summary>
    public static DateTime ErsterVollerMonat(DateTime gegruendet) =>
        gegruendet.Day == 1 && gegruendet.TimeOfDay == TimeSpan.Zero ? Monatsanfang(gegruendet) : Monatsanfang(gegruendet).AddMonths(1);

    /// <summary>Ein Monat vor <see cref="ErsterEchterMonat"/> oder bis zum ersten vollen Monat nach der Gründung ist ein Probemonat.</summary>
    public static bool IstProbemonat(DateTime monat, DateTime gegruendet)
    {
        var monatAnfang = Monatsanfang(monat);
        // Every month before ErsterEchterMonat is a trial month; otherwise the first full month
        // after founding is still one as well.
        return monatAnfang < ErsterEchterMonat || monatAnfang <= ErsterVollerMonat(gegruendet);
    }

    /// <summary>Der Anteil des Bruttos, der in die Rücklage geht, höchstens <see cref="RuecklageHoechstens"/> %. Ein Verlust gibt keine.</summary>
    public static long RuecklageCents(long bruttoCents, int prozent) =>
        bruttoCents > 0 ? bruttoCents * Math.Clamp(prozent, 0, RuecklageHoechstens) / 100 : 0;

    /// <summary>Die fehlende Summe mit Aufschlag in gleiche Monatsraten, der Rest kommt in die letzte.</summary>
    public static long[] Raten(long fehlendCents)
    {
        if (fehlendCents <= 0) return [];
        // The surcharge is added before splitting; 1 000 cents become 1 050, paid as 350, 350 and
        // 350, and with 1 001 cents as 1 051 the last rate takes the remainder: 350, 350, 351.
        var gesamt = (long)Math.Round(fehlendCents * (1 + Ratenaufschlag), MidpointRounding.AwayFromZero);
        var rate = gesamt / Ratenmonate;
        return Enumerable.Range(0, Ratenmonate).Select(i => i == Ratenmonate - 1 ? gesamt - (rate * (Ratenmonate - 1)) : rate).ToArray();
    }

    public static string Monatswort(DateTime monat) => monat.Month switch
    {
        1 => Anzeigetext.Text("Januar"),
        2 => Anzeigetext.Text("Februar"),
        3 => Anzeigetext.Text("März"),
        4 => Anzeigetext.Text("April"),
        5 => Anzeigetext.Text("Mai"),
        6 => Anzeigetext.Text("Juni"),
        7 => Anzeigetext.Text("Juli"),
        8 => Anzeigetext.Text("August"),
        9 => Anzeigetext.Text("September"),
        10 => Anzeigetext.Text("Oktober"),
        11 => Anzeigetext.Text("November"),
        _ => Anzeigetext.Text("Dezember"),
    };

    /// <summary>Der Steuermonat mit seinem Jahr, wie die Meldung ihn schreibt: „September 2026".</summary>
    public static string Monatsname(DateTime monat) => $"{Monatswort(monat)} {monat.Year}";

    public static string Spiel(bool ats) => ats ? "ATS" : "ETS2";

    /// <summary>Der Vormonat, solange seine Erklärung noch abgegeben werden kann.</summary>
    public static DateTime? OffenerMonat(DateTime jetzt)
    {
        var monat = Monatsanfang(jetzt).AddMonths(-1);
        // Only months from Stichtag on can be open, and only until the seventh day of the
        // following month ends.
        return monat >= Stichtag && jetzt < Fristende(monat) ? monat : null;
    }

    /// <summary>Das Urteil nach der Abgabe.</summary>
    public static string Urteil(bool geschaetzt, bool hinterzogen, decimal? angegeben, decimal echt)
    {
        if (geschaetzt)
            return Anzeigetext.Text("Es wurde keine Steuererklärung abgegeben. Deshalb wurde die Steuer geschätzt, mit 30 % Aufschlag als Strafe.");
        if (hinterzogen)
            return Anzeigetext.Text("Du hast zu wenig Steuer ausgerechnet, mehr als 5 % daneben. Deshalb kommt eine Strafe dazu: die Hälfte vom fehlenden Betrag.");
        // Passing false means a non-estimated return; a missing stated amount then falls to the
        // over-reported text.
        return Stimmt(false, angegeben, echt)
            ? Anzeigetext.Text("Passt. Deine Zahlen stimmen.")
            : Anzeigetext.Text("Du hast mehr als 5 % zu viel Steuer ausgerechnet. Zahlen musst du trotzdem nur die richtige Steuer.");
    }

    public static bool Stimmt(bool geschaetzt, decimal? angegeben, decimal echt) =>
        !geschaetzt && angegeben is { } a && Math.Abs(a - echt) <= echt * Toleranz;
    public static string Zahlungstext(decimal ausRuecklage, decimal ausKasse, decimal inRaten, string zeichen)
    {
        var teile = new List<string>();
        if (ausRuecklage > 0) teile.Add(Anzeigetext.Text("{0:N0} {1} aus der Rücklage", ausRuecklage, zeichen));
        if (ausKasse > 0) teile.Add(Anzeigetext.Text("{0:N0} {1} aus der Kasse", ausKasse, zeichen));
        var bezahlt = teile.Count == 0
            ? Anzeigetext.Text("Nichts zu bezahlen.")
            : Anzeigetext.Text("Bezahlt: ") + string.Join(", ", teile) + ".";
        return inRaten > 0
            ? Anzeigetext.Text("{0} Der Rest geht in {1} Monatsraten, zusammen {2:N0} {3} mit 5 % Aufschlag.", bezahlt, Ratenmonate, inRaten, zeichen)
            : bezahlt;
    }

    /// <summary>Der ganze Bescheid in einer einzigen Nachricht, die Zahlung am Ende.</summary>
    public static string Bescheidnachricht(string spiel, Steuerrechnung echt, Steuerbescheidrechnung bescheid, bool probemonat,
        long ausRuecklage, long ausKasse, long inRaten)
    {
        // The game is recognised by its display label; any label other than "ATS" is formatted
        // with euros.
        var ats = spiel == "ATS";
        var text = $"Umsatz {Betragstext(echt.UmsatzCents, ats)}, Ausgaben {Betragstext(echt.AusgabenCents, ats)}. " +
            $"Zu versteuern {Betragstext(echt.ZuVersteuernCents, ats)}, Steuer {Betragstext(echt.SteuerCents, ats)}.\n" +
            Urteil(bescheid.Geschaetzt, bescheid.Hinterzogen, bescheid.Geschaetzt ? null : bescheid.AngegebeneSteuerCents, echt.SteuerCents);
        if (bescheid.StrafeCents > 0) text += " Strafe: " + Betragstext(bescheid.StrafeCents, ats) + ".";
        text += "\nZu zahlen: " + Betragstext(bescheid.ZuZahlenCents, ats) + ". ";
        // Trial months show the full calculation but never list any payment.
        if (probemonat)
            return text + "Das ist ein Probemonat, es wird nichts abgebucht.";
        var teile = new List<string>();
        if (ausRuecklage > 0) teile.Add(Betragstext(ausRuecklage, ats) + " aus der Rücklage");
        if (ausKasse > 0) teile.Add(Betragstext(ausKasse, ats) + " aus der Kasse");
        text += teile.Count == 0 ? "" : "Bezahlt: " + string.Join(", ", teile) + ".";
        return inRaten > 0
            ? text + $" Der Rest geht in {Ratenmonate} Monatsraten, zusammen {Betragstext(inRaten, ats)} mit 5 % Aufschlag."
            : text;
    }

    /// <summary>Ohne Abgabe wird die Steuer mit 30 % Aufschlag geschätzt.</summary>
    public const decimal Schaetzaufschlag = 0.30m;

    /// <summary>5 % daneben und der Fehlbetrag ist kein Irrtum mehr, sondern Steuerhinterziehung.</summary>
    public const decimal Toleranz = 0.05m;

    /// <summary>Die Hälfte des Fehlbetrags ist bei einer Hinterziehung die Strafe.</summary>
    public const decimal Hinterziehungsstrafe = 0.50m;

    /// <summary>Raten zahlen sie wie Zinsen: 5 % mehr als sofort.</summary>
    public const decimal Ratenaufschlag = 0.05m;

    private static readonly HashSet<string> Neutral = new(StringComparer.Ordinal)
    {
        "Loan", "Correction", "Seizure", ArtSteuer, ArtStrafe, ArtRate, ArtRuecklage, ArtEinlage,
        "Vermoegensabgabe", "Vermoegensabgaberate", "Uebertragung",
    };

    private static readonly HashSet<string> NurEinnahme = new(StringComparer.Ordinal) { "Transfer" };

    /// <summary>Teilt eine Summe nach ihrer Buchungsart in Einnahmen und Ausgaben.</summary>
    public static (long, long) Ordne(string art, long betragCents)
    {
        // Neutral bookings, including the tax, penalty, rate and reserve bookings themselves,
        // never change the taxable profit.
        if (Neutral.Contains(art)) return (0, 0);
        // A loan rate counts only one Zinsteiler-th of its amount as an expense; a rate of -600
        // 000 cents books 100 000 cents of expenses.
        if (art == "LoanRate") return (0, -betragCents / Zinsteiler);
        // Transfers only ever add income; a negative transfer counts for nothing.
        if (NurEinnahme.Contains(art)) return (Math.Max(0, betragCents), 0);
        if (art is "JobIncome" or "Partneranteil")
            return (betragCents, 0);
        if (art is "Fleet" or "Truck" or "Branch")
            return betragCents <= 0 ? (0, -betragCents) : (betragCents, 0);
        // Any kind not listed counts as an expense, so a negative booking becomes a positive
        // expense; a positive one here would reduce the expenses.
        return (0, -betragCents);
    }

    public static (long Einnahmen, long Ausgaben) Zaehle(IEnumerable<(string Art, long Betrag)> summen)
    {
        long einnahmen = 0, ausgaben = 0;
        foreach (var (art, betrag) in summen)
        {
            var (ein, aus) = Ordne(art, betrag);
            einnahmen += ein;
            ausgaben += aus;
        }
        return (einnahmen, ausgaben);
    }

    public static string Erkannt(string eingabe, bool ats) =>
        string.IsNullOrWhiteSpace(eingabe) ? "" :
        LiesBetrag(eingabe) is { } wert ? Anzeigetext.Text("erkannt: {0:N2} {1}", wert, ats ? "$" : "€") :
        Anzeigetext.Text("keine gültige Zahl");

    /// <summary>Geübt werden darf jeder der <see cref="Uebungsmonate"/>.</summary>
    public static bool DarfUeben(DateTime monat, DateTime jetzt) =>
        Uebungsmonate(jetzt).Contains(Monatsanfang(monat));

    /// <summary>Der jüngste Monat, dessen Erklärung nicht mehr offen ist.</summary>
    public static DateTime Uebungsmonat(DateTime jetzt) =>
        OffenerMonat(jetzt) is { } offen ? offen.AddMonths(-1) : Monatsanfang(jetzt).AddMonths(-1);

    /// <summary>Die letzten zwölf Monate bis zum laufenden, ohne den offenen.</summary>
    public static IReadOnlyList<DateTime> Uebungsmonate(DateTime jetzt)
    {
        var offen = OffenerMonat(jetzt);
        // Takes the current month and the eleven before it, so removing the open month leaves
        // eleven entries.
        return Enumerable.Range(0, 12)
            .Select(i => Monatsanfang(jetzt).AddMonths(-i))
            .Where(monat => monat != offen)
            .ToList();
    }

    /// <summary>Der Hinweis, wenn gerade keine Erklärung fällig ist.</summary>
    public static string Wartetext(DateTime jetzt) => jetzt < ErsterEchterMonat
        ? Anzeigetext.Text("Die erste Erklärung ist für {0}, abzugeben vom 1. bis {1}. {2}. Bis dahin kannst du unten üben.",
            Monatsname(Stichtag), Fristtag, Monatsname(ErsterEchterMonat))
        : Anzeigetext.Text("Gerade ist keine Erklärung fällig. Die für {0} gibst du vom 1. bis {1}. {2} ab.",
            Monatsname(Monatsanfang(jetzt)), Fristtag, Monatsname(Monatsanfang(jetzt).AddMonths(1)));

    /// <summary>Der Hinweis zur Übung; im laufenden Monat ändern sich die Zahlen noch.</summary>
    public static string Uebungstext(DateTime monat, DateTime jetzt)
    {
        var laufend = Monatsanfang(monat) == Monatsanfang(jetzt);
        return Anzeigetext.Text("Geübt wird mit den echten Zahlen aus {0}. Es wird nichts gespeichert und nichts abgebucht.", Monatsname(monat))
            + (laufend ? Anzeigetext.Text(" Der Monat läuft noch, die Zahlen ändern sich mit jeder Buchung.") : "");
    }

    /// <summary>Die Steuer zu den eingetippten Zahlen, schon vor der Abgabe.</summary>
    public static string Vorschau(decimal? umsatz, decimal? ausgaben, bool ats)
    {
        // Both values must be present and lie between zero and one trillion before any tax is
        // shown.
        if (umsatz is not { } umsatzBetrag || ausgaben is not { } ausgabenBetrag || !BetragTaugt(umsatzBetrag) || !BetragTaugt(ausgabenBetrag))
            return Anzeigetext.Text("Tippe beide Zahlen ein, zum Beispiel 1.250.000 oder 1250000,50.");
        var r = Rechne(Cents(umsatzBetrag), Cents(ausgabenBetrag), ats ? 1 : 0);
        var zeichen = ats ? "$" : "€";
        return Anzeigetext.Text("Davon zählen {0:N0} {1} für die Steuer. Deine Steuer wäre {2:N0} {1}.",
            r.ZuVersteuernCents / 100m, zeichen, r.SteuerCents / 100m);
    }

    /// <summary>Liest einen getippten Betrag. Leerzeichen und Währungszeichen werden übergangen, Punkte und Kommas
    /// sind Tausendertrenner oder das Dezimalzeichen, höchstens zwei Nachkommastellen.</summary>
    public static decimal? LiesBetrag(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var tm = new string(text.Where(z => !char.IsWhiteSpace(z) && z is not ('$' or '€')).ToArray());
        if (tm.Length == 0 || tm.Any(z => !char.IsAsciiDigit(z) && z is not (',' or '.'))) return null;
        var punkt = tm.LastIndexOf('.');
        var komma = tm.LastIndexOf(',');
        var punkte = tm.Count(z => z == '.');
        var kommas = tm.Count(z => z == ',');
        int trenner;
        // A comma followed by one or two digits and nothing else is the decimal sign, so "1.250,5"
        // reads as 1250.50 and "12,50" as 12.50.
        if (komma >= 0 && (tm.Length - komma - 1 is 1 or 2) && tm[(komma + 1)..].All(char.IsAsciiDigit))
            trenner = komma;
        else if (punkt >= 0 && komma >= 0)
            trenner = Math.Max(punkt, komma);
        else if (kommas == 1)
            trenner = komma;
        else if (punkte == 1 && tm.Length - punkt - 1 != 3)
            trenner = punkt;
        else
            trenner = -1;
        // All remaining points and commas in the whole part are thousands separators and are
        // dropped before parsing.
        var ganz = (trenner < 0 ? tm : tm[..trenner]).Replace(".", "").Replace(",", "");
        var nachkomma = trenner < 0 ? "" : tm[(trenner + 1)..];
        if (nachkomma.Length > 2 || nachkomma.Any(z => !char.IsAsciiDigit(z))) return null;
        // A leading decimal sign such as ",50" still parses, as 0.50.
        if (ganz.Length == 0) ganz = "0";
        // More than 15 whole digits is rejected before parsing, which keeps the value within what
        // BetragTaugt and the later cent conversion handle.
        if (ganz.Length > 15) return null;
        return decimal.Parse(nachkomma.Length > 0 ? ganz + "." + nachkomma : ganz, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Cents are rounded half away from zero, so 0.005 becomes 1 cent.
    /// </summary>
    public static long Cents(decimal betrag) => (long)Math.Round(betrag * 100m, MidpointRounding.AwayFromZero);

    /// <summary>Ein Betrag zwischen null und einer Billion.</summary>
    public static bool BetragTaugt(decimal betrag) =>
        betrag >= 0m && betrag <= 1_000_000_000_000m;

    /// <summary>Ganze Beträge mit Tausenderpunkten und Währungszeichen.</summary>
    public static string Betragstext(long cents, bool ats)
    {
        // Amounts are shown as whole currency units; 150 cents show as 2 and -150 as -2.
        var euro = (long)Math.Round(cents / 100m, MidpointRounding.AwayFromZero);
        var v = Math.Abs(euro).ToString(CultureInfo.InvariantCulture);
        var sb = new System.Text.StringBuilder();
        for (var i = 0; i < v.Length; i++)
        {
            // A point goes before every group of three digits counted from the right: 1234567
            // becomes 1.234.567.
            if (i > 0 && (v.Length - i) % 3 == 0) sb.Append('.');
            sb.Append(v[i]);
        }
        return (euro < 0 ? "-" : "") + sb + (ats ? " $" : " €");
    }
}
