/*
 * Turns a user profile (Benutzersteckbrief) into the support view of an account: a list of
 * traffic-light checks in a fixed order, a headline counting the checks that are not good, a list
 * of next steps, and two subscription rows. Pruefungen and Schritte read the same profile fields
 * and share FassungAlt, KnappsterSchein and Resttage, so a check and its matching step agree on
 * versions and license thresholds. Methods here that depend on the clock take the current UTC time
 * as a parameter instead of reading it, and only display formatting converts to local time.
 */
namespace MibeNix.Contracts.Companies;

public static class Aktenregeln
{
    // Wie viele Tage das Ereignislog zurückreicht.
    public const int Logtage = 7;

    // Ab wann eine baldige Führerschein-Ablauf gewarnt wird.
    public const int Fuehrerscheinwarnung = 14;

    public const int Verlaufzahl = 12;

    /// <summary>
    /// Formats a UTC timestamp relative to the local calendar day of jetztUtc, checked in order:
    /// the same local day gives "heute 08:15", the day before gives "gestern 22:40", another
    /// calendar year gives only the date, and anything else in the same year, later days included,
    /// gives day, month and time.
    /// </summary>
    public static string Wann(DateTime zeitpunktUtc, DateTime jetztUtc)
    {
        // SpecifyKind makes the value count as UTC before conversion, so a value tagged Local is
        // still shifted instead of being returned unchanged by ToLocalTime.
        var ort = DateTime.SpecifyKind(zeitpunktUtc, DateTimeKind.Utc).ToLocalTime();
        // morgen holds the local date of jetztUtc with the time cut off, so the branches below
        // compare calendar days rather than 24-hour spans.
        var morgen = DateTime.SpecifyKind(jetztUtc, DateTimeKind.Utc).ToLocalTime().Date;
        if (ort.Date == morgen)
        {
            return $"heute {ort:HH:mm}";
        }
        if (ort.Date == morgen.AddDays(-1))
        {
            return $"gestern {ort:HH:mm}";
        }
        if (ort.Year != morgen.Year)
        {
            return $"{ort:dd.MM.yyyy}";
        }
        return $"{ort:dd.MM. HH:mm}";
    }

    public static bool FassungAlt(string fassung, string aktuell)
    {
        return Version.TryParse(fassung, out var alt)
            && Version.TryParse(aktuell, out var neu)
            && new Version(alt.Major, alt.Minor, Math.Max(0, alt.Build))
                < new Version(neu.Major, neu.Minor, Math.Max(0, neu.Build));
    }

    // Der Schein, der zuerst abläuft. Der ist die Warnung wert.
    public static Fuehrerschein? KnappsterSchein(IReadOnlyList<Fuehrerschein> scheine)
    {
        // An empty list gives null. OrderBy is stable, so among licenses with the same GueltigBis
        // the first one in the list wins.
        return scheine.OrderBy(schein => schein.GueltigBis).FirstOrDefault();
    }

    // Volle Tage bis zum Ablauf, aufgerundet. 0 und weniger heißt: abgelaufen.
    public static int Resttage(DateTime gueltigBisUtc, DateTime jetztUtc)
    {
        // Example: 2.1 days left gives 3; 0.2 days gives 1, shown as tomorrow; anything from
        // exactly zero to just under a day past gives 0, and further in the past gives a negative
        // number.
        return (int)Math.Ceiling((gueltigBisUtc - jetztUtc).TotalDays);
    }

