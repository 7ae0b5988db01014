using System.Globalization;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Legt Fahrten in einen Spielstand in Textform.
/// </summary>
public static class Spielstandschreiber
{
    /// <summary>
    /// Wie lange ein gelegtes Angebot im Frachtmarkt gültig bleibt, in Spielminuten.
    /// </summary>
    public const int GueltigMinuten = 1440;

    /// <summary>
    /// Das Präfix der Kennungen, an dem die App ihre eigenen Einträge im Spielstand wiedererkennt.
    /// </summary>
    public const string Kennzeichnung = "_nameless.7073";

    /// <summary>
    /// Der Platzwert für einen Punkt, den die App nicht kennt.
    /// </summary>
    public const string Ohneplatz = "(0, &60ad78ec, 0) (1; 0, 0, 0)";

    /// <summary>
    /// Spielminuten je Kilometer, mit denen die App die Lieferfrist rechnet.
    /// </summary>
    public const double MinutenJeKm = 1.6582768635043563;

    /// <summary>
    /// Wie viele Minuten die obere Lieferfrist hinter der unteren liegt.
    /// </summary>
    public const int Lieferfenster = 250;

    /// <summary>
    /// Die Kennung am Anfang eines Spielstands in Textform.
    /// </summary>
    public const string Textkennung = "SiiNunit";

    /// <summary>
    /// Die Zeile der Konfiguration, mit der das Spiel seine Spielstände als Text speichert.
    /// </summary>
    public const string Textformat = "uset g_save_format \"2\"";

    /// <summary>
    /// Ob ein entpackter Spielstand in Textform vorliegt.
    /// </summary>
    public static bool IstText(string klartext) => klartext.StartsWith(Textkennung, StringComparison.Ordinal);

    /// <summary>
    /// Setzt die Speicherform in der Konfiguration auf Text. Fehlt die Zeile, kommt sie ans Ende.
    /// </summary>
    /// <param name="konfig">Der Inhalt der Konfiguration.</param>
    /// <returns>Die Konfiguration mit gesetzter Speicherform.</returns>
    public static string MitTextformat(string konfig)
    {
        const string feld = "uset g_save_format \"";
        int anfang = konfig.IndexOf(feld, StringComparison.Ordinal);

        if (anfang < 0)
        {
            string absatz = konfig.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";

            return konfig.Length == 0 || konfig.EndsWith('\n')
                ? konfig + Textformat + absatz
                : konfig + absatz + Textformat + absatz;
        }

        int ende = konfig.IndexOf('"', anfang + feld.Length);

        return ende < 0
            ? konfig
            : konfig[..anfang] + Textformat + konfig[(ende + 1)..];
    }

    /// <summary>
    /// Legt mehrere Fahrten in einem Durchlauf in den Frachtmarkt, nachdem die alten eigenen Angebote entfernt sind. Fahrten, die nicht gelegt werden konnten, stehen im Hinweis.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="auftraege">Die Fahrten.</param>
    /// <returns>Der Ausgang, im Erfolgsfall mit dem geänderten Spielstand.</returns>
    public static Spielstandergebnis LegeAlle(string klartext, IReadOnlyList<Spielstandauftrag> auftraege)
    {
        if (!IstText(klartext))
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Dieser Spielstand ist binär gespeichert, das kann die App nicht lesen."), "");
        }

        bool crlf = klartext.Contains("\r\n", StringComparison.Ordinal);
        // Offers are removed once before the loop, so every offer the app wrote earlier disappears
        // even when no job in the new list can be placed.
        string arbeit = Entferne(crlf ? klartext.Replace("\r\n", "\n", StringComparison.Ordinal) : klartext);
        int gelegt = 0;
        List<string> fehler = [];

        foreach (Spielstandauftrag auftrag in auftraege)
        {
            // Each job works on the text left by the one before, so NeueKennung sees the ids
            // already placed in this run and never hands out the same one twice.
            Spielstandergebnis ergebnis = Lege(arbeit, auftrag);

            if (ergebnis.Erfolg)
            {
                arbeit = ergebnis.Klartext;
                gelegt++;
                continue;
            }

            string meldung = Anzeigetext.Text("{0} nach {1}: {2}", auftrag.Fracht, Stadtanzeige.Name(auftrag.Zielstadt), ergebnis.Text);

            // The same failure often repeats for several jobs on one leg, and each message is kept
            // only once so the notice does not grow with every duplicate.
            if (!fehler.Contains(meldung))
            {
                fehler.Add(meldung);
            }
        }

        if (gelegt == 0)
        {
            return new Spielstandergebnis(false, fehler.Count > 0 ? string.Join(" ", fehler) : Anzeigetext.Text("Keine beladene Fahrt offen."), "");
        }

        string text = gelegt == 1
            ? Anzeigetext.Text("1 Fahrt liegt im Spiel.")
            : Anzeigetext.Text("{0} Fahrten liegen im Spiel.", gelegt);

        if (fehler.Count > 0)
        {
            text += Anzeigetext.Text(" Nicht gelegt: ") + string.Join(" ", fehler);
        }

