// Stand-in for the program's web service: the jobs that the program reports (api/jobs/*), the driving events
// (api/fahrtereignisse) and the driver's rating (api/fahrerbewertung).
using System.Text.Json;
using System.Text.Json.Nodes;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Stubs.Dienst.Routen;

/// <summary>
/// Fahrten liegen in der Sammlung "fahrten" (JobRow) mit ihrer Firma; neben der Zeile trägt ein Eintrag
/// "_stil" (Bewertungsfahrt), "_protokoll" (Ablieferprotokoll), "_bussgelder", "_ohneLicht", "_abgerechnetAm" und "_abgerechnetVon".
/// Eine Ablieferung bucht den Nettoerlös auf die Kasse der Firma und davon die Partneranteile (Partner.Anteile).
/// </summary>
public static class Auftraege
{
    public const string Fahrten = "fahrten";

    public static void Melde(WebApplication app)
    {
        app.MapGet("api/jobs", (int spiel, DateTime? von, DateTime? bis, bool? nurOffene, int? ab, int? menge, Ich ich) =>
        {
            var alle = ich.Lager.Liste<JobRow>(Fahrten, ich.MeineFirma.Id);
            var treffer = alle.Where(j => (int)j.Game == spiel && (von is null || j.StartedAt >= von.Value.ToUniversalTime())
                                          && (bis is null || j.StartedAt < bis.Value.ToUniversalTime())
                                          && (nurOffene != true || j.Status != JobStatus.Abgebrochen && !j.IsSettled))
                .OrderByDescending(j => j.StartedAt).ToArray();
            return new Auftragsseite(treffer.Skip(ab ?? 0).Take(menge ?? 40).ToArray(), treffer.Length,
                alle.Count(j => (int)j.Game == spiel && j.Abrechenbar), alle.Count(j => (int)j.Game != spiel && j.Abrechenbar));
        });

        app.MapGet("api/jobs/laufend", (Ich ich) => Rahmen.Optional(ich.Lager.Liste<JobRow>(Fahrten, null)
            .Where(j => j.UserId == ich.Nutzer.Id && j.Status == JobStatus.Laeuft).MaxBy(j => j.Id) is { } j
            ? new LaufenderAuftrag(j.Id, j.CargoName, j.SourceCity, j.DestinationCity, j.PlannedDistanceKm, j.CargoMassKg, (int)j.Game,
                j.IsPaused, j.CargoDamagePercent)
            : null));

        app.Eintrag<JobRow>("api/jobs/{id:int}", Fahrten);

        app.MapDelete("api/jobs/{id:int}", (int id, Ich ich, Melder melder) =>
        {
            var (o, zeile) = Fahrt(ich, id);
            if (!zeile.Loeschbar) throw Fehler.Ungueltig("nicht_loeschbar", "Dieser Auftrag lässt sich nicht löschen.");
            ich.Lager.Sammlung(Fahrten).Remove(o);
            Geaendert(melder, o, zaehler: true);
            return Results.NoContent();
        });

        app.MapPost("api/jobs/{id:int}/abrechnen", (int id, Ich ich, Melder melder) =>
        {
            var (o, zeile) = Fahrt(ich, id);
            if (!zeile.Abrechenbar) throw Fehler.Ungueltig("nicht_abrechenbar", "Dieser Auftrag lässt sich nicht abrechnen.");
            Schreibe(o, zeile with { IsSettled = true });
            // Wann und von wem, nennt das Adminpanel bei der Fahrt (Adminfahrt.Abrechnungszeile).
            o["_abgerechnetAm"] = DateTime.UtcNow;
            o["_abgerechnetVon"] = ich.Nutzer.Name;
            Geaendert(melder, o, zaehler: true);
            return Results.NoContent();
        });

        app.MapPost("api/jobs/start", (Auftragsstart start, Ich ich, Melder melder) =>
        {
            var firma = start.Busfahrt
                ? ich.Lager.AktiveFirma(ich.Nutzer, Firmenart.Busunternehmen) is { Art: Firmenart.Busunternehmen } bus ? bus : throw Fehler.Ungueltig("no_bus_company")
                : ich.Firma ?? throw Fehler.Ungueltig("no_company");
            Laden.PruefeSchein(ich.Lager, ich.Nutzer.Id, start.Spiel == (int)SpielArt.Ats);
            var zeile = ich.Lager.Neu(Fahrten, new JobRow(0, start.Fracht, start.VonStadt, start.NachStadt, start.VonFirma, start.NachFirma,
                start.GeplantKm, 0, start.Erloes, JobStatus.Laeuft, DateTime.UtcNow, null, start.FrachtKg, 0, 0, start.LkwMarke, start.LkwName,
                false, ich.Nutzer.Name, ich.Nutzer.Id, (SpielArt)start.Spiel)
            {
                Busfahrt = start.Busfahrt, Fahrgaeste = start.Fahrgaeste, EigenerAnhaenger = start.EigenerAnhaenger, TruckMode = start.Fahrzeugart,
            }, firma.Id);
            melder.AnFirma(firma.Id, "AuftragGeaendert");
            // Die Erkennung im Dispoplan (Dispo.Plan) folgt der laufenden Fahrt.
            melder.AnNutzer(ich.Nutzer.Id, "DispoGeaendert");
            return new LaufenderAuftrag(zeile.Id, zeile.CargoName, zeile.SourceCity, zeile.DestinationCity, zeile.PlannedDistanceKm,
                zeile.CargoMassKg, start.Spiel, false);
        });

        app.MapPatch("api/jobs/{id:int}/masse", (int id, Auftragsmasse masse, Ich ich) =>
        {
            var (o, zeile) = Laufend(ich, id);
            Schreibe(o, zeile with { CargoMassKg = masse.FrachtKg });
            return Results.NoContent();
        });

        app.MapPatch("api/jobs/{id:int}/pause", (int id, Auftragspause pause, Ich ich, Melder melder) =>
        {
            var (o, zeile) = Laufend(ich, id);
            Schreibe(o, zeile with { IsPaused = pause.Pausiert });
            Geaendert(melder, o);
            return Results.NoContent();
        });

        app.MapPatch("api/jobs/{id:int}/frachtschaden", (int id, Auftragsschaden schaden, Ich ich) =>
        {
            var (o, zeile) = Laufend(ich, id);
            Schreibe(o, zeile with { CargoDamagePercent = schaden.FrachtSchadenProzent });
            return Results.NoContent();
        });

        app.MapPut("api/jobs/{id:int}/abbruch", (int id, Ich ich, Melder melder) =>
        {
            var (o, zeile) = Laufend(ich, id);
            Schreibe(o, zeile with { Status = JobStatus.Abgebrochen, FinishedAt = DateTime.UtcNow, IsPaused = false });
            Geaendert(melder, o);
            melder.AnNutzer(ich.Nutzer.Id, "DispoGeaendert");
            return Results.NoContent();
        });

        app.MapPut("api/jobs/{id:int}/ende", (int id, Auftragsende ende, Ich ich, Melder melder) =>
        {
            var (o, zeile) = Laufend(ich, id);
            static string Oder(string? neu, string alt) => string.IsNullOrWhiteSpace(neu) ? alt : neu;
            zeile = Schreibe(o, zeile with
            {
                Status = JobStatus.Abgeschlossen, FinishedAt = DateTime.UtcNow, IsPaused = false,
                GrossIncome = ende.Erloes > 0 ? ende.Erloes : zeile.GrossIncome,
                ActualDistanceKm = ende.GefahrenKm, CargoDamagePercent = ende.FrachtSchadenProzent,
                TrailerDamagePercent = ende.AnhaengerSchadenProzent, MaxSpeedKmh = ende.Hoechsttempo,
                CargoMassKg = ende.FrachtKg > 0 ? ende.FrachtKg : zeile.CargoMassKg,
                TruckBrand = Oder(ende.LkwMarke, zeile.TruckBrand), TruckName = Oder(ende.LkwName, zeile.TruckName),
                SourceCity = Oder(ende.VonStadt, zeile.SourceCity), DestinationCity = Oder(ende.NachStadt, zeile.DestinationCity),
                SourceCompany = Oder(ende.VonFirma, zeile.SourceCompany), DestinationCompany = Oder(ende.NachFirma, zeile.DestinationCompany),
                FuelCost = ende.GemesseneSpritkosten ?? zeile.FuelCost, FuelMeasured = ende.GemesseneSpritkosten is not null || zeile.FuelMeasured,
                FerryCost = zeile.FerryCost + (ende.FaehreKosten ?? 0), TrainCost = zeile.TrainCost + (ende.ZugKosten ?? 0),
                AutoPark = ende.Autopark, AutoLoad = ende.Autoload,
                Fahrgaeste = ende.Fahrgaeste ?? zeile.Fahrgaeste, Zufriedenheit = (decimal?)ende.Zufriedenheit,
                VerspaetungMinuten = ende.VerspaetungMinuten,
            });
            o["_stil"] = JsonSerializer.SerializeToNode(new Bewertungsfahrt(ende.GefahrenKm, ende.StilFahrSekunden ?? 0,
                ende.StilZuSchnellSekunden ?? 0, ende.StilVollbremsungen ?? 0, ende.StilLiter, ende.FrachtSchadenProzent,
                (int?)o["_bussgelder"] ?? 0, (int?)o["_ohneLicht"] ?? 0, ende.Autopark, ende.Autoload), Lager.Json);
            if ((int?)o[Lager.Firmenfeld] is { } firma)
            {
                Geld.BucheFirma(ich.Lager, melder, firma, Spiel(zeile.Game), Geld.Cents(zeile.Nettoerloes),
                    $"Auftrag #{zeile.Id}: {zeile.CargoName}, {zeile.SourceCity} → {zeile.DestinationCity}", zeile.DriverName, "JobIncome");
                Partner.Anteile(ich.Lager, melder, firma, zeile);
            }
            // Die Ablieferung ist die Ankunft der Etappe der Dispo, die der Fahrer zwischen den Städten fährt; jede bringt der Firma XP.
            var disponiert = !zeile.Busfahrt && Dispo.Abgeliefert(ich, melder, zeile.SourceCity, zeile.DestinationCity);
            if ((int?)o[Lager.Firmenfeld] is { } xpFirma) Xp(ich.Lager, xpFirma, zeile, disponiert);
            if (!disponiert) melder.AnNutzer(ich.Nutzer.Id, "DispoGeaendert");
            Geaendert(melder, o, zaehler: true);
            Auffaelliges.Pruefe(ich, melder, o, zeile, ende);
            return new Auftragsergebnis(zeile.GrossIncome, zeile.CargoDamagePercent, zeile.TrailerDamagePercent, false, false, false);
        });

        app.MapPost("api/jobs/{id:int}/protokoll", (int id, Ablieferbestaetigung bestaetigung, Ich ich) =>
        {
            var (o, _) = Fahrt(ich, id);
            o["_protokoll"] = JsonSerializer.SerializeToNode(new Ablieferprotokoll(bestaetigung.Punkte, bestaetigung.Bemerkung,
                bestaetigung.Uebersprungen, DateTime.UtcNow, ich.Nutzer.Name), Lager.Json);
            return Results.NoContent();
        });

        app.MapGet("api/jobs/{id:int}/protokoll", (int id, Ich ich) =>
            Rahmen.Optional(Fahrt(ich, id).Eintrag["_protokoll"]?.Deserialize<Ablieferprotokoll>(Lager.Json)));

        // — Bilder einer Fahrt (Sammlung "fahrtbilder", die Datei unter "_datei") —

        app.MapGet("api/jobs/{jobId:int}/bilder", (int jobId, Ich ich) => Bilder(ich, jobId));

        app.MapPost("api/jobs/{jobId:int}/bilder", async (int jobId, HttpRequest anfrage, Ich ich) =>
        {
            var (_, zeile) = Fahrt(ich, jobId);
            if (zeile.IsSettled) throw Beleg("fahrt_zu");
            if (!Fahrtbildregeln.DarfAnhaengen((int)zeile.Status, zeile.IsSettled)) throw Fehler.Ungueltig("nicht_erlaubt");
            var form = await anfrage.ReadFormAsync();
            var datei = form.Files["datei"] ?? throw Beleg("kein_bild");
            if (!Fahrtbildregeln.TypTaugt(datei.FileName)) throw Beleg("bild_falscher_typ");
            if (datei.Length > Fahrtbildregeln.HoechstensBytes) throw Beleg("bild_zu_gross");
            if (Bilder(ich, jobId).Length >= Fahrtbildregeln.HoechstensJeFahrt) throw Beleg("zu_viele_bilder");
            using var inhalt = new MemoryStream();
            await datei.CopyToAsync(inhalt);
            ich.Lager.Neu("fahrtbilder", new Fahrtbild(0, jobId, ich.Nutzer.Id, ich.Nutzer.Name,
                Fahrtbildregeln.Bemerkung(form["bemerkung"].ToString()), DateTime.UtcNow), null);
            ich.Lager.Sammlung("fahrtbilder").Last()["_datei"] = Convert.ToBase64String(inhalt.ToArray());
            return Bilder(ich, jobId);
        });

        app.MapDelete("api/jobs/bilder/{bildId:int}", (int bildId, Ich ich) =>
        {
            var bild = Bild(ich, bildId);
            ich.Lager.Sammlung("fahrtbilder").Remove(bild);
            return Results.NoContent();
        });

        app.MapGet("api/jobs/bilder/{bildId:int}/datei", (int bildId, Ich ich) =>
            Results.File(Convert.FromBase64String((string?)Bild(ich, bildId)["_datei"] ?? ""), "image/png"));

        // — Fahrtereignisse: Kosten gehen an den laufenden Auftrag, Strafen und Kosten ohne Auftrag an die Kasse —

        app.MapPost("api/fahrtereignisse", (Fahrtereignismeldung meldung, Ich ich, Melder melder) =>
        {
            var gemeldet = ich.Lager.Sammlung("fahrtereignisse");
            if (Ereigniskennung.Pruefe(meldung.Meldungskennung) is { } kennung
                && gemeldet.FirstOrDefault(e => (string?)e["kennung"] == kennung) is { } alt)
                return alt["antwort"].Deserialize<Fahrtereignisantwort>(Lager.Json)! with { Nachgemeldet = true };

            var art = (Spielereignisart)meldung.Art;
            // Getankt wird in der Stadt, in der der Ort der Meldung liegt (Karte.Stadt); die Meldung trägt dann die Liter
            // (Spielereignis.Liter), gerechnet zum Spritpreis des Landes der Stadt, sonst zum Mittel (Spritpreise.Kosten).
            var stadt = art == Spielereignisart.Getankt ? Karte.Stadt(ich.Lager, meldung.Spiel, meldung.WeltX, meldung.WeltZ) ?? "" : "";
            var land = stadt.Length > 0 ? Karte.Staedte(ich.Lager, meldung.Spiel).FirstOrDefault(s => s.Name == stadt)?.Land : null;
            var betrag = art == Spielereignisart.Getankt ? Spritpreise.Kosten(meldung.Betrag, Laendernamen.Englisch(land) ?? "", meldung.Spiel == 1)
                : Math.Round((decimal)meldung.Betrag, 2);
            var laufend = ich.Lager.Sammlung(Fahrten).Where(o => (int?)o["userId"] == ich.Nutzer.Id && (int?)o["status"] == (int)JobStatus.Laeuft)
                .MaxBy(o => (int?)o["id"]);
            var beschreibung = art switch
            {
                Spielereignisart.Bussgeld => "Bußgeld", Spielereignisart.Maut => "Maut", Spielereignisart.Faehre => "Fähre",
                Spielereignisart.Zug => "Zug", Spielereignisart.Getankt => "Getankt", Spielereignisart.OhneLicht => "Fahren ohne Licht",
                _ => "",
            };
            if (laufend is not null && art is Spielereignisart.Bussgeld or Spielereignisart.OhneLicht)
            {
                var feld = art == Spielereignisart.Bussgeld ? "_bussgelder" : "_ohneLicht";
                laufend[feld] = ((int?)laufend[feld] ?? 0) + 1;
            }
            var gebucht = beschreibung.Length > 0 && betrag > 0;
            if (gebucht && laufend is not null && art is Spielereignisart.Maut or Spielereignisart.Faehre or Spielereignisart.Zug or Spielereignisart.Getankt)
            {
                var zeile = laufend.Deserialize<JobRow>(Lager.Json)!;
                Schreibe(laufend, art switch
                {
                    Spielereignisart.Maut => zeile with { TollCost = zeile.TollCost + betrag },
                    Spielereignisart.Faehre => zeile with { FerryCost = zeile.FerryCost + betrag },
                    Spielereignisart.Zug => zeile with { TrainCost = zeile.TrainCost + betrag },
                    _ => zeile with { FuelCost = zeile.FuelCost + betrag },
                });
            }
            else if (gebucht && ich.Firma is { } firma)
                Geld.BucheFirma(ich.Lager, melder, firma.Id, meldung.Spiel == 1 ? Waehrung.Ats : Waehrung.Ets2, -Geld.Cents(betrag),
                    beschreibung, ich.Nutzer.Name, art switch
                    {
                        Spielereignisart.Bussgeld or Spielereignisart.OhneLicht => "Bussgeld", Spielereignisart.Getankt => "Kraftstoff", _ => "",
                    });
            else gebucht = false;

            // Was die Regeln der Firma dem Fahrer auferlegen, legt die Firma aus und zieht es vom nächsten Lohn ab.
            var regeln = ich.Firma is { } eigene ? Spedition.Blatt(ich.Lager, eigene) : null;
            var zahltFahrer = gebucht && regeln is not null && (art == Spielereignisart.OhneLicht
                ? Fahrtkostenregeln.FahrerZahltLichtstrafe((Bussgeldregel)regeln.BussgeldRegel)
                : Fahrtkostenregeln.FahrerZahlt(art, regeln.MautZahltFahrer, (Bussgeldregel)regeln.BussgeldRegel, meldung.Text1));
            if (zahltFahrer)
            {
                var was = art == Spielereignisart.Bussgeld ? Spielereignis.Vergehenstext(meldung.Text1) : beschreibung;
                var posten = JsonSerializer.SerializeToNode(new Abzugsposten(DateTime.UtcNow, was, Geld.Cents(betrag), meldung.Spiel == 1), Lager.Json)!.AsObject();
                posten["_konto"] = Geld.Privatkonto(ich.Nutzer.Id);
                ich.Lager.Sammlung(Geld.Lohnabzuege).Add(posten);
            }

            // Hat die Firma in der Stadt des Tankens eine Niederlassung mit Tankstelle, wurde an ihrer Betriebstankstelle getankt.
            var betriebstankstelle = stadt.Length > 0 && ich.Firma is not null && Niederlassungen.Meine(ich)
                .Any(n => n.Spiel == meldung.Spiel && n.HatTankstelle && string.Equals(n.Stadt, stadt, StringComparison.OrdinalIgnoreCase));
            // Die Antwort zählt die Arten des Dienstes: Tanken 9, Strafen 10 (Fahrtereignisantwort.Meldung).
            var dienstart = art switch { Spielereignisart.Getankt => 9, Spielereignisart.Bussgeld or Spielereignisart.OhneLicht => 10, _ => meldung.Art };
            var antwort = new Fahrtereignisantwort(gebucht, dienstart, betrag, beschreibung, zahltFahrer, betriebstankstelle, stadt);
            if (Ereigniskennung.Pruefe(meldung.Meldungskennung) is { } neu)
                gemeldet.Add(new JsonObject { ["id"] = ich.Lager.NeueId(), ["kennung"] = neu, ["antwort"] = JsonSerializer.SerializeToNode(antwort, Lager.Json),
                    ["_fahrt"] = (int?)laufend?["id"], ["_meldung"] = JsonSerializer.SerializeToNode(meldung, Lager.Json) });
            return antwort;
        });

        app.MapGet("api/fahrerbewertung", (Ich ich) => Bewertung(ich.Lager, ich.Nutzer.Id));
    }