    // Die Ampeln der Akte, in fester Reihenfolge.
    public static IReadOnlyList<Aktenpruefung> Pruefungen(Benutzersteckbrief brief, DateTime jetztUtc)
    {
        // The account check always comes first; app, license, open trips and event logs follow, so
        // the list has five entries, or six with a bot check.
        var pruefungen = new List<Aktenpruefung>
        {
            brief.Gesperrt
                ? new Aktenpruefung(Aktenampel.Schlecht, "Konto gesperrt", Sperrsatz(brief))
                : new Aktenpruefung(Aktenampel.Gut, "Konto frei", "kann sich anmelden"),
        };

        // An empty version means none was reported. A version that does not parse makes FassungAlt
        // false and therefore lands in the good branch.
        if (string.IsNullOrEmpty(brief.AppVersion))
        {
            pruefungen.Add(new Aktenpruefung(Aktenampel.Warnung, "App unbekannt", "hat noch keine Fassung gemeldet"));
        }
        else if (FassungAlt(brief.AppVersion, brief.AktuelleFassung))
        {
            pruefungen.Add(new Aktenpruefung(Aktenampel.Warnung, "Alte App",
                brief.AppVersion + ", viele Fehler sind dort schon behoben"));
        }
        else
        {
            var zeile = brief.AufOpenBeta ? brief.AppVersion + " Beta" : brief.AppVersion;
            pruefungen.Add(new Aktenpruefung(Aktenampel.Gut, "App aktuell", zeile));
        }

        // Uses the same license and day thresholds as the reminder step in Schritte.
        pruefungen.Add(Fuehrerscheinpruefung(brief, jetztUtc));

        pruefungen.Add(brief.OffeneFahrten > 0
            ? new Aktenpruefung(Aktenampel.Warnung,
                brief.OffeneFahrten == 1 ? "1 Fahrt offen" : $"{brief.OffeneFahrten} Fahrten offen",
                "hängt vielleicht, unter Lage prüfen")
            : new Aktenpruefung(Aktenampel.Gut, "Keine offene Fahrt", "nichts hängt"));

        pruefungen.Add(brief.Ereignislogs.Count > 0
            ? new Aktenpruefung(Aktenampel.Warnung, "Ereignislogs", brief.Ereignislogs[0].Zeile)
            : new Aktenpruefung(Aktenampel.Gut, "Keine Ereignislogs", $"letzte {Logtage} Tage ruhig"));

        var bot = brief.Bot;
        if (bot != null)
        {
            pruefungen.Add(Botampel(bot));
        }

        return pruefungen;
    }

    private static Aktenpruefung Botampel(Botzusammenfassung bot)
    {
        // The two fixed states decide directly; any other state falls back to the score: 60 or
        // more warns, 30 to 59 is neutral, below 30 is good. Example: 45 points gives Neutral,
        // which Blicksatz still counts.
        var ampel = bot.Stand switch
        {
            Botstand.InOrdnung => Aktenampel.Gut,
            Botstand.Bestaetigt => Aktenampel.Schlecht,
            _ => bot.Punkte >= 60 ? Aktenampel.Warnung
                : bot.Punkte >= 30 ? Aktenampel.Neutral
                : Aktenampel.Gut,
        };
        return new Aktenpruefung(ampel, bot.Titel, bot.Zeile);
    }

    private static string Sperrsatz(Benutzersteckbrief brief)
    {
        // The end of the block is shown as a date without time of day.
        var grund = string.IsNullOrEmpty(brief.SperrGrund) ? "ohne Grund" : brief.SperrGrund!;
        if (brief.SperrBis is not { } bis)
        {
            return grund + ", ohne Ende";
        }
        var ort = DateTime.SpecifyKind(bis, DateTimeKind.Utc).ToLocalTime();
        return $"{grund}, bis {ort:dd.MM.yyyy}";
    }

    private static Aktenpruefung Fuehrerscheinpruefung(Benutzersteckbrief brief, DateTime jetztUtc)
    {
        var schein = KnappsterSchein(brief.Fuehrerscheine);
        if (schein is null)
        {
            return new Aktenpruefung(Aktenampel.Gut, "Führerschein", "keine Angabe");
        }
        var kuerzel = Fuehrerscheinregeln.Kuerzel(schein.Ats);
        var ort = DateTime.SpecifyKind(schein.GueltigBis, DateTimeKind.Utc).ToLocalTime();
        var rest = Resttage(schein.GueltigBis, jetztUtc);
        // Zero or fewer days means expired, which includes a license that ran out less than a day
        // ago.
        if (rest <= 0)
        {
            return new Aktenpruefung(Aktenampel.Schlecht, "Führerschein abgelaufen",
                $"{kuerzel} seit {ort:dd.MM.yyyy}");
        }
        // With the threshold of 14: 14 days warns, 15 days falls through to the good row; exactly
        // 1 day is phrased as tomorrow.
        if (rest <= Fuehrerscheinwarnung)
        {
            var wann = rest == 1 ? $"{kuerzel} läuft morgen ab" : $"{kuerzel} läuft in {rest} Tagen ab";
            return new Aktenpruefung(Aktenampel.Warnung, "Führerschein", wann);
        }
        var zeile = schein.Gratis ? $"{kuerzel} frei bis {ort:dd.MM.yyyy}" : $"{kuerzel} gültig bis {ort:dd.MM.yyyy}";
        return new Aktenpruefung(Aktenampel.Gut, "Führerschein", zeile);
    }

