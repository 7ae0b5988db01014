using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Contracts.Wartung;

/// <summary>Eine angebotene Werkstattleistung, fertig bepreist, noch ohne Beträge für Gutscheine.</summary>
/// <param name="PreisIntern">Preis bei Bearbeitung im eigenen Betrieb.</param>
/// <param name="PreisExtern">Preis bei Bearbeitung außer Haus.</param>
/// <param name="Teil">Verbautes Ersatzteil, null wenn keines gebraucht wird.</param>
/// <param name="SchadenId">Schadendatensatz am Fahrzeug, zu dem der Posten gehört.</param>
/// <param name="Mitbestellpreis">Nur wichtig, wenn die Niederlassung das Teil noch nicht vorrätig hat. Dann wird
/// das Teil zu diesem Preis mitbestellt. 0, wenn kein Teil gebraucht wird.</param>
public sealed record Werkstattvorschlag(
    Werkstattpostenart Art,
    string Name,
    float Anteil,
    int Stunden,
    decimal PreisIntern,
    decimal PreisExtern,
    Ersatzteil? Teil,
    int? SchadenId,
    bool Dringend,
    string Hinweis,
    decimal Mitbestellpreis = 0m)
{
    /// <summary>Abbild des Postens für die Anzeige.</summary>
    public string Bild => Teil is { } t ? Ersatzteilkatalog.Art(t).Bild : Werkstattauftragsregeln.Bild(Art);

    /// <summary>Lesbare Dauer, z. B. „3 Std. Spielzeit (3 min bei uns)“.</summary>
    public string Stundentext => Werkstattauftragsregeln.Stundentext(Stunden);
}

/// <summary>Berechnung der Werkstattaufträge: welche Arbeiten anfallen, wie lange sie dauern und was sie kosten.</summary>
public static class Werkstattauftragsregeln
{
    /// <summary>Preis voller Wartung bei 100 % Verschleiß.</summary>
    public static int Grundpreis(Werkstattpostenart art) => art switch
    {
        Werkstattpostenart.Motorservice => 4000,
        Werkstattpostenart.Fahrwerkservice => 3000,
        Werkstattpostenart.Getriebeservice => 3500,
        Werkstattpostenart.Kabinenservice => 2000,
        Werkstattpostenart.Aufbauservice => 2000,
        Werkstattpostenart.Anhaengerservice => 2500,
        _ => 0,
    };

    /// <summary>Mindestpreis eines Services.</summary>
    public static int Mindestpreis(Werkstattpostenart art) => art switch
    {
        Werkstattpostenart.Motorservice => 600,
        Werkstattpostenart.Fahrwerkservice => 500,
        Werkstattpostenart.Getriebeservice => 500,
        Werkstattpostenart.Kabinenservice => 300,
        Werkstattpostenart.Aufbauservice => 300,
        Werkstattpostenart.Anhaengerservice => 400,
        _ => 0,
    };

    /// <summary>
    /// Only these kinds are priced by wear with base and minimum price; all others take the fixed
    /// branch in Preis.
    /// </summary>
    public static bool IstService(Werkstattpostenart art) => art is
        Werkstattpostenart.Motorservice or Werkstattpostenart.Fahrwerkservice or
        Werkstattpostenart.Getriebeservice or Werkstattpostenart.Kabinenservice or
        Werkstattpostenart.Aufbauservice or Werkstattpostenart.Anhaengerservice;

    /// <summary>
    /// Both kinds use the same tyre set, name and image.
    /// </summary>
    public static bool IstReifen(Werkstattpostenart art) => art is
        Werkstattpostenart.Reifenwechsel or Werkstattpostenart.Anhaengerreifen;

    /// <summary>
    /// Kinds offered only for trailers; PasstZu lets trailers also have damage and inspections,
    /// trucks everything else.
    /// </summary>
    public static bool NurAnhaenger(Werkstattpostenart art) => art is
        Werkstattpostenart.Anhaengerservice or Werkstattpostenart.Aufbauservice or Werkstattpostenart.Anhaengerreifen;

