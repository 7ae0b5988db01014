// Stand-in for the program's web service: accounts and bookings (api/finanzen/*, api/kredite/*, api/steuer/*,
// api/versicherung/*, api/kilometergeld/*, api/lebenskosten, api/fahrersteuer).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Konten: "firma-{id}" (Speditionskasse) und "nutzer-{id}" (eigenes Konto), je Spiel (ETS2/ATS) getrennt.
/// Jede Buchung liegt in der Sammlung "buchungen" mit ihrem Konto unter "_konto" und ihrer Art unter "_art".
/// </summary>
public static class Geld
{
    public const string Buchungen = "buchungen";

    /// <summary>Die offenen Abzüge vom Lohn (Abzugsposten), je Posten das Konto des Fahrers unter "_konto".</summary>
    public const string Lohnabzuege = "lohnabzuege";

    public static string Firmenkonto(int firma) => $"firma-{firma}";
    public static string Privatkonto(int nutzer) => $"nutzer-{nutzer}";

    /// <summary>IBAN eines Kontos: Land nach Spiel, S(pedition) oder P(rivat), die Nummer.</summary>
    public static string Iban(string konto, string spiel) =>
        (Waehrung.Normalisiere(spiel) == Waehrung.Ats ? "US00MNX" : "DE00MNX") + (konto.StartsWith("firma") ? "S" : "P")
        + int.Parse(konto[(konto.IndexOf('-') + 1)..]).ToString("D10");

    /// <summary>Konto und Spiel zu einer IBAN, wenn es sie gibt.</summary>
    public static (string Konto, string Spiel)? AusIban(Lager l, string iban)
    {
        iban = Ueberweisungsregeln.SaeubereIban(iban);
        if (iban.Length != 18 || !iban[2..7].Equals("00MNX", StringComparison.Ordinal) || !int.TryParse(iban[8..], out var id)) return null;
        var konto = iban[7] == 'S' && l.Firmen.Any(f => f.Id == id) ? Firmenkonto(id)
            : iban[7] == 'P' && l.Nutzer.Any(n => n.Id == id) ? Privatkonto(id) : null;
        return konto is null ? null : (konto, iban.StartsWith("US") ? Waehrung.Ats : Waehrung.Ets2);
    }

    public static string Inhaber(Lager l, string konto)
    {
        var id = int.Parse(konto[(konto.IndexOf('-') + 1)..]);
        return konto.StartsWith("firma") ? l.FirmaMit(id).Name : l.NutzerMit(id).Name;
    }

    /// <summary>Die Buchungen eines Kontos, älteste zuerst; ohne Spiel beide Währungen.</summary>
    public static IEnumerable<Buchung> Auszug(Lager l, string konto, string? spiel = null) =>
        l.Sammlung(Buchungen).Where(o => (string?)o["_konto"] == konto).Select(o => o.Deserialize<Buchung>(Lager.Json)!)
            .Where(b => spiel is null || Waehrung.Normalisiere(b.Game) == Waehrung.Normalisiere(spiel));

    public static long Stand(Lager l, string konto, string spiel) => Auszug(l, konto, spiel).Sum(Wirkung);

    /// <summary>Was eine Buchung am Stand ändert: beim Empfänger eines Lohns das Netto (der Betrag ist das Brutto), sonst der Betrag.</summary>
    private static long Wirkung(Buchung b) => b.IstLohn && b.AmountCents > 0 ? b.NettoCents!.Value : b.AmountCents;

    /// <summary>Lehnt mit dem Text der Regeln ab, wenn das Konto den Betrag in der Währung des Spiels nicht deckt.</summary>
    public static void Deckt(Lager l, string konto, string spiel, long cents)
    {
        var stand = Stand(l, konto, spiel);
        if (stand < cents)
            throw Fehler.Ungueltig("zu_wenig_guthaben", MibeNix.Contracts.Niederlassungen.Ausbauregeln.Fehltext(stand / 100m, cents / 100m,
                Waehrung.Normalisiere(spiel) == Waehrung.Ats ? 1 : 0));
    }

    /// <summary>
    /// Bucht auf ein Konto; der Stand danach steht in der Buchung, ihre Art (wie Steuerregeln.Ordne sie zählt) unter "_art".
    /// Ein Lohn trägt sein Netto: der Betrag ist auf beiden Seiten das Brutto.
    /// </summary>
    public static Buchung Buche(Lager l, string konto, string spiel, long cents, string zweck, string von,
        string? nummer = null, string? vonName = null, string? vonIban = null, string? anName = null, string? anIban = null, string art = "",
        long? netto = null)
    {
        spiel = Waehrung.Normalisiere(spiel);
        var buchung = new Buchung(l.NeueId(), cents, 0, zweck, von, spiel, DateTime.UtcNow,
            netto, nummer!, vonName!, vonIban!, anName!, anIban!);
        buchung = buchung with { BalanceCents = Stand(l, konto, spiel) + Wirkung(buchung) };
        var o = JsonSerializer.SerializeToNode(buchung, Lager.Json)!.AsObject();
        o["_konto"] = konto;
        o["_art"] = art;
        l.Sammlung(Buchungen).Add(o);
        return buchung;
    }

    /// <summary>Bucht auf die Kasse einer Firma und meldet SpeditionskasseGeaendert.</summary>
    public static Buchung BucheFirma(Lager l, Melder melder, int firma, string spiel, long cents, string zweck, string von, string art = "")
    {
        var buchung = Buche(l, Firmenkonto(firma), spiel, cents, zweck, von, art: art);
        melder.AnFirma(firma, "SpeditionskasseGeaendert");
        return buchung;
    }

    public static long Cents(decimal betrag) => (long)Math.Round(betrag * 100m, MidpointRounding.AwayFromZero);

