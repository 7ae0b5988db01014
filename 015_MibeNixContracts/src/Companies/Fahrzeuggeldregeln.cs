using System.Diagnostics.CodeAnalysis;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Contracts.Companies;

/// <summary>Was die Firma je gefahrenen Kilometer mit dem eigenen Lkw zahlt. Die Abrechnung laeuft wie das Kilometergeld ueber den Lohnlauf.</summary>
public static class Fahrzeuggeldregeln
{
    /// <summary>Was ein gefahrener Kilometer mit eigenem Lkw brutto einbringt.</summary>
    public const decimal SatzEts = 0.10m;

    /// <summary>Derselbe Satz in American Truck Simulator.</summary>
    public const decimal SatzAts = 0.10m;

    public const int Wagenart = 3;

    /// <summary>Der Satz fuer das Spiel.</summary>
    public static decimal Satz(bool ats) => ats ? SatzAts : SatzEts;

    /// <summary>Laeuft das Fahrzeuggeld in diesem Monat? Dieselbe Stichtagsgrenze wie das Kilometergeld.</summary>
    public static bool Gilt(int jahr, int monat) => Kilometergeldregeln.Laeuft(new DateOnly(jahr, monat, 1));

    /// <summary>Der Abrechnungsmonat als Datumsspanne in UTC, dieselben Grenzen wie das Kilometergeld.</summary>
    public static (DateTime Von, DateTime Bis) Monat(int jahr, int monat)
    {
        // The end is exclusive: the first instant of the next month, also across a year change.
        var von = new DateTime(jahr, monat, 1, 0, 0, 0, DateTimeKind.Utc);
        return (von, von.AddMonths(1));
    }

    /// <summary>Was die Kilometer brutto bringen, kaufmaennisch gerundet auf Eurocent-Genauigkeit.</summary>
    public static decimal Brutto(double km, decimal satz) => km <= 0 ? 0m : Math.Round((decimal)km * satz, 2, MidpointRounding.AwayFromZero);

    /// <summary>Brutto als ganze Eurocent, damit Auszahlungen ohne Rundungsfehler summieren.</summary>
    public static long BruttoCents(double km, decimal satz) => (long)(Brutto(km, satz) * 100m);

    /// <summary>Das Netto zum Brutto, in ganzen Eurocent.</summary>
    public static long NettoCents(long bruttoCents) => (long)(Lohnrechner.Netto(bruttoCents / 100m) * 100m);

    /// <summary>Der Tag im Folgemonat, an dem gezahlt wird.</summary>
    public static DateTime Zahltag(int jahr, int monat, int lohntag)
    {
        // Payday is always in the month after the one being paid.
        var vorher = new DateTime(jahr, monat, 1).AddMonths(1);

        // 28 ist die hoechste gueltige Zahl und faellt in jedem Monat auf einen Tag.
        return vorher.AddDays(Math.Clamp(lohntag, 1, 28) - 1);
    }

    /// <summary>Ob der Zahltag erreicht ist.</summary>
    public static bool Faellig(int jahr, int monat, int lohntag, DateTime jetzt)
        => jetzt.Date >= Zahltag(jahr, monat, lohntag);

    /// <summary>Was eine offene Forderung von der Kasse bekommt. Ist die Kasse leer, bekommt sie nichts, reicht die Kasse fuer die Summe, alles, sonst einen abwaerts gerundeten Anteil.</summary>
    public static long Anteil(long offenCents, long kasseCents, long summeCents)
    {
        // An empty till, an empty claim or a zero total pays nothing rather than dividing by zero.
        if (offenCents <= 0 || kasseCents <= 0 || summeCents <= 0)
            return 0;
        // A till that covers the whole total pays each claim in full.
        if (kasseCents >= summeCents)
            return offenCents;

        // Rounds down, so the shares of all rows never exceed the till; e.g. 300 owed, till 500,
        // total 1000 gives 150.
        return (long)Math.Floor(offenCents * (decimal)kasseCents / summeCents);
    }

    /// <summary>Den Brutto-Anteil als Netto auszeichnen. Das Netto verteilt sich im selben Verhaeltnis wie das Brutto.</summary>
    public static long NettoTeil(long bruttoTeil, long bruttoCents, long nettoCents)
        => bruttoCents <= 0 ? 0 : (long)Math.Floor(nettoCents * (decimal)bruttoTeil / bruttoCents);

    /// <summary>Teilt die Kasse anteilig nach der eigenen Forderung auf die Zeilen auf, abwaerts gerundet.</summary>
    public static long[] Teile(IReadOnlyList<(long Forderung, int ArbeitsbuchId)> zeilen, long kasseCents)
    {
        // An empty list gives a total of zero, so every share is zero.
        var summe = zeilen.Sum(zeile => zeile.Forderung);
        var teile = zeilen
            .Select(zeile => Anteil(zeile.Forderung, kasseCents, summe))
            .ToArray();

        // Ist die Kasse leer und gehoert jede Zeile zu einem Arbeitsbuch, geht nichts raus.
        if (kasseCents <= 0 && zeilen.All(zeile => zeile.ArbeitsbuchId > 0))
            return new long[zeilen.Count];

        return teile;
    }

    /// <summary>
    /// Monthly reference text; a back payment appends a marker so it differs from the regular
    /// payment.
    /// </summary>
    public static string Bezug(int jahr, int monat, bool nachzahlung)
        => "Fahrzeuggeld · " + Steuerregeln.Monatsname(new DateTime(jahr, monat, 1)) + (nachzahlung ? ", Nachzahlung" : "");

    /// <summary>Die Zeile, mit der Mitarbeiter vom Satz fuer den eigenen LKW erfahren.</summary>
    public static string Satzzeile => Anzeigetext.Text("Mit deinem eigenen LKW gibt es {0:N2} € je km Fahrzeuggeld von der Spedition, ausgezahlt am Lohntag.", SatzEts);

    /// <summary>Der Titel der Meldung, wenn das Fahrzeuggeld nur zum Teil ausgezahlt wurde.</summary>
    public static string Teiltitel => "Fahrzeuggeld nur zum Teil ausgezahlt";

    public static string Teiltext(string spedition, string monat)
        => $"In der Kasse von {spedition} war nicht genug Geld für das Fahrzeuggeld {monat}. " +
           "Du hast einen Teil bekommen, der Rest kommt, sobald die Kasse wieder reicht.";
}
