/*
 * Rules for weekly bonus orders: weeks begin Monday in UTC and end seven days later, a random
 * value picks the weekly count, and prices get a 25 percent surcharge.
 */
namespace MibeNix.Contracts.Dispo;

public static class Bonusauftragsregeln
{
    public const int MindestensJeWoche = 2;
    public const int HoechstensJeWoche = 3;
    public const decimal Zuschlag = 0.25m;

    public static string Kennzeichen => Anzeigetext.Text("Bonus +25 %");

    public static DateTime Wochenanfang(DateTime utc)
    {
        var tag = utc.Date;
        // This offset makes Monday 0 and Sunday 6, so a Sunday steps back six days to its Monday.
        var versatz = ((int)tag.DayOfWeek + 6) % 7;
        return DateTime.SpecifyKind(tag.AddDays(-versatz), DateTimeKind.Utc);
    }

    public static DateTime Ablauf(DateTime utc) => Wochenanfang(utc).AddDays(7);

    public static int AnzahlDieseWoche(double zufall)
        => MindestensJeWoche + (int)Math.Floor(Math.Clamp(zufall, 0, 0.999) * (HoechstensJeWoche - MindestensJeWoche + 1));

    public static long PreisCents(long normalCents)
        => (long)decimal.Round(Math.Max(0, normalCents) * (1m + Zuschlag), MidpointRounding.AwayFromZero);
}
