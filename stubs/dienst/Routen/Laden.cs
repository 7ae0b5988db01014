// Stand-in for the program's web service: what a player owns and buys (api/privatlkw/*, api/privatshop/*, api/shop/*,
// api/fuehrerschein/*, api/academy/*, api/handy/kauf, api/handy/apple/kauf).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Mit Spielgeld bezahlt der Dienst selbst: vom Konto, das die Frage des Programms nennt (Privatkonto in Euro, Speditionskasse in
/// der Währung des Spiels), zum Preis nach den Regeln; reicht das Guthaben nicht, lehnt er mit dem Text der Regeln ab (Geld.Deckt).
/// Käufe mit echtem Geld (Handy-App, Apple) werden hier nie bezahlt: sie antworten mit <see cref="Unbezahlt"/> und ändern nichts.
/// Sammlungen je Spieler (unter "_nutzer"): "schmuck" (Schmuckbesitz), "privatwagen" (Privatwagen), "fuehrerscheine"
/// (Fuehrerschein), "academy" (Academyzeile), "lkwdarlehen" (Lkwdarlehen, je Firma); für alle: "privatkatalog" (Privatkatalogwagen).
/// </summary>
public static class Laden
{
    private const string Nutzerfeld = "_nutzer";

    public const string Darlehen = "lkwdarlehen";

