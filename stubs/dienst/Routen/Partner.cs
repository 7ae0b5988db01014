// Stand-in for the program's web service: partnerships, shared tours and the job agency
// (api/partnerschaften/*, api/spedition/partner/*, api/jobagentur/*).
using MibeNix.Contracts.Companies;
using System.Text.Json;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Sammlungen: "partnerschaften" (<see cref="Bund"/>), "partnernachrichten" (Partnernachricht, Absender unter "von"),
/// "geteilt" (GeteilteTour aus Sicht des Gebers), "kibewerber" (die eingestellten Kibewerber des Tages), "kifahrer" (Kifahrer).
/// </summary>
public static class Partner
{
    public static void Melde(WebApplication app)
    {
        app.MapGet("api/partnerschaften", (Ich ich) => Lage(ich));

        app.MapGet("api/partnerschaften/suche", (string? q, Ich ich) =>
        {
            var firma = ich.MeineFirma;
            var belegt = Buende(ich.Lager, firma.Id).Select(b => b.Andere(firma.Id)).ToHashSet();
            return ich.Lager.Firmen.Where(f => f.Id != firma.Id && f.Art == firma.Art && !belegt.Contains(f.Id)
                                               && (f.Name.Contains(q ?? "", StringComparison.OrdinalIgnoreCase) || f.Tag.Contains(q ?? "", StringComparison.OrdinalIgnoreCase)))
                .Select(f => Firmen.Zusammenfassung(ich.Lager, f)).ToArray();
        });

        app.MapPost("api/partnerschaften", (Partnerwunsch w, Ich ich, Melder melder) =>
        {
            var firma = ich.MeineFirma;
            var ziel = ich.Lager.FirmaMit(w.SpeditionId);
            // Abgewiesen mit den Wörtern, die die Seite kennt: die eigene Firma, eine laufende Anfrage, eine bestehende Partnerschaft.
            if (ziel.Id == firma.Id) throw Fehler.Ungueltig("eigene_spedition");
            if (Buende(ich.Lager, firma.Id).FirstOrDefault(b => b.Andere(firma.Id) == ziel.Id) is { } da)
                throw Fehler.Ungueltig(da.Seit is null ? "schon_gefragt" : "schon_partner");
            var bund = ich.Lager.Neu("partnerschaften", new Bund { A = firma.Id, B = ziel.Id, Nachricht = w.Nachricht, Gestellt = DateTime.UtcNow }, null);
            Melde(melder, bund);
            return Results.NoContent();
        });

        app.MapPost("api/partnerschaften/{id:int}/annehmen", (int id, Ich ich, Melder melder) =>
            Aendere(ich, melder, id, b => b.B == ich.FirmaId && b.Seit is null, b => b.Seit = DateTime.UtcNow));

        app.MapPost("api/partnerschaften/{id:int}/ablehnen", (int id, Ich ich, Melder melder) => Loese(ich, melder, id, nurAnfrage: true));

        app.MapDelete("api/partnerschaften/{id:int}", (int id, Ich ich, Melder melder) => Loese(ich, melder, id, nurAnfrage: false));

        app.MapPost("api/partnerschaften/{id:int}/karte", (int id, Kartenfreigabe f, Ich ich, Melder melder) =>
            Aendere(ich, melder, id, b => b.Seit is not null, b =>
            {
                if (b.A == ich.FirmaId) b.KarteA = f.Frei;
                else b.KarteB = f.Frei;
            }));

        // Anteil am Gewinn: einer schlägt vor, der andere nimmt an oder lehnt ab.
        app.MapPost("api/spedition/partner/{id:int}/{schritt}", async (int id, string schritt, HttpRequest anfrage, Ich ich, Melder melder) =>
        {
            // Der Client schickt den Vorschlag gestückelt (ohne Länge); die übrigen Schritte kommen ohne Inhalt.
            var prozent = anfrage.HasJsonContentType() ? (await anfrage.ReadFromJsonAsync<Anteilwunsch>(Lager.Json))?.Prozent ?? 0 : 0;
            var firma = ich.MeineFirma.Id;
            // Ein Satz nach Partneranteilregeln: 1 bis 10 %, mit den Sätzen der übrigen Partnerschaften jeder der beiden Firmen
            // höchstens HoechsteSumme; angenommen wird nur der Vorschlag, den der Annehmende gesehen hat.
            void Pruefe(Bund b, int satz)
            {
                int Uebrige(int f) => Buende(ich.Lager, f).Where(x => x.Id != b.Id && x.Seit is not null).Sum(x => x.Anteil);
                if (!Partneranteilregeln.SummePasst(Uebrige(firma), satz)) throw Fehler.Ungueltig("summe_eigene");
                if (!Partneranteilregeln.SummePasst(Uebrige(b.Andere(firma)), satz)) throw Fehler.Ungueltig("summe_partner");
            }
            return Aendere(ich, melder, id, b => b.Seit is not null, b =>
            {
                switch (schritt)
                {
                    case "vorschlagen":
                        if (!Partneranteilregeln.SatzTaugt(prozent)) throw Fehler.Ungueltig("satz_ungueltig",
                            $"Der Satz muss eine ganze Zahl von {Partneranteilregeln.KleinsterSatz} bis {Partneranteilregeln.GroessterSatz} sein.");
                        if (b.VorschlagVon is not null) throw Fehler.Ungueltig("vorschlag_offen");
                        if (prozent == b.Anteil) throw Fehler.Ungueltig("schon_vereinbart");
                        Pruefe(b, prozent);
                        (b.Vorschlag, b.VorschlagVon) = (prozent, firma); break;
                    case "annehmen":
                        if (b.VorschlagVon is not { } von || von == firma || prozent != b.Vorschlag) throw Fehler.Ungueltig("anteil_geaendert");
                        Pruefe(b, b.Vorschlag);
                        (b.Anteil, b.Vorschlag, b.VorschlagVon) = (b.Vorschlag, 0, null); break;
                    case "ablehnen" or "zurueckziehen": (b.Vorschlag, b.VorschlagVon) = (0, null); break;
                    case "beenden": (b.Anteil, b.Vorschlag, b.VorschlagVon) = (0, 0, null); break;
                    default: throw Fehler.Ungueltig("schritt");
                }
            });
        });

        app.MapGet("api/partnerschaften/{id:int}/nachrichten", (int id, Ich ich) => Briefe(ich, Von(ich, id)));

        app.MapPost("api/partnerschaften/{id:int}/nachrichten", (int id, Partnernachrichtwunsch w, Ich ich, Melder melder) =>
        {
            var bund = Von(ich, id);
            if (w.Text.Trim().Length == 0) throw Fehler.Ungueltig("leer");
            ich.Lager.Neu("partnernachrichten", new Partnernachricht(0, id, ich.MeineFirma.Name, ich.Nutzer.Name, false, w.Text.Trim(), DateTime.UtcNow), null);
            ich.Lager.Sammlung("partnernachrichten").Last()["von"] = ich.FirmaId;
            melder.AnFirma(bund.A, "PartnergespraechGeaendert", id);
            melder.AnFirma(bund.B, "PartnergespraechGeaendert", id);
            return Briefe(ich, bund);
        });

        // — Geteilte Touren —

        app.MapGet("api/partnerschaften/geteilt", (Ich ich) =>
        {
            var touren = ich.Lager.Liste<GeteilteTour>("geteilt", null);
            var firma = ich.MeineFirma.Id;
            return new Teilenlage(Buende(ich.Lager, firma).Any(b => b.Seit is not null),
                touren.Where(t => t.AnCompanyId == firma).Select(t => t with { Eingehend = true }).ToArray(),
                touren.Where(t => t.VonCompanyId == firma).Select(t => t with { Eingehend = false }).ToArray());
        });

        app.MapGet("api/partnerschaften/teilbar", (Ich ich) => Dispo.Liste(ich.Lager, ich.MeineFirma.Id)
            .Where(a => a.Zustand == Fahrauftragszustand.Offen)
            .Select(a => new Teilquelle(a.Id, null, $"{a.Fracht}: {a.VonStadt} → {a.NachStadt}", Teilart.Tour))
            .Concat(Frachtmarkt(ich).Select(a => new Teilquelle(null, a.Id, $"{a.Fracht}: {a.VonStadt} → {a.NachStadt}", Teilart.Frachtmarkt)))
            .Concat(Niederlassungen.Meine(ich).SelectMany(n => n.AlleFahrzeuge).Select(f => new Teilquelle(null, null,
                $"{f.Marke} {f.Modell} {f.Kennzeichen}".Trim(), f.IstAnhaenger ? Teilart.Trailer : Teilart.Lkw, f.Id)))
            .ToArray());

        app.MapGet("api/partnerschaften/{id:int}/fahrer", (int id, Ich ich) =>
        {
            var partner = Von(ich, id).Andere(ich.MeineFirma.Id);
            return ich.Lager.Mitglieder.Where(m => m.FirmaId == partner)
                .Select(m => new GeteilterFahrer(m.NutzerId, ich.Lager.NutzerMit(m.NutzerId).Name)).ToArray();
        });

        app.MapPost("api/partnerschaften/geteilt", (Teilanfrage a, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            var firma = ich.MeineFirma;
            var bund = Von(ich, a.PartnerschaftId);
            if (bund.Seit is null) throw Fehler.Verboten();
            var an = l.FirmaMit(bund.Andere(firma.Id));
            var titel = a.FahrauftragId is { } auftrag && Dispo.Liste(l, firma.Id).FirstOrDefault(x => x.Id == auftrag) is { } fa
                ? $"{fa.Fracht}: {fa.VonStadt} → {fa.NachStadt}"
                : a.AngebotId is { } angebot && Frachtmarkt(ich).FirstOrDefault(x => x.Id == angebot) is { } fm
                ? $"{fm.Fracht}: {fm.VonStadt} → {fm.NachStadt}"
                : Niederlassungen.Meine(ich).SelectMany(n => n.AlleFahrzeuge).FirstOrDefault(f => f.Id == (a.AnhaengerId ?? a.LkwId)) is { } f
                    ? $"{f.Marke} {f.Modell}" : a.Art.ToString();
            var tour = l.Neu("geteilt", new GeteilteTour(0, bund.Id, firma.Id, firma.Name, an.Id, an.Name, a.Art, Teilstand.Angeboten, titel,
                a.AnteilPartnerProzent, a.SchadenZahlt,
                a.FahrerIds.Select(i => new GeteilterFahrer(i, l.NutzerMit(i).Name)).ToArray(), null, "", DateTime.UtcNow, null, false), null);
            Geteilt(melder, tour);
            return tour;
        });

        app.MapPost("api/partnerschaften/geteilt/{id:int}/annehmen", (int id, Teilantwort antwort, Ich ich, Melder melder) =>
            Entscheide(ich, melder, id, eingehend: true, t => t with
            {
                Stand = Teilstand.Angenommen, FahrerId = antwort.FahrerId,
                FahrerName = antwort.FahrerId is { } f ? ich.Lager.NutzerMit(f).Name : "", Entschieden = DateTime.UtcNow, Eingehend = true,
            }));

        app.MapPost("api/partnerschaften/geteilt/{id:int}/ablehnen", (int id, Ich ich, Melder melder) =>
        {
            Entscheide(ich, melder, id, eingehend: true, t => t with { Stand = Teilstand.Abgelehnt, Entschieden = DateTime.UtcNow });
            return Results.NoContent();
        });

        app.MapPost("api/partnerschaften/geteilt/{id:int}/zurueckziehen", (int id, Ich ich, Melder melder) =>
        {
            Entscheide(ich, melder, id, eingehend: false, t => t with { Stand = Teilstand.Zurueckgezogen, Entschieden = DateTime.UtcNow });
            return Results.NoContent();
        });

        // — Jobagentur: KI-Fahrer —

        app.MapGet("api/jobagentur", (Ich ich) => Jobagentur(ich));

        app.MapPost("api/jobagentur/einstellen", (Einstellungswunsch w, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            var firma = ich.MeineFirma;
            if (l.Eintrag<Kibewerber>("kibewerber", w.BewerberId, firma.Id) is not null) throw Fehler.Ungueltig("schon_eingestellt");
            var bewerber = Tagesbewerber(ich).FirstOrDefault(b => b.Id == w.BewerberId) ?? throw Fehler.NichtDa();
            var gebuehr = Geld.Cents(Jobagenturregeln.Vermittlungsgebuehr);
            Geld.Deckt(l, Geld.Firmenkonto(firma.Id), Waehrung.Ets2, gebuehr);
            l.Neu("kibewerber", bewerber, firma.Id);
            Geld.BucheFirma(l, melder, firma.Id, Waehrung.Ets2, -gebuehr,
                "Vermittlung " + bewerber.Name, ich.Nutzer.Name);
            var nutzer = l.NeuerNutzer("", bewerber.Name);
            nutzer.Eingerichtet = true;
            var start = l.Rollen.Where(r => r.FirmaId == firma.Id).OrderBy(r => !r.IstStandard).First();
            l.Mitglieder.Add(new Mitglied { NutzerId = nutzer.Id, FirmaId = firma.Id, RolleId = start.Id });
            l.Neu("kifahrer", new Kifahrer(nutzer.Id, bewerber.Name, bewerber.Erfahrung, bewerber.Schadensneigung, bewerber.Monatsbrutto,
                "", false, "", null), firma.Id);
            melder.FahrerGeaendert(firma.Id);
            melder.AnFirma(firma.Id, "DispoGeaendert");
            return Jobagentur(ich);
        });

        app.MapDelete("api/jobagentur/fahrer/{userId:int}", (int userId, Ich ich, Melder melder) =>
        {
            var l = ich.Lager;
            var firma = ich.MeineFirma;
            var eintrag = l.Eintraege("kifahrer", firma.Id).FirstOrDefault(o => (int?)o["userId"] == userId) ?? throw Fehler.NichtDa();
            l.Sammlung("kifahrer").Remove(eintrag);
            l.Mitglieder.RemoveAll(m => m.FirmaId == firma.Id && m.NutzerId == userId);
            Personal.Freigeben(l, firma.Id, userId);
            melder.FahrerGeaendert(firma.Id);
            melder.AnFirma(firma.Id, "DispoGeaendert");
            return Results.NoContent();
        });
    }

