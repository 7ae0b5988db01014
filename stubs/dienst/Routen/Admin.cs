// Stand-in for the program's web service: the admin panel, part 1 (api/admin/*: overview, inbox, situation, tickets,
// users, system roles, announcements, surveys). Each area answers 403 below the rank Adminbereiche gives it.
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Stubs.Dienst.Routen;

public static class Admin
{
    /// <summary>Die Routen unter api/admin/{pfad}; wer unter der Stufe des Bereichs steht, bekommt 403.</summary>
    public static RouteGroupBuilder Bereich(this WebApplication app, string pfad, Adminbereich bereich) =>
        app.MapGroup("api/admin/" + pfad).AddEndpointFilter(async (c, weiter) =>
            Adminbereiche.Darf((await Ich.BindAsync(c.HttpContext))!.Nutzer.Systemrolle, bereich)
                ? await weiter(c) : throw Fehler.Verboten());

    public static void Melde(WebApplication app)
    {
        var start = app.Bereich("", Adminbereich.Dashboard);
        start.MapGet("uebersicht", (Ich ich) => new Adminuebersicht
        {
            LogsOffen = Fehlerzahl(ich.Lager, 0), LogsInArbeit = Fehlerzahl(ich.Lager, 1),
            OffeneTickets = Tickets(ich.Lager).Count(t => t.IstOffen && t.WartetAufTeam),
            OffeneAntraege = Antraege(ich.Lager), Kacheln = Kacheln(ich.Lager),
        });
        start.MapGet("eingang", (Ich ich) => new Eingang
            { Antraege = Antraege(ich.Lager), Tickets = Tickets(ich.Lager).Count(t => t.IstOffen && t.WartetAufTeam), Fehler = Fehlerzahl(ich.Lager, 0) });
        start.MapGet("eingang/posten", (Ich ich) => new Eingangsliste
        {
            Auffaellig = Auffaelliges.Faelle(ich.Lager).Count(f => f.Stand == Auffaelligstand.Offen),
            Bewerbungen = ich.Lager.Sammlung("betabewerbungen").Count(o => (int?)o["status"] == 0),
            InDerApp = InDerApp(ich.Lager), Fahren = Staende(ich.Lager).Count(s => s.HasJob && !s.IsPaused), Fassung = Fassung,
            // Je Quelle die neuesten offenen: Tickets, Namensanträge und Fehlergruppen (wie die Ereignislage sie bildet).
            Posten = [.. Posten(Adminbereich.Tickets, Tickets(ich.Lager).Where(t => t.IstOffen && t.WartetAufTeam).Select(t => (t.Kartentitel, t.Geaendert))),
                .. Posten(Adminbereich.Antraege, ich.Lager.Alle<Namensantrag>("antraege").Where(a => a.IstOffen).Select(a => (a.Bildtitel, a.Eingereicht))),
                .. Posten(Adminbereich.Fehler, Adminbetrieb.Fehlerzeilen(ich.Lager).GroupBy(f => (f.Bereich, f.Aktion)).Where(h => h.Min(f => f.Zustand) == 0)
                    .Select(h => (h.First().Meldung, h.Max(f => f.Zeitpunkt))))],
        });
        start.MapPost("eingang/gelesen", (Eingangsquittung _, Ich ich, Melder melder) =>
        {
            melder.AnNutzer(ich.Nutzer.Id, "EingangGeaendert");
            return Results.NoContent();
        });

        // Wer im Spiel ist und was er fährt, nach den Ständen, die die Apps melden (api/fahrt/stand); die Fahrten aus der Sammlung.
        app.Bereich("lage", Adminbereich.Lage).MapGet("", (Ich ich) =>
        {
            var l = ich.Lager;
            var jetzt = DateTime.UtcNow;
            var staende = Staende(l);
            var fahrten = Fahrten(l).ToList();
            var liegt = Liegt(l).ToList();
            return new Lagebild
            {
                Online = InDerApp(l), Fahren = staende.Count(s => s.HasJob && !s.IsPaused), Pausiert = staende.Count(s => s.HasJob && s.IsPaused),
                ImSpielOhneAuftrag = staende.Count(s => !s.HasJob && !string.IsNullOrEmpty(s.Game)), Benutzer = l.Nutzer.Count, NeueBenutzerWoche = l.Nutzer.Count(n => n.Angelegt >= jetzt.AddDays(-7)),
                Gesperrte = l.Sammlung("akten").Count(o => (bool?)o["gesperrt"] == true), Speditionen = l.Firmen.Count,
                LaufendeFahrten = fahrten.Count(f => f.Zeile.Status == JobStatus.Laeuft),
                OffeneAbrechnungen = fahrten.Count(f => f.Zeile.Status == JobStatus.Abgeschlossen && !f.Zeile.IsSettled),
                FahrtenHeute = fahrten.Count(f => f.Zeile.StartedAt >= jetzt.Date),
                AbgebrocheneHeute = fahrten.Count(f => f.Zeile.StartedAt >= jetzt.Date && f.Zeile.Status == JobStatus.Abgebrochen),
                LiegtGesamt = liegt.Count, Stand = jetzt,
                // Die schnellsten mit Auftrag zuerst, Pausierte unten.
                Unterwegs = staende.Where(s => s.HasJob).OrderBy(s => s.IsPaused).ThenByDescending(s => s.SpeedKmh).Take(Lageregeln.HoechsteUnterwegs)
                    .Select(s => new Lagezeile
                    {
                        Name = s.DisplayName, Spedition = l.Firmen.FirstOrDefault(f => f.Id == s.CompanyId)?.Name ?? "", Spiel = s.Game ?? "", UserId = s.UserId,
                        Fracht = s.CargoName ?? "", Von = s.SourceCity ?? "", Nach = s.DestCity ?? "", Tempo = (int)s.SpeedKmh, RestKm = (int)s.NavDistKm, Pausiert = s.IsPaused,
                    }).ToArray(),
                // Die ältesten zuerst; ob der Fahrer gerade fährt oder pausiert, sagt sein Stand.
                Liegt = liegt.Take(Lageregeln.HoechsteLiegt).Select(f =>
                {
                    var stand = staende.FirstOrDefault(s => s.UserId == f.Zeile.UserId);
                    var faehrt = stand is { HasJob: true, IsPaused: false };
                    return new Liegengeblieben
                    {
                        Name = f.Zeile.DriverName ?? "", AuftragId = f.Zeile.Id, UserId = f.Zeile.UserId, Spedition = f.Spedition, Begonnen = f.Zeile.StartedAt,
                        Online = faehrt, Pausiert = !faehrt && (f.Zeile.IsPaused || stand?.IsPaused == true),
                        Fracht = f.Zeile.CargoName ?? "", Von = f.Zeile.SourceCity ?? "", Nach = f.Zeile.DestinationCity ?? "",
                    };
                }).ToArray(),
            };
        });

        // — Tickets —
        var tickets = app.Bereich("tickets", Adminbereich.Tickets);
        tickets.MapGet("", (bool? offen, Ich ich) => Tickets(ich.Lager).Where(t => offen != true || t.IstOffen).Reverse());
        tickets.MapGet("{id:int}", (int id, Ich ich) => ich.Lager.Zeile("tickets", id).Als<Ticket>());
        tickets.MapPost("{id:int}/antwort", (int id, Ticketantwort antwort, Ich ich, Melder melder) =>
        {
            var ticket = ich.Lager.Zeile("tickets", id);
            if ((int?)ticket["bearbeiterId"] is null) ticket.Setze(new { bearbeiterId = ich.Nutzer.Id, bearbeiter = ich.Nutzer.Name });
            Postfach.Schreibe(ich.Lager, ticket, ich.Nutzer, antwort.Text, null, true,
                antwort.Schliessen ? Ticketzustand.Geschlossen : Ticketzustand.InArbeit);
            var fahrer = (int)ticket["userId"]!;
            Zeilen.Post(ich.Lager, melder, fahrer, "Ticket", $"Antwort auf Ticket {ticket.Als<Ticket>().Kartentitel}", antwort.Text, id);
            melder.AnNutzer(fahrer, "Ticketantwort", id);
            Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Tickets, "TicketGeaendert");
            return Results.NoContent();
        });
        tickets.MapPost("{id:int}/spalte", (int id, Ticketspaltenwunsch wunsch, Ich ich, Melder melder) =>
        {
            var ticket = ich.Lager.Zeile("tickets", id).Setze(new { zustand = Ticketregeln.Zustand(wunsch.Spalte), geaendert = DateTime.UtcNow });
            if (wunsch.Spalte == Ticketspalte.Neu) ticket.Setze(new { bearbeiterId = (int?)null, bearbeiter = (string?)null });
            if (wunsch.Spalte == Ticketspalte.InArbeit) ticket.Setze(new { bearbeiterId = ich.Nutzer.Id, bearbeiter = ich.Nutzer.Name });
            Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Tickets, "TicketGeaendert");
            return Results.NoContent();
        });

        // — Benutzer —
        var benutzer = app.Bereich("benutzer", Adminbereich.Benutzer);
        benutzer.MapGet("", (string? q, bool? gesperrt, Ich ich) => ich.Lager.Nutzer
            .Where(n => (string.IsNullOrWhiteSpace(q) || n.Name.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) || n.SteamId == q.Trim())
                        && (gesperrt is null || ((bool?)ich.Lager.Akte(n.Id)["gesperrt"] ?? false) == gesperrt))
            .Select(n => Zeile(ich.Lager, n)));
        benutzer.MapGet("{id:int}", (int id, Ich ich) => Steckbrief(ich.Lager, ich.Lager.NutzerMit(id)));
        benutzer.MapGet("{id:int}/finanzen", (int id, Ich ich) =>
        {
            var konto = Geld.Privatkonto(ich.Lager.NutzerMit(id).Id);
            return new MibeNix.Contracts.Finanzen.Kontoauszug(Geld.Iban(konto, "ETS2"), Geld.Stand(ich.Lager, konto, "ETS2"),
                Geld.Auszug(ich.Lager, konto).Reverse().ToArray(), Geld.Iban(konto, "ATS"));
        });
        benutzer.MapGet("{id:int}/fehler", (int id, Ich ich) => Adminbetrieb.Fehlerzeilen(ich.Lager).Where(f => f.UserId == id));
        benutzer.MapGet("{id:int}/rollen", (int id, Ich ich) => ich.Lager.AktiveFirma(ich.Lager.NutzerMit(id)) is { } firma
            ? ich.Lager.Rollen.Where(r => r.FirmaId == firma.Id).Select(r => new Rollenwahl { Id = r.Id, Name = r.Name }) : []);
        benutzer.MapPost("{id:int}/rollenwechsel", (int id, Rollenwechselwunsch wunsch, Ich ich) =>
        {
            var firma = ich.Lager.AktiveFirma(ich.Lager.NutzerMit(id)) ?? throw Fehler.NichtDa();
            ich.Lager.Rollenwechsel.Add(new Rollenwechsel
                { Id = ich.Lager.NeueId(), FirmaId = firma.Id, NutzerId = id, RolleId = ich.Lager.RolleMit(firma.Id, wunsch.RolleId).Id, Grund = wunsch.Grund, Von = ich.Nutzer.Name });
            Zeilen.Vermerke(ich, "benutzer", id, "rollenwechsel", null, wunsch.RolleId, id);
            return Results.NoContent();
        });
        benutzer.MapPut("{id:int}/sperre", (int id, Sperrwunsch wunsch, Ich ich, Melder melder) =>
        {
            ich.Lager.NutzerMit(id);
            ich.Lager.Akte(id).Setze(new { gesperrt = wunsch.Sperren, sperrGrund = wunsch.Grund, sperrBis = wunsch.Bis, gesperrtVon = ich.Nutzer.Name });
            if (wunsch.Sperren)
            {
                ich.Lager.Sitzungen.RemoveAll(s => s.NutzerId == id);
                melder.AnNutzer(id, "Rausgeworfen", wunsch.Grund);
            }
            Zeilen.Vermerke(ich, "benutzer", id, "gesperrt", !wunsch.Sperren, wunsch.Sperren, id);
            return Results.NoContent();
        });
        benutzer.MapPut("{id:int}/name", (int id, Namensaenderung wunsch, Ich ich) =>
        {
            var nutzer = ich.Lager.NutzerMit(id);
            Zeilen.Vermerke(ich, "benutzer", id, "name", nutzer.Name, wunsch.Name, id);
            nutzer.Name = wunsch.Name;
            return Results.NoContent();
        });
        benutzer.MapPut("{id:int}/zweitfenster", (int id, Zweitfensterwunsch wunsch, Ich ich, Melder melder) => Ok(() =>
        {
            ich.Lager.Akte(ich.Lager.NutzerMit(id).Id)["zweitfenster"] = wunsch.An;
            // Der laufende Client liest seinen Nutzer darauf neu, wie nach einer neuen Rolle.
            melder.AnNutzer(id, "RechteGeaendert");
        }));
        benutzer.MapPost("{id:int}/nachricht", (int id, Nachrichtenwunsch wunsch, Ich ich, Melder melder) =>
            Ok(() => Zeilen.Post(ich.Lager, melder, ich.Lager.NutzerMit(id).Id, "Team", wunsch.Titel, wunsch.Text)));
        benutzer.MapPost("{id:int}/teamnotiz", (int id, Teamnotizwunsch wunsch, Ich ich) =>
            Ok(() => Liste(ich.Lager.Akte(ich.Lager.NutzerMit(id).Id), "teamnotizen",
                new Teamnotiz { Zeitpunkt = DateTime.UtcNow, Von = ich.Nutzer.Name, Text = wunsch.Text })));
        benutzer.MapPost("{id:int}/verwarnung", (int id, Verwarnungswunsch wunsch, Ich ich, Melder melder) => Ok(() =>
        {
            Liste(ich.Lager.Akte(ich.Lager.NutzerMit(id).Id), "verwarnungen", new Verwarnung
                { Id = ich.Lager.NeueId(), UserId = id, FahrtId = wunsch.FahrtId, Von = ich.Nutzer.Name, Text = wunsch.Text, Zeitpunkt = DateTime.UtcNow });
            Zeilen.Post(ich.Lager, melder, id, "Verwarnung", "Verwarnung", wunsch.Text);
        }));

        // — Systemrollen —
        var rollen = app.Bereich("", Adminbereich.Systemrollen);
        rollen.MapGet("rollen", (Ich ich) => ich.Lager.Nutzer.Where(n => n.Systemrolle > Systemrolle.Keine).Select(n => Rollenzeile(ich.Lager, n)));
        rollen.MapGet("suche", (string? q, Ich ich) => ich.Lager.Nutzer
            .Where(n => !string.IsNullOrWhiteSpace(q) && n.Name.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase)).Select(n => Rollenzeile(ich.Lager, n)));
        rollen.MapPut("rolle", (Systemrollenwunsch wunsch, Ich ich, Melder melder) =>
        {
            var nutzer = ich.Lager.NutzerMit(wunsch.UserId);
            Zeilen.Vermerke(ich, "benutzer", nutzer.Id, "systemrolle", nutzer.Systemrolle, wunsch.Rolle, nutzer.Id);
            nutzer.Systemrolle = wunsch.Rolle;
            ich.Lager.Akte(nutzer.Id).Setze(new { rolleSeit = DateTime.UtcNow, rolleVon = ich.Nutzer.Name });
            melder.AnNutzer(nutzer.Id, "RechteGeaendert");
            return Results.NoContent();
        });

        // — Ankündigungen —
        var ankuendigungen = app.Bereich("ankuendigungen", Adminbereich.Ankuendigungen);
        ankuendigungen.MapGet("", (Ich ich) => ich.Lager.Alle<Ankuendigung>("ankuendigungen").Reverse());
        ankuendigungen.MapGet("empfaenger", (Ich ich) => new Ankuendigungsempfaenger(ich.Lager.Nutzer.Count, OpenBeta(ich.Lager)));
        ankuendigungen.MapGet("speditionen", (string? q, Ich ich) => ich.Lager.Firmen
            .Where(f => string.IsNullOrWhiteSpace(q) || f.Name.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) || f.Tag.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase))
            .Select(f => new CompanySummary(f.Id, f.Name, f.Tag, f.Beschreibung, ich.Lager.Mitglieder.Count(m => m.FirmaId == f.Id),
                f.NimmtBewerbungen, f.LogoUrl, f.Art)));
        ankuendigungen.MapPost("", (Ankuendigungswunsch wunsch, Ich ich, Melder melder) =>
        {
            var neu = ich.Lager.Neu("ankuendigungen", new Ankuendigung
            {
                Stufe = wunsch.Stufe, Titel = wunsch.Titel, Text = wunsch.Text, Von = ich.Nutzer.Name, Erstellt = DateTime.UtcNow,
                Ab = wunsch.Ab, Bis = wunsch.Bis, Sichtbar = true, CompanyId = wunsch.CompanyId, NurOpenBeta = wunsch.NurOpenBeta,
                Spedition = wunsch.CompanyId is { } f ? ich.Lager.FirmaMit(f).Name : null,
                Empfaengerzahl = Empfaengerzahl(ich.Lager, wunsch.CompanyId, wunsch.NurOpenBeta),
            });
            Zeilen.Vermerke(ich, "ankuendigungen", (int)neu["id"]!, "titel", null, wunsch.Titel);
            melder.AnAlle("AnkuendigungGeaendert");
            return Results.NoContent();
        });
        ankuendigungen.MapPatch("{id:int}", (int id, Ankuendigungsaenderung a, Ich ich, Melder melder) =>
        {
            // Abschalten schickt leere Texte (ApiClient.AnkuendigungAbschaltenAsync): dann gilt nur die Schaltung, der Inhalt
            // bleibt fürs Archiv und zum Wiederanschalten.
            if (!a.Sichtbar) ich.Lager.Zeile("ankuendigungen", id).Setze(new { a.Sichtbar });
            else ich.Lager.Zeile("ankuendigungen", id).Setze(new
            {
                a.Titel, a.Text, a.Stufe, a.Ab, a.Bis, a.CompanyId, a.Sichtbar, NurOpenBeta = a.NurOpenBeta == true,
                Spedition = a.CompanyId is { } f ? ich.Lager.FirmaMit(f).Name : null,
                Empfaengerzahl = Empfaengerzahl(ich.Lager, a.CompanyId, a.NurOpenBeta == true),
            });
            Zeilen.Vermerke(ich, "ankuendigungen", id, "sichtbar", null, a.Sichtbar);
            melder.AnAlle("AnkuendigungGeaendert");
            return Results.NoContent();
        });

        // — Umfragen —
        var umfragen = app.Bereich("umfragen", Adminbereich.Umfragen);
        umfragen.MapGet("", (Ich ich) => ich.Lager.Sammlung("umfragen").Select(o => new Umfragezeile((int)o["id"]!, (string)o["titel"]!,
            (bool?)o["_aktiv"] == true, (DateTime)o["_erstellt"]!, Antwortende(ich.Lager, (int)o["id"]!).Count())).Reverse());
        umfragen.MapPost("", (Umfragewunsch wunsch, Ich ich) =>
        {
            var fragen = wunsch.Fragen.Select((f, i) => new Umfragefrage(ich.Lager.NeueId(), i + 1, f.Text, f.Art)).ToArray();
            var neu = ich.Lager.Neu("umfragen", new Umfrage(0, wunsch.Titel, wunsch.Einleitung, fragen)).Setze(new { _aktiv = true, _erstellt = DateTime.UtcNow });
            Zeilen.Vermerke(ich, "umfragen", (int)neu["id"]!, "titel", null, wunsch.Titel);
            return Results.NoContent();
        });
        umfragen.MapPost("{id:int}/schliessen", (int id, Ich ich) => Ok(ich.Lager.Zeile("umfragen", id)["_aktiv"] = false));
        umfragen.MapGet("{id:int}/auswertung", (int id, Ich ich) =>
        {
            var o = ich.Lager.Zeile("umfragen", id);
            var umfrage = o.Als<Umfrage>();
            var werte = ich.Lager.Sammlung("umfragewerte").Where(w => (int?)w["_umfrage"] == id).ToList();
            return new Umfrageauswertung(id, umfrage.Titel, umfrage.Einleitung ?? "", (bool?)o["_aktiv"] == true, Antwortende(ich.Lager, id).Count(),
                umfrage.Fragen.Select(f => Umfrageregeln.Auswerte(f, werte.Select(w => new Umfragerohwert((int)w["frageId"]!, (int?)w["sterne"],
                    (string?)w["text"] ?? "", (string?)w["von"] ?? "", (DateTime?)w["am"] ?? default, (int?)w["userId"] ?? 0, (int)w["id"]!,
                    (Umfrageeinordnung)((int?)w["einordnung"] ?? 0), (string?)w["antwort"], (int?)w["ticketId"])))).ToArray(), ich.Lager.Nutzer.Count);
        });
        umfragen.MapPost("werte/{id:int}/einordnung", (int id, Umfrageeinordnungswunsch wunsch, Ich ich) =>
            Ok(ich.Lager.Zeile("umfragewerte", id)["einordnung"] = (int)wunsch.Einordnung));
        umfragen.MapPost("werte/{id:int}/antwort", (int id, Nachrichtenwunsch wunsch, Ich ich, Melder melder) => Ok(() =>
        {
            var wert = ich.Lager.Zeile("umfragewerte", id).Setze(new { antwort = wunsch.Text });
            Zeilen.Post(ich.Lager, melder, (int)wert["userId"]!, "Umfrage", wunsch.Titel, wunsch.Text);
        }));
        umfragen.MapPost("werte/{id:int}/ticket", (int id, Ich ich, Melder melder) =>
        {
            var wert = ich.Lager.Zeile("umfragewerte", id);
            var umfrage = ich.Lager.Zeile("umfragen", (int)wert["_umfrage"]!);
            var ticket = Postfach.NeuesTicket(ich.Lager, ich.Lager.NutzerMit((int)wert["userId"]!), "Umfrage: " + umfrage["titel"], (string?)wert["text"] ?? "");
            wert["ticketId"] = (int)ticket["id"]!;
            Zeilen.AnTeam(ich.Lager, melder, Adminbereich.Tickets, "TicketGeaendert");
            return new Umfrageticketergebnis((int)ticket["id"]!);
        });
    }

    // — Hilfen —

    public static IResult Ok(object? _) => Results.NoContent();

    public static IResult Ok(Action tun)
    {
        tun();
        return Results.NoContent();
    }

    /// <summary>Hängt den Wert an die Liste im Feld an.</summary>
    public static void Liste(JsonObject o, string feld, object wert) =>
        (o[feld] ??= new JsonArray()).AsArray().Add(System.Text.Json.JsonSerializer.SerializeToNode(wert, Lager.Json));

    /// <summary>Ein gelöstes Ticket bleibt Ticketregeln.GeloestSichtbar stehen, dann ist es weg.</summary>
    private static Ticket[] Tickets(Lager l) => l.Alle<Ticket>("tickets")
        .Where(t => t.Zustand != Ticketzustand.Geschlossen || DateTime.UtcNow - t.Geaendert < Ticketregeln.GeloestSichtbar).ToArray();

    /// <summary>An wen eine Ankündigung geht: die Mitglieder ihrer Firma, sonst die auf der Open Beta, sonst alle.</summary>
    private static int Empfaengerzahl(Lager l, int? firma, bool nurOpenBeta) =>
        firma is { } f ? l.Mitglieder.Count(m => m.FirmaId == f) : nurOpenBeta ? OpenBeta(l) : l.Nutzer.Count;

    /// <summary>Wer auf der Open Beta ist (api/overlay/kanal).</summary>
    private static int OpenBeta(Lager l) => l.Sammlung("akten").Count(o => (bool?)o["openBeta"] == true);

    private static int Antraege(Lager l) => l.Sammlung("antraege").Count(o => (int?)o["zustand"] is null or 0);

    /// <summary>Was eine Quelle dem Eingang gibt: ihre neuesten Eingangsregeln.PostenJeQuelle, im Ton ihres Bereichs.</summary>
    private static IEnumerable<Eingangsposten> Posten(Adminbereich bereich, IEnumerable<(string Titel, DateTime Zeit)> offen) =>
        offen.OrderByDescending(p => p.Zeit).Take(Eingangsregeln.PostenJeQuelle).Select(p => new Eingangsposten(bereich, p.Titel, Eingangsregeln.Ton(bereich), p.Zeit));

    private static int Fehlerzahl(Lager l, int zustand) => Adminbetrieb.Fehlerzeilen(l).Count(f => f.Zustand == zustand);

    /// <summary>
    /// Je Bereich des Katalogs eine Kachel mit seiner Erklärung; eine Zahl trägt sie, wo dort etwas wartet (wie der Eingang zählt,
    /// dazu die liegengebliebenen Fahrten der Lage), im Ton, den Eingangsregeln dem Bereich geben.
    /// </summary>
    private static Adminkachel[] Kacheln(Lager l)
    {
        var wartet = new Dictionary<Adminbereich, int>
        {
            [Adminbereich.Lage] = Liegt(l).Count(), [Adminbereich.Fehler] = Fehlerzahl(l, 0),
            [Adminbereich.Tickets] = Tickets(l).Count(t => t.IstOffen && t.WartetAufTeam), [Adminbereich.Antraege] = Antraege(l),
            [Adminbereich.Auffaellig] = Auffaelliges.Faelle(l).Count(f => f.Stand == Auffaelligstand.Offen),
            [Adminbereich.BetaTester] = l.Sammlung("betabewerbungen").Count(o => (int?)o["status"] == 0),
        };
        return [.. Adminbereiche.Alle.Where(b => b.Bereich != Adminbereich.Dashboard).Select(b => wartet.TryGetValue(b.Bereich, out var zahl)
            ? new Adminkachel(b.Bereich, zahl, b.Erklaerung, zahl > 0 ? Eingangsregeln.Ton(b.Bereich) : Kachelton.Ruhig)
            : new Adminkachel(b.Bereich, null, b.Erklaerung, Kachelton.Ruhig))];
    }

    /// <summary>Die Fassung dieses Dienstes, in der Form, in der die App ihre eigene meldet.</summary>
    private static readonly string Fassung = typeof(Admin).Assembly.GetName().Version is { } v ? $"{v.Major}.{v.Minor}.{v.Build}" : "";

    private static int InDerApp(Lager l) => l.Sitzungen.Select(s => s.NutzerId).Distinct().Count();

    /// <summary>Die Stände der Fahrer im Spiel, wie api/fahrt/stand sie ablegt.</summary>
    private static List<Fahrt.Fahrerstand> Staende(Lager l) => [.. l.Sammlung("fahrerstaende").Select(o => o.Als<Fahrt.Fahrerstand>())];

    /// <summary>Die Fahrten, die nicht im Papierkorb liegen, mit dem Namen ihrer Firma.</summary>
    private static IEnumerable<(JobRow Zeile, string Spedition)> Fahrten(Lager l) => l.Sammlung("fahrten").Where(o => o["_geloescht"] is null)
        .Select(o => (o.Als<JobRow>(), l.Firmen.FirstOrDefault(f => f.Id == (int?)o[Lager.Firmenfeld])?.Name ?? ""));

    /// <summary>Laufende Fahrten, die länger als Lageregeln.LiegtAb offen stehen, die ältesten zuerst.</summary>
    private static IEnumerable<(JobRow Zeile, string Spedition)> Liegt(Lager l) => Fahrten(l)
        .Where(f => f.Zeile.Status == JobStatus.Laeuft && DateTime.UtcNow - f.Zeile.StartedAt > Lageregeln.LiegtAb).OrderBy(f => f.Zeile.StartedAt);

    private static IEnumerable<int> Antwortende(Lager l, int umfrage) =>
        l.Sammlung("umfragewerte").Where(w => (int?)w["_umfrage"] == umfrage).Select(w => (int)w["userId"]!).Distinct();

    public static Benutzerzeile Zeile(Lager l, Nutzer n) => new()
    {
        Id = n.Id, Name = n.Name, AvatarUrl = n.AvatarUrl, Spedition = l.AktiveFirma(n)?.Name, Systemrolle = n.Systemrolle,
        Gesperrt = (bool?)l.Akte(n.Id)["gesperrt"] ?? false, Online = l.Sitzungen.Any(s => s.NutzerId == n.Id),
        Zuletzt = (DateTime?)l.Akte(n.Id)["zuletztDa"],
    };

    private static Systemrollenzeile Rollenzeile(Lager l, Nutzer n) => new()
    {
        UserId = n.Id, Name = n.Name, AvatarUrl = n.AvatarUrl, Rolle = n.Systemrolle, Spedition = l.AktiveFirma(n)?.Name,
        RolleSeit = (DateTime?)l.Akte(n.Id)["rolleSeit"], RolleVon = (string?)l.Akte(n.Id)["rolleVon"], Zuletzt = (DateTime?)l.Akte(n.Id)["zuletztDa"],
    };

    /// <summary>
    /// Der Verlauf der Akte, das Neueste zuerst (Aktenregeln.Verlaufzahl): was das Team am Konto geändert hat (Adminprotokoll unter
    /// "benutzer"), und seine Fahrten, abgeliefert grün, abgebrochen rot, laufend cyan.
    /// </summary>
    private static Akteneintrag[] Verlauf(Lager l, int nutzer, List<JsonObject> fahrten) => [.. l.Alle<Protokolleintrag>("adminprotokoll",
            o => (string?)o["tabelle"] == "benutzer" && (int?)o["eintragId"] == nutzer)
        .Select(e => new Akteneintrag { Text = $"{e.Aenderung}, von {e.Wer}", Zeitpunkt = e.Zeitpunkt, Farbe = e.Spalte == "gesperrt" && e.Nachher == "True" ? Aktenfarbe.Rot : Aktenfarbe.Gelb })
        .Concat(fahrten.Select(o => o.Als<JobRow>()).Select(j => new Akteneintrag
        {
            Text = $"Fahrt {j.Id}, {j.CargoName}: " + (Fahrtenregeln.Endtext((int)j.Status, j.DestinationCity) ?? Fahrtenregeln.Starttext(j.SourceCity)),
            Zeitpunkt = j.FinishedAt ?? j.StartedAt,
            Farbe = j.Status switch { JobStatus.Abgeschlossen => Aktenfarbe.Gruen, JobStatus.Abgebrochen => Aktenfarbe.Rot, _ => Aktenfarbe.Cyan },
        }))
        .OrderByDescending(e => e.Zeitpunkt).Take(Aktenregeln.Verlaufzahl)];

    private static Benutzersteckbrief Steckbrief(Lager l, Nutzer n)
    {
        var akte = l.Akte(n.Id);
        var firma = l.AktiveFirma(n);
        var sitzung = l.Sitzungsnutzer(n);
        var fahrten = l.Sammlung("fahrten").Where(o => (int?)o["userId"] == n.Id).ToList();
        var overlay = Postfach.Overlaystand(l, n.Id);
        var wechsel = l.Rollenwechsel.LastOrDefault(w => w.NutzerId == n.Id);
        var dabei = l.Mitglieder.Where(m => m.NutzerId == n.Id).Select(m => m.DabeiSeit).DefaultIfEmpty(DateTime.UtcNow).Min();
        return new Benutzersteckbrief
        {
            Id = n.Id, Name = n.Name, AvatarUrl = n.AvatarUrl, SteamId = n.SteamId, Spedition = firma?.Name, SpeditionId = firma?.Id,
            // Dabei seit dem ersten Eintritt in eine Firma, wie die Kontotage der Betatester (Postfach.Voraussetzung);
            // zuletzt gesehen bei seinem letzten Aufruf (Rahmen: zuletztDa), ohne den bei seiner letzten Fahrt.
            Angemeldet = dabei,
            Zuletzt = (DateTime?)akte["zuletztDa"] ?? fahrten.Select(o => (DateTime?)o["finishedAt"] ?? (DateTime?)o["startedAt"] ?? dabei).DefaultIfEmpty(dabei).Max(),
            Rolle = sitzung.RoleName, Systemrolle = n.Systemrolle, Rechte = sitzung.Permissions,
            Gesperrt = (bool?)akte["gesperrt"] ?? false, SperrGrund = (string?)akte["sperrGrund"], SperrBis = (DateTime?)akte["sperrBis"],
            GesperrtVon = (string?)akte["gesperrtVon"], Zweitfenster = (bool?)akte["zweitfenster"] ?? false, AppVersion = (string?)akte["fassung"],
            Fahrten = fahrten.Count, OffeneFahrten = fahrten.Count(o => (int?)o["status"] == 0), AbgebrocheneFahrten = fahrten.Count(o => (int?)o["status"] == 2),
            GefahreneKm = (long)fahrten.Sum(o => (double?)o["actualDistanceKm"] ?? 0),
            Overlaystatus = overlay.Status, OverlayProbeBis = overlay.ProbeBisAm, OverlayGueltigBis = overlay.GueltigBisAm,
            Online = l.Sitzungen.Any(s => s.NutzerId == n.Id), AufOpenBeta = (bool?)akte["openBeta"] ?? false,
            // Die aktuelle Fassung seines Kanals: wer auf der Open Beta ist, misst sich an der Beta, wie Updateuebersichtregeln es tut.
            AktuelleFassung = ((bool?)akte["openBeta"] == true ? l.Vorabupdate ?? l.Update : l.Update)?.Version ?? "",
            HandyFreigabe = n.HandyFreigegeben, HandyGeraet = n.Handy, HandyProbeBis = n.HandyProbeBisAm,
            Rollenwechsel = wechsel is null ? null : new Rollenwechselanfrage
                { Id = wechsel.Id, UserId = n.Id, Name = n.Name, NeueRolle = l.Rollen.FirstOrDefault(r => r.Id == wechsel.RolleId)?.Name ?? "", Grund = wechsel.Grund, AngefragtVon = wechsel.Von, AngefragtAm = wechsel.Am },
            OffeneTickets = l.Alle<Ticket>("tickets", o => (int?)o["userId"] == n.Id).Where(t => t.IstOffen)
                .Select(t => new Steckbriefticket { Id = t.Id, Betreff = t.Betreff }).ToArray(),
            Teamnotizen = akte["teamnotizen"]?.Deserialize<Teamnotiz[]>(Lager.Json) ?? [],
            // Seine Führerscheine, wie api/fuehrerschein sie führt; die Akte prüft den knappsten (Aktenregeln.KnappsterSchein).
            Fuehrerscheine = [.. l.Sammlung("fuehrerscheine").Where(o => (int?)o["_nutzer"] == n.Id).Select(o => o.Als<Fuehrerschein>())],
            // Sein Bot-Verdacht (Auffaelliges.Kontonote) mit seinem Gerät und den Konten darauf; ohne Verdacht keine Bot-Prüfung.
            Bot = l.Zeile("botverdacht", "userId", n.Id)?.Als<Botverdachtzeile>() is { } bot ? new Botzusammenfassung
            {
                Punkte = bot.Punkte, Stand = bot.Stand, Gruende = bot.Gruende, Geraete = n.Geraet is null ? 0 : 1,
                Konten = n.Geraet is null ? 0 : l.Nutzer.Count(m => m.Geraet == n.Geraet),
            } : null,
            Verwarnungen = akte["verwarnungen"]?.Deserialize<Verwarnung[]>(Lager.Json) ?? [],
            Verlauf = Verlauf(l, n.Id, fahrten),
            // Seine Meldungen der letzten Aktenregeln.Logtage Tage je Bereich und Aktion, die jüngste zuerst.
            Ereignislogs = [.. Adminbetrieb.Fehlerzeilen(l).Where(f => f.UserId == n.Id && f.Zeitpunkt > DateTime.UtcNow.AddDays(-Aktenregeln.Logtage))
                .GroupBy(f => (f.Bereich, f.Aktion)).Select(h => new Aktenlog { Bereich = h.Key.Bereich, Aktion = h.Key.Aktion, Anzahl = h.Count(), Zuletzt = h.Max(f => f.Zeitpunkt) })
                .OrderByDescending(a => a.Zuletzt)],
            // Die LKW, die der Fuhrpark seiner Spedition ihm zugewiesen hat.
            Lkw = firma is null ? [] : [.. l.Liste<MibeNix.Contracts.Niederlassungen.Niederlassungszeile>("niederlassungen", firma.Id)
                .SelectMany(z => z.Lkws ?? []).Where(f => f.FahrerId == n.Id).Select(f => new ZugewiesenerLkw
                    { Spiel = f.Spiel, Marke = f.Marke, Modell = f.Modell, Eigenname = f.Eigenname, Kennzeichen = f.Kennzeichen ?? "", IstMiete = f.IstMiete })],
        };
    }
}