    public static Kontoauszug Kontoauszug(Lager l, string konto)
    {
        var jetzt = DateTime.UtcNow;
        var buchungen = Auszug(l, konto).ToArray();
        Kontosumme Summe(string spiel)
        {
            var b = buchungen.Where(x => x.Game == spiel).ToArray();
            long Ein(DateTime ab) => b.Where(x => x.CreatedAt >= ab && x.AmountCents > 0).Sum(Wirkung);
            long Aus(DateTime ab) => -b.Where(x => x.CreatedAt >= ab && x.AmountCents < 0).Sum(Wirkung);
            DateTime heute = jetzt.Date, woche = jetzt.Date.AddDays(-(((int)jetzt.DayOfWeek + 6) % 7)), monat = new(jetzt.Year, jetzt.Month, 1);
            return new Kontosumme(spiel, b.Sum(Wirkung), Ein(DateTime.MinValue), Aus(DateTime.MinValue),
                Ein(heute), Aus(heute), Ein(woche), Aus(woche), Ein(monat), Aus(monat));
        }
        var abzuege = l.Sammlung(Lohnabzuege).Where(o => (string?)o["_konto"] == konto).Select(o => o.Deserialize<Abzugsposten>(Lager.Json)!).ToArray();
        return new Kontoauszug(Iban(konto, Waehrung.Ets2), Stand(l, konto, Waehrung.Ets2), buchungen.Reverse().ToArray(),
            Iban(konto, Waehrung.Ats), [Summe(Waehrung.Ets2), Summe(Waehrung.Ats)],
            abzuege.Length == 0 ? null : new Lohnabzug(abzuege.Sum(p => p.EuroCents), abzuege));
    }