    /// <summary>Eine Partnerschaft zweier Firmen: A fragte an, B antwortet; ohne Seit ist sie noch eine Anfrage.</summary>
    public sealed class Bund
    {
        public int Id { get; set; }
        public int A { get; set; }
        public int B { get; set; }
        public string Nachricht { get; set; } = "";
        public DateTime Gestellt { get; set; }
        public DateTime? Seit { get; set; }
        public bool KarteA { get; set; }
        public bool KarteB { get; set; }
        public int Anteil { get; set; }
        public int Vorschlag { get; set; }
        public int? VorschlagVon { get; set; }

        public int Andere(int firma) => firma == A ? B : A;
    }

    /// <summary>Die bestehenden Partnerschaften der Firma, aus ihrer Sicht.</summary>
    public static Partnerzeile[] Partnerschaften(Lager l, int firma) => Buende(l, firma).Where(b => b.Seit is not null).Select(b =>
    {
        var andere = l.FirmaMit(b.Andere(firma));
        return new Partnerzeile(b.Id, andere.Id, andere.Name, andere.Tag, l.Mitglieder.Count(m => m.FirmaId == andere.Id), b.Seit!.Value,
            firma == b.A ? b.KarteA : b.KarteB, firma == b.A ? b.KarteB : b.KarteA, andere.LogoUrl, b.Anteil, b.Vorschlag, b.VorschlagVon == firma);
    }).ToArray();

