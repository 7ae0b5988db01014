// Stand-in for the program's web service: a user's tickets, mailbox, announcements, surveys, advertising, overlay,
// advent calendar and beta tester state (api/tickets/*, api/postfach/*, api/ankuendigungen/*, api/umfragen/*,
// api/werbung/*, api/overlay/*, api/adventskalender/*, api/betatester/*).
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Postfach
{
    public static void Melde(WebApplication app)
    {
        // — Tickets —
        app.MapGet("api/tickets", (Ich ich) => ich.Lager.Alle<Ticket>("tickets", o => (int?)o["userId"] == ich.Nutzer.Id).Reverse());
        app.MapGet("api/tickets/{id:int}", (int id, Ich ich) => EigenesTicket(ich, id).Als<Ticket>());

        app.MapPost("api/tickets", (Ticketwunsch wunsch, HttpRequest anfrage, Ich ich, Melder melder) =>
        {
            // Mehr als Ticketregeln.HoechsteOffene offene Tickets hat keiner; ein neues geht, sobald eins geschlossen ist.
            var offen = ich.Lager.Alle<Ticket>("tickets", o => (int?)o["userId"] == ich.Nutzer.Id).Count(t => t.IstOffen);
            if (offen >= Ticketregeln.HoechsteOffene) throw Fehler.Ungueltig("zu_viele_offene", Ticketregeln.Grenzsatz(offen));
            NeuesTicket(ich.Lager, ich.Nutzer, wunsch.Betreff is { Length: > 0 } ? wunsch.Betreff : Ticketregeln.BetreffAus(wunsch.Text), wunsch.Text, anfrage.Headers["X-App-Version"].ToString());
            Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Tickets, "TicketGeaendert");
            return Results.NoContent();
        });

        app.MapPost("api/tickets/{id:int}/nachricht", (int id, Ticketnachschub nachschub, Ich ich, Melder melder) =>
            Nachschub(ich, melder, id, nachschub.Text, null));

        app.MapPost("api/tickets/{id:int}/bild", async (int id, HttpRequest anfrage, Ich ich, Melder melder) =>
        {
            var form = await anfrage.ReadFormAsync();
            var datei = form.Files["datei"] ?? throw Fehler.Ungueltig("bild_fehlt");
            if (!Ticketregeln.BildtypTaugt(datei.FileName)) throw Fehler.Ungueltig("bild_falscher_typ");
            if (datei.Length > Ticketregeln.BildHoechstensBytes) throw Fehler.Ungueltig("bild_zu_gross");
            using var inhalt = new MemoryStream();
            await datei.CopyToAsync(inhalt);
            var name = $"{Lager.Zufall(8)}{Path.GetExtension(datei.FileName)}";
            ich.Lager.Sammlung("ticketbilder").Add(new JsonObject
                { ["id"] = ich.Lager.NeueId(), ["name"] = name, ["daten"] = Convert.ToBase64String(inhalt.ToArray()) });
            return Nachschub(ich, melder, id, form["text"].ToString(), name);
        });

        app.MapGet("api/tickets/bild/{name}", (string name, Ich ich) =>
            ich.Lager.Zeile("ticketbilder", "name", name) is { } bild
                ? Results.File(Convert.FromBase64String((string)bild["daten"]!), "application/octet-stream")
                : throw Fehler.NichtDa());

        app.MapPost("api/tickets/{id:int}/schliessen", (int id, Ich ich, Melder melder) =>
        {
            EigenesTicket(ich, id).Setze(new { zustand = Ticketzustand.Geschlossen, geaendert = DateTime.UtcNow });
            Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Tickets, "TicketGeaendert");
            return Results.NoContent();
        });

        // — Postfach —
        app.MapGet("api/postfach", (Ich ich) => Eigene(ich).Select(Zeilen.Als<Postfachzeile>).Reverse());
        app.MapGet("api/postfach/stand", (Ich ich) => new Postfachstand(Eigene(ich).Count(o => (bool?)o["gelesen"] != true)));
        app.MapPost("api/postfach/gelesen", (Ich ich, Melder melder) =>
        {
            foreach (var o in Eigene(ich)) o["gelesen"] = true;
            melder.AnNutzer(ich.Nutzer.Id, "PostfachGeaendert");
            return Results.NoContent();
        });

        // — Ankündigungen —
        app.MapGet("api/ankuendigungen", (Ich ich) => Sichtbare(ich).Select(Zeilen.Als<Ankuendigung>));
        app.MapPost("api/ankuendigungen/ausgeblendet", (Ich ich) =>
        {
            foreach (var o in Sichtbare(ich))
            {
                (o["_aus"] ??= new JsonArray()).AsArray().Add(ich.Nutzer.Id);
                o["gelesen"] = ((int?)o["gelesen"] ?? 0) + 1;
            }
            return Results.NoContent();
        });

        // — Umfragen —
        app.MapGet("api/umfragen/offen", (Ich ich) => ich.Lager.Alle<Umfrage>("umfragen", o => (bool?)o["_aktiv"] == true
            && !ich.Lager.Sammlung("umfragewerte").Any(w => (int?)w["_umfrage"] == (int?)o["id"] && (int?)w["userId"] == ich.Nutzer.Id)));

        app.MapPost("api/umfragen/{id:int}/antwort", (int id, Umfrageantwortwunsch antwort, Ich ich) =>
        {
            if ((bool?)ich.Lager.Zeile("umfragen", id)["_aktiv"] != true) throw Fehler.Ungueltig("umfrage_geschlossen");
            // Wer sie schon beantwortet hat (etwa aus einem zweiten Fenster), zählt nicht noch einmal in die Auswertung.
            if (ich.Lager.Sammlung("umfragewerte").Any(w => (int?)w["_umfrage"] == id && (int?)w["userId"] == ich.Nutzer.Id))
                throw Fehler.Ungueltig("schon_beantwortet", Umfrageregeln.Fehlertext("schon_beantwortet"));
            foreach (var wert in antwort.Werte)
                ich.Lager.Neu("umfragewerte", new { wert.FrageId, wert.Sterne, wert.Text, UserId = ich.Nutzer.Id })
                    .Setze(new { _umfrage = id, am = DateTime.UtcNow, von = ich.Nutzer.Name });
            return Results.NoContent();
        });

        // — Werbung: Angebote aus der Saat, die Sprüche des Clients (Werberegeln), Buchungen je Firma —
        app.MapGet("api/werbung", (bool ats, Ich ich) => Werbestand(ich, ats));
        app.MapPost("api/werbung", (Werbewunsch wunsch, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            // Die Woche kostet den Preis, den das Angebot nennt, aus der Kasse des Spiels.
            var angebot = Werbestand(ich, wunsch.Ats).Angebote.FirstOrDefault(a => a.Art == wunsch.Art) ?? throw Fehler.NichtDa();
            Geld.Deckt(ich.Lager, Geld.Firmenkonto(firma.Id), Steuerregeln.Spiel(wunsch.Ats), angebot.PreisCents);
            Geld.BucheFirma(ich.Lager, melder, firma.Id, Steuerregeln.Spiel(wunsch.Ats), -angebot.PreisCents, "Werbung: " + angebot.Name, "Werbung");
            ich.Lager.Neu("werbebuchungen", new { _firma = firma.Id, wunsch.Art, wunsch.Ats, wunsch.Spruch,
                bis = Werberegeln.NeuesEnde(DateTime.UtcNow, angebot.AktivBis) });
            melder.AnAlle("WerbungGeaendert");
            return Werbestand(ich, wunsch.Ats);
        });
        app.MapGet("api/werbung/banner", (Ich ich) => ich.Lager.Sammlung("werbebuchungen")
            .Where(o => (int?)o["art"] == (int)Werbeart.Banner && (DateTime?)o["bis"] > DateTime.UtcNow)
            .Select(o => ich.Lager.FirmaMit((int)o["_firma"]!) is var f
                ? new Werbebanner(f.Id, f.Name, f.Tag, f.LogoUrl ?? "", Werberegeln.Spruch((int?)o["spruch"] ?? 0), (DateTime)o["bis"]!) : null));

        // — Overlay: der Lizenzteil des Dienstes lehnt immer ab: nichts gekauft, keine Probezeit, kein Schlüssel gilt —
        app.MapGet("api/overlay/stand", (Ich ich) => Overlaystand(ich.Lager, ich.Nutzer.Id));
        app.MapPost("api/overlay/probezeit", (Overlayprobezeitwunsch _, Ich _) =>
            Results.Json(new { error = "probezeit_vorbei", message = "Die Probezeit wurde schon genutzt." }, statusCode: StatusCodes.Status400BadRequest));
        app.MapPost("api/overlay/kanal", (Kanalmeldung meldung, Ich ich) =>
        {
            ich.Lager.Akte(ich.Nutzer.Id)["openBeta"] = meldung.OpenBeta;
            return Results.NoContent();
        });
        app.MapPost("api/overlay/rechnungsdaten", (Rechnungsdaten daten, Ich ich) =>
        {
            ich.Lager.Akte(ich.Nutzer.Id).Setze(new { rechnungsdaten = daten });
            return Results.NoContent();
        });
        app.MapPost("api/overlay/kauf", (Overlaykaufwunsch wunsch, Ich ich) =>
        {
            var kauf = ich.Lager.Neu("overlaykaeufe", new { wunsch.Paket, UserId = ich.Nutzer.Id, Kaufstatus = 0, ErstelltAm = DateTime.UtcNow });
            return new Overlaykaufergebnis((int)kauf["id"]!, "", "Der Kauf ist nicht abgeschlossen.");
        });
        app.MapPost("api/overlay/schluessel/einloesen", (Overlayschluesselwunsch _, Ich _) =>
            Results.Json(new { error = "schluessel_ungueltig", message = "Diesen Schlüssel gibt es nicht oder er ist schon eingelöst." }, statusCode: StatusCodes.Status400BadRequest));

        // — Adventskalender: 1. bis 24. Dezember, solange die Funktion nicht aus ist —
        app.MapGet("api/adventskalender", (Ich ich) => Advent(ich));
        app.MapPost("api/adventskalender/oeffnen", (Adventswunsch wunsch, Ich ich) => Advent(ich, wunsch.Tag, "geoeffnet"));
        app.MapPost("api/adventskalender/einloesen", (Adventswunsch wunsch, Ich ich) => Advent(ich, wunsch.Tag, "eingeloest"));

        // — Beta-Tester —
        app.MapGet("api/betatester", (Ich ich) => Betastand(ich));
        app.MapPost("api/betatester/bewerben", (Betabewerbungswunsch wunsch, Ich ich, Melder melder) =>
        {
            if (!Betastand(ich).DarfBewerben) throw Fehler.Ungueltig("bewerbung_nicht_moeglich");
            var (fahrten, tage) = Voraussetzung(ich.Lager, ich.Nutzer.Id);
            ich.Lager.Neu("betabewerbungen", new Betabewerbungszeile
            {
                UserId = ich.Nutzer.Id, Wer = ich.Nutzer.Name, Motivation = wunsch.Motivation, ErstelltAm = DateTime.UtcNow,
                AbgelieferteAuftraege = fahrten, KontoTageAlt = tage, ErfuelltVoraussetzung = true,
            });
            Zeilen.AnTeam(ich.Lager, melder, Adminbereich.BetaTester, "EingangGeaendert");
            return Results.NoContent();
        });
        app.MapGet("api/betatester/discord-start", (HttpRequest anfrage, Ich _) => new Discordanstoss(
            $"{anfrage.Scheme}://{anfrage.Host}/discord/verknuepfen", "Melde dich im Browser bei Discord an und kehre dann zurück."));
        app.MapPost("api/betatester/sterne", (Sternebewertungswunsch wunsch, Ich ich) =>
        {
            ich.Lager.Neu("sternebewertungen", new Sternebewertungszeile
                { UserId = ich.Nutzer.Id, Wer = ich.Nutzer.Name, Sterne = wunsch.Sterne, Text = wunsch.Text, ErstelltAm = DateTime.UtcNow });
            return Results.NoContent();
        });
    }

    // — Tickets —

    public static JsonObject NeuesTicket(Lager l, Nutzer nutzer, string betreff, string text, string fassung = "")
    {
        var jetzt = DateTime.UtcNow;
        return l.Neu("tickets", new Ticket
        {
            UserId = nutzer.Id, Spedition = l.AktiveFirma(nutzer)?.Name, Ersteller = nutzer.Name, Betreff = betreff, Fassung = fassung,
            Erstellt = jetzt, Geaendert = jetzt, LetzteNachricht = jetzt, Nachrichten = 1,
            Verlauf = [new Ticketnachricht { Id = l.NeueId(), Absender = nutzer.Name, Text = text, Geschrieben = jetzt }],
        });
    }

    /// <summary>Eine Nachricht ans Ticket; vom Team wartet es danach auf den Fahrer, sonst auf das Team.</summary>
    public static void Schreibe(Lager l, JsonObject ticket, Nutzer von, string text, string? bild, bool team, Ticketzustand zustand)
    {
        var jetzt = DateTime.UtcNow;
        ticket["verlauf"]!.AsArray().Add(System.Text.Json.JsonSerializer.SerializeToNode(new Ticketnachricht
            { Id = l.NeueId(), Absender = von.Name, Text = text, Bild = bild, VomTeam = team, Geschrieben = jetzt }, Lager.Json));
        ticket.Setze(new
        {
            zustand, geaendert = jetzt, letzteNachricht = jetzt, nachrichten = ticket["verlauf"]!.AsArray().Count,
            zuletztVomTeam = team ? 1 : 0, teamNachrichten = ((int?)ticket["teamNachrichten"] ?? 0) + (team ? 1 : 0),
        });
    }

    private static JsonObject EigenesTicket(Ich ich, int id) =>
        ich.Lager.Zeile("tickets", id) is var t && (int?)t["userId"] == ich.Nutzer.Id ? t : throw Fehler.NichtDa();

    private static IResult Nachschub(Ich ich, Melder melder, int id, string text, string? bild)
    {
        var ticket = EigenesTicket(ich, id);
        // Ein geschlossenes Ticket nimmt nichts mehr an; der Fahrer macht ein neues auf.
        if (!ticket.Als<Ticket>().IstOffen) throw Fehler.Ungueltig("ticket_geschlossen", "Das Ticket ist geschlossen. Mache bitte ein neues auf.");
        Schreibe(ich.Lager, ticket, ich.Nutzer, text, bild, false, Ticketzustand.Offen);
        Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Tickets, "TicketGeaendert");
        return Results.NoContent();
    }

    // — Postfach, Ankündigungen —

    private static IEnumerable<JsonObject> Eigene(Ich ich) =>
        ich.Lager.Sammlung("postfach").Where(o => (int?)o["_nutzer"] == ich.Nutzer.Id);

    private static IEnumerable<JsonObject> Sichtbare(Ich ich)
    {
        var jetzt = DateTime.UtcNow;
        return ich.Lager.Sammlung("ankuendigungen").Where(o => (bool?)o["sichtbar"] == true
            && !((DateTime?)o["ab"] > jetzt) && !((DateTime?)o["bis"] < jetzt)
            && ((int?)o["companyId"] is null || (int?)o["companyId"] == ich.FirmaId)
            && ((bool?)o["nurOpenBeta"] != true || (bool?)ich.Lager.Akte(ich.Nutzer.Id)["openBeta"] == true)
            && !(o["_aus"]?.AsArray().Any(n => (int?)n == ich.Nutzer.Id) ?? false)).ToList();
    }

    // — Werbung —

    private static Werbestand Werbestand(Ich ich, bool ats)
    {
        var firma = ich.MeineFirma;
        var gebucht = ich.Lager.Sammlung("werbebuchungen").Where(o => (int?)o["_firma"] == firma.Id && (bool?)o["ats"] == ats
            && (DateTime?)o["bis"] > DateTime.UtcNow).ToList();
        // Die Angebote nach den Werberegeln: Name, Beschreibung und Preis je Art und Spiel.
        var angebote = Enum.GetValues<Werbeart>().Select(art => new Werbeangebot(art, Werberegeln.Name(art), Werberegeln.Beschreibung(art),
            Werberegeln.PreisCents(art, ats), gebucht.Where(g => (int?)g["art"] == (int)art).Select(g => (DateTime?)g["bis"]).Max(), ats)).ToArray();
        return new Werbestand(angebote, Werberegeln.Sprueche,
            (int?)gebucht.LastOrDefault()?["spruch"] ?? 0, firma.LogoUrl is not null);
    }

    // — Overlay —

    public static Overlaystand Overlaystand(Lager l, int nutzer)
    {
        var akte = l.Akte(nutzer);
        var jetzt = DateTime.UtcNow;
        DateTime? probe = (DateTime?)akte["probeBisAm"], gueltig = (DateTime?)akte["gueltigBisAm"];
        var status = gueltig > jetzt ? OverlayAboStatus.Aktiv : probe > jetzt ? OverlayAboStatus.Probezeit
            : gueltig is not null || probe is not null ? OverlayAboStatus.Abgelaufen : OverlayAboStatus.Ohne;
        return new Overlaystand((int)status, probe, gueltig, probe is null, false, akte["rechnungsdaten"] is not null);
    }

    // — Adventskalender —

    private static Adventsstand Advent(Ich ich, int tag = 0, string? feld = null)
    {
        var heute = DateTime.UtcNow;
        var aus = ich.Lager.Funktionen.FirstOrDefault(f => f.Schluessel == "Adventskalender")?.IstAus ?? true;
        var grund = aus ? Adventsgrund.Nichtverfuegbar : heute.Month == 12 && heute.Day <= 24 ? Adventsgrund.Keiner : Adventsgrund.Zeitraum;
        var akte = ich.Lager.Akte(ich.Nutzer.Id);
        var tuer = (akte["advent"] ??= new JsonObject { ["geoeffnet"] = new JsonArray(), ["eingeloest"] = new JsonArray() }).AsObject();
        int[] Tage(string f) => tuer[f]!.AsArray().Select(n => (int)n!).ToArray();
        var tagHeute = grund == Adventsgrund.Keiner ? heute.Day : 0;
        if (feld is not null)
        {
            if (grund != Adventsgrund.Keiner || tag < 1 || tag > tagHeute
                || (feld == "eingeloest" && !Tage("geoeffnet").Contains(tag)) || Tage(feld).Contains(tag))
                throw Fehler.Ungueltig("tuer_zu");
            tuer[feld]!.AsArray().Add(tag);
        }
        return new Adventsstand(grund == Adventsgrund.Keiner, grund, tagHeute, Tage("geoeffnet"), Tage("eingeloest"));
    }

    // — Beta-Tester —

    public static (int Fahrten, int Tage) Voraussetzung(Lager l, int nutzer) =>
        (l.Sammlung("fahrten").Count(o => (int?)o["userId"] == nutzer && (int?)o["status"] == 1),
         l.Mitglieder.Where(m => m.NutzerId == nutzer).Select(m => (int)(DateTime.UtcNow - m.DabeiSeit).TotalDays).DefaultIfEmpty(0).Max());

    public static Betatestereinstellungen Betaregeln(Lager l) =>
        l.Sammlung("betaeinstellungen").FirstOrDefault()?.Als<Betatestereinstellungen>() ?? new(0, 0, 30, 30, 21, null, null);

    private static Betatesterstand Betastand(Ich ich)
    {
        var regeln = Betaregeln(ich.Lager);
        var tester = ich.Lager.Zeile("betatester", "userId", ich.Nutzer.Id);
        var letzte = ich.Lager.Sammlung("betabewerbungen").LastOrDefault(o => (int?)o["userId"] == ich.Nutzer.Id);
        var sperre = letzte is not null && (int?)letzte["status"] == 2 && (DateTime?)letzte["entschiedenAm"] is { } am
            ? Math.Max(0, regeln.SperreNachAblehnungTage - (int)(DateTime.UtcNow - am).TotalDays) : 0;
        var (fahrten, tage) = Voraussetzung(ich.Lager, ich.Nutzer.Id);
        var akte = ich.Lager.Akte(ich.Nutzer.Id);
        return new Betatesterstand((int?)tester?["status"] ?? 0, (DateTime?)tester?["seitAm"], akte["discordName"] is not null,
            (string?)akte["discordName"], (int?)letzte?["status"] != 0 && sperre == 0, sperre,
            regeln.MindestAuftraege, regeln.MindestKontoTage, fahrten, tage);
    }

    /// <summary>Was api/postfach/stand schickt (im Client MibeNix.Services.Postfachstand).</summary>
    private sealed record Postfachstand(int Ungelesen);
    private sealed record Overlaykaufergebnis(int KaufId, string CheckoutUrl, string Message);
    private sealed record Overlayeinloeseergebnis(DateTime GueltigBisAm);
    private sealed record Kanalmeldung(bool OpenBeta);
}
