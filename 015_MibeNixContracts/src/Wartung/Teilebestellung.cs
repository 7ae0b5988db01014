/*
 * Holds an order as the player sees it and derives every display text from it. Fertig marks when
 * packing ends. FertigUm adds the delivery time for the Bringen route, and progress, phase and
 * remaining-time texts are computed from FertigUm against a time the caller passes in. All wording
 * goes through Anzeigetext.Text, and places go through Stadtanzeige.
 */
namespace MibeNix.Contracts.Wartung;

using MibeNix.Contracts.Karte;

/// <summary>
/// Eine Bestellung, so wie der Spieler sie sieht.
/// </summary>
/// <param name="InDispo">Liegt die Fracht schon in der Dispo.</param>
/// <param name="Dispofahrer">Wer sie angenommen hat, leer solange keiner da ist.</param>
public sealed record Teilebestellung(
    int Id,
    int NiederlassungId,
    string Niederlassung,
    Ersatzteil Teil,
    int Menge,
    Bestellweg Weg,
    Bestellzustand Zustand,
    decimal Kosten,
    System.DateTime Bestellt,
    System.DateTime? Fertig,
    string VonStadt,
    string VonFirma,
    bool Ats,
    bool Umlagerung = false,
    bool InDispo = false,
    string Dispofahrer = "")
{
    public string Name => Ersatzteilkatalog.Name(Teil);

    public string Bild => Ersatzteilkatalog.Art(Teil).Bild;

    public string Zeichen => Ats ? "$" : "€";


    public string Mengentext => $"{Menge} × {Name}";


    /// <summary>„kostenlos" bei den geschenkten Umlagerungen, sonst der Preis.</summary>
    public string Kostentext =>
        Umlagerung && Kosten == 0m ? Anzeigetext.Text("kostenlos") : $"{Kosten:N0} {Zeichen}";


    /// <summary>
    /// Reads VonFirma.Length, so VonFirma must not be null. An empty firm falls back to the city
    /// name alone.
    /// </summary>
    private string Abholort => VonFirma.Length > 0
        ? Anzeigetext.Text("{0} in {1}", VonFirma, Stadtanzeige.Name(VonStadt))
        : Stadtanzeige.Name(VonStadt);


    /// <summary>
    /// Compares against UtcNow, so Fertig is expected in UTC. A null Fertig counts as not yet
    /// packed.
    /// </summary>
    public bool Verpackt => Fertig is { } f && f <= System.DateTime.UtcNow;

    public bool Wartet => Zustand == Bestellzustand.WirdZusammengestellt && !Verpackt;

    public bool Offen => Zustand is Bestellzustand.WirdZusammengestellt or Bestellzustand.Bereit;

    /// <summary>
    /// Arms are tried in order, so an unpacked WirdZusammengestellt order is caught before the
    /// shared ready branch. Any state not listed here shows as cancelled.
    /// </summary>
    public string Zustandstext => Zustand switch
    {
        Bestellzustand.WirdZusammengestellt when !Verpackt => Anzeigetext.Text("wird noch zusammengestellt"),
        Bestellzustand.WirdZusammengestellt or Bestellzustand.Bereit => InDispo
            ? Dispofahrer.Length > 0
                ? Anzeigetext.Text("{0} holt sie über die Dispo", Dispofahrer)
                : Anzeigetext.Text("liegt in der Dispo, wartet auf einen Fahrer")
            : Weg == Bestellweg.Bringen ? Anzeigetext.Text("unterwegs zu dir")
            : VonFirma.Length > 0 ? Anzeigetext.Text("abholbereit bei {0}", Abholort)
            : Anzeigetext.Text("abholbereit in {0}", Abholort),
        Bestellzustand.Angekommen => Anzeigetext.Text("im Lager"),
        _ => Anzeigetext.Text("abgebrochen"),
    };

    public string Frachttext => Weg != Bestellweg.Selbstholen ? ""
        : Anzeigetext.Text("Im Spiel laden: {0} · {1}", Frachtvorschlag.FuerTeil(Teil), Mengentext);

    /// <summary>Was der Fahrauftrag auf der Karte sagt.</summary>
    public string Fahrauftrag => Weg != Bestellweg.Selbstholen ? ""
        : Abholort + " → " + Stadtanzeige.Name(Niederlassung);

    public bool ZeigeFahrauftrag => Fahrauftrag.Length > 0;


    /// <summary>
    /// For example, Fertig at 10:00 on the Bringen route gives 10:00 plus Lieferzeit. Other routes
    /// are done at Fertig itself.
    /// </summary>
    public System.DateTime? FertigUm => Fertig is { } f
        ? Weg == Bestellweg.Bringen ? f + Lagerregeln.Lieferzeit : f
        : null;

    /// <summary>
    /// Wie weit Ware gerade zwischen Bestellung und Eintreffen, in Prozent.
    /// </summary>
    public double Fortschritt(System.DateTime jetzt)
    {
        if (FertigUm is not { } bis) return 0;

        var gesamt = (bis - Bestellt).TotalSeconds;
        // A zero or negative span counts as finished, which also keeps the division below from
        // dividing by zero.
        if (gesamt <= 0) return 100;

        // For example, Bestellt 10:00, FertigUm 11:00 and jetzt 10:15 give 900 / 3600 × 100 = 25.
        return System.Math.Clamp((jetzt - Bestellt).TotalSeconds / gesamt * 100, 0, 100);
    }

    /// <summary>
    /// Packing wins until Fertig has passed. After that the route decides, and a Bringen order
    /// ignores InDispo.
    /// </summary>
    public string Phasentext(System.DateTime jetzt) => Fertig is { } f && jetzt < f
        ? Anzeigetext.Text("wird verpackt")
        : Weg == Bestellweg.Bringen ? Anzeigetext.Text("unterwegs zu dir")
        : InDispo ? Anzeigetext.Text("liegt bereit, Fahrt über die Dispo")
        : Anzeigetext.Text("liegt bereit, fahr los");

    public string Restzeittext(System.DateTime jetzt)
    {
        if (FertigUm is not { } bis) return "";

        var rest = bis - jetzt;
        if (rest <= System.TimeSpan.Zero) return "";

        // Hours and minutes are both truncated. 1 h 5 min 30 s shows as 1 h 5 min, 90 s as 1 min,
        // and 45 s in seconds.
        return rest.TotalHours >= 1 ? Anzeigetext.Text("noch {0} h {1} min", (int)rest.TotalHours, rest.Minutes)
            : rest.TotalMinutes >= 1 ? Anzeigetext.Text("noch {0} min", (int)rest.TotalMinutes)
            : Anzeigetext.Text("noch {0} s", rest.Seconds);
    }

    /// <summary>Phase und restliche Zeit in einer Zeile.</summary>
    public string Balkentext(System.DateTime jetzt) =>
        Restzeittext(jetzt) is { Length: > 0 } rest ? Phasentext(jetzt) + " · " + rest : Phasentext(jetzt);

    public float GewichtKg => Lagerregeln.GewichtKg(Teil, Menge);

    /// <summary>
    /// Converts kilograms to tonnes with one decimal, so 2500 kg shows as 2.5 t, with the decimal
    /// mark set by the current culture.
    /// </summary>
    public string Gewichtstext => $"{GewichtKg / 1000f:N1} t";
}