    /// <summary>
    /// Der Partneranteil einer Ablieferung (Partneranteilregeln): zählt die Fahrt (kein KI-Fahrer, keine angenommene geteilte Tour
    /// des Fahrers mit ihrem Titel, Netto über 0), gibt die Firma jedem Partner den vereinbarten Satz vom Netto ab, auf beiden Kassen
    /// als Buchungsart mit dem Zweck der Regeln.
    /// </summary>
    public static void Anteile(Lager l, Melder melder, int firma, MibeNix.Contracts.Jobs.JobRow zeile)
    {
        var strecke = $"{zeile.SourceCity} → {zeile.DestinationCity}";
        var ki = l.Eintraege("kifahrer", firma).Any(o => (int?)o["userId"] == zeile.UserId);
        var geteilt = l.Liste<GeteilteTour>("geteilt", null).Any(t => t.Stand == Teilstand.Angenommen && t.FahrerId == zeile.UserId
            && t.Titel == $"{zeile.CargoName}: {strecke}");
        if (!Partneranteilregeln.FahrtZaehlt(ki, zeile.Nettoerloes, geteilt)) return;
        var ziele = Buende(l, firma).Where(b => b.Seit is not null && b.Anteil > 0)
            .Select(b => new Anteilsziel(b.Id, b.Andere(firma), l.FirmaMit(b.Andere(firma)).Name, b.Anteil));
        foreach (var abgabe in Partneranteilregeln.Verteile(Geld.Cents(zeile.Nettoerloes), ziele).Abgaben)
        {
            var zweck = Partneranteilregeln.Zweck(abgabe.Ziel.Name, abgabe.Ziel.Prozent, strecke);
            Geld.BucheFirma(l, melder, firma, Auftraege.Spiel(zeile.Game), -abgabe.Cents, zweck, abgabe.Ziel.Name, Partneranteilregeln.Buchungsart);
            Geld.BucheFirma(l, melder, abgabe.Ziel.Firma, Auftraege.Spiel(zeile.Game), abgabe.Cents, zweck, l.FirmaMit(firma).Name,
                Partneranteilregeln.Buchungsart);
        }
    }

