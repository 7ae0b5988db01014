/*
 * Holds the Advent calendar's fixed rules: the ordered gift list, the Berlin-time checks for
 * opening and redeeming doors, account eligibility, badge bits, discounted prices and the display
 * texts. Every member is static and keeps no state, so callers pass in the current UTC instant,
 * account facts and redemption state and get a value back. The time checks first convert through
 * Berlinzeit, so HeutigerTag, InEinloesefrist, TeamVorschau and Aktiv all judge the calendar day
 * in Berlin. Aktiv expects the day that HeutigerTag returns. Texts come from Anzeigetext.Text,
 * except Bezug and the empty results.
 */
using System.Collections.Generic;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Der Adventskalender im Speditionshub: Geöffnet wird vom ersten bis zum vierundzwanzigsten
/// Dezember, geöffnete Türchen lassen sich aber bis Silvester einlösen. Maßgeblich ist die
/// Zeit in Berlin.
/// </summary>
public static class Adventsregeln
{
    public const string Funktion = "Adventskalender";
    public const int Jahr = 2026;
    public const int ErsterTag = 1;
    public const int LetzterTag = 24;
    public const int LetzterEinloesetag = 31;
    /// <summary>
    /// Berechtigung requires the account to be strictly older than this many days.
    /// </summary>
    public const int MindestalterTage = 7;
    public const int VorteilStunden = 24;
    /// <summary>
    /// MitVorteil takes these percentages off the price. The Titel texts repeat the same values as
    /// fixed wording.
    /// </summary>
    public const int WerkstattRabattProzent = 20;
    public const int TankenRabattProzent = 50;
    public const int XpFaktor = 2;
    public const int AbzeichenTag = 9;
    /// <summary>
    /// These are bit flags that Abzeichen combines and Abzeichentext reads back, so they must stay
    /// distinct powers of two.
    /// </summary>
    public const int AbzeichenAdvent = 1;
    public const int AbzeichenAlle = 2;

    /// <summary>Alle 24 Türchen in Reihenfolge.</summary>
    public static IReadOnlyList<Adventsgeschenk> Geschenke { get; } =
    [
        new(1, Adventsart.Geld, 200_000),
        new(2, Adventsart.Werkstatt, 20),
        new(3, Adventsart.Geld, 350_000),
        new(4, Adventsart.Tanken, 50),
        new(5, Adventsart.Xp, 2),
        new(6, Adventsart.Geld, 1_500_000),
        new(7, Adventsart.Fuehrerschein, 100),
        new(8, Adventsart.Geld, 500_000),
        new(9, Adventsart.Abzeichen, 1),
        new(10, Adventsart.Tanken, 50),
        new(11, Adventsart.Geld, 400_000),
        new(12, Adventsart.Werkstatt, 20),
        new(13, Adventsart.Geld, 2_000_000),
        new(14, Adventsart.Xp, 2),
        new(15, Adventsart.Geld, 600_000),
        new(16, Adventsart.Fuehrerschein, 100),
        new(17, Adventsart.Geld, 250_000),
        new(18, Adventsart.Tanken, 50),
        new(19, Adventsart.Werkstatt, 20),
        new(20, Adventsart.Geld, 2_500_000),
        new(21, Adventsart.Xp, 2),
        new(22, Adventsart.Geld, 800_000),
        new(23, Adventsart.Geld, 1_000_000),
        new(24, Adventsart.Geld, 4_000_000)
    ];

    /// <summary>
    /// Looks the gift up by index tag - 1, so Geschenke must stay sorted by day with no gaps. Any
    /// day outside ErsterTag to LetzterTag gives null, including the 0 that HeutigerTag returns.
    /// </summary>
    public static Adventsgeschenk? Finde(int tag) =>
        tag is >= ErsterTag and <= LetzterTag ? Geschenke[tag - 1] : null;

    /// <summary>Türchen 6, 13, 20 und 24.</summary>
    public static bool IstGross(int tag) => tag is 6 or 13 or 20 or 24;

    /// <summary>Türchen 24 schickt ein Abzeichen dazu.</summary>
    public static bool HatZusatzabzeichen(int tag) => tag == LetzterTag;

    public static string Bezug(int tag) => $"Adventskalender Tag {tag}";

    // ───────────────────────────────────────────────────────────────────────────
    // Zeit
    // ───────────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Europe/Berlin, ersatzweise die Windows-Kennung derselben Zone. Fehlen beide, gilt UTC.
    /// </summary>
    static System.TimeZoneInfo Zeitzone
    {
        get
        {
            // Tries the IANA id first and then the Windows id. Only TimeZoneNotFoundException is
            // caught, so other lookup errors pass through. The getter runs on every access, so
            // each Berlinzeit call repeats the lookup.
            foreach (var id in (string[])["Europe/Berlin", "W. Europe Standard Time"])
                try { return System.TimeZoneInfo.FindSystemTimeZoneById(id); }
                catch (System.TimeZoneNotFoundException) { }
            // If neither zone is found, every day check below runs on UTC days.
            return System.TimeZoneInfo.Utc;
        }
    }