    public static void Melde(WebApplication app)
    {
        app.MapGet("api/finanzen/eigenes", (Ich ich) => Kontoauszug(ich.Lager, Privatkonto(ich.Nutzer.Id)));
        app.MapGet("api/finanzen/spedition", (Ich ich) => Kontoauszug(ich.Lager, Firmenkonto(ich.MeineFirma.Id)));

        app.MapGet("api/finanzen/spedition/monat", (int jahr, int monat, string? spiel, Ich ich) =>
            Auszug(ich.Lager, Firmenkonto(ich.MeineFirma.Id), spiel ?? Waehrung.Ets2)
                .Where(b => b.CreatedAt.Year == jahr && b.CreatedAt.Month == monat).Reverse().ToArray());

        app.MapGet("api/finanzen/spedition/verlauf", (string? spiel, int? vor, Ich ich) =>
        {
            var alle = Auszug(ich.Lager, Firmenkonto(ich.MeineFirma.Id), spiel ?? Waehrung.Ets2).Reverse().ToArray();
            var seite = alle.Where(b => vor is null || b.Id < vor).ToArray();
            return new Verlaufseite(seite.Take(50).Select(b => new Verlaufbuchung(b.Id, b.AmountCents, b.BalanceCents,
                b.Reference, b.FromLabel, b.Game, b.CreatedAt, b.VonName ?? b.FromLabel)).ToArray(), alle.Length, seite.Length > 50);
        });

        app.MapGet("api/finanzen/empfaenger", (string? mitmir, Ich ich) =>
            ich.Lager.Firmen.SelectMany(f => new[] { Waehrung.Ets2, Waehrung.Ats }
                    .Select(s => new Empfaenger(f.Name, Iban(Firmenkonto(f.Id), s), true, s)))
                .Concat(ich.Lager.Nutzer.Where(n => mitmir == "1" || n.Id != ich.Nutzer.Id)
                    .Select(n => new Empfaenger(n.Name, Iban(Privatkonto(n.Id), Waehrung.Ets2), false, Waehrung.Ets2)))
                .ToArray());

        app.MapGet("api/finanzen/ueberweisung/pruefen", (string iban, Kontoart quelle, string? spiel, Ich ich) =>
        {
            if (AusIban(ich.Lager, iban) is not { } ziel) return new Ueberweisungspruefung(false, Hinweis: "Diese IBAN gibt es nicht.");
            var eigenes = ziel.Konto == Quelle(ich, quelle);
            return new Ueberweisungspruefung(true, Inhaber(ich.Lager, ziel.Konto),
                ziel.Konto.StartsWith("firma") ? ich.Lager.Firmen.First(f => Firmenkonto(f.Id) == ziel.Konto).Art == Firmenart.Busunternehmen
                    ? "Busunternehmen" : "Spedition" : "Privat", ziel.Spiel, eigenes && Waehrung.Normalisiere(spiel) == ziel.Spiel);
        });

        app.MapPost("api/finanzen/ueberweisung", (Ueberweisung wunsch, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            if (!Ueberweisungsregeln.BetragGeht(wunsch.Betrag)) throw Fehler.Ungueltig("betrag_ungueltig", "Der Betrag geht so nicht.");
            var ziel = AusIban(l, wunsch.ZielIban) ?? throw Fehler.Ungueltig("ziel_unbekannt", "Diese IBAN gibt es nicht.");
            var quelle = Quelle(ich, wunsch.Quelle);
            var spiel = Waehrung.Normalisiere(wunsch.Spiel);
            var cents = Cents(wunsch.Betrag);
            if (Stand(l, quelle, spiel) < cents) throw Fehler.Ungueltig("zu_wenig_guthaben", "Das Konto ist nicht gedeckt.");
            var zweck = Ueberweisungsregeln.SaeubereZweck(wunsch.Zweck);
            var nummer = Ueberweisungsregeln.Nummer(l.NeueId(), DateTime.UtcNow);
            var (vonName, vonIban) = (Inhaber(l, quelle), Iban(quelle, spiel));
            var (anName, anIban) = (Inhaber(l, ziel.Konto), Iban(ziel.Konto, ziel.Spiel));
            var ab = Buche(l, quelle, spiel, -cents, zweck, anName, nummer, vonName, vonIban, anName, anIban, "Transfer");
            var zielCents = Waehrung.Rechne(cents, spiel, ziel.Spiel);
            Buche(l, ziel.Konto, ziel.Spiel, zielCents, zweck, vonName, nummer, vonName, vonIban, anName, anIban, "Transfer");
            foreach (var konto in new[] { quelle, ziel.Konto }.Where(k => k.StartsWith("firma")))
                melder.AnFirma(int.Parse(konto[6..]), "SpeditionskasseGeaendert");
            return new Ueberweisungsbeleg(nummer, ab.CreatedAt, vonName, vonIban, spiel, anName, anIban, ziel.Spiel,
                ziel.Konto.StartsWith("firma") ? "Spedition" : "Privat", cents, zielCents, zweck, ab.BalanceCents);
        });

        // — Kredite der Firma (Sammlung "kredite", Kreditzeile) —

        app.Liste<Kreditzeile>("api/kredite", "kredite");

        app.MapPost("api/kredite", (Kreditwunsch wunsch, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma.Id;
            if (!Kreditregeln.SummeTaugt(wunsch.Summe)) throw Fehler.Ungueltig("betrag_ungueltig");
            // Schuld und Wochenrate nach der Rechnung der Bank, wie der Hinweis des Programms sie ansagt.
            var jetzt = DateTime.UtcNow;
            var schuld = Kreditregeln.Schuld(wunsch.Summe);
            var kredit = ich.Lager.Neu("kredite", new Kreditzeile(0, wunsch.Summe, schuld, schuld,
                Kreditregeln.Rate(schuld), jetzt, jetzt + Kreditregeln.Woche, true, wunsch.Ats), firma);
            BucheFirma(ich.Lager, melder, firma, Steuerregeln.Spiel(wunsch.Ats), Cents(wunsch.Summe), $"Kredit #{kredit.Id}", "Bank", "Loan");
            return ich.Lager.Liste<Kreditzeile>("kredite", firma);
        });

        app.MapPost("api/kredite/tilgen", (Kredittilgung tilgung, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma.Id;
            var kredit = ich.Lager.Eintrag<Kreditzeile>("kredite", tilgung.KreditId, firma) ?? throw Fehler.NichtDa();
            var spiel = Steuerregeln.Spiel(kredit.Ats);
            if (Stand(ich.Lager, Firmenkonto(firma), spiel) < Cents(kredit.Rest)) throw Fehler.Ungueltig("zu_wenig_guthaben", "Das Konto ist nicht gedeckt.");
            BucheFirma(ich.Lager, melder, firma, spiel, -Cents(kredit.Rest), $"Tilgung Kredit #{kredit.Id}", "Bank", "LoanRate");
            ich.Lager.Setze("kredite", kredit.Id, kredit with { Rest = 0, Laeuft = false }, firma);
            return ich.Lager.Liste<Kreditzeile>("kredite", firma);
        });

        // — Steuer der Firma je Spiel: Satz der Rücklage und Bescheide (Sammlung "steuerbescheide") —

        app.MapGet("api/steuer", (bool ats, Ich ich) => Steuerstand(ich, ats));

        app.MapGet("api/steuer/zahlen", (bool ats, DateTime monat, Ich ich) => Steuerzahlen(ich, ats, monat));

        app.MapPost("api/steuer/erklaerung", (Steuerangabe angabe, Ich ich, Melder melder) =>
        {
            var monat = angabe.Monat ?? Steuerregeln.OffenerMonat(DateTime.UtcNow) ?? throw Fehler.Ungueltig("kein_offener_monat");
            var bescheid = Bescheid(ich, angabe, monat, false);
            var spiel = Steuerregeln.Spiel(angabe.Ats);
            var firma = ich.MeineFirma.Id;
            var ruecklage = Math.Min(bescheid.ZuZahlen, Ruecklage(ich, angabe.Ats));
            bescheid = bescheid with { AusRuecklage = ruecklage, AusKasse = bescheid.ZuZahlen - ruecklage };
            if (bescheid.AusKasse > 0)
                BucheFirma(ich.Lager, melder, firma, spiel, -Cents(bescheid.AusKasse), "Steuer " + Steuerregeln.Monatsname(monat), "Finanzamt",
                    Steuerregeln.ArtSteuer);
            ich.Lager.Neu("steuerbescheide", bescheid, firma);
            ich.Lager.Sammlung("steuerbescheide").Last()["_ruecklage"] = ruecklage;
            return Steuerstand(ich, angabe.Ats);
        });

        app.MapPost("api/steuer/uebung", (Steuerangabe angabe, Ich ich) =>
            Bescheid(ich, angabe, angabe.Monat ?? Steuerregeln.Uebungsmonat(DateTime.UtcNow), true));

        app.MapPost("api/steuer/raten", (Steuerruecklagewunsch wunsch, Ich ich) => Steuerstand(ich, wunsch.Ats));

        app.MapPost("api/steuer/ruecklage", (Steuerruecklagewunsch wunsch, Ich ich) =>
        {
            Einstellung(ich, "steuersatz-" + Steuerregeln.Spiel(wunsch.Ats))["prozent"] = Math.Clamp(wunsch.Prozent, 0, Steuerregeln.RuecklageHoechstens);
            return Steuerstand(ich, wunsch.Ats);
        });

        // — Versicherung der Firma je Spiel: die gewählte Stufe je Art, Anträge (Sammlung "versicherungsantraege") —

        app.MapGet("api/versicherung", (bool ats, Ich ich) => Versicherungsstand(ich, ats));

        // Ein neuer Tarif kostet für den Rest des Monats seinen Anteil sofort, ab dem nächsten Monat den vollen Beitrag (Beitraege).
        app.MapPost("api/versicherung/abschluss", (Versicherungswunsch wunsch, Ich ich, Melder melder) =>
        {
            var (spiel, firma, jetzt) = (Steuerregeln.Spiel(wunsch.Ats), ich.MeineFirma.Id, DateTime.UtcNow);
            var wahl = Einstellung(ich, "versicherung-" + spiel);
            if (Versicherungsregeln.Tarif(wunsch.Art, wunsch.Stufe) is { } tarif)
            {
                var cents = (long)Math.Round(Beitrag(ich.Lager, firma, wunsch.Ats, tarif) * Versicherungsregeln.Restanteil(jetzt), MidpointRounding.AwayFromZero);
                Deckt(ich.Lager, Firmenkonto(firma), spiel, cents);
                BucheFirma(ich.Lager, melder, firma, spiel, -cents, Beitragszweck(tarif, jetzt), "Versicherung", Versicherungsregeln.ArtBeitrag);
                wahl[wunsch.Art + "-bezahlt"] = Steuerregeln.Monatsanfang(jetzt);
            }
            else if (wunsch.Stufe != Versicherungsstufe.Ohne) throw Fehler.Ungueltig("tarif");
            wahl[wunsch.Art.ToString()] = (int)wunsch.Stufe;
            return Versicherungsstand(ich, wunsch.Ats);
        });

        app.MapPost("api/versicherung/antrag", (Schadenmeldung meldung, Ich ich) =>
        {
            Beantrage(ich, Versicherungsstand(ich, meldung.Ats).Schaeden.FirstOrDefault(s => s.Art == meldung.Art && s.Bezug == meldung.Bezug)
                           ?? throw Fehler.NichtDa());
            return Versicherungsstand(ich, meldung.Ats);
        });

        app.MapPost("api/versicherung/alle", (Versicherungswunsch wunsch, Ich ich) =>
        {
            foreach (var fall in Versicherungsstand(ich, wunsch.Ats).Schaeden.Where(s => s.Beantragbar)) Beantrage(ich, fall);
            return Versicherungsstand(ich, wunsch.Ats);
        });

        // — Lohn, Fahrzeuggeld, Lebenskosten, Fahrersteuer des Fahrers —

        app.MapGet("api/kilometergeld/gehalt", (Ich ich) =>
        {
            var mitglied = ich.Firma is { } f ? ich.Lager.MitgliedMit(f.Id, ich.Nutzer.Id) : null;
            var lohn = ich.Lager.Rollen.FirstOrDefault(r => r.Id == mitglied?.RolleId)?.Bruttolohn ?? 0;
            return new Gehaltstand(lohn, Lohntag(ich), mitglied is not null, mitglied is null);
        });

        app.MapGet("api/kilometergeld/fahrzeuggeld", (Ich ich) =>
        {
            var jetzt = DateTime.UtcNow;
            var fahrten = ich.Lager.Liste<MibeNix.Contracts.Jobs.JobRow>("fahrten", null).Where(j => j.UserId == ich.Nutzer.Id
                && j.Status == MibeNix.Contracts.Jobs.JobStatus.Abgeschlossen && j.FinishedAt?.Year == jetzt.Year && j.FinishedAt?.Month == jetzt.Month).ToArray();
            double Km(MibeNix.Contracts.Jobs.SpielArt s) => fahrten.Where(j => j.Game == s).Sum(j => (double)j.StreckenKm);
            return new Fahrzeuggeldstand(jetzt.Year, jetzt.Month, Km(MibeNix.Contracts.Jobs.SpielArt.Ets2), Km(MibeNix.Contracts.Jobs.SpielArt.Ats),
                ich.Firma is not null, Lohntag(ich), false, ich.Firma is null);
        });

        app.MapGet("api/kilometergeld/lohntag", (Ich ich) => new Lohntagstand(Lohntag(ich), ich.Firma?.InhaberId == ich.Nutzer.Id));

        app.MapPost("api/kilometergeld/lohntag", (Lohntagwunsch wunsch, Ich ich, Melder melder) =>
        {
            if (ich.MeineFirma.InhaberId != ich.Nutzer.Id) throw Fehler.Verboten();
            if (wunsch.Tag is < 1 or > 28) throw Fehler.Ungueltig("lohntag");
            var blatt = Spedition.Blatt(ich.Lager, ich.MeineFirma);
            ich.Lager.Setze("speditionen", blatt.Id, blatt with { Lohntag = wunsch.Tag }, blatt.Id);
            NeuerLohntag(ich, melder, ich.MeineFirma, wunsch.Tag);
            return new Lohntagstand(wunsch.Tag, true);
        });

        app.MapGet("api/lebenskosten", (Ich ich) =>
        {
            var jetzt = DateTime.UtcNow;
            var konto = Privatkonto(ich.Nutzer.Id);
            var fahrten = ich.Lager.Liste<MibeNix.Contracts.Jobs.JobRow>("fahrten", null)
                .Where(j => j.UserId == ich.Nutzer.Id && j.StartedAt.Year == jetzt.Year && j.StartedAt.Month == jetzt.Month).ToArray();
            return new Lebenskostenstand(jetzt.Year, jetzt.Month, Stand(ich.Lager, konto, Waehrung.Ets2), Stand(ich.Lager, konto, Waehrung.Ats),
                fahrten.Any(j => j.Game == MibeNix.Contracts.Jobs.SpielArt.Ets2), fahrten.Any(j => j.Game == MibeNix.Contracts.Jobs.SpielArt.Ats));
        });

        app.MapGet("api/fahrersteuer", (Ich ich) => Fahrersteuerstand(ich));

        app.MapPost("api/fahrersteuer", (Fahrersteuerangabe angabe, Ich ich) =>
        {
            var posten = Fahrersteuerposten.Aus(angabe);
            long summe = posten.FuehrerscheinCents + posten.LkwCents + posten.VersicherungCents + posten.WerkstattCents + posten.SpritCents;
            var bescheid = new Fahrersteuerbescheid(angabe.Quartal, summe, summe, summe, 0, 0, 0, 0, DateTime.UtcNow);
            var o = JsonSerializer.SerializeToNode(bescheid, Lager.Json)!.AsObject();
            o["_konto"] = Privatkonto(ich.Nutzer.Id);
            o["_posten"] = JsonSerializer.SerializeToNode(posten, Lager.Json);
            ich.Lager.Sammlung("fahrersteuerbescheide").Add(o);
            return Fahrersteuerstand(ich);
        });
    }