    /// <summary>Eine aufgelöste Firma hat keine Partnerschaften und Anfragen mehr; ihre Partner hören es.</summary>
    public static void Aufgeloest(Lager l, Melder melder, int firma)
    {
        foreach (var bund in Buende(l, firma).ToArray())
        {
            l.Entferne("partnerschaften", bund.Id, null);
            l.Sammlung("partnernachrichten").RemoveAll(o => (int?)o["partnerschaftId"] == bund.Id);
            Melde(melder, bund);
        }
    }

    private static IEnumerable<Bund> Buende(Lager l, int firma) =>
        l.Liste<Bund>("partnerschaften", null).Where(b => b.A == firma || b.B == firma);

    private static Bund Von(Ich ich, int id) =>
        Buende(ich.Lager, ich.MeineFirma.Id).FirstOrDefault(b => b.Id == id) ?? throw Fehler.NichtDa();

    private static Partnerlage Lage(Ich ich)
    {
        var l = ich.Lager;
        var firma = ich.MeineFirma.Id;
        Partneranfrage Anfrage(Bund b)
        {
            var andere = l.FirmaMit(b.Andere(firma));
            return new Partneranfrage(b.Id, andere.Id, andere.Name, andere.Tag, l.Mitglieder.Count(m => m.FirmaId == andere.Id),
                b.Nachricht, b.Gestellt, andere.LogoUrl);
        }
        var offen = Buende(l, firma).Where(b => b.Seit is null).ToList();
        return new Partnerlage(Partnerschaften(l, firma), offen.Where(b => b.B == firma).Select(Anfrage).ToArray(),
            offen.Where(b => b.A == firma).Select(Anfrage).ToArray());
    }

