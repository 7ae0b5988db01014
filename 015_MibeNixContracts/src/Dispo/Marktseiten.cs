using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Eine Seite des Frachtmarkts, schon aus dem vollen Bestand gesiebt und auf Fristen geteilt.
/// Zählungen und Angebote kommen aus einem Schnappschuss.
/// </summary>
/// <param name="Heute">Angebote, die heute geladen werden.</param>
/// <param name="Gross">Grossaufträge für spätere Tage.</param>
/// <param name="Weitere">Alle übrigen.</param>
/// <param name="VonStaedte">Die Von-Städte aller Angebote, das Menü baut die Ortssuche daraus.</param>
/// <param name="NachStaedte">Dasselbe für das Ziel.</param>
/// <param name="Arten">Jede Ladungsart mit ihrer Zahl unter der eingestellten Lage.</param>
public sealed record Marktseite(
    Frachtangebot[] Heute,
    Frachtangebot[] Gross,
    Frachtangebot[] Weitere,
    int HeuteAnzahl,
    int GrossAnzahl,
    int WeitereAnzahl,
    int Gesamt,
    string[] VonStaedte,
    string[] NachStaedte,
    string[] Frachten,
    Marktzahl[] Arten)
{
    public static readonly Marktseite Leer = new(
        [], [], [], 0, 0, 0, 0, [], [], [], []);

    /// <summary>
    /// Was unter der eingestellten Lage läuft, kleiner oder genauso groß wie <see cref="Gesamt"/>.
    /// </summary>
    public int Treffer => HeuteAnzahl + GrossAnzahl + WeitereAnzahl;
}

public static class Marktseiten
{
    public const int SeitenHoechstens = 40;

    /// <summary>Wie viel das Menü hoch darf.</summary>
    public const int SucheHoechstens = 80;

    /// <summary>
    /// Sichtet einen Schnappschuss. Der Sieb scheidet alles aus, was nicht zur Anfrage passt,
    /// bevor auf eine Seite geteilt wird.
    /// </summary>
    /// <remarks>
    /// Der Suchtext zählt auch dann als Treffer, wenn er nur nach der Sprachumschaltung des Menüs
    /// auf der Ortsschrift liegt: Die Einstellung sagt, welche die Karte zeichnet, die Seite zeigt
    /// aber immer beide, und wer das englische Wort eintippt, meint den englischen Ort.
    /// </remarks>
    public static Marktseite Baue(IEnumerable<Frachtangebot> markt, Marktanfrage anfrage, DateTime jetztUtc)
    {
        // The city and goods lists come from this set, so the menu offers every place of the game
        // even when the search narrows the page.
        var bespielt = markt.Where(angebot => angebot.Spiel == anfrage.Spiel).ToArray();
        var getroffen = bespielt.Where(angebot => Trifft(angebot, anfrage.Suche)).Where(angebot =>
            anfrage.Passend is null || anfrage.Passend.Contains(angebot.Ladung)).ToArray();

        // Die Artenklammer zählt unter denselben Vorwahlen, aber ohne die gewählte Ladung,
        // die Seite liest nur die gewählte Ladungsart.
        var siebe = Siebe(getroffen, anfrage, ladung: null);
        // Without a chosen cargo type, the page shows the sieved set as is.
        var aktiv = anfrage.Ladung is { } art
            ? siebe.Where(angebot => angebot.Ladung == art).ToArray()
            : siebe;

        // The three buckets are disjoint and together hold every active offer: today's loads
        // first, then large orders and the rest among later ones.
        var heute = aktiv.Where(angebot => HeuteAb(angebot, jetztUtc)).ToArray();
        var gross = aktiv.Where(angebot => !HeuteAb(angebot, jetztUtc) && angebot.IstGrossauftrag).ToArray();
        var weitere = aktiv.Where(angebot => !HeuteAb(angebot, jetztUtc) && !angebot.IstGrossauftrag).ToArray();

        // Counts are taken before trimming to pages. Gesamt uses every offer of the game,
        // unaffected by search or settings, so Treffer never exceeds it.
        return new Marktseite(
            Bis(heute, anfrage.Heute), Bis(gross, anfrage.Gross), Bis(weitere, anfrage.Weitere),
            heute.Length, gross.Length, weitere.Length, bespielt.Length,
            Werte(bespielt.Select(angebot => angebot.VonStadt)),
            Werte(bespielt.Select(angebot => angebot.NachStadt)),
            Werte(bespielt.Select(angebot => angebot.Fracht)),
            siebe.GroupBy(angebot => angebot.Ladung).OrderBy(gruppe => gruppe.Key)
                .Select(gruppe => new Marktzahl(gruppe.Key, gruppe.Count())).ToArray());
    }

    public static Angebotsstelle[] Zaehle(IEnumerable<Frachtangebot> markt, IEnumerable<(string Stadt, string Firma)> orte)
    {
        // Lookup ignores case, but the grouping below compares city and company exactly, so case
        // variants count as separate places.
        var gesucht = orte
            .Select(ort => Schluessel(ort.Stadt, ort.Firma))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        return markt.Where(angebot => gesucht.Contains(Schluessel(angebot.VonStadt, angebot.VonFirma)))
            .GroupBy(angebot => (angebot.Spiel, angebot.VonStadt, angebot.VonFirma, angebot.Ladung))
            .Select(gruppe => new Angebotsstelle(
                gruppe.Key.Spiel, gruppe.Key.VonStadt, gruppe.Key.VonFirma, gruppe.Key.Ladung, gruppe.Count()))
            .ToArray();
    }

    /// <summary>
    /// Joins city and company with a bar so either pair can be looked up in one set.
    /// </summary>
    private static string Schluessel(string stadt, string firma) => $"{stadt}|{firma}";

    private static Frachtangebot[] Siebe(IEnumerable<Frachtangebot> angebote, Marktanfrage anfrage, Ladungsart? ladung)
        => Marktsieb.Siebe(angebote, anfrage.Spiel, anfrage.Von ?? "Alle", anfrage.VonFirma ?? "Alle",
            anfrage.Nach ?? "Alle", anfrage.Fracht ?? "Alle", ladung, anfrage.Spalte, anfrage.Absteigend);

    private static bool Trifft(Frachtangebot angebot, string suche)
    {
        if (Marktsieb.Trifft(angebot, suche))
        {
            return true;
        }

        // The search is trimmed only for this fallback, which checks both display names of each
        // city.
        var wort = suche.Trim();
        return Deutsch(angebot.VonStadt, wort) || Deutsch(angebot.NachStadt, wort);
    }

    private static bool Deutsch(string stadt, string wort)
        => Stadtanzeige.Fuer(stadt, true).Contains(wort, StringComparison.CurrentCultureIgnoreCase)
           || Stadtanzeige.Fuer(stadt, false).Contains(wort, StringComparison.CurrentCultureIgnoreCase);

    private static bool HeuteAb(Frachtangebot angebot, DateTime jetztUtc)
        => Marktsieb.Ablauf(angebot.GueltigBis, jetztUtc) == Marktablauf.Heute;

    /// <summary>
    /// Page count is clamped to 1..40 at 24 offers each: 0 gives 24, 3 gives 72, 100 gives 960.
    /// </summary>
    private static Frachtangebot[] Bis(Frachtangebot[] angebote, int seiten)
        => angebote.Take(Math.Clamp(seiten, 1, SeitenHoechstens) * 24).ToArray();

    /// <summary>
    /// Keeps the first spelling seen, in order of first appearance.
    /// </summary>
    private static string[] Werte(IEnumerable<string> werte) => werte.Distinct().ToArray();
}