    /// <summary>
    /// SpecifyKind relabels the input as UTC without shifting it, so a Local or Unspecified value
    /// is read as if it were already UTC.
    /// </summary>
    public static System.DateTime Berlinzeit(System.DateTime utc) =>
        System.TimeZoneInfo.ConvertTimeFromUtc(System.DateTime.SpecifyKind(utc, System.DateTimeKind.Utc), Zeitzone);

    /// <summary>Der bereits geöffnete Türchentag, 0 außerhalb des 1. bis 24. Dezember.</summary>
    public static int HeutigerTag(System.DateTime jetztUtc)
    {
        var b = Berlinzeit(jetztUtc);
        // Year and month must both match, so December of any other year gives 0. Example: Berlin
        // is UTC+1 in winter, so 23:30 UTC on the evening before a door already returns that
        // door's day.
        return b.Year == Jahr && b.Month == 12 && b.Day is >= 1 and <= LetzterTag ? b.Day : 0;
    }

    /// <summary>Vom 1. Dezember bis zum LetzterEinloesetag, diesen eingeschlossen.</summary>
    public static bool InEinloesefrist(System.DateTime jetztUtc)
    {
        var b = Berlinzeit(jetztUtc);
        // Unlike HeutigerTag, this accepts days up to LetzterEinloesetag. Days 25 to 31 therefore
        // count for redeeming but never as an open door.
        return b.Year == Jahr && b.Month == 12 && b.Day is >= 1 and <= LetzterEinloesetag;
    }

    /// <summary>Das Team sieht den Kalender schon vor dem 1. Dezember.</summary>
    public static bool TeamVorschau(bool team, bool funktionAn, System.DateTime jetztUtc) =>
        team && funktionAn && Berlinzeit(jetztUtc) < new System.DateTime(Jahr, 12, 1);

    /// <summary>Aktiv ist der Kalender ab dem ersten Türchen; Einlösen noch bis Silvester.</summary>
    public static bool Aktiv(bool funktionAn, int heute, bool hatOffene, System.DateTime jetztUtc) =>
        funktionAn && (heute > 0 || (hatOffene && InEinloesefrist(jetztUtc)));

    /// <summary>
    /// KI-Konto und Sperre gehen dem Kontoalter vor, sonst sähe ein gesperrtes Konto statt
    /// „nicht verfügbar“ den Hinweis auf das Kontoalter.
    /// </summary>
    public static Adventsgrund Berechtigung(bool istKi, bool gesperrt, System.DateTime angelegtUtc, System.DateTime jetztUtc)
    {
        if (istKi || gesperrt) return Adventsgrund.Nichtverfuegbar;
        // The comparison is strict, so an account exactly MindestalterTage old is still ZuNeu. A
        // creation time after jetztUtc gives a negative span and is also ZuNeu.
        return (jetztUtc - angelegtUtc) > System.TimeSpan.FromDays(MindestalterTage) ? Adventsgrund.Keiner : Adventsgrund.ZuNeu;
    }

    /// <summary>
    /// 1 für das Abzeichen „Advent 2026“, 2 für alle vierundzwanzig geöffneten Türchen.
    /// </summary>
    public static int Abzeichen(int geoeffnet, bool abzeichenEingeloest, bool letztesEingeloest)
    {
        // Bit 1 depends only on whether the Advent badge was redeemed.
        var b = abzeichenEingeloest ? AbzeichenAdvent : 0;
        // Bit 2 needs at least LetzterTag opened doors and the last door redeemed. Example: 24
        // opened with both redeemed gives 1 | 2 = 3.
        if (geoeffnet >= LetzterTag && letztesEingeloest) b |= AbzeichenAlle;
        return b;
    }

    /// <summary>
    /// The long product is turned into decimal before the division, then rounded half away from
    /// zero. Example: 1999 cents with Werkstatt gives 159920 / 100 = 1599.2, so 1599. With Tanken
    /// it gives 99950 / 100 = 999.5, so 1000. Fuehrerschein costs nothing, and every other art
    /// returns the input unchanged.
    /// </summary>
    public static long MitVorteil(long cents, Adventsart art) => art switch
    {
        Adventsart.Werkstatt => (long)System.Math.Round(cents * (100 - WerkstattRabattProzent) / 100m, System.MidpointRounding.AwayFromZero),
        Adventsart.Tanken => (long)System.Math.Round(cents * (100 - TankenRabattProzent) / 100m, System.MidpointRounding.AwayFromZero),
        Adventsart.Fuehrerschein => 0,
        _ => cents
    };