    private static void Melde(Melder melder, Bund bund)
    {
        melder.AnFirma(bund.A, "PartnergespraechGeaendert", bund.Id);
        melder.AnFirma(bund.B, "PartnergespraechGeaendert", bund.Id);
    }

    private static IResult Aendere(Ich ich, Melder melder, int id, Func<Bund, bool> darf, Action<Bund> wie)
    {
        var bund = Von(ich, id);
        if (!darf(bund)) throw Fehler.Verboten();
        wie(bund);
        ich.Lager.Setze("partnerschaften", id, bund, null);
        Melde(melder, bund);
        return Results.NoContent();
    }

    private static IResult Loese(Ich ich, Melder melder, int id, bool nurAnfrage)
    {
        var bund = Von(ich, id);
        if (nurAnfrage && bund.Seit is not null) throw Fehler.Verboten();
        ich.Lager.Entferne("partnerschaften", id, null);
        ich.Lager.Sammlung("partnernachrichten").RemoveAll(o => (int?)o["partnerschaftId"] == id);
        Melde(melder, bund);
        return Results.NoContent();
    }

    private static Partnernachricht[] Briefe(Ich ich, Bund bund) => ich.Lager.Sammlung("partnernachrichten")
        .Where(o => (int?)o["partnerschaftId"] == bund.Id)
        .Select(o => o.Deserialize<Partnernachricht>(Lager.Json)! with { VonUns = (int?)o["von"] == ich.FirmaId })
        .OrderBy(n => n.Geschrieben).ToArray();