    public static void Melde(WebApplication app)
    {
        app.MapPost("api/handy/kauf", (Handykaufwunsch _, Ich ich) => Unbezahlt());
        app.MapPost("api/handy/apple/kauf", (Applekaufwunsch _, Ich ich) => Unbezahlt());

        app.MapGet("api/shop/empfaenger", (string? suche, Ich ich) => ich.Lager.Nutzer
            .Where(n => n.Id != ich.Nutzer.Id && (suche ?? "").Trim().Length > 0 && n.Name.Contains(suche!.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(n => new Shopempfaenger(n.Id, n.Name, ich.Lager.AktiveFirma(n)?.Name ?? "")).ToArray());

        // Der Link führt in den Shop im Browser; bezahlt wird dort, und dort ist nichts.
        app.MapPost("api/shop/link", (Shoplinkwunsch w, Ich ich) =>
            new Shoplink(QueryString.Create(new Dictionary<string, string?> { ["produkt"] = w.Produkt?.ToString(), ["an"] = w.EmpfaengerId?.ToString() }
                .Where(t => t.Value is not null)).ToUriComponent() is var q && q.Length > 0 ? Shopregeln.Adresse + q : Shopregeln.Adresse));

        // — Privatshop: Schmuck —

        app.MapGet("api/privatshop", (Ich ich) => Privatshop(ich));
        // Einmal gekauft, gehört es ihm und er trägt es sofort (Schmuckregeln.Kaufhinweis).
        app.MapPost("api/privatshop/kauf", (Schmuckkauf kauf, Ich ich) =>
        {
            var stueck = Schmuckregeln.Finde(kauf.Art, kauf.Wert) ?? throw Fehler.NichtDa();
            var eigene = Eigene(ich, "schmuck").Where(o => (int?)o["art"] == (int)kauf.Art).ToList();
            if (eigene.Any(o => (int?)o["wert"] == kauf.Wert)) throw Fehler.Ungueltig("schon_gekauft");
            Zahle(ich, kauf.Ats ? Waehrung.Ats : Waehrung.Ets2, kauf.Ats ? stueck.PreisAtsCents : stueck.PreisCents, stueck.Name, "Privatshop");
            foreach (var o in eigene) o["getragen"] = false;
            Lege(ich, "schmuck", new Schmuckbesitz(kauf.Art, kauf.Wert, true));
            return Privatshop(ich);
        });

        app.MapPost("api/privatshop/tragen", (Schmucktragen w, Ich ich) =>
        {
            var eigene = Eigene(ich, "schmuck").ToList();
            if (w.Wert != 0 && !eigene.Any(o => (int?)o["art"] == (int)w.Art && (int?)o["wert"] == w.Wert)) throw Fehler.NichtDa();
            foreach (var o in eigene.Where(o => (int?)o["art"] == (int)w.Art)) o["getragen"] = (int?)o["wert"] == w.Wert;
            return Privatshop(ich);
        });

        // — Privater LKW —

        app.MapGet("api/privatlkw", (Ich ich) => Privatlkw(ich));
        // Preis und erster Monat Versicherung vom Privatkonto; mit Darlehen legt die Kasse der Spedition den Preis aus, und er zahlt
        // ihn in Raten am Zahltag zurück (Geld.Raten).
        app.MapPost("api/privatlkw/kauf", (Privatlkwkauf kauf, Ich ich, Melder melder) =>
        {
            var wagen = ich.Lager.Eintrag<Privatkatalogwagen>("privatkatalog", kauf.DefinitionId, null) ?? throw Fehler.NichtDa();
            var (preis, beitrag, spiel) = (Waehrung.InEuro(wagen.PreisCents, wagen.Ats), Waehrung.InEuro(Privatlkwregeln.Beitrag(wagen.Ats), wagen.Ats),
                Privatlkwregeln.Kuerzel(wagen.Ats));
            if (kauf.MitDarlehen && !Privatlkw(ich).DarlehenMoeglich) throw Fehler.Verboten("kein_darlehen");
            Geld.Deckt(ich.Lager, Geld.Privatkonto(ich.Nutzer.Id), Waehrung.Ets2, kauf.MitDarlehen ? beitrag : preis + beitrag);
            if (kauf.MitDarlehen)
            {
                Geld.Deckt(ich.Lager, Geld.Firmenkonto(ich.MeineFirma.Id), spiel, wagen.PreisCents);
                Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, spiel, -wagen.PreisCents, Darlehensregeln.Bezugauszahlung(wagen.Name, ich.Nutzer.Name),
                    ich.Nutzer.Name, "Loan");
            }
            else Zahle(ich, Waehrung.Ets2, preis, Privatlkwregeln.Bezugkauf(wagen.Name), "Autohaus");
            Zahle(ich, Waehrung.Ets2, beitrag, Privatlkwregeln.Bezugversicherung(wagen.Name), "Versicherung");
            var neu = Lege(ich, "privatwagen", new Privatwagen(0, wagen.Spiel, wagen.Name, 0, wagen.PreisCents,
                DateTime.UtcNow + Privatlkwregeln.Zeitraum, false, false));
            if (kauf.MitDarlehen)
                Lege(ich, Darlehen, new Lkwdarlehen(0, (int)neu["id"]!, ich.MeineFirma.Name, preis, preis, Darlehensregeln.Rate(preis)))
                    .Setze(new { _firma = ich.MeineFirma.Id, _seit = DateTime.UtcNow, _wagen = wagen.Name, _spiel = spiel });
            return Privatlkw(ich);
        });

        // Ein Monat Versicherung mehr, ab dem alten Ende oder ab jetzt; die Sperre fällt.
        app.MapPost("api/privatlkw/{id:int}/versichern", (int id, Privatlkwschalter _, Ich ich) =>
        {
            var o = Wagen(ich, id);
            var wagen = Als<Privatwagen>(o);
            Zahle(ich, Waehrung.Ets2, Waehrung.InEuro(wagen.BeitragCents, wagen.Ats), Privatlkwregeln.Bezugversicherung(wagen.Name), "Versicherung");
            var jetzt = DateTime.UtcNow;
            o["versichertBis"] = (wagen.VersichertBis > jetzt ? wagen.VersichertBis : jetzt) + Privatlkwregeln.Zeitraum;
            o["gesperrt"] = false;
            return Privatlkw(ich);
        });

        // Die fremde Werkstatt repariert, was Privatlkwregeln.Reparatur berechnet: die Teile ab 1 %, die Reifen ab 30 %.
        app.MapPost("api/privatlkw/{id:int}/reparieren", (int id, Privatlkwschalter _, Ich ich) =>
        {
            var o = Wagen(ich, id);
            var wagen = Als<Privatwagen>(o);
            Zahle(ich, Waehrung.Ets2, Waehrung.InEuro(wagen.ReparaturCents, wagen.Ats), Privatlkwregeln.Bezugwerkstatt(wagen.Name), "Werkstatt");
            foreach (var (teil, ab) in new[] { ("motor", Privatlkwregeln.ServiceAbProzent), ("getriebe", Privatlkwregeln.ServiceAbProzent),
                         ("kabine", Privatlkwregeln.ServiceAbProzent), ("fahrgestell", Privatlkwregeln.ServiceAbProzent), ("reifen", Privatlkwregeln.ReifenAbProzent) })
                if ((float?)o[teil] >= ab) o[teil] = 0f;
            return Privatlkw(ich);
        });

        app.MapPost("api/privatlkw/{id:int}/schalter", (int id, Privatlkwschalter s, Ich ich) =>
        {
            Wagen(ich, id);
            foreach (var o in Eigene(ich, "privatwagen"))
                if ((int?)o["id"] == id) o["aktiv"] = s.Aktiv;
                else if (s.Aktiv) o["aktiv"] = false;
            return Privatlkw(ich);
        });

        app.MapPost("api/privatlkw/{id:int}/verkaufen", (int id, Privatlkwschalter _, Ich ich) =>
        {
            var o = Wagen(ich, id);
            var wagen = Als<Privatwagen>(o);
            Geld.Buche(ich.Lager, Geld.Privatkonto(ich.Nutzer.Id), Waehrung.Ets2, Waehrung.InEuro(wagen.VerkaufCents, wagen.Ats),
                Privatlkwregeln.Bezugverkauf(wagen.Name), "Autohaus");
            ich.Lager.Sammlung("privatwagen").Remove(o);
            return Privatlkw(ich);
        });

        // Die Werkstatt der eigenen Niederlassung repariert sofort: der Fahrer zahlt vom Privatkonto, das Geld geht in die Speditionskasse.
        app.MapPost("api/privatlkw/{id:int}/werkstatt/{niederlassungId:int}", (int id, int niederlassungId, Privatlkwschalter _, Ich ich, Melder melder) =>
        {
            var o = Wagen(ich, id);
            var werkstatt = Privatlkw(ich).Werkstaetten!.FirstOrDefault(w => w.NiederlassungId == niederlassungId) ?? throw Fehler.NichtDa();
            var wagen = Als<Privatwagen>(o);
            var (cents, spiel) = (wagen.HausCents(werkstatt), wagen.Ats ? MibeNix.Contracts.Finanzen.Waehrung.Ats : MibeNix.Contracts.Finanzen.Waehrung.Ets2);
            Geld.Buche(ich.Lager, Geld.Privatkonto(ich.Nutzer.Id), spiel, -cents, Privatlkwregeln.Bezughaus(wagen.Name, werkstatt.Stadt), ich.Nutzer.Name);
            Geld.BucheFirma(ich.Lager, melder, ich.MeineFirma.Id, spiel, cents, Privatlkwregeln.Kassenzweck(wagen.Name, ich.Nutzer.Name), ich.Nutzer.Name);
            foreach (var teil in new[] { "motor", "getriebe", "kabine", "fahrgestell", "reifen" }) o[teil] = 0f;
            return Privatlkw(ich);
        });

        // — Führerschein: verlängern geht nur, solange die Regeln es erlauben (Verlaengerbar), um drei Monate (Fuehrerscheinregeln.Neu) —

        app.MapGet("api/fuehrerschein", (Ich ich) => new Fuehrerscheinstand(Eigene(ich, "fuehrerscheine").Select(Als<Fuehrerschein>).ToArray()));

        app.MapPost("api/fuehrerschein/verlaengern", (Fuehrerscheinwunsch w, Ich ich) =>
        {
            var (o, schein) = Schein(ich.Lager, ich.Nutzer.Id, w.Spiel);
            var bis = Fuehrerscheinregeln.Neu(schein.GueltigBis, DateTime.UtcNow);
            Zahle(ich, Waehrung.Ets2, Fuehrerscheinregeln.Privatpreis(schein.Ats), Fuehrerscheinregeln.Bezug(schein.Ats, bis), "Führerscheinstelle");
            o["gueltigBis"] = bis;
            return new Fuehrerscheinstand(Eigene(ich, "fuehrerscheine").Select(Als<Fuehrerschein>).ToArray());
        });

        // Die Spedition zahlt für ein Mitglied aus der Kasse, in der Währung des Spiels; er bekommt Bescheid ins Postfach.
        app.MapPost("api/fuehrerschein/{userId:int}/spedition", (int userId, Fuehrerscheinwunsch w, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            ich.Lager.MitgliedMit(firma.Id, userId);
            var (o, schein) = Schein(ich.Lager, userId, w.Spiel);
            var (bis, spiel, preis) = (Fuehrerscheinregeln.Neu(schein.GueltigBis, DateTime.UtcNow), Fuehrerscheinregeln.Kuerzel(schein.Ats),
                Fuehrerscheinregeln.Preis(schein.Ats));
            Geld.Deckt(ich.Lager, Geld.Firmenkonto(firma.Id), spiel, preis);
            Geld.BucheFirma(ich.Lager, melder, firma.Id, spiel, -preis, Fuehrerscheinregeln.Bezug(schein.Ats, bis), ich.Lager.NutzerMit(userId).Name);
            o["gueltigBis"] = bis;
            Zeilen.Post(ich.Lager, melder, userId, "Spedition", Fuehrerscheinregeln.Speditionstitel(schein.Ats),
                Fuehrerscheinregeln.Speditionstext(firma.Name, schein.Ats, bis));
            return Als<Fuehrerschein>(o);
        });

        // — Academy —

        app.MapGet("api/academy", (Ich ich) => Academy(ich));

        app.MapPost("api/academy/pruefen", (Ich ich) =>
        {
            foreach (var o in Eigene(ich, "academy")) o["geprueftAm"] = DateTime.UtcNow;
            return Academy(ich);
        });

        app.MapPost("api/academy/antrag", async (HttpRequest anfrage, Ich ich, Melder melder) =>
        {
            var form = await anfrage.ReadFormAsync();
            if (form.Files.GetFile("datei") is not { Length: > 0 }) throw Fehler.Ungueltig("datei_fehlt");
            if (Academy(ich).AntragOffen) throw Fehler.Ungueltig("antrag_laeuft", "Es läuft schon ein Antrag.");
            int.TryParse(form["spiel"], out var spiel);
            int.TryParse(form["kategorie"], out var kategorie);
            ich.Lager.Neu("antraege", new Namensantrag
            {
                Antragsteller = ich.Nutzer.Name, UserId = ich.Nutzer.Id, CompanyId = ich.FirmaId, Art = Antragsart.Academy,
                NeuerName = kategorie.ToString(), Zustand = Antragszustand.Offen, Eingereicht = DateTime.UtcNow, Zusatz = spiel,
            }, null);
            melder.AnAlle("EingangGeaendert");
            return Academy(ich);
        });
    }

    /// <summary>
    /// Ist die Versicherung eines eigenen LKW abgelaufen, bucht die erste Anfrage danach den nächsten Monatsbeitrag vom Privatkonto
    /// (Privatlkwregeln.Zeitraum je Abbuchung); reicht das Guthaben nicht, ist der LKW gesperrt, bis er sie im Profil bezahlt, und
    /// der Fahrer bekommt Bescheid ins Postfach (Privatlkwregeln.Sperrnachricht).
    /// </summary>
    public static void Versicherungen(Lager l, Melder melder)
    {
        foreach (var o in l.Sammlung("privatwagen").Where(o => (bool?)o["gesperrt"] != true && (DateTime?)o["versichertBis"] <= DateTime.UtcNow).ToArray())
        {
            var (wagen, nutzer) = (Als<Privatwagen>(o), (int)o[Nutzerfeld]!);
            var (konto, beitrag) = (Geld.Privatkonto(nutzer), Waehrung.InEuro(Privatlkwregeln.Beitrag(wagen.Ats), wagen.Ats));
            while (!wagen.Gesperrt && wagen.VersichertBis <= DateTime.UtcNow)
                if (Geld.Stand(l, konto, Waehrung.Ets2) >= beitrag)
                {
                    Geld.Buche(l, konto, Waehrung.Ets2, -beitrag, Privatlkwregeln.Bezugversicherung(wagen.Name), "Versicherung");
                    wagen = wagen with { VersichertBis = wagen.VersichertBis + Privatlkwregeln.Zeitraum };
                }
                else
                {
                    wagen = wagen with { Gesperrt = true };
                    Zeilen.Post(l, melder, nutzer, "Versicherung", Privatlkwregeln.Sperrtitel, Privatlkwregeln.Sperrnachricht(wagen.Name, wagen.Ats));
                }
            o["versichertBis"] = wagen.VersichertBis;
            o["gesperrt"] = wagen.Gesperrt;
        }
    }

    /// <summary>Die Antwort jeder Kaufroute mit echtem Geld: nicht bezahlt, nichts gekauft.</summary>
    private static IResult Unbezahlt() => throw new Fehler(StatusCodes.Status402PaymentRequired, "nicht_bezahlt",
        "Die Zahlung ist nicht zustande gekommen; es wurde nichts gekauft.");

    /// <summary>Bucht einen Kauf vom Privatkonto, wenn das Guthaben reicht.</summary>
    private static void Zahle(Ich ich, string spiel, long cents, string zweck, string an)
    {
        Geld.Deckt(ich.Lager, Geld.Privatkonto(ich.Nutzer.Id), spiel, cents);
        Geld.Buche(ich.Lager, Geld.Privatkonto(ich.Nutzer.Id), spiel, -cents, zweck, an);
    }

    /// <summary>Der Führerschein des Nutzers für das Spiel, wenn er sich verlängern lässt; sonst der Text der Regeln.</summary>
    private static (JsonObject, Fuehrerschein) Schein(Lager l, int nutzer, string spiel)
    {
        var o = l.Sammlung("fuehrerscheine").FirstOrDefault(o => (int?)o[Nutzerfeld] == nutzer && (string?)o["spiel"] == spiel) ?? throw Fehler.NichtDa();
        var schein = Als<Fuehrerschein>(o);
        return schein.Verlaengerbar ? (o, schein) : throw Fehler.Ungueltig("zu_frueh", Fuehrerscheinregeln.Zukurztext);
    }

    /// <summary>
    /// Mit abgelaufenem Schein für das Spiel gibt es keine Aufträge (Fuehrerschein.Abgelaufen): der Start antwortet 403 "fuehrerschein"
    /// mit Fuehrerscheinregeln.Sperrtext. Ohne Eintrag für das Spiel sperrt nichts.
    /// </summary>
    public static void PruefeSchein(Lager l, int nutzer, bool ats)
    {
        if (l.Sammlung("fuehrerscheine").Any(o => (int?)o[Nutzerfeld] == nutzer && (string?)o["spiel"] == Fuehrerscheinregeln.Kuerzel(ats)
                && Als<Fuehrerschein>(o).Abgelaufen))
            throw new Fehler(StatusCodes.Status403Forbidden, "fuehrerschein", Fuehrerscheinregeln.Sperrtext(ats));
    }

    private static IEnumerable<JsonObject> Eigene(Ich ich, string sammlung) =>
        ich.Lager.Sammlung(sammlung).Where(o => (int?)o[Nutzerfeld] == ich.Nutzer.Id);

    /// <summary>Legt einen Eintrag des Anrufers an (mit neuer Nummer).</summary>
    private static JsonObject Lege<T>(Ich ich, string sammlung, T wert)
    {
        ich.Lager.Neu(sammlung, wert, null);
        var o = ich.Lager.Sammlung(sammlung).Last();
        o[Nutzerfeld] = ich.Nutzer.Id;
        return o;
    }

    private static T Als<T>(JsonObject o) => o.Deserialize<T>(Lager.Json)!;

    private static JsonObject Wagen(Ich ich, int id) => Eigene(ich, "privatwagen").FirstOrDefault(o => (int?)o["id"] == id) ?? throw Fehler.NichtDa();

    private static Privatshopstand Privatshop(Ich ich)
    {
        var besitz = Eigene(ich, "schmuck").Select(Als<Schmuckbesitz>).ToArray();
        int Getragen(Schmuckart art) => besitz.FirstOrDefault(b => b.Art == art && b.Getragen)?.Wert ?? 0;
        return new Privatshopstand(new Schmuck(Getragen(Schmuckart.Rahmen), Getragen(Schmuckart.Effekt), Getragen(Schmuckart.Titel)), besitz,
            Geld.Stand(ich.Lager, Geld.Privatkonto(ich.Nutzer.Id), MibeNix.Contracts.Finanzen.Waehrung.Ets2),
            Geld.Stand(ich.Lager, Geld.Privatkonto(ich.Nutzer.Id), MibeNix.Contracts.Finanzen.Waehrung.Ats));
    }

    /// <summary>Ein Darlehen bietet die Spedition, deren Blatt LKW-Darlehen für Fahrer erlaubt.</summary>
    private static Privatlkwstand Privatlkw(Ich ich) => new(ich.Lager.Liste<Privatkatalogwagen>("privatkatalog", null),
        Eigene(ich, "privatwagen").Select(Als<Privatwagen>).ToArray(),
        ich.FirmaId is null ? [] : Niederlassungen.Meine(ich).Where(n => n.Werkstattplaetze > 0)
            .Select(n => new Privatwerkstatt(n.Id, n.Stadt, n.Spiel, n.Lager.Any(k => k.Teil == MibeNix.Contracts.Wartung.Ersatzteil.Reifenset))).ToArray(),
        ich.Firma is { } firma && Spedition.Blatt(ich.Lager, firma).LkwDarlehen, ich.Firma?.Name,
        Eigene(ich, Darlehen).Where(o => (long?)o["restCents"] > 0).Select(Als<Lkwdarlehen>).ToArray());

    /// <summary>Wer keine Zeile hat, von dem zeigt Steam nichts: sein Profil gilt als nicht öffentlich.</summary>
    private static Academystand Academy(Ich ich) => new(Eigene(ich, "academy").Select(Als<Academyzeile>).ToArray(), !Eigene(ich, "academy").Any(),
        ich.Lager.Liste<Namensantrag>("antraege", null).Any(a => a.UserId == ich.Nutzer.Id && a.Art == Antragsart.Academy && a.Zustand == Antragszustand.Offen));
}