    /// <summary>
    /// Inspections do not depend on wear and are always proposed.
    /// </summary>
    public static bool IstPruefung(Werkstattpostenart art) => art is
        Werkstattpostenart.Sicherheitspruefung or Werkstattpostenart.Hauptuntersuchung;

    /// <summary>Passt die Leistung zum Fahrzeug? Anhänger bekommen ihre eigenen Leistungen, dazu Schäden und Prüfungen.</summary>
    public static bool PasstZu(Werkstattpostenart art, bool anhaenger) =>
        anhaenger ? NurAnhaenger(art) || art is Werkstattpostenart.Schaden or Werkstattpostenart.Sicherheitspruefung or Werkstattpostenart.Hauptuntersuchung
                  : !NurAnhaenger(art);

    /// <summary>Zurückzusetzender Verschleiß des jeweiligen Services.</summary>
    public static Verschleisskanal? Kanal(Werkstattpostenart art) => art switch
    {
        Werkstattpostenart.Motorservice => Verschleisskanal.Motor,
        Werkstattpostenart.Fahrwerkservice or Werkstattpostenart.Anhaengerservice => Verschleisskanal.Fahrgestell,
        Werkstattpostenart.Reifenwechsel or Werkstattpostenart.Anhaengerreifen => Verschleisskanal.Reifen,
        Werkstattpostenart.Getriebeservice => Verschleisskanal.Getriebe,
        Werkstattpostenart.Kabinenservice => Verschleisskanal.Kabine,
        Werkstattpostenart.Aufbauservice => Verschleisskanal.Aufbau,
        _ => null,
    };

    /// <summary>
    /// Tyre changes always use a tyre set; a damage item uses the part of the damage record; every
    /// other kind needs no part.
    /// </summary>
    public static Ersatzteil? Teil(Werkstattpostenart art, Ersatzteil? schadenteil) => art switch
    {
        Werkstattpostenart.Reifenwechsel or Werkstattpostenart.Anhaengerreifen => Ersatzteil.Reifenset,
        Werkstattpostenart.Schaden => schadenteil,
        _ => null,
    };

    /// <summary>Eigene Bearbeitung. Ein voll durchgeriebener Motor dauert 8, ein Getriebe 7, ein Fahrwerk 6, ein
    /// Anhängerservice 5, eine Kabine 4 und ein Aufbauservice 5 Std. Spielzeit. Die Prüfungen sind vom Verschleiß
    /// unabhängig. Reifen und Schadenteile gibt der Ersatzteilkatalog vor.</summary>
    public static int Stunden(Werkstattpostenart art, float anteil, Ersatzteil? teil) => art switch
    {
        Werkstattpostenart.Motorservice => 2 + (int)Math.Round(6f * Begrenzt(anteil)),
        Werkstattpostenart.Fahrwerkservice => 2 + (int)Math.Round(4f * Begrenzt(anteil)),
        Werkstattpostenart.Getriebeservice => 2 + (int)Math.Round(5f * Begrenzt(anteil)),
        Werkstattpostenart.Kabinenservice => 1 + (int)Math.Round(3f * Begrenzt(anteil)),
        Werkstattpostenart.Aufbauservice => 2 + (int)Math.Round(3f * Begrenzt(anteil)),
        Werkstattpostenart.Anhaengerservice => 2 + (int)Math.Round(3f * Begrenzt(anteil)),
        Werkstattpostenart.Reifenwechsel or Werkstattpostenart.Anhaengerreifen => Ersatzteilkatalog.Standzeit(Ersatzteil.Reifenset),
        Werkstattpostenart.Schaden => teil is { } t ? Ersatzteilkatalog.Standzeit(t) : 0,
        Werkstattpostenart.Sicherheitspruefung => 1,
        _ => 3,
    };