    private static void Geteilt(Melder melder, GeteilteTour tour)
    {
        melder.AnFirma(tour.VonCompanyId, "GeteiltGeaendert");
        melder.AnFirma(tour.AnCompanyId, "GeteiltGeaendert");
    }

    private static GeteilteTour Entscheide(Ich ich, Melder melder, int id, bool eingehend, Func<GeteilteTour, GeteilteTour> wie)
    {
        var tour = ich.Lager.Eintrag<GeteilteTour>("geteilt", id, null);
        if (tour is null || (eingehend ? tour.AnCompanyId : tour.VonCompanyId) != ich.MeineFirma.Id) throw Fehler.NichtDa();
        if (tour.Stand != Teilstand.Angeboten) throw Fehler.Ungueltig("schon_entschieden");
        var neu = ich.Lager.Setze("geteilt", id, wie(tour) with { Eingehend = false }, null);
        Geteilt(melder, neu);
        return neu with { Eingehend = eingehend };
    }

    /// <summary>Die gültigen Angebote des Frachtmarkts der Firma (Sammlung "frachtangebote"), wie die Dispo sie zeigt.</summary>
    private static IEnumerable<Frachtangebot> Frachtmarkt(Ich ich) =>
        ich.Lager.Liste<Frachtangebot>("frachtangebote", ich.FirmaId).Where(a => a.GueltigBis > DateTime.UtcNow);

    /// <summary>Die KI-Fahrer mit dem LKW, der ihnen im Fuhrpark zugewiesen ist, und ihren abgelieferten Touren.</summary>
    private static Jobagenturblatt Jobagentur(Ich ich)
    {
        var firma = ich.MeineFirma;
        var lkw = Niederlassungen.Meine(ich).SelectMany(n => n.Lkws ?? []).ToArray();
        var touren = ich.Lager.Liste<MibeNix.Contracts.Jobs.JobRow>(Auftraege.Fahrten, firma.Id)
            .Where(j => j.Status == MibeNix.Contracts.Jobs.JobStatus.Abgeschlossen).ToArray();
        return new Jobagenturblatt(Tagesbewerber(ich), ich.Lager.Liste<Kifahrer>("kifahrer", firma.Id)
                .Select(k => k with
                {
                    Fahrzeug = lkw.FirstOrDefault(f => f.FahrerId == k.UserId) is { } f ? $"{f.Marke} {f.Modell} {f.Kennzeichen}".Trim() : "",
                    Touren = touren.Count(j => j.UserId == k.UserId),
                }).ToArray(),
            Niederlassungen.Guthaben(ich.Lager, firma.Id, 0), KiGesperrt(ich));
    }

    /// <summary>Von Jobagenturregeln.EchteFahrerGrenze echten Mitgliedern (ohne KI-Fahrer) an stellt die Jobagentur keinen mehr ein.</summary>
    private static bool KiGesperrt(Ich ich) => Jobagenturregeln.KiGesperrt(
        ich.Lager.Mitglieder.Count(m => m.FirmaId == ich.MeineFirma.Id) - ich.Lager.Eintraege("kifahrer", ich.MeineFirma.Id).Count());

    /// <summary>
    /// Die Bewerber des Tages nach Jobagenturregeln.Tagesbewerber, je Tag durchgezählt; wen die Firma schon eingestellt hat
    /// ("kibewerber"), fehlt, und gesperrt (KiGesperrt) steht keiner da.
    /// </summary>
    private static Kibewerber[] Tagesbewerber(Ich ich)
    {
        var tag = DateOnly.FromDateTime(DateTime.UtcNow);
        if (KiGesperrt(ich)) return [];
        return Jobagenturregeln.Tagesbewerber(ich.MeineFirma.Id, tag).Select((b, i) => b with { Id = tag.DayNumber * Jobagenturregeln.BewerberJeTag + i + 1 })
            .Where(b => ich.Lager.Eintrag<Kibewerber>("kibewerber", b.Id, ich.MeineFirma.Id) is null).ToArray();
    }

    private sealed record Teilenlage(bool Aktiv, GeteilteTour[] Eingehend, GeteilteTour[] Ausgehend);

    private sealed record Teilantwort(int? FahrerId);
}