    /// <summary>
    /// Applies the same rule to decimal amounts, rounded to two places. Example: 19.99 with Tanken
    /// gives 9.995, which rounds to 10.00.
    /// </summary>
    public static decimal MitVorteil(decimal betrag, Adventsart art) => art switch
    {
        Adventsart.Werkstatt => decimal.Round(betrag * (100 - WerkstattRabattProzent) / 100m, 2, System.MidpointRounding.AwayFromZero),
        Adventsart.Tanken => decimal.Round(betrag * (100 - TankenRabattProzent) / 100m, 2, System.MidpointRounding.AwayFromZero),
        Adventsart.Fuehrerschein => 0m,
        _ => betrag
    };

    /// <summary>
    /// Wert is in cents, so dividing by 100m passes euros to a format with no decimals: 200_000
    /// shows 2,000. The default branch covers Abzeichen and any other art.
    /// </summary>
    public static string Titel(Adventsgeschenk geschenk) => geschenk.Art switch
    {
        Adventsart.Geld => Anzeigetext.Text("{0:N0} € aufs Privatkonto", geschenk.Wert / 100m),
        Adventsart.Werkstatt => Anzeigetext.Text("Werkstatt 20 % günstiger"),
        Adventsart.Tanken => Anzeigetext.Text("Tanken zum halben Preis"),
        Adventsart.Fuehrerschein => Anzeigetext.Text("Führerschein-Verlängerung gratis"),
        Adventsart.Xp => Anzeigetext.Text("Doppelte Spedition-XP"),
        _ => Anzeigetext.Text("Abzeichen „Advent 2026“")
    };

    public static string Beschreibung(Adventsgeschenk geschenk)
    {
        // The default branch gives the badge text, which the Abzeichen art reaches.
        string kern = geschenk.Art switch
        {
            Adventsart.Geld => Anzeigetext.Text("Der Betrag kommt beim Einlösen auf dein Privatkonto."),
            Adventsart.Werkstatt => Anzeigetext.Text("Gilt 24 Stunden ab dem Einlösen, wenn du deinen eigenen LKW reparierst."),
            Adventsart.Tanken => Anzeigetext.Text("Gilt 24 Stunden ab dem Einlösen an jeder Tankstelle."),
            Adventsart.Fuehrerschein => Anzeigetext.Text("Gilt 24 Stunden ab dem Einlösen für eine Verlängerung."),
            Adventsart.Xp => Anzeigetext.Text("Gilt für deine nächste abgelieferte Fahrt."),
            _ => Anzeigetext.Text("Es erscheint ab dem Einlösen hinter deinem Namen.")
        };
        // Only door 24 gets the extra sentence about the all-doors badge, joined to the main text
        // with one space.
        return HatZusatzabzeichen(geschenk.Tag)
            ? kern + " " + Anzeigetext.Text("Wer alle 24 Türchen geöffnet hat, bekommt dazu das Abzeichen „Alle 24 geöffnet“.")
            : kern;
    }

    /// <summary>
    /// Keiner and any unlisted reason give an empty string, so no hint text appears.
    /// </summary>
    public static string Hinweis(Adventsgrund grund) => grund switch
    {
        Adventsgrund.Zeitraum => Anzeigetext.Text("Der Adventskalender läuft vom 1. bis 24. Dezember."),
        Adventsgrund.ZuNeu => Anzeigetext.Text("Der Adventskalender ist für Konten, die älter als 7 Tage sind."),
        Adventsgrund.Nichtverfuegbar => Anzeigetext.Text("Der Adventskalender ist für dein Konto nicht verfügbar."),
        _ => ""
    };

    public static string Einloesehinweis =>
        Anzeigetext.Text("Geöffnete Türchen lassen sich noch bis zum 31. Dezember einlösen.");

    /// <summary>Heiligabend für Türchen 24, Sonntag für die übrigen großen Türchen.</summary>
    public static string Etikett(int tag) =>
        tag == LetzterTag ? Anzeigetext.Text("Heiligabend") : IstGross(tag) ? Anzeigetext.Text("Sonntag") : "";

    public static string Abzeichentext(int abzeichen)
    {
        // Decodes the bits from Abzeichen. Example: 3 gives the combined text, 2 the all-doors
        // text, 1 the Advent text and 0 an empty string.
        bool advent = (abzeichen & AbzeichenAdvent) != 0;
        bool alle = (abzeichen & AbzeichenAlle) != 0;
        if (advent && alle) return Anzeigetext.Text("Advent 2026, alle 24 Türchen geöffnet");
        if (alle) return Anzeigetext.Text("Alle 24 Türchen geöffnet");
        return advent ? Anzeigetext.Text("Advent 2026") : "";
    }
}
