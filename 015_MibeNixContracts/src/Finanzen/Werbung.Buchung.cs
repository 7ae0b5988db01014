/*
 * Advertising bookings: a request picks the type, a slogan index and the Ats flag. Price and texts
 * follow from the type, and each booking lasts seven days, extending one that is still running.
 */
namespace MibeNix.Contracts.Finanzen;

public sealed record Werbewunsch(bool Ats, Werbeart Art, int Spruch);

public sealed record Werbebanner(
    int CompanyId,
    string Name,
    string Tag,
    string LogoUrl,
    string Spruch,
    DateTime Bis);

public static class Werberegeln
{
    public const string Art = "Werbung";

    public static readonly IReadOnlyList<string> Sprueche =
    [
        "Wir suchen Fahrer",
        "Neue Fahrer willkommen",
        "Pünktlich und sauber",
        "Fracht in guten Händen",
        "Gemeinsam auf der Straße",
        "Jede Tour zählt",
        "Fahrt mit uns",
        "Unterwegs für euch"
    ];

    public static readonly TimeSpan Dauer = TimeSpan.FromDays(7);

    public static string Spruch(int nummer)
        => SpruchGueltig(nummer) ? Sprueche[nummer] : Sprueche[0];

    public static bool SpruchGueltig(int nummer)
        => nummer >= 0 && nummer < Sprueche.Count;

    public static long PreisCents(Werbeart art, bool ats)
    {
        // Amounts are in cents, so a banner costs five million euro and any other type two
        // million. With ats set the price is a tenth, for example 50_000_000 cents for a banner.
        var euro = art == Werbeart.Banner ? 5_000_000_00L : 2_000_000_00L;
        return ats ? euro / 10 : euro;
    }

    public static string Name(Werbeart art) => art switch
    {
        Werbeart.Banner => "Banner auf der Live-Karte",
        _ => "Großes Logo auf der Live-Karte"
    };

    public static string Beschreibung(Werbeart art) => art switch
    {
        Werbeart.Banner => "Unten auf der Live-Karte erscheint für alle ein Banner mit eurem Logo, Namen, Tag und Spruch.",
        _ => "Eure Fahrer tragen auf der Live-Karte ein großes, leuchtendes Logo."
    };

    public static DateTime NeuesEnde(DateTime jetzt, DateTime? laeuftBis)
    {
        // A booking still running is extended from its end, otherwise from now; one ending in
        // three days yields ten days from now.
        var basis = laeuftBis is { } bis && bis > jetzt ? bis : jetzt;
        return basis + Dauer;
    }
}