    private static string Quelle(Ich ich, Kontoart art) =>
        art == Kontoart.Privat ? Privatkonto(ich.Nutzer.Id) : Firmenkonto(ich.MeineFirma.Id);

    private static JsonObject Einstellung(Ich ich, string name) => Einstellung(ich.Lager, ich.MeineFirma.Id, name);

    /// <summary>Ein Satz Einstellungen der Firma (Sammlung "einstellungen", je Firma und Name).</summary>
    private static JsonObject Einstellung(Lager l, int firma, string name)
    {
        var liste = l.Sammlung("einstellungen");
        var o = liste.FirstOrDefault(e => (int?)e[Lager.Firmenfeld] == firma && (string?)e["name"] == name);
        if (o is null) liste.Add(o = new JsonObject { ["id"] = l.NeueId(), [Lager.Firmenfeld] = firma, ["name"] = name });
        return o;
    }

    private static int Lohntag(Ich ich) => ich.Firma is null ? 1 : Lohntag(ich.Lager, ich.Firma);

    /// <summary>Der Zahltag fürs Gehalt ist einer: der Lohntag im Blatt der Firma (api/spedition, api/kilometergeld/lohntag).</summary>
    private static int Lohntag(Lager l, Firma firma) => Spedition.Blatt(l, firma).Lohntag;

    /// <summary>
    /// Nach einem neuen Lohntag bekommen alle Fahrer Bescheid (Kilometergeldregeln.Lohntagtitel/Lohntagtext), nur der nicht, der ihn
    /// setzt; ist der neue Zahltag schon da, geht der Lohn gleich hinaus.
    /// </summary>
    public static void NeuerLohntag(Ich ich, Melder melder, Firma firma, int tag)
    {
        foreach (var m in ich.Lager.Mitglieder.Where(m => m.FirmaId == firma.Id && m.NutzerId != ich.Nutzer.Id).ToArray())
            Zeilen.Post(ich.Lager, melder, m.NutzerId, "Spedition", Kilometergeldregeln.Lohntagtitel, Kilometergeldregeln.Lohntagtext(firma.Name, tag));
        Faellig(ich.Lager, melder);
    }

    // — Was fällig wird, sobald nach seiner Zeit die erste Anfrage kommt (Ich.BindAsync) —