        // The save is worked on with \n line ends only, and this turns them back into \r\n when
        // the input had them, so the file keeps its original line-end style.
        return new Spielstandergebnis(true, text, crlf ? arbeit.Replace("\n", "\r\n", StringComparison.Ordinal) : arbeit);
    }

    /// <summary>
    /// Legt eine Fahrt als Angebot in den Frachtmarkt der Firma im Spielstand. Hat die Firma ein Angebot mit Anhängerplätzen, übernimmt das neue dessen Plätze und das alte fällt weg.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext mit Zeilenenden \n.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <returns>Der Ausgang, im Erfolgsfall mit dem geänderten Spielstand.</returns>
    public static Spielstandergebnis Lege(string klartext, Spielstandauftrag auftrag)
    {
        // Every later index assumes \n line ends, since the blocks are found by "\n}\n" and field
        // markers that start with "\n"; a \r\n text finds no company and fails here.
        if (FindeFirmenblock(klartext, auftrag.Firmentoken, auftrag.Stadttoken) is not var (anfang, ende))
        {
            return new Spielstandergebnis(false, FehltText(klartext, auftrag), "");
        }

        // The target company must exist as a block too; HatKaputteAngebote treats an own offer
        // whose target has no company block as broken.
        if (FindeFirmenblock(klartext, auftrag.Zielfirmentoken, auftrag.Zielstadttoken) is null)
        {
            return new Spielstandergebnis(false, FehltText(klartext, Ziel(auftrag)), "");
        }

        // Truck, trailer variant, trailer definition and unit count are copied from an offer
        // already in the save, so a save whose freight market was never opened has nothing to copy
        // from.
        if (FindeVorlage(klartext, auftrag.Frachttoken, auftrag.Ladung) is not { } vorlage)
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("In deinem Spielstand steht kein Angebot, von dem die App Anhänger und Menge abschreiben kann. Öffne im Spiel einmal den Frachtmarkt, speichere, und versuch es dann noch einmal."), "");
        }

        if (LiesZahl(klartext, "\n game_time: ") is not { } spielzeit)
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Die Spielzeit steht nicht im Spielstand."), "");
        }

        string kennung = NeueKennung(klartext, auftrag.EtappeId);
        // The ids are read from the unchanged text before any offer block is removed; the company
        // block still lists the removed id, which is why it is dropped from the list just below.
        List<string> kennungen = Angebotskennungen(klartext[anfang..ende]);
        (string Kennung, string Platz)? platz = FindePlatz(klartext, kennungen);
        string arbeit = klartext;

        // When an existing offer has trailer places, the new offer takes over its place lines and
        // that offer is removed, so the company's list and the offer blocks stay in step.
        if (platz is { } gefunden)
        {
            kennungen.Remove(gefunden.Kennung);
            arbeit = EntferneAngebotsblock(arbeit, gefunden.Kennung);

            // Removing the offer block shifts every later index, so the company block is searched
            // for again instead of reusing anfang and ende.
            if (FindeFirmenblock(arbeit, auftrag.Firmentoken, auftrag.Stadttoken) is not var (neuerAnfang, neuesEnde))
            {
                return new Spielstandergebnis(false, Anzeigetext.Text("Der Firmenblock im Spielstand sieht anders aus als erwartet."), "");
            }

            anfang = neuerAnfang;
            ende = neuesEnde;
        }

        string firmenblock = arbeit[anfang..ende];

        // MitAngeboten only writes the list where it finds a " job_offer: " line, so a block
        // without it would lose the new id and leave its offer block orphaned.
        if (!firmenblock.Contains("\n job_offer: ", StringComparison.Ordinal))
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Der Firmenblock im Spielstand sieht anders aus als erwartet."), "");
        }

        kennungen.Add(kennung);
        // Setting discovered to true presumably lets the new offer show in the game's freight
        // market, since it sits at this company.
        string neuerFirmenblock = MitAngeboten(firmenblock, kennungen).Replace("\n discovered: false\n", "\n discovered: true\n", StringComparison.Ordinal);
        // Without a taken-over place the offer gets " trailer_place: 0" and no place lines; the
        // offer expires GueltigMinuten after the current game time, for example 1000 + 1440 =
        // 2440.
        string angebotsblock = Angebotsblock(kennung, auftrag, vorlage, spielzeit + GueltigMinuten, platz?.Platz ?? " trailer_place: 0\n");
        // The new offer block goes right after the company block, so offer blocks stay next to the
        // company that lists them.
        string erfolg = string.Concat(arbeit.AsSpan(0, anfang), neuerFirmenblock, angebotsblock, arbeit.AsSpan(ende));

        return new Spielstandergebnis(true, Anzeigetext.Text("{0} nach {1} liegt jetzt bei {2} in {3} im Frachtmarkt.", auftrag.Fracht, Stadtanzeige.Name(auftrag.Zielstadt), auftrag.Firma, Stadtanzeige.Name(auftrag.Stadt)), erfolg);
    }

    /// <summary>
    /// Ob im Spielstand eigene Angebote stehen, deren Block unvollständig ist oder deren Ziel es im Spielstand nicht gibt.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <returns>Ob ein eigenes Angebot kaputt ist.</returns>
    public static bool HatKaputteAngebote(string klartext)
    {
        string arbeit = klartext.Replace("\r\n", "\n", StringComparison.Ordinal);
        const string marke = "\njob_offer_data : " + Kennzeichnung + ".";
        int anfang = 0;

        // Each own offer block is checked up to the first "\n}\n" after its header; if the closing
        // or the target line is missing, or the target lies past the closing, the offer counts as
        // broken.
        while ((anfang = arbeit.IndexOf(marke, anfang, StringComparison.Ordinal)) >= 0)
        {
            int ende = arbeit.IndexOf("\n}\n", anfang, StringComparison.Ordinal);
            int ziel = arbeit.IndexOf("\n target: \"", anfang, StringComparison.Ordinal);

            if (ende < 0 || ziel < 0 || ziel > ende)
            {
                return true;
            }

            ziel += "\n target: \"".Length;
            int zielende = arbeit.IndexOf('"', ziel);

            if (zielende < 0)
            {
                return true;
            }

            // The target has to be exactly "company.city"; a token that contains another dot gives
            // more than two parts and counts as broken.
            string[] anteile = arbeit[ziel..zielende].Split('.');

            if (anteile.Length != 2 || FindeFirmenblock(arbeit, anteile[0], anteile[1]) is null)
            {
                return true;
            }

            // The search continues from the closing of this block, so the next header can only be
            // found after it.
            anfang = ende;
        }

        return false;
    }

    /// <summary>
    /// Entfernt die eigenen Angebote aus dem Spielstand, die Zeilenenden bleiben, wie sie waren.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <returns>Der Spielstand ohne eigene Angebote.</returns>
    public static string OhneEigeneAngebote(string klartext)
    {
        bool crlf = klartext.Contains("\r\n", StringComparison.Ordinal);
        string arbeit = Entferne(crlf ? klartext.Replace("\r\n", "\n", StringComparison.Ordinal) : klartext);

        return crlf ? arbeit.Replace("\n", "\r\n", StringComparison.Ordinal) : arbeit;
    }

    /// <summary>
    /// Entfernt die eigenen Angebotsblöcke aus dem Spielstand und nimmt ihre Kennungen aus den Firmenblöcken.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext mit Zeilenenden \n.</param>
    /// <returns>Der Spielstand ohne eigene Angebote.</returns>
    public static string Entferne(string klartext)
    {
        string arbeit = klartext;
        int anfang = 0;

        // The search always starts again at the same spot, because the block that was just removed
        // leaves the next text starting right where it was.
        while ((anfang = arbeit.IndexOf("\njob_offer_data : " + Kennzeichnung + ".", anfang, StringComparison.Ordinal)) >= 0)
        {
            int ende = arbeit.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

            // An offer block with no closing stops the removal, and every own block after it stays
            // in the text.
            if (ende < 0)
            {
                break;
            }

            // The leading \n is kept and everything up to and including "\n}\n" is removed, so the
            // block before and the one after stay on their own lines.
            arbeit = arbeit.Remove(anfang + 1, ende + 3 - (anfang + 1));
        }

        anfang = 0;

        // Only company blocks that list an own id are rebuilt; the others are skipped whole by
        // jumping to their closing.
        while ((anfang = arbeit.IndexOf("\ncompany : ", anfang, StringComparison.Ordinal)) >= 0)
        {
            int ende = arbeit.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

            if (ende < 0)
            {
                break;
            }

            string firma = arbeit[(anfang + 1)..(ende + 3)];

            if (!firma.Contains("]: " + Kennzeichnung + ".", StringComparison.Ordinal))
            {
                anfang = ende;
                continue;
            }

            string bereinigt = BereinigeFirma(firma);
            arbeit = arbeit[..(anfang + 1)] + bereinigt + arbeit[(ende + 3)..];
            // The search goes on after the rebuilt block, whose length can differ from the old one
            // now that ids are gone.
            anfang += bereinigt.Length;
        }

        return arbeit;
    }

    /// <summary>
    /// Nimmt die eigenen Angebote aus der Angebotsliste eines Firmenblocks.
    /// </summary>
    /// <param name="block">Der Firmenblock im Spielstand.</param>
    /// <returns>Der bereinigte Firmenblock.</returns>
    private static string BereinigeFirma(string block)
    {
        // Only the ids of others are kept; the count line is then written anew from them, so own
        // entries leave no gaps in the numbering.
        IReadOnlyList<string> kennungen = block.Split('\n')
            .Where(zeile => zeile.StartsWith(" job_offer[", StringComparison.Ordinal)
                && !zeile.Contains("]: " + Kennzeichnung + ".", StringComparison.Ordinal))
            .Select(zeile => zeile[(zeile.IndexOf("]: ", StringComparison.Ordinal) + 3)..])
            .ToList();

        return MitAngeboten(block, kennungen);
    }

    /// <summary>
    /// Ersetzt im Firmenblock die Liste der Angebotskennungen.
    /// </summary>
    /// <param name="block">Der Firmenblock im Spielstand.</param>
    /// <param name="kennungen">Die Kennungen der Angebote.</param>
    /// <returns>Der Firmenblock.</returns>
    private static string MitAngeboten(string block, IReadOnlyList<string> kennungen)
    {
        List<string> zeilen = [];

        foreach (string zeile in block.Split('\n'))
        {
            // Every old list entry is dropped and then written again, in order, from index 0 at
            // the count line, so the count and the indexes always match the list given.
            if (zeile.StartsWith(" job_offer[", StringComparison.Ordinal))
            {
                continue;
            }

            if (zeile.StartsWith(" job_offer: ", StringComparison.Ordinal))
            {
                zeilen.Add(" job_offer: " + kennungen.Count);

                for (int stelle = 0; stelle < kennungen.Count; stelle++)
                {
                    zeilen.Add($" job_offer[{stelle}]: {kennungen[stelle]}");
                }

                continue;
            }

            zeilen.Add(zeile);
        }

        return string.Join("\n", zeilen);
    }

    /// <summary>
    /// Der Hinweis, wenn die Firma im Spielstand fehlt, mit den Firmen, die der Spielstand an dem Ort kennt.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <returns>Der Hinweis für den Fahrer.</returns>
    public static string FehltText(string klartext, Spielstandauftrag auftrag)
    {
        IReadOnlyList<string> firmen = FirmenInStadt(klartext, auftrag.Stadttoken);

        return firmen.Count == 0
            ? Anzeigetext.Text("{0} gibt es in diesem Spielstand nicht. Prüf, ob du den richtigen Stand gewählt hast, oder ob dein Spiel eine andere Karte hat.", Stadtanzeige.Name(auftrag.Stadt))
            : Anzeigetext.Text("{0} gibt es in diesem Spielstand in {1} nicht. Dein Spiel kennt dort nur {2}. Sag dem Disponenten Bescheid, der Auftrag passt nicht zu deiner Karte.", auftrag.Firma, Stadtanzeige.Name(auftrag.Stadt), string.Join(", ", firmen));
    }

    /// <summary>
    /// Die Firmen, die der Spielstand an einem Ort kennt.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="stadttoken">Der Token der Stadt im Spiel.</param>
    /// <returns>Die Firmentokens.</returns>
    public static IReadOnlyList<string> FirmenInStadt(string klartext, string stadttoken)
    {
        List<string> firmen = [];
        int anfang = 0;

        while (true)
        {
            // Only the "company.volatile." form is searched here, while FindeFirmenblock also
            // takes the form without "volatile".
            int blockAnfang = klartext.IndexOf("\ncompany : company.volatile.", anfang, StringComparison.Ordinal);

            if (blockAnfang < 0)
            {
                break;
            }

            int namensAnfang = blockAnfang + "\ncompany : company.volatile.".Length;
            int namensEnde = klartext.IndexOf(" {", namensAnfang, StringComparison.Ordinal);

            if (namensEnde < 0)
            {
                break;
            }

            string name = klartext[namensAnfang..namensEnde];
            int trenner = name.LastIndexOf('.');

            // The city is the part after the last dot, for example "abc.town" gives company "abc"
            // and city "town"; a name with no dot, or one that starts with a dot, is skipped.
            if (trenner > 0 && name[(trenner + 1)..] == stadttoken)
            {
                firmen.Add(name[..trenner]);
            }

            // The next search starts after this name, so every company header is visited only
            // once.
            anfang = namensEnde;
        }

        return firmen;
    }

    /// <summary>
    /// Legt eine ausgesuchte Fahrt als den laufenden Auftrag des eigenen Anhängers ins Spielstand.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <returns>Der Ausgang, im Erfolgsfall mit dem geänderten Spielstand.</returns>
    public static Spielstandergebnis LegeEigenen(string klartext, Spielstandauftrag auftrag)
    {
        if (!IstText(klartext))
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Dieser Spielstand ist binär gespeichert, das kann die App nicht lesen."), "");
        }

        Spielplatz? abladeplatz = auftrag.Abladeplatz;

        if (abladeplatz is null)
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Für {0} in {1} kennt die App noch keinen Abladeplatz. Nimm diesmal den Firmenanhänger.", auftrag.Zielfirma, Stadtanzeige.Name(auftrag.Zielstadt)), "");
        }

        bool crlf = klartext.Contains("\r\n", StringComparison.Ordinal);
        string arbeit = crlf ? klartext.Replace("\r\n", "\n", StringComparison.Ordinal) : klartext;

        if (FindeSpieler(arbeit) is not var (spielerAnfang, spielerEnde))
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Im Spielstand steht kein Spieler."), "");
        }

        string spielerblock = arbeit[spielerAnfang..spielerEnde];

        // A job is only added when current_job is null; the player block is never overwritten
        // while a job is running.
        if (!spielerblock.Contains("\n current_job: null\n", StringComparison.Ordinal))
        {
            return new Spielstandergebnis(false, LaufenderAuftrag(spielerblock, auftrag.EtappeId), "");
        }

        // A missing or unreadable trailer count gives null, which fails this check just like zero
        // does.
        if (LiesZahl(spielerblock, "\n trailers: ") is not > 0)
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Im Spiel hast du keinen eigenen Anhänger, deshalb nimmt das Spiel den Auftrag nicht an. Kauf dir im Spiel einen Anhänger oder nimm \"Fahrten ins Spiel legen\", dann fährst du mit einem Firmenanhänger."), "");
        }

        IReadOnlyList<string> aufbauten = EigeneAufbauten(arbeit, spielerblock);
        Spielstandauftrag? passend = PassendeFassung(auftrag, aufbauten);

        if (passend is null)
        {
            return new Spielstandergebnis(false, Unpassend(auftrag, aufbauten), "");
        }

        // From here on the fitting version is used, which can have a different cargo, load type,
        // loading place and unit weight than the job that came in.
        auftrag = passend;

        if (FindeFirmenblock(arbeit, auftrag.Firmentoken, auftrag.Stadttoken) is null)
        {
            return new Spielstandergebnis(false, FehltText(arbeit, auftrag), "");
        }

        Spielstandauftrag ziel = Ziel(auftrag);

        if (FindeFirmenblock(arbeit, ziel.Firmentoken, ziel.Stadttoken) is null)
        {
            return new Spielstandergebnis(false, FehltText(arbeit, ziel), "");
        }

        // Ohne eigenen Ladeplatz im Auftrag nimmt die App den aus den Angeboten der Firma im Spielstand.
        Spielplatz? ladeplatz = auftrag.Ladeplatz ?? LadeplatzAusAngeboten(arbeit, auftrag);

        if (ladeplatz is null)
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Für {0} in {1} kennt die App noch keinen Ladeplatz. Öffne im Spiel dort einmal den Frachtmarkt und speichere, dann versuch es noch einmal. Sonst nimm diesmal den Firmenanhänger.", auftrag.Firma, Stadtanzeige.Name(auftrag.Stadt)), "");
        }

        if (FindeVorlage(arbeit, auftrag.Frachttoken, auftrag.Ladung) is not { } vorlage)
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("In deinem Spielstand steht kein Angebot, von dem die App die Menge abschreiben kann. Öffne im Spiel einmal den Frachtmarkt, speichere, und versuch es dann noch einmal."), "");
        }

        if (LiesZahl(arbeit, "\n game_time: ") is not { } spielzeit)
        {
            return new Spielstandergebnis(false, Anzeigetext.Text("Die Spielzeit steht nicht im Spielstand."), "");
        }

        string kennung = NeueKennung(arbeit, auftrag.EtappeId);
        // The first cargo_offer_seeds value of the loading company becomes the cargo model index;
        // without it the current game time is used.
        long saat = Saat(arbeit, auftrag) ?? spielzeit;

        string neuerSpielerblock = spielerblock.Replace("\n current_job: null\n", "\n current_job: " + kennung + "\n", StringComparison.Ordinal);
        string auftragsblock = Auftragsblock(kennung, auftrag, ladeplatz, abladeplatz, vorlage, spielzeit, saat);

        // The job block goes right after the player block, and the "\n" puts a blank line between
        // them.
        arbeit = arbeit[..spielerAnfang] + neuerSpielerblock + "\n" + auftragsblock + arbeit[spielerEnde..];
        // The loading place's row is reserved in the loading company only after the text is put
        // together, since Reserviere looks the company block up again in the changed text.
        arbeit = Reserviere(arbeit, auftrag, ladeplatz.Reihe);

        string erfolg = crlf ? arbeit.Replace("\n", "\r\n", StringComparison.Ordinal) : arbeit;

        return new Spielstandergebnis(true, Anzeigetext.Text("{0} nach {1} ist jetzt dein Auftrag im Spiel. Häng einen eigenen leeren {2} an und fahr zu {3} in {4}, dort zeigt das Spiel den Ladeplatz. Mit einem anderen Anhänger lädt das Spiel nichts.", auftrag.Fracht, Stadtanzeige.Name(auftrag.Zielstadt), Ladungsarten.Name(auftrag.Ladung), auftrag.Firma, Stadtanzeige.Name(auftrag.Stadt)), erfolg);
    }

    /// <summary>
    /// Die Aufbauten der eigenen Anhänger: nur der des angehängten, wenn einer angehängt ist, sonst die aller eigenen.
    /// </summary>
    /// <param name="text">Der Spielstand.</param>
    /// <param name="spielerblock">Der Spielerblock.</param>
    /// <returns>Die Aufbauten.</returns>
    public static IReadOnlyList<string> EigeneAufbauten(string text, string spielerblock)
    {
        string angehaengt = LiesText(spielerblock, "\n assigned_trailer: ");

        // An assigned trailer that is empty or "null" means none is hitched, so all owned trailers
        // are counted instead.
        string[] stellen = angehaengt.Length > 0 && angehaengt != "null"
            ? [angehaengt]
            : Enumerable.Range(0, (int)Math.Max(0, LiesZahl(spielerblock, "\n trailers: ") ?? 0))
                .Select(stelle => LiesText(spielerblock, $"\n trailers[{stelle}]: "))
                .ToArray();

        List<string> aufbauten = [];

        // The body type comes from trailer id to trailer definition to body_type; any step that is
        // missing gives an empty text, and that trailer is then left out.
        aufbauten.AddRange(stellen
            .Select(kennung => LiesText(Einheit(text, "trailer", kennung), "\n trailer_definition: "))
            .Select(definition => LiesText(Einheit(text, "trailer_def", definition), "\n body_type: "))
            .Where(aufbau => aufbau.Length > 0)
            .Distinct());

        return aufbauten;
    }

    /// <summary>
    /// Ob eine Fassung zu einem Aufbau passt. Nennt die Fassung Aufbauten, gelten nur sie, sonst die Ladungsart; Planenware passt auch in einen Kühlauflieger.
    /// </summary>
    /// <param name="fassung">Die Fassung.</param>
    /// <param name="aufbau">Der Aufbau.</param>
    /// <returns>Ob sie passt.</returns>
    public static bool PasstInAnhaenger(Frachtfassung fassung, string aufbau)
    {
        if (fassung.Aufbauten.Length > 0)
        {
            return fassung.Aufbauten.Split(',', StringSplitOptions.TrimEntries)
                .Contains(aufbau, StringComparer.Ordinal);
        }

        if (Ladungsarten.AusAufbau(aufbau) is not { } art)
        {
            return false;
        }

        // Curtain-side cargo also fits a reefer, but reefer cargo does not fit a curtain-side
        // trailer.
        return fassung.Ladung == art
            || fassung.Ladung == Ladungsart.Plane && art == Ladungsart.Kuehl;
    }

    /// <summary>
    /// Sucht die Fassung, die zu einem der eigenen Aufbauten passt, die mit der Ware des Auftrags zuerst. Ohne bekannte Aufbauten bleibt der Auftrag, wie er ist.
    /// </summary>
    /// <param name="auftrag">Der Auftrag mit allen Fassungen.</param>
    /// <param name="aufbauten">Die Aufbauten der eigenen Anhänger.</param>
    /// <returns>Der Auftrag mit der passenden Fassung, null wenn keine passt.</returns>
    public static Spielstandauftrag? PassendeFassung(Spielstandauftrag auftrag, IReadOnlyList<string> aufbauten)
    {
        // With no known body types, for example when none of the trailer chains can be read, the
        // job is handed back unchanged and not rejected.
        if (aufbauten.Count == 0)
        {
            return auftrag;
        }

        // A job with no versions is treated as a single version made of its own cargo, load type
        // and loading place.
        Frachtfassung[] fassungen = auftrag.Fassungen is { Length: > 0 }
            ? auftrag.Fassungen
            : [new Frachtfassung(auftrag.Frachttoken, auftrag.Ladung, auftrag.Ladeplatz)];

        Frachtfassung? fassung = fassungen
            .Where(fassung => aufbauten.Any(aufbau =>
                PasstInAnhaenger(fassung, aufbau)))
            .OrderBy(fassung => fassung.Token == auftrag.Frachttoken ? 0 : 1)
            .FirstOrDefault();

        return fassung is null
            ? null
            : auftrag with { Frachttoken = fassung.Token, Ladung = fassung.Ladung, Ladeplatz = fassung.Ladeplatz ?? auftrag.Ladeplatz, EinheitKg = fassung.EinheitKg ?? auftrag.EinheitKg };
    }

    /// <summary>
    /// Der Name eines Aufbaus für den Fahrer.
    /// </summary>
    /// <param name="aufbau">Der Schlüssel aus dem Spiel.</param>
    /// <returns>Der Name.</returns>
    public static string Aufbauname(string aufbau) => aufbau switch
    {
        "foodtank" => Anzeigetext.Text("Lebensmitteltankauflieger"),
        "chemtank" => Anzeigetext.Text("Chemietankauflieger"),
        "fueltank" => Anzeigetext.Text("Kraftstofftankauflieger"),
        "gastank" => Anzeigetext.Text("Gastankauflieger"),
        "dryvan" => Anzeigetext.Text("Kofferauflieger"),
        "insulated" => Anzeigetext.Text("Isolierauflieger"),
        "lowbed" or "dropdeck" => Anzeigetext.Text("Semi-Tieflader"),
        "lowboy" => Anzeigetext.Text("Tieflader"),
        _ => Ladungsarten.AusAufbau(aufbau) is { } art ? Ladungsarten.Name(art) : Anzeigetext.Text("Auflieger ({0})", aufbau)
    };

    /// <summary>
    /// Der Hinweis, wenn kein eigener Anhänger zur Fahrt passt.
    /// </summary>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <param name="aufbauten">Die Aufbauten der eigenen Anhänger.</param>
    /// <returns>Der Text an den Fahrer.</returns>
    private static string Unpassend(Spielstandauftrag auftrag, IReadOnlyList<string> aufbauten)
    {
        string beim = string.Join(", ", aufbauten.Select(Aufbauname).Distinct());

        IEnumerable<string> nebenbei = (auftrag.Fassungen ?? [])
            .SelectMany(fassung => fassung.Aufbauten.Length > 0
                ? fassung.Aufbauten.Split(',', StringSplitOptions.TrimEntries).Select(Aufbauname)
                : [Ladungsarten.Name(fassung.Ladung)])
            .DefaultIfEmpty(Ladungsarten.Name(auftrag.Ladung))
            .Distinct();

        string gelernt = string.Join(Anzeigetext.Text(" oder "), nebenbei);

        return Anzeigetext.Text("Dein eigener Anhänger im Spiel ({0}) passt nicht zu {1}. Dafür braucht es einen {2}. Nimm \"Fahrten ins Spiel legen\", dann fährst du mit einem Firmenanhänger.", beim, auftrag.Fracht, gelernt);
    }

    /// <summary>
    /// Die Einheit eines Typs aus der Datei, zwischen ihrer Kopfzeile und dem Schließzeichen.
    /// </summary>
    /// <param name="text">Der Spielstand.</param>
    /// <param name="typ">Der Typ der Einheit.</param>
    /// <param name="kennung">Die Kennung.</param>
    /// <returns>Die Einheit, leer wenn es sie nicht gibt.</returns>
    private static string Einheit(string text, string typ, string kennung)
    {
        if (kennung.Length == 0)
        {
            return "";
        }

        // The exact header "\ntype : id {\n" is needed, so a longer id that starts the same way
        // does not match.
        int anfang = text.IndexOf($"\n{typ} : {kennung} {{\n", StringComparison.Ordinal);

        if (anfang < 0)
        {
            return "";
        }

        int ende = text.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

        // The block runs from the \n before its header up to its closing, which is not included.
        return ende < 0 ? "" : text[anfang..ende];
    }

    /// <summary>
    /// Der Auftrag mit Firma und Stadt des Ziels an Stelle des Starts.
    /// </summary>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <returns>Der Auftrag mit den Kennungen des Ziels.</returns>
    private static Spielstandauftrag Ziel(Spielstandauftrag auftrag) => auftrag with
    {
        Firma = auftrag.Zielfirma,
        Stadt = auftrag.Zielstadt,
        Firmentoken = auftrag.Zielfirmentoken,
        Stadttoken = auftrag.Zielstadttoken
    };

    /// <summary>
    /// Der Spielerblock, von seiner Kopfzeile bis zum Schließzeichen.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <returns>Anfang und Ende des Blocks, null wenn er fehlt.</returns>
    private static (int Anfang, int Ende)? FindeSpieler(string klartext)
    {
        int anfang = klartext.IndexOf("\nplayer : ", StringComparison.Ordinal);

        if (anfang < 0)
        {
            return null;
        }

        int ende = klartext.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

        // The range starts after the leading \n and runs through the "\n}\n", so it covers the
        // whole block with its closing line.
        return ende < 0 ? null : (anfang + 1, ende + 3);
    }

    /// <summary>
    /// Der erste Wert von cargo_offer_seeds im Firmenblock des Starts.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <returns>Die Zahl, null wenn der Block fehlt oder sie nichts hergibt.</returns>
    private static long? Saat(string klartext, Spielstandauftrag auftrag) => FindeFirmenblock(klartext, auftrag.Firmentoken, auftrag.Stadttoken) is var (anfang, ende)
        ? LiesZahl(klartext[anfang..ende], "\n cargo_offer_seeds[0]: ")
        : null;

    /// <summary>
    /// Trägt die Reihe des Ladeplatzes als reservierten Anhängerplatz in den Firmenblock des Starts ein.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <param name="reihe">Die Reihe des Ladeplatzes, negativ wenn es keine gibt.</param>
    /// <returns>Der Spielstand.</returns>
    private static string Reserviere(string klartext, Spielstandauftrag auftrag, int reihe)
    {
        // A row below zero means there is no row, as LiesPlatz gives -1 for places it reads;
        // nothing is changed then.
        if (reihe < 0 || FindeFirmenblock(klartext, auftrag.Firmentoken, auftrag.Stadttoken) is not var (anfang, ende))
        {
            return klartext;
        }

        string block = klartext[anfang..ende];
        const string feld = "\n reserved_trailer_slot: ";
        int stelle = block.IndexOf(feld, StringComparison.Ordinal);

        if (stelle < 0)
        {
            return klartext;
        }

        // This assumes there is a line end after the field, which there is, because the range
        // always ends with the block's "\n}\n".
        int zeilenende = block.IndexOf('\n', stelle + 1);
        string neu = string.Concat(block.AsSpan(0, stelle + feld.Length), reihe.ToString(CultureInfo.InvariantCulture), block.AsSpan(zeilenende));

        return string.Concat(klartext.AsSpan(0, anfang), neu, klartext.AsSpan(ende));
    }

    /// <summary>
    /// Der Ladeplatz aus den Angeboten der Firma, bevorzugt aus einem Angebot, dessen Anhänger zur Ladungsart passt, sonst der erste.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <returns>Der Ladeplatz, null wenn kein Angebot einen hat.</returns>
    private static Spielplatz? LadeplatzAusAngeboten(string klartext, Spielstandauftrag auftrag)
    {
        if (FindeFirmenblock(klartext, auftrag.Firmentoken, auftrag.Stadttoken) is not var (anfang, ende))
        {
            return null;
        }

        // A load type with no keywords skips the matching and falls back to the first offer that
        // has a place.
        string[] familie = Familien.TryGetValue(auftrag.Ladung, out string[]? familien) ? familien : [];
        Spielplatz? erster = null;

        foreach (string kennung in Angebotskennungen(klartext[anfang..ende]))
        {
            int blockAnfang = klartext.IndexOf("\njob_offer_data : " + kennung + " {\n", StringComparison.Ordinal);

            if (blockAnfang < 0)
            {
                continue;
            }

            int blockEnde = klartext.IndexOf("\n}\n", blockAnfang, StringComparison.Ordinal);

            if (blockEnde < 0)
            {
                continue;
            }

            string block = klartext[blockAnfang..blockEnde];

            // Only the first trailer place of an offer is used.
            if (LiesPlatz(LiesText(block, "\n trailer_place[0]: ")) is not { } platz)
            {
                continue;
            }

            string definition = LiesText(block, "\n trailer_definition: ");

            if (familie.Any(wort => definition.Contains(wort, StringComparison.Ordinal)))
            {
                return platz;
            }

            // The first readable place is kept in case no offer has a matching trailer.
            erster ??= platz;
        }

        return erster;
    }

    /// <summary>
    /// Liest einen Platzwert aus dem Spielstand.
    /// </summary>
    /// <param name="wert">Der Platzwert aus dem Spielstand.</param>
    /// <returns>Der Platz, null wenn der Wert nicht aus sieben Zahlen besteht.</returns>
    public static Spielplatz? LiesPlatz(string wert)
    {
        // Brackets, commas, semicolons and spaces are all separators, so "(x, y, z) (w; a, b, c)"
        // gives exactly seven pieces.
        string[] teile = wert.Split(['(', ')', ',', ';', ' '], StringSplitOptions.RemoveEmptyEntries);

        if (teile.Length != 7)
        {
            return null;
        }

        double[] zahlen = new double[7];

        for (int stelle = 0; stelle < zahlen.Length; stelle++)
        {
            if (LiesZahlwert(teile[stelle]) is not { } zahl)
            {
                return null;
            }

            zahlen[stelle] = zahl;
        }

        // A place read from the save has no row, so -1 is used, which Reserviere skips.
        return new Spielplatz(zahlen[0], zahlen[1], zahlen[2], zahlen[3], zahlen[4], zahlen[5], zahlen[6], -1);
    }

    /// <summary>
    /// Eine Zahl, wie der Spielstand sie in Platzwerten schreibt: 0 und 1 lesbar, sonst die Bits des Gleitkommawerts hexadezimal.
    /// </summary>
    /// <param name="wert">Der Wert.</param>
    /// <returns>Die Zahl im Format des Spielstands.</returns>
    public static string Zahl(double wert)
    {
        // The save keeps places at float precision, so the value is rounded to float first; only
        // exact 0 and 1 are written as plain numbers.
        float zahl = (float)wert;

        return zahl == 0f ? "0"
            : zahl == 1f ? "1"
            : "&" + BitConverter.SingleToUInt32Bits(zahl).ToString("x8", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Der Platzwert, den der Spielstand schreibt.
    /// </summary>
    /// <param name="platz">Der Platz.</param>
    /// <returns>Der Wert.</returns>
    public static string Platz(Spielplatz platz) => $"({Zahl(platz.X)}, {Zahl(platz.Y)}, {Zahl(platz.Z)}) ({Zahl(platz.W)}; {Zahl(platz.DrehX)}, {Zahl(platz.DrehY)}, {Zahl(platz.DrehZ)})";

    /// <summary>
    /// Die Zahl eines Stücks aus einem Platzwert, dezimal oder mit &amp; als hexadezimale Bits eines Gleitkommawerts.
    /// </summary>
    /// <param name="teil">Das Stück aus dem Spielstand.</param>
    /// <returns>Der Wert, null wenn er keine Zahl ist.</returns>
    private static double? LiesZahlwert(string teil)
    {
        if (!teil.StartsWith('&'))
        {
            // Plain decimal pieces such as the "0" and "1" that Zahl writes are read with
            // invariant culture, so "0.5" reads the same in any locale.
            return double.TryParse(teil, NumberStyles.Float, CultureInfo.InvariantCulture, out double dezimal) ? dezimal : null;
        }

        // Hex parsing takes no sign and no "0x", and an empty value or one longer than eight
        // digits fails and gives null.
        return !uint.TryParse(teil.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint bits)
            ? null
            : BitConverter.UInt32BitsToSingle(bits);
    }

    /// <summary>
    /// Die untere Lieferfrist: die Spielzeit plus die Minuten für die Strecke, mindestens eine Stunde.
    /// </summary>
    /// <param name="spielzeit">Die Spielzeit in Minuten.</param>
    /// <param name="km">Die Strecke in Kilometern.</param>
    /// <returns>Die Frist als Spielzeit.</returns>
    public static long Lieferfrist(long spielzeit, int km) => spielzeit + Math.Max(60L, (long)Math.Ceiling(Math.Max(0, km) * MinutenJeKm));

    /// <summary>
    /// Der Block des laufenden Auftrags im Spielstand.
    /// </summary>
    /// <param name="kennung">Die Kennung des Auftrags.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <param name="laden">Der Ladepunkt.</param>
    /// <param name="abladen">Der Abladepunkt.</param>
    /// <param name="vorlage">Die Fahrzeugdaten.</param>
    /// <param name="spielzeit">Die Spielzeit beim Anlegen.</param>
    /// <param name="saat">Der Wert für den Frachtmodellindex.</param>
    /// <returns>Der Block.</returns>
    private static string Auftragsblock(string kennung, Spielstandauftrag auftrag, Spielplatz laden, Spielplatz abladen, Vorlage vorlage, long spielzeit, long saat)
    {
        // The upper limit is Lieferfenster minutes after this lower limit, for example 1166 and
        // 1416.
        long frist = Lieferfrist(spielzeit, auftrag.Km);
        CultureInfo c = CultureInfo.InvariantCulture;

        return "player_job : " + kennung + " {\n"
            + " company_truck: null\n"
            + " company_trailer: null\n"
            + " target_placement: " + Platz(abladen) + "\n"
            + " target_placement_medium: " + (auftrag.Abladeplatzmittel is { } mittel ? Platz(mittel) : Ohneplatz) + "\n"
            + " target_placement_hard: (0, &60ad78ec, 0) (1; 0, 0, 0)\n"
            + " target_placement_rigid: (0, &60ad78ec, 0) (1; 0, 0, 0)\n"
            + " source_placement: " + Platz(laden) + "\n"
            + " selected_target: nil\n"
            + " time_lower_limit: " + frist.ToString(c) + "\n"
            + " time_upper_limit: " + (frist + Lieferfenster).ToString(c) + "\n"
            + " job_distance: 0\n"
            + " fuel_consumed: 0\n"
            + " last_reported_fuel: 0\n"
            + " total_fines: 0\n"
            + " is_trailer_loaded: false\n"
            + " online_job_id: nil\n"
            + " online_job_trailer_model: null\n"
            + " autoload_used: false\n"
            + " cargo: cargo." + auftrag.Frachttoken + "\n"
            + $" source_company: company.volatile.{auftrag.Firmentoken}.{auftrag.Stadttoken}\n"
            + $" target_company: company.volatile.{auftrag.Zielfirmentoken}.{auftrag.Zielstadttoken}\n"
            + " cargo_model_index: " + saat.ToString(c) + "\n"
            + " is_articulated: false\n"
            + " is_cargo_market_job: true\n"
            + " start_time: " + spielzeit.ToString(c) + "\n"
            + " planned_distance_km: " + Math.Max(0, auftrag.Km).ToString(c) + "\n"
            + " ferry_time: 0\n"
            + " ferry_price: 0\n"
            + " urgency: 1\n"
            + " special: null\n"
            + " car: null\n"
            + " units_count: " + Ladungsgewicht.Stueckzahl(auftrag.Tonnen, auftrag.EinheitKg, vorlage.Einheiten) + "\n"
            + " fill_ratio: 1\n"
            + "}\n";
    }

    /// <summary>
    /// Der Block einer Firma im Spielstand, mit beiden möglichen Namensformen.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="firmentoken">Der Firmentoken im Spiel.</param>
    /// <param name="stadttoken">Der Stadttoken im Spiel.</param>
    /// <returns>Anfang und Ende des Blocks, null wenn er fehlt.</returns>
    private static (int Anfang, int Ende)? FindeFirmenblock(string klartext, string firmentoken, string stadttoken)
    {
        // The "volatile" form is tried first; the first header found decides, even if its block
        // has no closing.
        foreach (string block in new[] { $"\ncompany : company.volatile.{firmentoken}.{stadttoken} {{\n", $"\ncompany : company.{firmentoken}.{stadttoken} {{\n" })
        {
            int anfang = klartext.IndexOf(block, StringComparison.Ordinal);

            if (anfang < 0)
            {
                continue;
            }

            int ende = klartext.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

            // With no closing after the header, null is given back and the other name form is not
            // tried.
            return ende < 0 ? null : (anfang + 1, ende + 3);
        }

        return null;
    }

    /// <summary>
    /// Die Fahrzeugdaten eines Angebots im Spielstand: bevorzugt eines mit derselben Ware, sonst eines mit einem Anhänger der Ladungsart, zuletzt das erste.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="frachttoken">Der Token der Ware im Spiel.</param>
    /// <param name="ladung">Die Ladungsart.</param>
    /// <returns>Die Fahrzeugdaten, null wenn der Spielstand kein Angebot mit Anhängerdefinition hat.</returns>
    private static Vorlage? FindeVorlage(string klartext, string frachttoken, Ladungsart ladung)
    {
        Vorlage? gleicheWare = null;
        Vorlage? gleicheFamilie = null;
        Vorlage? erste = null;
        string[] familie = Familien.TryGetValue(ladung, out string[]? familien) ? familien : [];
        int anfang = 0;

        while ((anfang = klartext.IndexOf("\njob_offer_data : ", anfang, StringComparison.Ordinal)) >= 0)
        {
            int ende = klartext.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

            if (ende < 0)
            {
                break;
            }

            string block = klartext[anfang..ende];
            // The search always moves on past the current block, even when that block is skipped.
            anfang = ende;
            string definition = LiesText(block, "\n trailer_definition: ");

            // Only offers whose trailer definition starts with "trailer_def." can be used as
            // templates.
            if (!definition.StartsWith("trailer_def.", StringComparison.Ordinal))
            {
                continue;
            }

            Vorlage vorlage = new(LiesText(block, "\n company_truck: "), LiesText(block, "\n trailer_variant: "), definition, LiesText(block, "\n units_count: "));
            erste ??= vorlage;

            if (LiesText(block, "\n cargo: ") == "cargo." + frachttoken)
            {
                gleicheWare = vorlage;
                // An exact cargo match ends the search at once; the family and first fallbacks
                // only count when the cargo is never matched.
                break;
            }

            if (gleicheFamilie is null && familie.Any(wort => definition.Contains(wort, StringComparison.Ordinal)))
            {
                gleicheFamilie = vorlage;
            }
        }

        return gleicheWare ?? gleicheFamilie ?? erste;
    }

    /// <summary>
    /// Die Angebotskennungen einer Firma im Spielstand, in ihrer Reihenfolge.
    /// </summary>
    /// <param name="firma">Ihr Block.</param>
    /// <returns>Die Kennungen.</returns>
    private static List<string> Angebotskennungen(string firma) => firma.Split('\n')
        .Where(zeile => zeile.StartsWith(" job_offer[", StringComparison.Ordinal))
        .Select(zeile => zeile[(zeile.IndexOf("]: ", StringComparison.Ordinal) + 3)..].TrimEnd())
        .ToList();

    /// <summary>
    /// Das erste Angebot einer Firma, das mindestens einen Anhängerplatz hat.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="kennungen">Die Kennungen der Angebote der Firma.</param>
    /// <returns>Die Kennung und ihre Platzzeilen, null wenn keines welche hat.</returns>
    private static (string Kennung, string Platz)? FindePlatz(string klartext, IEnumerable<string> kennungen)
    {
        foreach (string kennung in kennungen.Where(kennung => !kennung.StartsWith(Kennzeichnung + ".", StringComparison.Ordinal)))
        {
            int anfang = klartext.IndexOf("\njob_offer_data : " + kennung + " {\n", StringComparison.Ordinal);

            if (anfang < 0)
            {
                continue;
            }

            int ende = klartext.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

            if (ende < 0)
            {
                continue;
            }

            string block = klartext[anfang..ende];
            int nummer = block.IndexOf("\n trailer_place: ", StringComparison.Ordinal);

            // A place count of zero, or one that cannot be read, does not count; the search goes
            // on to the next offer.
            if (nummer >= 0 && LiesZahl(block, "\n trailer_place: ") is >= 1)
            {
                // The place lines run from trailer_place to the end of the block, so this assumes
                // they are the last lines before the closing.
                return (kennung, block[(nummer + 1)..] + "\n");
            }
        }

        return null;
    }

    /// <summary>
    /// Entfernt einen Angebotsblock aus dem Spielstand, samt einer folgenden Leerzeile.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="kennung">Die Kennung des Angebots.</param>
    /// <returns>Der Spielstand ohne den Block.</returns>
    private static string EntferneAngebotsblock(string klartext, string kennung)
    {
        int anfang = klartext.IndexOf("\njob_offer_data : " + kennung + " {\n", StringComparison.Ordinal);

        if (anfang < 0)
        {
            return klartext;
        }

        int ende = klartext.IndexOf("\n}\n", anfang, StringComparison.Ordinal);

        if (ende < 0)
        {
            return klartext;
        }

        int weiter = ende + 3;

        // One blank line after the block goes with it, so the text does not pile up blank lines
        // where the offer used to be.
        if (weiter < klartext.Length && klartext[weiter] == '\n')
        {
            weiter++;
        }

        return klartext.Remove(anfang + 1, weiter - (anfang + 1));
    }

    /// <summary>
    /// Der Angebotsblock einer Fahrt für den Frachtmarkt.
    /// </summary>
    /// <param name="kennung">Die Kennung des Angebots.</param>
    /// <param name="auftrag">Der Auftrag.</param>
    /// <param name="vorlage">Die Fahrzeugdaten.</param>
    /// <param name="ablauf">Bis wann das Angebot gilt, als Spielzeit.</param>
    /// <param name="platz">Die Zeilen mit den Anhängerplätzen.</param>
    /// <returns>Der Block.</returns>
    private static string Angebotsblock(string kennung, Spielstandauftrag auftrag, Vorlage vorlage, long ablauf, string platz)
        => "job_offer_data : " + kennung + " {\n"
            + " target: \"" + auftrag.Zielfirmentoken + "." + auftrag.Zielstadttoken + "\"\n"
            + " expiration_time: " + ablauf.ToString(CultureInfo.InvariantCulture) + "\n"
            + " urgency: 1\n"
            + " shortest_distance_km: " + Math.Max(0, auftrag.Km).ToString(CultureInfo.InvariantCulture) + "\n"
            + " ferry_time: 0\n"
            + " ferry_price: 0\n"
            + " cargo: cargo." + auftrag.Frachttoken + "\n"
            + " company_truck: " + vorlage.Lkw + "\n"
            + " trailer_variant: " + vorlage.Variante + "\n"
            + " trailer_definition: " + vorlage.Definition + "\n"
            + " units_count: " + Ladungsgewicht.Stueckzahl(auftrag.Tonnen, auftrag.EinheitKg, vorlage.Einheiten) + "\n"
            + " fill_ratio: 1\n"
            + platz
            + "}\n";

    /// <summary>
    /// Eine Kennung aus Präfix, Stammkennung und laufender Nummer, die noch nicht im Spielstand vorkommt.
    /// </summary>
    /// <param name="klartext">Der Spielstand in Klartext.</param>
    /// <param name="etappeId">Die eigene Stammkennung der App.</param>
    /// <returns>Die Kennung.</returns>
    private static string NeueKennung(string klartext, int etappeId)
    {
        // Numbers count up in hex from 1, for example id 26 gives "….1a.1" and then "….1a.2".
        for (int stelle = 1; ; stelle++)
        {
            string kandidat = Kennzeichnung + "." + etappeId.ToString("x") + "." + stelle.ToString("x");

            // A candidate counts as used only when it is followed by a space or a line end, so
            // "….1" is still free when only "….10" is in the text.
            if (!klartext.Contains(kandidat + " ", StringComparison.Ordinal) && !klartext.Contains(kandidat + "\n", StringComparison.Ordinal))
            {
                return kandidat;
            }
        }
    }

    /// <summary>
    /// Der Hinweis, wenn im Spielstand schon ein Auftrag läuft.
    /// </summary>
    /// <param name="spielerblock">Der Spielerblock.</param>
    /// <param name="etappeId">Die eigene Stammkennung der App.</param>
    /// <returns>Der Text an den Fahrer.</returns>
    private static string LaufenderAuftrag(string spielerblock, int etappeId)
    {
        string laufend = LiesText(spielerblock, "\n current_job: ");

        // The app's own ids carry the leg id, which tells this job apart from another job the app
        // placed.
        if (laufend.StartsWith(Kennzeichnung + "." + etappeId.ToString("x") + ".", StringComparison.Ordinal))
        {
            return Anzeigetext.Text("Diese Fahrt steht schon in diesem Spielstand. Lade ihn im Spiel, dann ist sie dein laufender Auftrag.");
        }

        return laufend.StartsWith(Kennzeichnung + ".", StringComparison.Ordinal)
            ? Anzeigetext.Text("In diesem Spielstand steht schon eine andere Fahrt aus der App als laufender Auftrag. Fahr sie erst ab oder wähl einen anderen Spielstand.")
            : Anzeigetext.Text("In diesem Spielstand läuft ein Auftrag aus dem Spiel. Wähl einen Stand, den du ohne Auftrag gespeichert hast, oder brich den Auftrag im Spiel ab, speichere und lies die Liste neu ein.");
    }

    /// <summary>
    /// Der Wert eines Feldes als Zahl.
    /// </summary>
    /// <param name="text">Ein Ausschnitt des Spielstands.</param>
    /// <param name="feld">Das Feld mit trennendem Zeilenanfang und Leerzeichen.</param>
    /// <returns>Der Wert, null wenn das Feld fehlt oder nicht stimmt.</returns>
    private static long? LiesZahl(string text, string feld)
        => long.TryParse(LiesText(text, feld), NumberStyles.Integer, CultureInfo.InvariantCulture, out long wert) ? wert : null;

    /// <summary>
    /// Der Wert eines Feldes bis zum Zeilenende, ohne Leerzeichen am Rand.
    /// </summary>
    /// <param name="text">Ein Ausschnitt des Spielstands.</param>
    /// <param name="feld">Das Feld mit trennendem Zeilenanfang und Leerzeichen.</param>
    /// <returns>Der Wert, leer wenn das Feld fehlt.</returns>
    private static string LiesText(string text, string feld)
    {
        int anfang = text.IndexOf(feld, StringComparison.Ordinal);

        if (anfang < 0)
        {
            return "";
        }

        anfang += feld.Length;
        int ende = text.IndexOf('\n', anfang);

        // With no line end after it, the value runs to the end of the text.
        return (ende < 0 ? text[anfang..] : text[anfang..ende]).Trim();
    }

    /// <summary>
    /// Die Fahrzeugdaten eines Angebots im Spielstand.
    /// </summary>
    /// <param name="Lkw">Das Zugfahrzeug des Angebots.</param>
    /// <param name="Variante">Die Variante des Anhängers.</param>
    /// <param name="Definition">Die Definition des Anhängers.</param>
    /// <param name="Einheiten">Die Stückzahl des Angebots.</param>
    private sealed record Vorlage(string Lkw, string Variante, string Definition, string Einheiten);

    /// <summary>
    /// Schlüsselwörter der Anhängerdefinitionen je Ladungsart.
    /// </summary>
    private static readonly Dictionary<Ladungsart, string[]> Familien = new()
    {
        [Ladungsart.Plane] = ["curtain", "dryvan", "box", "insulated"],
        [Ladungsart.Tieflader] = ["lowbed", "flatbed", "lowboy", "dropdeck"],
        [Ladungsart.Tank] = ["cistern", "fuel", "tank", "chemical"],
        [Ladungsart.Kuehl] = ["reefer", "refriger"],
        [Ladungsart.Container] = ["container"]
    };
}