    /// <summary>Eigenpreis. Bei Bearbeitung außer Haus 60 % über dem Eigenpreis bzw. der Externpreis der
    /// Werkstattregeln. Preise sind volle € und runden beim Anteil kaufmännisch.</summary>
    public static decimal Preis(Werkstattpostenart art, float anteil, Ersatzteil? teil, bool extern_)
    {
        if (IstService(art))
        {
            // Fraction is clamped to 0..1 first, then the minimum price applies, e.g. engine at 10
            // % wear: 4000 × 0.1 = 400, raised to 600.
            var volpreis = Math.Max(Mindestpreis(art), (decimal)Grundpreis(art) * (decimal)Begrenzt(anteil));
            // Surcharge is applied before rounding, so the outside price is rounded once: 600 ×
            // 1.6 = 960; 2500 × 0.333 = 832.5 in-house rounds to 833.
            return decimal.Round(extern_ ? volpreis * (1m + Aufschlag) : volpreis, 0, MidpointRounding.AwayFromZero);
        }

        // Tyres and damage cost nothing in-house here; only the outside price comes from the
        // workshop rules, and damage without a part is 0 both ways.
        return art switch
        {
            Werkstattpostenart.Reifenwechsel or Werkstattpostenart.Anhaengerreifen => extern_ ? Werkstattregeln.Externpreis(Ersatzteil.Reifenset) : 0m,
            Werkstattpostenart.Schaden => extern_ && teil is { } t ? Werkstattregeln.Externpreis(t) : 0m,
            Werkstattpostenart.Sicherheitspruefung => 250m,
            Werkstattpostenart.Hauptuntersuchung => 750m,
            _ => 0m,
        };
    }

    /// <summary>Aufschlag auf den Eigenpreis eines Services bei Bearbeitung außer Haus.</summary>
    public const decimal Aufschlag = 0.60m;

    /// <summary>Prüfstrafe: um diesen Prozentsatz wird der Tageserlös je überfälligem Fahrzeug gekürzt.</summary>
    public const decimal Pruefstrafe = 0.10m;

    /// <summary>Dauer außer Haus in Std. Spielzeit: die Hälfte der eigenen, aufgerundet, mindestens eine Stunde.</summary>
    public static int ExternDauer(int stunden) => Math.Max(1, (stunden + 1) / 2);

    /// <summary>Umrechnung in echte Zeit, eine Std. Spielzeit ist eine echte Minute.</summary>
    public static readonly TimeSpan Spielstunde = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Negative hours give zero real time instead of a negative span.
    /// </summary>
    public static TimeSpan Echtzeit(int spielstunden) => Spielstunde * Math.Max(0, spielstunden);

