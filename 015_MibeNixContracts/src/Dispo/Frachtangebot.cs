/*
 * Holds freight offers from the shared market and turns their raw values into display texts, and
 * Marktsieb filters, sorts, searches and dates those offers for the preview. Siebe keeps only
 * offers of the chosen game, treats the Alle value (or a null load type) as "no restriction" for
 * each criterion, and passes the rest to Sortiere. Sortiere picks one key column and breaks ties
 * by Id. Ladung and Anhaengerarten connect the load-type picker's display names to Ladungsart
 * values.
 */
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Spiel 1 is shown as ATS with dollars and any other value as ETS2 with euros; the price is kept
/// in cents.
/// </summary>
public sealed record Frachtangebot(int Id, int Spiel, string VonStadt, string VonFirma, string NachStadt, string NachFirma, string Fracht, decimal Tonnen, int Km, long PreisCents, Ladungsart Ladung, DateTime GueltigBis, int Preisart = 0, bool Bonus = false)
{
    public string Bonustext => Bonus ? Bonusauftragsregeln.Kennzeichen : "";
    public string Von => VonFirma + ", " + Stadtanzeige.Name(VonStadt);
    public string Nach => NachFirma + ", " + Stadtanzeige.Name(NachStadt);
    public string SpielKurz => Spiel == 1 ? "ATS" : "ETS2";
    public string Zeichen => Spiel == 1 ? "$" : "€";
    public string Tonnentext => Anzeigetext.Text("{0:N1} t", Tonnen);
    public string Kmtext => Anzeigetext.Text("{0:N0} km", Km);
    public string Dauer => Ankunftszeit.Dauer(Ankunftszeit.RestMinuten(Km, 0f));
    /// <summary>
    /// Converts cents to whole currency units, rounded by N0, so 123456 cents appears as about
    /// 1,235 with the game's sign.
    /// </summary>
    public string Preistext => $"{PreisCents / 100m:N0} {Zeichen}";
    public string Ladungstext => Ladungsarten.Name(Ladung);
    /// <summary>
    /// Only weights strictly above 27 t count, so exactly 27 t is not a large order.
    /// </summary>
    public bool IstGrossauftrag => Tonnen > 27m;
    public string Fahrtentext
    {
        get
        {
            int fahrten = Disporegeln.AnzahlFahrten(Tonnen, 27m);
            // The trip count is only spelled out when it exceeds one; otherwise the text is simply
            // "eine Fahrt".
            return fahrten > 1
                ? $"{fahrten} Fahrten mit einem {27m:N0}-Tonner, weniger mit größerem Anhänger"
                : "eine Fahrt";
        }
    }
    public string Fristtext => Anzeigetext.Text("bis {0:dd.MM.yyyy HH:mm}", GueltigBis.ToLocalTime());
    public string Ablauftext => $"{GueltigBis.ToLocalTime():dd.MM.yyyy HH:mm}";
    /// <summary>
    /// Returns 0 instead of dividing by zero when Km is 0; for example 50000 cents over 250 km
    /// gives 2.00 per km.
    /// </summary>
    public decimal JeKm => Km > 0 ? PreisCents / 100m / Km : 0;
    public string JeKmtext => $"{JeKm:N2} {Zeichen}/km";
}

/// <summary>Welche Spalte zuerst gilt, und in welche Richtung.</summary>
public sealed record Marktsortierung(string Name, Marktspalte Spalte, bool Absteigend);

/// <summary>Siebt und ordnet den gemeinsamen Markt für die Vorschau.</summary>
public static class Marktsieb
{
    public const string Alle = "Alle";
    public const int KartenJeSeite = 24;

    /// <summary>
    /// The game must always match, while each other criterion is skipped when it equals Alle, or
    /// when ladung is null.
    /// </summary>
    public static Frachtangebot[] Siebe(IEnumerable<Frachtangebot> markt, int spiel, string von, string vonFirma, string nach, string fracht, Ladungsart? ladung, Marktspalte spalte, bool absteigend) =>
        Sortiere(markt.Where(angebot => angebot.Spiel == spiel
            && (von == Alle || angebot.VonStadt == von)
            && (vonFirma == Alle || angebot.VonFirma == vonFirma)
            && (nach == Alle || angebot.NachStadt == nach)
            && (fracht == Alle || angebot.Fracht == fracht)
            && (ladung is not { } gewaehlt || angebot.Ladung == gewaehlt)), spalte, absteigend);