    /// <summary>Der Fahrstil eines Fahrers aus seinen abgelieferten Fahrten (Fahrstilregeln), wie api/fahrerbewertung und die Bewerbungen ihn zeigen.</summary>
    public static Fahrerbewertung Bewertung(Lager l, int nutzer)
    {
        var eigene = l.Sammlung(Fahrten).Where(o => (int?)o["userId"] == nutzer && (int?)o["status"] == (int)JobStatus.Abgeschlossen).ToArray();
        var stil = eigene.Where(o => o["_stil"] is not null).OrderByDescending(o => (int?)o["id"]).Take(Fahrstilregeln.Fahrtenfenster)
            .Select(o => o["_stil"].Deserialize<Bewertungsfahrt>(Lager.Json)!).ToArray();
        return Fahrstilregeln.Berechne(stil) with
        {
            Gesamtkm = eigene.Sum(o => (double)o.Deserialize<JobRow>(Lager.Json)!.StreckenKm), Gesamtfahrten = eigene.Length,
        };
    }

    public static string Spiel(SpielArt spiel) => spiel == SpielArt.Ats ? Waehrung.Ats : Waehrung.Ets2;

    /// <summary>
    /// Die XP einer Ablieferung für die Firma (Xpregeln.FahrtXp nach Strecke, Frachtschaden und Dispo), in dem, was die Tagesgrenze des
    /// Fahrers heute noch lässt (MitTageslimit); je Anteil ein Eintrag unter "xp". Bonusaufträge kennt der Stand-in keine.
    /// </summary>
    private static void Xp(Lager l, int firma, JobRow zeile, bool dispo)
    {
        var jetzt = DateTime.UtcNow;
        var seine = l.Sammlung(Fahrten).Where(o => (int?)o["userId"] == zeile.UserId).Select(o => (long)((int?)o["id"] ?? 0)).ToHashSet();
        var heuteSchon = l.Liste<Xpeintrag>("xp", null).Where(e => e.Quelle is Xpregeln.QuelleFahrt or Xpregeln.QuelleQualitaet or Xpregeln.QuelleBonus
            && seine.Contains(e.Bezug) && Xpregeln.Tageszahl(e.Zeitpunkt) == Xpregeln.Tageszahl(jetzt)).Sum(e => (long)e.Xp);
        var xp = Xpregeln.MitTageslimit(Xpregeln.FahrtXp(zeile.StreckenKm, zeile.CargoDamagePercent, dispo, false), heuteSchon);
        foreach (var (quelle, punkte) in new[] { (Xpregeln.QuelleFahrt, xp.Fahrt), (Xpregeln.QuelleQualitaet, xp.Qualitaet), (Xpregeln.QuelleBonus, xp.Bonus) })
            if (punkte > 0) l.Neu("xp", new Xpeintrag(jetzt, quelle, zeile.Id, punkte, $"Auftrag #{zeile.Id}: {zeile.CargoName}", zeile.DriverName), firma);
    }