    /// <summary>
    /// Bucht für alle Firmen, was inzwischen fällig ist: Löhne, Versicherungsbeiträge, Kreditraten, Mieten, Erstattungen; für alle Spieler die
    /// Versicherung ihres eigenen LKW.
    /// </summary>
    public static void Faellig(Lager l, Melder melder)
    {
        foreach (var firma in l.Firmen.ToArray())
        {
            Lohnlauf(l, melder, firma);
            foreach (var ats in new[] { false, true }) Beitraege(l, melder, firma.Id, ats);
        }
        Kreditraten(l, melder);
        Niederlassungen.Mieten(l, melder);
        Erstattungen(l, melder);
        Laden.Versicherungen(l, melder);
    }

    /// <summary>
    /// Jede fällige Wochenrate eines laufenden Kredits (Kreditzeile.NaechsteRate, Kreditregeln.Woche), höchstens der Rest, aus der
    /// Kasse seines Spiels; ist der Rest bezahlt, läuft der Kredit nicht mehr.
    /// </summary>
    private static void Kreditraten(Lager l, Melder melder)
    {
        foreach (var o in l.Sammlung("kredite").Where(o => (bool?)o["laeuft"] == true && (DateTime?)o["naechsteRate"] <= DateTime.UtcNow).ToArray())
        {
            var (kredit, firma) = (o.Deserialize<Kreditzeile>(Lager.Json)!, (int)o[Lager.Firmenfeld]!);
            while (kredit.Laeuft && kredit.NaechsteRate <= DateTime.UtcNow)
            {
                var rate = Math.Min(kredit.Rate, kredit.Rest);
                BucheFirma(l, melder, firma, Steuerregeln.Spiel(kredit.Ats), -Cents(rate), $"Rate Kredit #{kredit.Id}", "Bank", "LoanRate");
                kredit = kredit with { Rest = kredit.Rest - rate, NaechsteRate = kredit.NaechsteRate + Kreditregeln.Woche, Laeuft = kredit.Rest > rate };
            }
            l.Setze("kredite", kredit.Id, kredit, firma);
        }
    }

    /// <summary>
    /// Der Lohnlauf am Zahltag (dem Lohntag der Firma in diesem Monat, vor ihm dem im letzten): jedes Mitglied bekommt für jede
    /// Gehaltsperiode (Lohnperioden), die im Monat vor dem Zahltag zu Ende ging, ab Kilometergeldregeln.Beginn und seinem Eintritt
    /// den Lohn einer Auszahlung nach dem Lohnzettel seiner Rolle (Lohnrechner), ein KI-Fahrer der Jobagentur nach seinem geforderten
    /// Monatsbrutto (Kifahrer.Monatsbrutto), aus der Kasse aufs eigene Konto; eine Periode, deren
    /// Lohn schon gebucht ist (ihr Bezug), zahlt er nicht noch einmal. Mit dem Lohn gehen die offenen Abzüge an die Kasse zurück,
    /// am Zahltag auch die Rate jedes LKW-Darlehens, auch der Darlehen derer, die gegangen sind (Austritte).
    /// </summary>
    private static void Lohnlauf(Lager l, Melder melder, Firma firma)
    {
        var heute = DateOnly.FromDateTime(DateTime.UtcNow);
        var zahltag = new DateOnly(heute.Year, heute.Month, Lohntagregeln.Pruefe(Lohntag(l, firma)));
        if (zahltag > heute) zahltag = zahltag.AddMonths(-1);
        var kasse = Firmenkonto(firma.Id);
        var gebucht = Austritte(l, melder, firma);
        foreach (var nutzer in l.Sammlung(Laden.Darlehen).Where(o => (int?)o[Lager.Firmenfeld] == firma.Id).Select(o => (int)o["_nutzer"]!)
                     .Distinct().Where(n => !l.Mitglieder.Any(m => m.FirmaId == firma.Id && m.NutzerId == n)).ToArray())
            gebucht |= Raten(l, firma, nutzer, l.NutzerMit(nutzer).Name, zahltag);
        foreach (var mitglied in l.Mitglieder.Where(m => m.FirmaId == firma.Id).ToArray())
        {
            var (konto, name) = (Privatkonto(mitglied.NutzerId), l.NutzerMit(mitglied.NutzerId).Name);
            var ki = l.Liste<Kifahrer>("kifahrer", firma.Id).FirstOrDefault(k => k.UserId == mitglied.NutzerId);
            var zettel = Lohnrechner.Rechne(ki?.Monatsbrutto ?? l.Rollen.FirstOrDefault(r => r.Id == mitglied.RolleId)?.Bruttolohn ?? 0);
            var (brutto, netto) = (Cents(zettel.BruttoJeAuszahlung), Cents(zettel.NettoJeAuszahlung));
            var schon = Auszug(l, konto).Where(b => b.IstLohn).Select(b => b.Reference).ToHashSet();
            var lohn = false;
            for (var p = Lohnperioden.Fuer(zahltag.AddMonths(-1)); p.Ende < zahltag; p = Lohnperioden.Fuer(p.Ende.AddDays(1)))
            {
                var bezug = Lohnperioden.Bezug(p.Start, p.Ende);
                if (brutto <= 0 || !Kilometergeldregeln.Laeuft(p.Start) || p.Start < DateOnly.FromDateTime(mitglied.DabeiSeit) || schon.Contains(bezug))
                    continue;
                Buche(l, kasse, Waehrung.Ets2, -brutto, bezug, name, art: "Lohn", netto: netto);
                Buche(l, konto, Waehrung.Ets2, brutto, bezug, firma.Name, netto: netto);
                lohn = true;
            }
            if (lohn)
                foreach (var o in l.Sammlung(Lohnabzuege).Where(o => (string?)o["_konto"] == konto).ToArray())
                {
                    var posten = o.Deserialize<Abzugsposten>(Lager.Json)!;
                    Buche(l, konto, Waehrung.Ets2, -posten.EuroCents, posten.Was, firma.Name);
                    Buche(l, kasse, Waehrung.Ets2, posten.EuroCents, posten.Was, name);
                    l.Sammlung(Lohnabzuege).Remove(o);
                }
            gebucht |= Raten(l, firma, mitglied.NutzerId, name, zahltag) | lohn;
        }
        if (gebucht) melder.AnFirma(firma.Id, "SpeditionskasseGeaendert");
    }