    public static Frachtangebot[] Sortiere(IEnumerable<Frachtangebot> angebote, Marktspalte spalte, bool absteigend)
    {
        // The key is boxed as object so different column types share one selector. Von and Nach
        // sort by city text joined directly with firm text. Entfernung and any unlisted column
        // fall to Km.
        Func<Frachtangebot, object> wert = spalte switch
        {
            Marktspalte.Von => angebot => angebot.VonStadt + angebot.VonFirma,
            Marktspalte.Nach => angebot => angebot.NachStadt + angebot.NachFirma,
            Marktspalte.Gewicht => angebot => angebot.Tonnen,
            Marktspalte.Fracht => angebot => angebot.Fracht,
            Marktspalte.Wert => angebot => angebot.PreisCents,
            Marktspalte.Ablauf => angebot => angebot.GueltigBis,
            Marktspalte.JeKm => angebot => angebot.JeKm,
            _ => angebot => angebot.Km,
        };
        // Id is always sorted ascending as tie-breaker, so equal keys keep a repeatable order
        // whichever direction is chosen.
        return (absteigend ? angebote.OrderByDescending(wert) : angebote.OrderBy(wert))
            .ThenBy(angebot => angebot.Id).ToArray();
    }

    /// <summary>Ob eine Spalte beim Umstellen zuerst absteigend geordnet wird.</summary>
    public static bool StandardAbsteigend(Marktspalte spalte) =>
        spalte is Marktspalte.Gewicht or Marktspalte.Wert or Marktspalte.JeKm;

    /// <summary>Die Sortierungen, die der Markt zur Wahl anbietet.</summary>
    public static IReadOnlyList<Marktsortierung> Sortierungen =>
    [
        new Marktsortierung(Anzeigetext.Text("Läuft zuerst ab"), Marktspalte.Ablauf, false),
        new Marktsortierung(Anzeigetext.Text("Höchster Wert"), Marktspalte.Wert, true),
        new Marktsortierung(Anzeigetext.Text("Bester Preis je km"), Marktspalte.JeKm, true),
        new Marktsortierung(Anzeigetext.Text("Kürzeste Strecke"), Marktspalte.Entfernung, false),
        new Marktsortierung(Anzeigetext.Text("Leichteste Fracht"), Marktspalte.Gewicht, false),
    ];

    /// <summary>Passt der Auftrag auf das Suchwort?</summary>
    public static bool Trifft(Frachtangebot angebot, string suche)
    {
        // A null or whitespace-only search trims to empty and then matches every offer.
        string such = suche?.Trim() ?? "";
        return such.Length == 0
            || Stadtanzeige.Trifft(angebot.VonStadt, such) || angebot.VonFirma.Contains(such, StringComparison.CurrentCultureIgnoreCase)
            || Stadtanzeige.Trifft(angebot.NachStadt, such) || angebot.NachFirma.Contains(such, StringComparison.CurrentCultureIgnoreCase)
            || angebot.Fracht.Contains(such, StringComparison.CurrentCultureIgnoreCase);
    }

    public static Marktablauf Ablauf(DateTime gueltigBisUtc, DateTime jetztUtc)
    {
        // Already expired offers have a negative rest and fall into Heute; for example 30 hours
        // left gives Morgen.
        TimeSpan rest = gueltigBisUtc - jetztUtc;
        if (rest <= TimeSpan.FromHours(24)) return Marktablauf.Heute;
        if (rest <= TimeSpan.FromHours(48)) return Marktablauf.Morgen;
        return Marktablauf.Spaeter;
    }

    /// <summary>Wie lange der Auftrag noch angeboten wird.</summary>
    public static string Resttext(DateTime gueltigBisUtc, DateTime jetztUtc)
    {
        var rest = gueltigBisUtc - jetztUtc;
        // Hours and days are truncated, so 5 h 50 min reads "noch 5 Std." and anything from 24 h
        // up to just under 48 h reads "noch 1 Tag".
        if (rest < TimeSpan.FromHours(1)) return Anzeigetext.Text("läuft gleich ab");
        if (rest < TimeSpan.FromHours(24)) return Anzeigetext.Text("noch {0} Std.", (int)rest.TotalHours);
        int tage = (int)rest.TotalDays;
        return tage == 1 ? Anzeigetext.Text("noch 1 Tag") : Anzeigetext.Text("noch {0} Tage", tage);
    }

    /// <summary>
    /// Maps a picker name back to its load type; a name with no match, such as Alle, yields null,
    /// which Siebe treats as no filter.
    /// </summary>
    public static Ladungsart? Ladung(string anhaenger) =>
        Enum.GetValues<Ladungsart>().Where(art => Ladungsarten.Name(art) == anhaenger).Select(art => (Ladungsart?)art).FirstOrDefault();

    public static string[] Anhaengerarten
    {
        get
        {
            // Alle is put first so the wildcard leads the picker, followed by one name per
            // Ladungsart value.
            var liste = new List<string> { Alle };
            liste.AddRange(Enum.GetValues<Ladungsart>().Select(Ladungsarten.Name));
            return liste.ToArray();
        }
    }
}

/// <summary>Was man im Markt gewählt hat: Stadt, Firma und wie viel passt.</summary>
public sealed record Zielwahl(string Stadt, string Firma, bool Voll)
{
    public string Ort => Disporegeln.Ort(Stadt, Firma);
}