    // Was der Satz ganz oben sagt. Jede Ampel, die nicht gut ist, zählt.
    public static string Blicksatz(IReadOnlyList<Aktenpruefung> pruefungen)
    {
        // Neutral and Warnung count the same as Schlecht; only Gut is left out.
        var beanstandet = pruefungen.Count(pruefung => pruefung.Ampel != Aktenampel.Gut);
        return beanstandet switch
        {
            0 => "Mit diesem Konto ist alles in Ordnung.",
            1 => "1 Punkt braucht einen Blick.",
            _ => $"{beanstandet} Punkte brauchen einen Blick.",
        };
    }

    // Die nächsten Schritte. Immer mindestens einer: steht er leer, ist die Seite tot.
    public static IReadOnlyList<Aktenschritt> Schritte(Benutzersteckbrief brief, DateTime jetztUtc)
    {
        // Steps are added in a fixed order: block, outdated app, license reminder, first open
        // ticket, first event log, missing truck.
        var schritte = new List<Aktenschritt>();

        if (brief.Gesperrt)
        {
            schritte.Add(new Aktenschritt("Sperre klären",
                "Grund steht oben. Bei Einspruch im Ticket an einen Moderator geben.",
                Benutzereingriff.Sperre, "Entsperren"));
        }

        // No separate empty-version check here; FassungAlt returns false for a null or empty
        // version, so no update step appears.
        if (Aktenregeln.FassungAlt(brief.AppVersion, brief.AktuelleFassung))
        {
            schritte.Add(new Aktenschritt("Auf aktuelle App bringen",
                "Zuerst um ein Update bitten. Viele Meldungen sind danach weg.",
                Benutzereingriff.Nachricht, "Hinweis schicken")
            {
                Nachrichttitel = "Bitte die App aktualisieren",
                Nachrichttext = $"Du fährst noch mit der Fassung {brief.AppVersion}. "
                    + $"Bitte aktualisiere die App auf {brief.AktuelleFassung}, viele Fehler sind dort schon behoben.",
            });
        }

        var schein = KnappsterSchein(brief.Fuehrerscheine);
        if (schein is not null)
        {
            var rest = Resttage(schein.GueltigBis, jetztUtc);
            // Only a license that is still valid and inside the warning window gets a reminder; an
            // expired one gets no step, only the Schlecht check in Pruefungen.
            if (rest > 0 && rest <= Fuehrerscheinwarnung)
            {
                schritte.Add(new Aktenschritt("An Führerschein erinnern",
                    "Ohne gültigen Führerschein kann er bald nicht mehr fahren.",
                    Benutzereingriff.Nachricht, "Erinnern")
                {
                    Nachrichttitel = "Dein Führerschein läuft bald ab",
                    Nachrichttext = $"Dein Führerschein für {Fuehrerscheinregeln.Kuerzel(schein.Ats)} läuft am "
                        + $"{DateTime.SpecifyKind(schein.GueltigBis, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy} ab. "
                        + "Du verlängerst ihn im Profil oder in der Handy-App.",
                });
            }
        }

        if (brief.OffeneTickets.Count > 0)
        {
            schritte.Add(new Aktenschritt("Offenes Ticket",
                brief.OffeneTickets[0].Zeile, Benutzereingriff.Ticket, "Ticket öffnen"));
        }
        if (brief.Ereignislogs.Count > 0)
        {
            schritte.Add(new Aktenschritt("Ereignislog ansehen",
                brief.Ereignislogs[0].Zeile, Benutzereingriff.Logs, "Logs öffnen"));
        }
        if (brief.ZeigeLkwWarnung)
        {
            schritte.Add(new Aktenschritt("Kein LKW zugewiesen",
                "Ohne Zuweisung (Kauf oder Miete) kann er keine Fracht fahren. Das macht die Spedition.",
                Benutzereingriff.Keiner, ""));
        }
        // The fallback keeps the list from ever being empty, so every profile shows at least one
        // step.
        if (schritte.Count == 0)
        {
            schritte.Add(new Aktenschritt("Alles in Ordnung",
                "Mit dem Konto ist nichts Auffälliges. Frag im Ticket nach, worum es geht.",
                Benutzereingriff.Nachricht, "Nachricht schreiben"));
        }
        return schritte;
    }