    /// <summary>
    /// Wer mit offenem LKW-Darlehen der Firma nicht mehr ihr Mitglied ist (ausgetreten, entlassen), mit dessen Darlehen verfährt die
    /// erste Anfrage danach nach der Art, die die Firma für den Austritt gewählt hat (Darlehensregeln.Austrittshinweis): sofort fällig
    /// zahlt er den Rest vom Privatkonto, soweit es reicht, an die Kasse; LkwAnSpedition nimmt ihm den LKW, der Rest entfällt; sonst
    /// laufen die Raten weiter (Raten). Den Satz dazu (Darlehensregeln.Austrittsnachricht) bekommt er ins Postfach.
    /// </summary>
    private static bool Austritte(Lager l, Melder melder, Firma firma)
    {
        var gebucht = false;
        foreach (var o in l.Sammlung(Laden.Darlehen).Where(o => (int?)o[Lager.Firmenfeld] == firma.Id && o["_austritt"] is null
                     && (long?)o["restCents"] > 0 && !l.Mitglieder.Any(m => m.FirmaId == firma.Id && m.NutzerId == (int?)o["_nutzer"])).ToArray())
        {
            var darlehen = o.Deserialize<Lkwdarlehen>(Lager.Json)!;
            var (nutzer, wagen, spiel) = ((int)o["_nutzer"]!, (string)o["_wagen"]!, (string)o["_spiel"]!);
            var (art, konto, rest) = (Darlehensregeln.Pruefe(Spedition.Blatt(l, firma).Darlehensaustritt), Privatkonto(nutzer), darlehen.RestCents);
            if (art == Darlehensaustritt.LkwAnSpedition)
            {
                l.Sammlung("privatwagen").RemoveAll(w => (int?)w["_nutzer"] == nutzer && (int?)w["id"] == darlehen.PrivatlkwId);
                rest = 0;
            }
            else if (art == Darlehensaustritt.SofortFaellig && Darlehensregeln.Abzug(rest, rest, Stand(l, konto, Waehrung.Ets2)) is var zahlung and > 0)
            {
                var name = l.NutzerMit(nutzer).Name;
                Buche(l, konto, Waehrung.Ets2, -zahlung, Darlehensregeln.Bezugrestschuld(wagen), firma.Name);
                Buche(l, Firmenkonto(firma.Id), spiel, Waehrung.Rechne(zahlung, Waehrung.Ets2, spiel), Darlehensregeln.Bezugrestschuld(wagen), name, art: "Loan");
                rest -= zahlung;
                gebucht = true;
            }
            o["restCents"] = rest;
            o["_austritt"] = (int)art;
            Zeilen.Post(l, melder, nutzer, "Spedition", Darlehensregeln.Austrittstitel, Darlehensregeln.Austrittsnachricht(art, wagen, firma.Name, rest));
        }
        return gebucht;
    }

    /// <summary>Die Rate jedes LKW-Darlehens des Fahrers bei der Firma, einmal je Zahltag, nie mehr als auf seinem Konto liegt (Darlehensregeln).</summary>
    private static bool Raten(Lager l, Firma firma, int nutzer, string name, DateOnly zahltag)
    {
        var gebucht = false;
        var konto = Privatkonto(nutzer);
        foreach (var o in l.Sammlung(Laden.Darlehen).Where(o => (int?)o["_nutzer"] == nutzer && (int?)o[Lager.Firmenfeld] == firma.Id
                     && DateOnly.FromDateTime((DateTime)o["_seit"]!) < zahltag && (string?)o["_zahltag"] != zahltag.ToString("O")))
        {
            var darlehen = o.Deserialize<Lkwdarlehen>(Lager.Json)!;
            var rate = Darlehensregeln.Abzug(darlehen.RestCents, darlehen.RateCents, Stand(l, konto, Waehrung.Ets2));
            o["_zahltag"] = zahltag.ToString("O");
            if (rate <= 0) continue;
            var (wagen, spiel) = ((string)o["_wagen"]!, (string)o["_spiel"]!);
            Buche(l, konto, Waehrung.Ets2, -rate, Darlehensregeln.Bezugrate(wagen), firma.Name);
            Buche(l, Firmenkonto(firma.Id), spiel, Waehrung.Rechne(rate, Waehrung.Ets2, spiel), Darlehensregeln.Bezugrueckzahlung(wagen, name), name, art: "Loan");
            o["restCents"] = darlehen.RestCents - rate;
            gebucht = true;
        }
        return gebucht;
    }

    private static readonly Versicherungsart[] Versicherungsarten =
        [Versicherungsart.Gueter, Versicherungsart.Werkstatt, Versicherungsart.LkwKasko, Versicherungsart.AufliegerKasko];

    /// <summary>Der gewählte Tarif der Art; ohne Versicherung keiner.</summary>
    private static Versicherungstarif? Tarif(JsonObject wahl, Versicherungsart art) =>
        (int?)wahl[art.ToString()] is { } stufe ? Versicherungsregeln.Tarif(art, (Versicherungsstufe)stufe) : null;

    /// <summary>Wie viele LKW (oder Auflieger, je nach Art) die Niederlassungen der Firma im Spiel haben.</summary>
    private static int Einheiten(Lager l, int firma, bool ats, Versicherungsart art) =>
        l.Liste<Niederlassungszeile>("niederlassungen", firma).Where(n => n.Spiel == (ats ? 1 : 0))
            .Sum(n => (Versicherungsregeln.JeAuflieger(art) ? n.Anhaengerliste : n.Lkws)?.Length ?? 0);

    private static Versicherungsantrag[] Antraege(Lager l, int firma, bool ats) =>
        l.Liste<Versicherungsantrag>("versicherungsantraege", firma).Where(a => a.Ats == ats).ToArray();

    /// <summary>Der Beitragsfaktor aus den Anträgen der Art im Schadenfenster, je Einheit.</summary>
    private static decimal Faktor(Lager l, int firma, bool ats, Versicherungsart art) => Versicherungsregeln.Schadenfaktor(
        Antraege(l, firma, ats).Count(a => a.Art == art && a.AuszahlungAm >= DateTime.UtcNow.AddDays(-Versicherungsregeln.SchadenfensterTage)),
        Einheiten(l, firma, ats, art));

    /// <summary>Der Monatsbeitrag des Tarifs für die Fahrzeuge der Firma.</summary>
    private static long Beitrag(Lager l, int firma, bool ats, Versicherungstarif tarif) =>
        Versicherungsregeln.BeitragCents(tarif, Einheiten(l, firma, ats, tarif.Art), Faktor(l, firma, ats, tarif.Art), ats);

    private static string Beitragszweck(Versicherungstarif tarif, DateTime monat) => $"{tarif.Name}, {Steuerregeln.Monatsname(monat)}";