    /// <summary>Katalogpreis des Teils zuzüglich 20 %.</summary>
    public static decimal Mitbestellpreis(Ersatzteil teil) =>
        decimal.Round(Ersatzteilkatalog.Preis(teil) * 1.20m, 0, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Any kind not listed falls through to the general inspection text.
    /// </summary>
    public static string Name(Werkstattpostenart art) => art switch
    {
        Werkstattpostenart.Motorservice => Anzeigetext.Text("Motorservice"),
        Werkstattpostenart.Fahrwerkservice => Anzeigetext.Text("Fahrwerkservice"),
        Werkstattpostenart.Reifenwechsel or Werkstattpostenart.Anhaengerreifen => Anzeigetext.Text("Reifenwechsel"),
        Werkstattpostenart.Anhaengerservice => Anzeigetext.Text("Anhängerservice"),
        Werkstattpostenart.Getriebeservice => Anzeigetext.Text("Getriebeservice"),
        Werkstattpostenart.Kabinenservice => Anzeigetext.Text("Kabinenservice"),
        Werkstattpostenart.Aufbauservice => Anzeigetext.Text("Aufbauservice"),
        Werkstattpostenart.Schaden => Anzeigetext.Text("Schaden beheben"),
        Werkstattpostenart.Sicherheitspruefung => Anzeigetext.Text("Sicherheitsprüfung"),
        _ => Anzeigetext.Text("Hauptuntersuchung"),
    };

    /// <summary>
    /// Inspections and damage without its own part share the general damage icon.
    /// </summary>
    public static string Bild(Werkstattpostenart art) => art switch
    {
        Werkstattpostenart.Motorservice => Ersatzteilkatalog.Art(Ersatzteil.Motor).Bild,
        Werkstattpostenart.Fahrwerkservice => Ersatzteilkatalog.Art(Ersatzteil.Querlenker).Bild,
        Werkstattpostenart.Reifenwechsel or Werkstattpostenart.Anhaengerreifen => Ersatzteilkatalog.Art(Ersatzteil.Reifenset).Bild,
        Werkstattpostenart.Anhaengerservice => Ersatzteilkatalog.Art(Ersatzteil.Schwingungsdaempfer).Bild,
        Werkstattpostenart.Getriebeservice => Ersatzteilkatalog.Art(Ersatzteil.Getriebe).Bild,
        Werkstattpostenart.Kabinenservice => Ersatzteilkatalog.Art(Ersatzteil.Windschutzscheibe).Bild,
        Werkstattpostenart.Aufbauservice => Ersatzteilkatalog.Art(Ersatzteil.Stabilisator).Bild,
        _ => AssetKonventionen.Ikonenpfad("AllgemeinerSchaden.png", AssetZiel.Fahrzeug),
    };

    /// <summary>
    /// Game hours followed by real time, e.g. 3 hours gives "3 Std. Spielzeit (3 min bei uns)".
    /// </summary>
    public static string Stundentext(int stunden)
    {
        // Rounded to whole minutes because the display text shows no seconds.
        var minuten = (int)Math.Round(Echtzeit(stunden).TotalMinutes);
        var spielzeit = stunden == 1
            ? Anzeigetext.Text("1 Std. Spielzeit")
            : Anzeigetext.Text("{0} Std. Spielzeit", stunden);
        // From 60 minutes on the text switches to hours and two-digit minutes, e.g. 75 becomes "1
        // h 15 min".
        return minuten < 60
            ? Anzeigetext.Text("{0} ({1} min bei uns)", spielzeit, minuten)
            : Anzeigetext.Text("{0} ({1} h {2:00} min bei uns)", spielzeit, minuten / 60, minuten % 60);
    }

    /// <summary>
    /// NaN and infinities count as 0 wear, so hours and prices never leave their 0..1 range.
    /// </summary>
    private static float Begrenzt(float anteil) => float.IsFinite(anteil) ? Math.Clamp(anteil, 0f, 1f) : 0f;

    /// <summary>Verschleiß in Prozent zu Anteil zwischen 0 und 1.</summary>
    public static float Anteil(float prozent) => Begrenzt(prozent / 100f);

    /// <summary>Tageserlös kürzen, je überfälligem Fahrzeug um <see cref="Pruefstrafe"/>.</summary>
    public static decimal Strafe(decimal erloes, int ueberfaelligeFahrzeuge) =>
        erloes <= 0 || ueberfaelligeFahrzeuge <= 0
            ? 0m
            : decimal.Round(erloes * Pruefstrafe * ueberfaelligeFahrzeuge, 2, MidpointRounding.AwayFromZero);

    /// <summary>Die vom Fahrzeug her anfallenden Arbeiten: Services und Reifen je mehr als 0,5 % Verschleiß, danach
    /// der Austausch beschädigter Teile und zuletzt Sicherheitsprüfung und Hauptuntersuchung.</summary>
    public static IReadOnlyList<Werkstattvorschlag> Vorschlaege(Fahrzeugzeile fahrzeug, DateTime jetzt)
    {
        var listen = new List<Werkstattvorschlag>();

        void Service(Werkstattpostenart art, float prozent)
        {
            // Wear of 0.5 % or less yields no item at all; the limit is in percent, before
            // conversion to a fraction.
            if (prozent <= 0.5f)
            {
                return;
            }

            // The 70 % urgency check below uses the raw percentage, not the clamped fraction.
            var anteil = Anteil(prozent);
            listen.Add(new Werkstattvorschlag(
                art,
                Name(art),
                anteil,
                Stunden(art, anteil, null),
                Preis(art, anteil, null, false),
                Preis(art, anteil, null, true),
                null,
                null,
                prozent >= 70f,
               Anzeigetext.Text("{0:N0} % Verschleiß, danach wieder 0 %", prozent)));
        }

        void Reifen(Werkstattpostenart art, float prozent)
        {
            // Same 0.5 % limit as for services, so barely worn tyres are not offered.
            if (prozent <= 0.5f)
            {
                return;
            }

            var anteil = Anteil(prozent);
            listen.Add(new Werkstattvorschlag(
                art,
                Name(art),
                anteil,
                Stunden(art, anteil, null),
                Preis(art, anteil, null, false),
                Preis(art, anteil, null, true),
                Ersatzteil.Reifenset,
                null,
                prozent >= 70f,
                Anzeigetext.Text("{0:N0} % Verschleiß, ein Reifenset aus dem Lager, sonst wird es mitbestellt", prozent),
                Mitbestellpreis(Ersatzteil.Reifenset)));
        }

        // Trailers only get their own services; the chassis wear feeds the trailer service here
        // but the chassis service on trucks.
        if (fahrzeug.IstAnhaenger)
        {
            Service(Werkstattpostenart.Anhaengerservice, fahrzeug.VerschleissFahrgestell);
            Service(Werkstattpostenart.Aufbauservice, fahrzeug.VerschleissAufbau);
            Reifen(Werkstattpostenart.Anhaengerreifen, fahrzeug.VerschleissReifen);
        }
        else
        {
            // This order sets the order of the list shown to the user.
            Service(Werkstattpostenart.Motorservice, fahrzeug.VerschleissMotor);
            Service(Werkstattpostenart.Getriebeservice, fahrzeug.VerschleissGetriebe);
            Service(Werkstattpostenart.Kabinenservice, fahrzeug.VerschleissKabine);
            Service(Werkstattpostenart.Fahrwerkservice, fahrzeug.VerschleissFahrgestell);
            Reifen(Werkstattpostenart.Reifenwechsel, fahrzeug.VerschleissReifen);
        }

        // Each damage record becomes its own item with fraction 0; hours and price come from the
        // part alone, and its Id links the item back to the damage.
        foreach (var schaden in fahrzeug.Schaeden)
        {
            listen.Add(new Werkstattvorschlag(
                Werkstattpostenart.Schaden,
                Anzeigetext.Text("{0} wechseln", schaden.Name),
                0f,
                Stunden(Werkstattpostenart.Schaden, 0f, schaden.Teil),
                Preis(Werkstattpostenart.Schaden, 0f, schaden.Teil, false),
                Preis(Werkstattpostenart.Schaden, 0f, schaden.Teil, true),
                schaden.Teil,
                schaden.Id,
                schaden.StelltStill,
                schaden.Folgetext,
                Mitbestellpreis(schaden.Teil)));
        }

        // Prüfungen sind vom Verschleiß unabhängig und kommen zuletzt.
        listen.Add(new Werkstattvorschlag(
            Werkstattpostenart.Sicherheitspruefung,
            Name(Werkstattpostenart.Sicherheitspruefung),
            0f,
            Stunden(Werkstattpostenart.Sicherheitspruefung, 0f, null),
            250m,
            250m,
            null,
            null,
            fahrzeug.SpFaellig,
            Pruefregeln.Standtext(fahrzeug.SpStand, Pruefart.Sicherheitspruefung, jetzt)));
        // Inspection prices are fixed and equal in-house and outside, matching the values in
        // Preis.
        listen.Add(new Werkstattvorschlag(
            Werkstattpostenart.Hauptuntersuchung,
            Name(Werkstattpostenart.Hauptuntersuchung),
            0f,
            Stunden(Werkstattpostenart.Hauptuntersuchung, 0f, null),
            750m,
            750m,
            null,
            null,
            fahrzeug.HuFaellig,
            Pruefregeln.Standtext(fahrzeug.HuStand, Pruefart.Hauptuntersuchung, jetzt)));

        // Returned as a read-only list; callers should not rely on adding items to it.
        return listen;
    }
}