    // Beide Abos: das Ingame-Overlay und die Handy-App.
    public static IReadOnlyList<Abozeile> Abos(Benutzersteckbrief brief, DateTime jetztUtc)
    {
        // Wirksam returns a number that is cast to OverlayAboStatus; any value not matched below
        // shows as "kein Abo".
        var zustand = (OverlayAboStatus)Overlayaboregeln.Wirksam(brief.Overlaystatus, brief.OverlayProbeBis, brief.OverlayGueltigBis, jetztUtc);
        var overlay = zustand switch
        {
            OverlayAboStatus.Probezeit => new Abozeile("Ingame-Overlay",
                "Probezeit. " + Overlayaboregeln.Laufzeit(brief.OverlayProbeBis, jetztUtc), Aktenfarbe.Gelb),
            OverlayAboStatus.Aktiv => new Abozeile("Ingame-Overlay",
                brief.OverlayGueltigBis is null ? "gekauft"
                    : "gekauft. " + Overlayaboregeln.Laufzeit(brief.OverlayGueltigBis, jetztUtc),
                Aktenfarbe.Gruen),
            OverlayAboStatus.WartetAufEinloesung => new Abozeile("Ingame-Overlay",
                "bezahlt, Produktschlüssel noch nicht eingelöst", Aktenfarbe.Gelb),
            OverlayAboStatus.Abgelaufen => new Abozeile("Ingame-Overlay", "abgelaufen", Aktenfarbe.Grau),
            _ => new Abozeile("Ingame-Overlay", "kein Abo", Aktenfarbe.Grau),
        };
        return [overlay, Handyzeile(brief, jetztUtc)];
    }

    // Ein Kauf zählt genauso wie eine Freigabe durch das Team.
    private static Abozeile Handyzeile(Benutzersteckbrief brief, DateTime jetztUtc)
    {
        var geraet = string.IsNullOrEmpty(brief.HandyGeraet) ? "" : ", verbunden mit " + brief.HandyGeraet;
        // Precedence: a recorded purchase wins over a team release, which wins over a running
        // trial.
        if (brief.HandyGekauftAm is { } seit)
        {
            var ort = brief.HandyUeberApple ? " im App Store" : "";
            return new Abozeile("Handy-App", $"gekauft{ort} am {DateTime.SpecifyKind(seit, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}{geraet}", Aktenfarbe.Gruen);
        }
        if (brief.HandyFreigabe)
        {
            return new Abozeile("Handy-App", "vom Team freigeschaltet" + geraet, Aktenfarbe.Gruen);
        }
        // A trial ending exactly at jetztUtc already counts as over, because the comparison is
        // strict.
        if (brief.HandyProbeBis is { } bis && bis > jetztUtc)
        {
            return new Abozeile("Handy-App", $"Probe bis {DateTime.SpecifyKind(bis, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}{geraet}", Aktenfarbe.Gelb);
        }
        // A null trial date means no trial was recorded; a past one reads as an expired trial.
        return new Abozeile("Handy-App", brief.HandyProbeBis is null ? "nicht gekauft" : "Probe abgelaufen, nicht gekauft", Aktenfarbe.Grau);
    }
}