    /// <summary>Mit dem neuen Monat der volle Beitrag jedes gewählten Tarifs, einmal je Monat.</summary>
    private static void Beitraege(Lager l, Melder melder, int firma, bool ats)
    {
        var (spiel, monat) = (Steuerregeln.Spiel(ats), Steuerregeln.Monatsanfang(DateTime.UtcNow));
        var wahl = Einstellung(l, firma, "versicherung-" + spiel);
        foreach (var art in Versicherungsarten)
            if (Tarif(wahl, art) is { } tarif && (DateTime?)wahl[art + "-bezahlt"] < monat)
            {
                BucheFirma(l, melder, firma, spiel, -Beitrag(l, firma, ats, tarif), Beitragszweck(tarif, monat), "Versicherung", Versicherungsregeln.ArtBeitrag);
                wahl[art + "-bezahlt"] = monat;
            }
    }

    /// <summary>
    /// Die Schäden des Monats (bis zur Meldefrist): was von den abgeschlossenen Fahrten der Firma als Fracht- und Aufliegerschaden
    /// abging, und die Rechnungen ihrer Werkstattaufträge (der Basisvertrag zählt nur Prüfungen und Reifen), je mit der Erstattung
    /// des gewählten Tarifs. Beantragen lässt sich, was versichert ist, etwas erstattet und noch nicht beantragt ist.
    /// </summary>
    private static Schadenfall[] Schaeden(Lager l, int firma, bool ats, JsonObject wahl, Versicherungsantrag[] antraege)
    {
        var jetzt = DateTime.UtcNow;
        var fahrten = l.Sammlung(Auftraege.Fahrten).Where(o => (int?)o[Lager.Firmenfeld] == firma).Select(o => o.Deserialize<JobRow>(Lager.Json)!)
            .Where(j => j.Status == JobStatus.Abgeschlossen && j.Game == (ats ? SpielArt.Ats : SpielArt.Ets2)
                        && j.FinishedAt is { } am && Versicherungsregeln.Meldefrist(am) > jetzt)
            .SelectMany(j => new[]
            {
                (Art: Versicherungsart.Gueter, Bezug: $"Auftrag #{j.Id}", Text: $"{j.FrachtschadenLabel}, {j.CargoName}", Am: j.FinishedAt!.Value,
                    Schaden: j.Frachtschaden, Versichert: j.Frachtschaden),
                (Art: Versicherungsart.AufliegerKasko, Bezug: $"Auftrag #{j.Id}", Text: $"{j.AnhaengerschadenLabel}, {j.CargoName}",
                    Am: j.FinishedAt!.Value, Schaden: j.Anhaengerschaden, Versichert: j.Anhaengerschaden),
            });
        var pruefungen = Tarif(wahl, Versicherungsart.Werkstatt)?.NurPruefungenUndReifen == true;
        var werkstatt = l.Liste<Werkstattauftrag>("werkstattauftraege", firma)
            .Where(a => a.Spiel == (ats ? 1 : 0) && Versicherungsregeln.Meldefrist(a.ErteiltAm) > jetzt)
            .Select(a => (Art: Versicherungsart.Werkstatt, Bezug: $"Werkstatt #{a.Id}", Text: $"Werkstatt {a.Niederlassung}: {a.Fahrzeug} {a.Kennzeichen}".Trim(),
                Am: a.ErteiltAm, Schaden: a.Kosten, Versichert: a.Posten.Where(p => Versicherungsregeln.ZaehltFuerWerkstatt(p.Name)
                    && (!pruefungen || Versicherungsregeln.IstPruefungOderReifen(p.Name))).Sum(p => p.Kosten)));
        return fahrten.Concat(werkstatt).Where(s => s.Schaden > 0).Select(s =>
        {
            var tarif = Tarif(wahl, s.Art);
            var erstattung = tarif is null ? 0 : Versicherungsregeln.ErstattungCents(tarif, Cents(s.Versichert), ats);
            var grund = tarif is null ? "ohne Police"
                : antraege.Any(a => a.Text == Versicherungsregeln.Antragstext(s.Art, s.Bezug)) ? "schon beantragt"
                : erstattung <= 0 ? "keine Erstattung nach dem Tarif" : "";
            return new Schadenfall(s.Art, s.Bezug, s.Text, s.Am, Cents(s.Schaden), erstattung, grund, ats);
        }).ToArray();
    }

    /// <summary>Stellt die Erstattung eines Schadens; ausgezahlt wird sie nach WartetageMindestens bis WartetageHoechstens Tagen.</summary>
    private static void Beantrage(Ich ich, Schadenfall fall)
    {
        if (!fall.Beantragbar) throw Fehler.Ungueltig("nicht_beantragbar", fall.Grund);
        var wartetage = Random.Shared.Next(Versicherungsregeln.WartetageMindestens, Versicherungsregeln.WartetageHoechstens + 1);
        ich.Lager.Neu("versicherungsantraege", new Versicherungsantrag(0, fall.Art, Versicherungsregeln.Antragstext(fall.Art, fall.Bezug),
            fall.ErstattungCents, Antragsstatus.Offen, DateTime.UtcNow.AddDays(wartetage), fall.Ats), ich.MeineFirma.Id);
    }

    /// <summary>Eine Erstattung, deren Auszahlungstag da ist, kommt in die Kasse ihres Spiels.</summary>
    private static void Erstattungen(Lager l, Melder melder)
    {
        foreach (var o in l.Sammlung("versicherungsantraege")
                     .Where(o => (int?)o["status"] == (int)Antragsstatus.Offen && (DateTime?)o["auszahlungAm"] <= DateTime.UtcNow).ToArray())
        {
            var antrag = o.Deserialize<Versicherungsantrag>(Lager.Json)!;
            BucheFirma(l, melder, (int)o[Lager.Firmenfeld]!, Steuerregeln.Spiel(antrag.Ats), antrag.ErstattungCents, antrag.Text, "Versicherung",
                Versicherungsregeln.ArtErstattung);
            o["status"] = (int)Antragsstatus.Ausgezahlt;
        }
    }

    private static decimal Ruecklage(Ich ich, bool ats) => Ruecklage(ich.Lager, ich.MeineFirma.Id, ats);

