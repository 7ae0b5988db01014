using System.Globalization;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// With Spiel unset, a haulier shows a generic label instead of a currency name, because Klarname
/// would otherwise default to Euro Truck Simulator 2.
/// </summary>
public sealed record Empfaenger(string Name, string Iban, bool IstSpedition, string? Spiel = null)
{
    /// <summary>Der Name, wie er der Oberfläche gezeigt wird. Bei einer
    /// Spedition zusammen mit der Spielwährung des Kontos, damit man sieht,
    /// für welche Karriere man tippt.
    /// Ordinäre Firmennamen bleiben unverändert.</summary>
    public string Anzeige => IstSpedition && !string.IsNullOrEmpty(Spiel)
        ? $"{Name} · {Waehrung.Klarname(Spiel)}"
        : IstSpedition
            ? Anzeigetext.Text("{0} · Spedition", Name)
            : Name;
}

/// <summary>
/// Die Regeln, die für eine Überweisung zwischen Konten gelten.
/// </summary>
public static class Ueberweisungsregeln
{
    /// <summary>
    /// Only plain spaces are removed; tabs or other whitespace inside the string remain and later
    /// fail the letter-or-digit check.
    /// </summary>
    public static string SaeubereIban(string? roh) => (roh ?? "").Replace(" ", "").Trim().ToUpperInvariant();

    /// <summary>Grob: ob eine IBAN echt aussieht.</summary>
    public static bool IbanSiehtEchtAus(string? roh)
    {
        var iban = SaeubereIban(roh);
        // Hyphens are allowed inside but not as the first character, and at least ten digits are
        // required; no checksum is computed, so this only screens obvious typos.
        return iban.Length is >= 15 and <= 34
            && char.IsAsciiLetterOrDigit(iban[0])
            && iban.All(zeichen => char.IsAsciiLetterOrDigit(zeichen) || zeichen == '-')
            && iban.Count(char.IsAsciiDigit) >= 10;
    }

    /// <summary>
    /// Mindestens ein Cent. Außerdem eine Obergrenze, damit kein
    /// Kontostand über die Grenze hinaus läuft.
    /// </summary>
    public const decimal Kleinstbetrag = 0.01m;
    /// <summary>
    /// Both limits are inclusive: 0.01 and 1,000,000 pass, 0 and negative amounts fail.
    /// </summary>
    public const decimal Hoechstbetrag = 1_000_000m;

    public static bool BetragGeht(decimal betrag) => betrag >= Kleinstbetrag && betrag <= Hoechstbetrag;

    /// <summary>
    /// Empty or whitespace-only input gets the default purpose; anything longer than 120 characters
    /// is cut without a marker.
    /// </summary>
    public static string SaeubereZweck(string? roh)
    {
        var zweck = (roh ?? "").Trim();
        if (zweck.Length == 0) return "Überweisung";
        return zweck.Length <= 120 ? zweck : zweck[..120];
    }

    /// <summary>Die Belegnummer, etwa „ÜW-2026-000017": Jahr der Überweisung
    /// und laufende Nummer in sechs Stellen.</summary>
    public static string Nummer(int id, DateTime zeitpunktUtc)
        => $"ÜW-{zeitpunktUtc.Year}-{id:D6}";

    /// <summary>Ob eine Nummer so aussieht, wie sie <see cref="Nummer"/> bildet.</summary>
    public static bool NummerSiehtEchtAus(string? roh)
    {
        // The check demands "ÜW-", four digits, a hyphen, then only digits, with a total length of
        // 12 to 20; Nummer yields 14 characters for ids below a million and more for larger ones.
        var nummer = (roh ?? "").Trim();
        return nummer.Length is >= 12 and <= 20
            && nummer.StartsWith("ÜW-", StringComparison.Ordinal)
            && nummer.Substring(3, 4).All(char.IsAsciiDigit)
            && nummer[7] == '-'
            && nummer[8..].All(char.IsAsciiDigit);
    }

    /// <summary>
    /// Der Betrag, den der Empfänger in seiner Spielwährung erhält:
    /// Euro nach Dollar sind „mehr Cents", Dollar nach Euro „weniger".
    /// </summary>
    public static long VorschauCents(long cents, string? von, string? nach)
        => Waehrung.Rechne(cents, von, nach);

    /// <summary>Der Betrag, wie ihn der Beleg zeigt: mit seiner eigenen
    /// Spielwährung, nicht immer mit „€".</summary>
    public static string Betragtext(long cents, string? spiel)
        => Anzeigetext.Text("{0:N2} {1}", cents / 100m, Waehrung.Zeichen(spiel));

    /// <summary>Ob zwischen den beiden Spielwährungen umgerechnet wird.</summary>
    public static bool WirdUmgerechnet(string? von, string? nach)
        => Waehrung.Normalisiere(von) != Waehrung.Normalisiere(nach);

    /// <summary>
    /// Returns an empty string when no conversion happens, so callers can skip the line. The rate
    /// shown is derived from 100 cents: euro to dollar gives "1 € = 1,10 $", dollar to euro gives
    /// "1 $ = 0,91 €".
    /// </summary>
    public static string Umrechnungstext(string? von, string? nach)
    {
        if (!WirdUmgerechnet(von, nach)) return "";
        return Anzeigetext.Text("1 {0} = {1:N2} {2}",
            Waehrung.Zeichen(von), Waehrung.Rechne(100, von, nach) / 100m, Waehrung.Zeichen(nach));
    }

    /// <summary>
    /// The preview uses the same Rechne as the booking, so the announced amount matches ZielCents
    /// when both are computed from the same inputs.
    /// </summary>
    public static string EmpfaengerBekommtText(long cents, string? von, string? nach)
        => Anzeigetext.Text("Empfänger bekommt {0}", Betragtext(VorschauCents(cents, von, nach), nach));

    /// <summary>Der Kontostand danach, in der Spielwährung des absendenden
    /// Kontos — das Konto, von dem der Betrag abgeht, steht
    /// ohne Umrechnung auf dem Beleg.</summary>
    public static long KontostandDanach(long standCents, long betragCents) => standCents - betragCents;

    /// <summary>Der Nachrichtentitel beim Empfänger: <c>Überweisung erhalten</c>.</summary>
    public static string Nachrichtentitel => "Überweisung erhalten";

    /// <summary>Der Nachrichtentext beim Empfänger. Der Absender wird angezeigt,
    /// damit der Empfänger ihn nicht raten muss.</summary>
    public static string Nachrichtentext(Ueberweisungsbeleg beleg)
    {
        // The separators are fixed here instead of coming from Anzeigetext, so the stored message
        // always reads like "1.234,50 €", whatever the viewer's culture.
        var betrag = string.Format(new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." },
            "{0:N2} {1}", beleg.ZielBetrag, Waehrung.Zeichen(beleg.AnSpiel));
        return $"{beleg.VonName} hat {beleg.AnName} {betrag} überwiesen. Zweck: {beleg.Zweck}. Überweisung {beleg.Nummer}.";
    }

    /// <summary>Nimmt das eigene Konto aus der Auswahl der Empfänger — eine
    /// Überweisung auf das eigene Konto ergibt keinen Sinn.</summary>
    public static IEnumerable<Empfaenger> OhneQuelleniban(IEnumerable<Empfaenger> liste, string? quellenIban)
    {
        var eigene = SaeubereIban(quellenIban);
        // Without a usable own IBAN, the list is returned unfiltered rather than emptied.
        if (eigene.Length == 0) return liste;
        return liste.Where(eintrag => SaeubereIban(eintrag.Iban) != eigene);
    }
}