    /// <summary>Eine Fahrt des Anrufers oder seiner Firma; sonst 404.</summary>
    private static (JsonObject Eintrag, JobRow Zeile) Fahrt(Ich ich, int id)
    {
        var o = ich.Lager.Sammlung(Fahrten).FirstOrDefault(o => (int?)o["id"] == id
            && ((int?)o["userId"] == ich.Nutzer.Id || ich.FirmaId is { } f && (int?)o[Lager.Firmenfeld] == f)) ?? throw Fehler.NichtDa();
        return (o, o.Deserialize<JobRow>(Lager.Json)!);
    }

    /// <summary>Eine laufende Fahrt des Anrufers; eine beendete gibt 400.</summary>
    private static (JsonObject Eintrag, JobRow Zeile) Laufend(Ich ich, int id)
    {
        var fahrt = Fahrt(ich, id);
        return fahrt.Zeile.Status == JobStatus.Laeuft ? fahrt : throw Fehler.Ungueltig("auftrag_beendet");
    }

    /// <summary>Schreibt die Zeile in den Eintrag; die Felder mit "_" bleiben.</summary>
    private static JobRow Schreibe(JsonObject o, JobRow zeile)
    {
        foreach (var (name, wert) in JsonSerializer.SerializeToNode(zeile, Lager.Json)!.AsObject()) o[name] = wert?.DeepClone();
        return zeile;
    }