    /// <summary>Die Steuerrücklage der Kasse je Spiel: ihr Satz von den Einnahmen, abzüglich des Verbrauchten.</summary>
    public static decimal Ruecklage(Lager l, int firma, bool ats)
    {
        var spiel = Steuerregeln.Spiel(ats);
        var prozent = (int?)Einstellung(l, firma, "steuersatz-" + spiel)["prozent"] ?? 0;
        var einnahmen = Steuersummen(l, firma, ats, _ => true).Einnahmen;
        var verbraucht = l.Eintraege("steuerbescheide", firma).Sum(o => (decimal?)o["_ruecklage"] ?? 0);
        return Steuerregeln.RuecklageCents(einnahmen, prozent) / 100m - verbraucht;
    }

    /// <summary>Einnahmen und Ausgaben der Kasse je Spiel, jede Buchung nach ihrer Art gezählt: Kredite, Überweisungen an andere und die Steuer selbst zählen nicht.</summary>
    public static (long Einnahmen, long Ausgaben) Steuersummen(Lager l, int firma, bool ats, Func<DateTime, bool> wann)
    {
        var konto = Firmenkonto(firma);
        var spiel = Steuerregeln.Spiel(ats);
        return Steuerregeln.Zaehle(l.Sammlung(Buchungen).Where(o => (string?)o["_konto"] == konto)
            .Select(o => (Buchung: o.Deserialize<Buchung>(Lager.Json)!, Art: (string?)o["_art"] ?? ""))
            .Where(x => Waehrung.Normalisiere(x.Buchung.Game) == spiel && wann(x.Buchung.CreatedAt))
            .Select(x => (x.Art, x.Buchung.AmountCents)));
    }

    private static Steuerzahlen Steuerzahlen(Ich ich, bool ats, DateTime monat)
    {
        monat = Steuerregeln.Monatsanfang(monat);
        var (einnahmen, ausgaben) = Steuersummen(ich.Lager, ich.MeineFirma.Id, ats, am => Steuerregeln.Monatsanfang(am) == monat);
        return new Steuerzahlen(monat, ats, einnahmen / 100m, ausgaben / 100m);
    }

    private static Steuerbescheidzeile Bescheid(Ich ich, Steuerangabe angabe, DateTime monat, bool uebung)
    {
        var zahlen = Steuerzahlen(ich, angabe.Ats, monat);
        var spiel = angabe.Ats ? 1 : 0;
        var echt = Steuerregeln.Rechne(Cents(zahlen.Umsatz), Cents(zahlen.Ausgaben), spiel);
        var angegeben = Steuerregeln.Rechne(Cents(angabe.Umsatz), Cents(angabe.Ausgaben), spiel);
        var bescheid = Steuerregeln.Bescheid(echt, angegeben);
        return new Steuerbescheidzeile(0, zahlen.Monat, angabe.Ats, zahlen.Umsatz, zahlen.Ausgaben,
            echt.ZuVersteuernCents / 100m, bescheid.EchteSteuerCents / 100m, bescheid.AngegebeneSteuerCents / 100m,
            bescheid.StrafeCents / 100m, (bescheid.EchteSteuerCents + bescheid.StrafeCents) / 100m, 0, 0, 0,
            Steuerregeln.IstProbemonat(zahlen.Monat, DateTime.MinValue), bescheid.Geschaetzt, bescheid.Hinterzogen, uebung);
    }

    private static Steuerstand Steuerstand(Ich ich, bool ats)
    {
        var jetzt = DateTime.UtcNow;
        var offen = Steuerregeln.OffenerMonat(jetzt);
        var bescheide = ich.Lager.Liste<Steuerbescheidzeile>("steuerbescheide", ich.MeineFirma.Id).Where(b => b.Ats == ats)
            .OrderByDescending(b => b.Monat).ToArray();
        return new Steuerstand(ats, (int?)Einstellung(ich, "steuersatz-" + Steuerregeln.Spiel(ats))["prozent"] ?? 0, Ruecklage(ich, ats),
            offen, offen is { } m ? Steuerregeln.Fristende(m) : null, offen is { } o && bescheide.Any(b => b.Monat == o),
            0, Steuerregeln.Uebungsmonat(jetzt), bescheide);
    }

    /// <summary>Die Tarife mit dem Beitrag für die Fahrzeuge der Firma und ihrem Schadenfaktor, die Schäden des Monats, die Anträge.</summary>
    private static Versicherungsstand Versicherungsstand(Ich ich, bool ats)
    {
        var (l, firma) = (ich.Lager, ich.MeineFirma.Id);
        var wahl = Einstellung(ich, "versicherung-" + Steuerregeln.Spiel(ats));
        var bereiche = Versicherungsarten
            .Select(art =>
            {
                var aktuell = (Versicherungsstufe?)(int?)wahl[art.ToString()] ?? Versicherungsstufe.Ohne;
                var (einheiten, faktor) = (Einheiten(l, firma, ats, art), Faktor(l, firma, ats, art));
                return new Versicherungsbereichszeile(art, Versicherungsregeln.Titel(art), Versicherungsregeln.Erklaerung(art), aktuell,
                    Versicherungsregeln.Faktortext(faktor), Versicherungsregeln.Tarife.Where(t => t.Art == art).Select(t =>
                        new Tarifzeile(art, t.Stufe, t.Name, Versicherungsregeln.BeitragCents(t, einheiten, faktor, ats),
                            Versicherungsregeln.Beitragsrechnung(t, einheiten, faktor, ats), Versicherungsregeln.Punkte(t, ats),
                            t.Stufe == aktuell, false, ats)).ToArray());
            }).ToArray();
        var antraege = Antraege(l, firma, ats);
        var schaeden = Schaeden(l, firma, ats, wahl, antraege);
        var offen = schaeden.Where(s => s.Beantragbar).ToArray();
        return new Versicherungsstand(bereiche, schaeden, antraege, schaeden.Length, offen.Length, offen.Sum(s => s.ErstattungCents), ats);
    }

    private static Fahrersteuerstand Fahrersteuerstand(Ich ich)
    {
        var konto = Privatkonto(ich.Nutzer.Id);
        var eigene = ich.Lager.Sammlung("fahrersteuerbescheide").Where(o => (string?)o["_konto"] == konto).ToArray();
        var offen = Fahrersteuerregeln.Offen(DateOnly.FromDateTime(DateTime.UtcNow));
        var gebucht = eigene.LastOrDefault(o => (int?)o["quartal"] == offen)?["_posten"]?.Deserialize<Fahrersteuerposten>(Lager.Json);
        return new Fahrersteuerstand(offen, gebucht is not null, gebucht ?? new Fahrersteuerposten(0, 0, 0, 0, 0),
            eigene.Select(o => o.Deserialize<Fahrersteuerbescheid>(Lager.Json)!).ToArray());
    }
}
