// Stand-in for the program's web service: what a player owns and buys (api/privatlkw/*, api/privatshop/*, api/shop/*,
// api/fuehrerschein/*, api/academy/*, api/handy/kauf, api/handy/apple/kauf).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Ein Kauf wird hier nie bezahlt: jede Kaufroute antwortet mit <see cref="Unbezahlt"/> und ändert nichts.
/// Sammlungen je Spieler (unter "_nutzer"): "schmuck" (Schmuckbesitz), "privatwagen" (Privatwagen), "fuehrerscheine"
/// (Fuehrerschein), "academy" (Academyzeile); für alle: "privatkatalog" (Privatkatalogwagen).
/// </summary>
public static class Laden
{
    private const string Nutzerfeld = "_nutzer";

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
        app.MapPost("api/privatshop/kauf", (Schmuckkauf _, Ich ich) => Unbezahlt());

        app.MapPost("api/privatshop/tragen", (Schmucktragen w, Ich ich) =>
        {
            var eigene = Eigene(ich, "schmuck").ToList();
            if (w.Wert != 0 && !eigene.Any(o => (int?)o["art"] == (int)w.Art && (int?)o["wert"] == w.Wert)) throw Fehler.NichtDa();
            foreach (var o in eigene.Where(o => (int?)o["art"] == (int)w.Art)) o["getragen"] = (int?)o["wert"] == w.Wert;
            return Privatshop(ich);
        });

        // — Privater LKW —

        app.MapGet("api/privatlkw", (Ich ich) => Privatlkw(ich));
        app.MapPost("api/privatlkw/kauf", (Privatlkwkauf _, Ich ich) => Unbezahlt());
        app.MapPost("api/privatlkw/{id:int}/versichern", (int id, Privatlkwschalter _, Ich ich) => Unbezahlt());
        app.MapPost("api/privatlkw/{id:int}/reparieren", (int id, Privatlkwschalter _, Ich ich) => Unbezahlt());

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
            ich.Lager.Sammlung("privatwagen").Remove(Wagen(ich, id));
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

        // — Führerschein: verlängern kostet, also bleibt es beim alten Stand —

        app.MapGet("api/fuehrerschein", (Ich ich) => new Fuehrerscheinstand(Eigene(ich, "fuehrerscheine").Select(Als<Fuehrerschein>).ToArray()));
        app.MapPost("api/fuehrerschein/verlaengern", (Fuehrerscheinwunsch _, Ich ich) => Unbezahlt());
        app.MapPost("api/fuehrerschein/{userId:int}/spedition", (int userId, Fuehrerscheinwunsch _, Ich ich) =>
        {
            ich.Lager.MitgliedMit(ich.MeineFirma.Id, userId);
            return Unbezahlt();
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

    /// <summary>Die Antwort jeder Kaufroute: nicht bezahlt, nichts gekauft.</summary>
    private static IResult Unbezahlt() => throw new Fehler(StatusCodes.Status402PaymentRequired, "nicht_bezahlt",
        "Die Zahlung ist nicht zustande gekommen; es wurde nichts gekauft.");

    private static IEnumerable<JsonObject> Eigene(Ich ich, string sammlung) =>
        ich.Lager.Sammlung(sammlung).Where(o => (int?)o[Nutzerfeld] == ich.Nutzer.Id);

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
        ich.Firma is { } firma && Spedition.Blatt(ich.Lager, firma).LkwDarlehen, ich.Firma?.Name);

    /// <summary>Wer keine Zeile hat, von dem zeigt Steam nichts: sein Profil gilt als nicht öffentlich.</summary>
    private static Academystand Academy(Ich ich) => new(Eigene(ich, "academy").Select(Als<Academyzeile>).ToArray(), !Eigene(ich, "academy").Any(),
        ich.Lager.Liste<Namensantrag>("antraege", null).Any(a => a.UserId == ich.Nutzer.Id && a.Art == Antragsart.Academy && a.Zustand == Antragszustand.Offen));
}