    /// <summary>AuftragGeaendert an die Firma der Fahrt; mit <paramref name="zaehler"/> auch ZaehlerGeaendert.</summary>
    private static void Geaendert(Melder melder, JsonObject o, bool zaehler = false)
    {
        var firma = (int?)o[Lager.Firmenfeld];
        melder.AnFirma(firma, "AuftragGeaendert");
        if (zaehler) melder.AnFirma(firma, "ZaehlerGeaendert");
    }

    private static Fahrtbild[] Bilder(Ich ich, int jobId)
    {
        Fahrt(ich, jobId);
        return ich.Lager.Liste<Fahrtbild>("fahrtbilder", null).Where(b => b.JobId == jobId).ToArray();
    }

    /// <summary>Ein abgelehntes Bild: der Client gibt die Meldung an Belegtext.Fehler, sie trägt dessen Wort für den Grund.</summary>
    private static Fehler Beleg(string wort) => Fehler.Ungueltig(wort, wort);

    private static JsonObject Bild(Ich ich, int bildId)
    {
        var bild = ich.Lager.Sammlung("fahrtbilder").FirstOrDefault(o => (int?)o["id"] == bildId) ?? throw Fehler.NichtDa();
        Fahrt(ich, (int?)bild["jobId"] ?? 0);
        return bild;
    }
}
