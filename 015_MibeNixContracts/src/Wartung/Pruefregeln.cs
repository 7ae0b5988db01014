using System;

namespace MibeNix.Contracts.Wartung;

/// <summary>Abstände zwischen zwei Prüfungen und die Gebühren dafür.</summary>
public static class Pruefregeln
{
    /// <summary>
    /// Dauer eines Spieltags in Stunden.
    /// </summary>
    public const double SpieltagInStunden = 1.2;

    /// <summary>Intervall der Sicherheitsprüfung, 300 Spieltage.</summary>
    public const int SpieltageBisSp = 300;

    /// <summary>Intervall der Hauptuntersuchung, 730 Spieltage.</summary>
    public const int SpieltageBisHu = 730;

    /// <summary>Gebühr der Sicherheitsprüfung.</summary>
    public const decimal PreisSicherheitspruefung = 25000m;

    /// <summary>Gebühr der Hauptuntersuchung.</summary>
    public const decimal PreisHauptuntersuchung = 75000m;

    /// <summary>Abstand zwischen zwei Prüfungen derselben Art.</summary>
    public static TimeSpan Frist(Pruefart art)
        => TimeSpan.FromHours(SpieltagInStunden * (art == Pruefart.Hauptuntersuchung ? SpieltageBisHu : SpieltageBisSp));

    /// <summary>Name der Prüfung, wie sie im Menü und im Beleg vorkommt.</summary>
    public static string Name(Pruefart art) => art == Pruefart.Hauptuntersuchung ? "Hauptuntersuchung" : "Sicherheitsprüfung";

    /// <summary>Kurzform, wo Platz wenig ist.</summary>
    public static string Kurz(Pruefart art) => art == Pruefart.Hauptuntersuchung ? "HU" : "SP";

    /// <summary>Intervall als Text.</summary>
    public static string Fristtext(Pruefart art) => art == Pruefart.Hauptuntersuchung ? "alle 36 Tage, gut ein Monat" : "alle 15 Tage";

    /// <summary>Fälligkeit, vom Tag der letzten Prüfung ab gezählt.</summary>
    public static DateTime FaelligAm(DateTime zuletzt, Pruefart art)
        => zuletzt + Frist(art);

    /// <summary>
    /// A check counts as due from the due moment itself, not just after it.
    /// </summary>
    public static bool Faellig(DateTime zuletzt, Pruefart art, DateTime jetzt) => FaelligAm(zuletzt, art) <= jetzt;

    /// <summary>
    /// Was von der Frist noch übrig ist oder wie weit sie überschritten ist. Unter einem Tag in ganzen Stunden, sonst in
    /// halben Tagen.
    /// </summary>
    public static string Standtext(DateTime zuletzt, Pruefart art, DateTime jetzt)
    {
        DateTime faellig = FaelligAm(zuletzt, art);
        TimeSpan rest = faellig - jetzt;
        // Once due, only whole days of overdue time are shown; the first day just reads
        // "überfällig".
        if (rest <= TimeSpan.Zero)
        {
            TimeSpan seit = jetzt - faellig;
            return seit.TotalDays < 1 ? Anzeigetext.Text("überfällig") : Anzeigetext.Text("überfällig seit {0} Tagen", (int)seit.TotalDays);
        }

        if (rest.TotalDays < 1)
        {
            // Hours are rounded up, so 1.2 hours left reads as "noch 2 Stunden".
            int stunden = (int)Math.Ceiling(rest.TotalHours);
            // Exactly one hour left still reads as "less than an hour".
            return stunden > 1 ? Anzeigetext.Text("noch {0} Stunden", stunden) : Anzeigetext.Text("noch weniger als eine Stunde");
        }

        // Cut down to half days, so 3.7 days reads as 3.5 and 3.4 reads as 3.
        double tage = Math.Round(rest.TotalDays * 2, MidpointRounding.ToZero) / 2;
        // Between one and one and a half days this reads as "noch einen Tag".
        return tage <= 1 ? Anzeigetext.Text("noch einen Tag") : Anzeigetext.Text("noch {0:0.#} Tage", tage);
    }

    /// <summary>Gebühr je Art.</summary>
    public static decimal Preis(Pruefart art)
        => art == Pruefart.Hauptuntersuchung ? PreisHauptuntersuchung : PreisSicherheitspruefung;
}
