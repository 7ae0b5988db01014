/*
 * Puts a chosen freight offer into a running game process by reading and rewriting its memory, and
 * reads city-to-city distances from the same data. Both public entry points find the process by
 * name and need the product version of its main module to match an entry in Fassungen. They then
 * open a handle and pass it to private helpers, closing the handle and disposing every found
 * Process in finally blocks. The helpers walk from the module base through the economy pointer to
 * the company list, then to each company's offer and market lists, and read or patch fields at
 * fixed offsets. When no existing offer carries the wanted freight for an own trailer, writable
 * private memory is scanned for the game's freight array, whose location is cached per process id
 * under a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Services;

// Schreibt eine Frachtchance in ein laufendes Spiel und stellt ihren Anhänger bereit, damit der Fahrer sie
// dort findet. Die App liest und schreibt dafür den Speicher des Spiels.
public static class Frachtleger
{
    /// <summary>
    /// Firmenliste is read relative to the economy object. FeldAnzahl is both the distance from a
    /// list's data pointer to its count and the byte stride of each pointer entry.
    /// </summary>
    private const int Firmenliste = 0x28;
    private const int FeldAnzahl = 0x08;

    /// <summary>
    /// Offsets inside a company object and the map entry it points to; the values at KarteStadt and
    /// KarteFirma are compared against Linienleger.Kuerzel of the city and company tokens.
    /// </summary>
    private const int FirmaKarte = 0x10;
    private const int KarteStadt = 0x48;
    private const int KarteFirma = 0xB8;
    private const int FirmaAngebote = 0x80;
    private const int FirmaMarkt = 0xA8;

    /// <summary>
    /// Liste treats a count above these bounds as unreadable and returns an empty list rather than
    /// reading a huge block.
    /// </summary>
    private const int FirmenHoechstens = 20000;
    private const int AngeboteHoechstens = 64;

    // das Ziel des Angebots als Text „Firma.Stadt“
    private const int AngebotZiel = 0x10;
    /// <summary>
    /// Layout of a text field: data pointer at +0x8, length at +0x10, capacity at +0x14. TextDaten
    /// also serves elsewhere as an 8-byte read size and scan step.
    /// </summary>
    private const int TextDaten = 0x8;
    private const int TextLaenge = 0x10;
    private const int TextPlatz = 0x14;
    /// <summary>
    /// Offer fields that Lege rewrites in place on the chosen offer.
    /// </summary>
    private const int AngebotAblauf = 0x48;
    private const int AngebotEile = 0x4C;
    private const int AngebotKm = 0x50;
    private const int AngebotFaehrzeit = 0x52;
    private const int AngebotFaehrpreis = 0x54;
    private const int AngebotFracht = 0x58;
    private const int AngebotVariante = 0x80;
    private const int AngebotDefinition = 0x88;
    private const int AngebotZubehoer = 0x90;
    private const int AngebotStueck = 0xCC;
    private const int AngebotFuellung = 0xD0;

    /// <summary>
    /// KuerzelHoechstens caps the length Text will read; anything longer yields an empty string.
    /// </summary>
    private const int FrachtKuerzel = 0x30;
    private const int KuerzelHoechstens = 64;

    /// <summary>
    /// Runs shorter than ReiheMindestens are not taken as the freight array. Regions of 1 GiB or
    /// more are skipped, and the rest are read in 1 MiB chunks. The last three constants are
    /// compared with State, Protect and Type from VirtualQueryEx.
    /// </summary>
    private const int ReiheMindestens = 300;
    private const long BereichHoechstens = 0x40000000;
    private const int AbschnittGroesse = 0x100000;
    private const uint Belegt = 0x1000;
    private const uint LesenSchreiben = 0x4;
    private const uint Privat = 0x20000;

    // Jede bekannte Spielversion: Versatz der Wirtschaft und die Klassen der Angebote und Marktangebote.
    private sealed record Fassung(string Spiel, long Wirtschaft, long Angebot, long Marktangebot);

    /// <summary>
    /// Matched by exact product version string; a version not listed makes both entry points stop
    /// early.
    /// </summary>
    private static readonly Fassung[] Fassungen =
    [
        new("1.62.3.3", 51_030_272, 37_035_800, 37_035_912),
    ];

    /// <summary>
    /// Markt is true when the offer came from the company's market list; Fracht is the freight
    /// object pointer, and Ablauf and Stueck are the ints read at their offsets.
    /// </summary>
    private sealed record Angebot(long Adresse, long Firma, bool Markt, long Fracht, int Ablauf, int Stueck);

    // Die gefundene Frachtreihe je Prozess, damit der Speicher des Spiels nur einmal durchsucht wird.
    private sealed record Frachtreihe(long Anfang, int Anzahl);
    /// <summary>
    /// Keyed by process id. Before reuse, FrachtAusReihe checks the cached run's first entry
    /// against the current class word, so a stale entry is not trusted blindly.
    /// </summary>
    private static readonly Dictionary<int, Frachtreihe> Frachtreihen = new();
    private static readonly Lock Reihenschloss = new();

    // ein Speicherbereich, wie VirtualQueryEx ihn meldet
    [StructLayout(LayoutKind.Sequential)]
    private struct Speicherbereich
    {
        /// <summary>
        /// Field order plus the two padding words give the 64-bit layout; the size passed to
        /// VirtualQueryEx is Marshal.SizeOf of this struct.
        /// </summary>
        public nint Anfang;
        public nint Zuteilung;
        public uint Zuteilungsschutz;
        public uint Luecke1;
        public nint Groesse;
        public uint Zustand;
        public uint Schutz;
        public uint Art;
        public uint Luecke2;
    }

    /// <summary>
    /// Returns the number of bytes written, or 0 past the last region or on failure, which ends the
    /// scan loop.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern int VirtualQueryEx(nint prozess, nint adresse,
        out Speicherbereich bereich, uint laenge);

    /// <summary>
    /// Every path returns a Frachtergebnis with a message for the user; only the inner Lege can
    /// report success.
    /// </summary>
    public static Frachtergebnis Lege(Spielstandauftrag auftrag, bool eigenerAnhaenger, string aufbau)
    {
        // Spiel == 1 selects one process name; any other value selects the other.
        Process[] kandidaten = Process.GetProcessesByName(auftrag.Spiel == 1 ? "amtrucks" : "eurotrucks2");
        try
        {
            string spielname = auftrag.Spiel == 1 ? "ATS" : "ETS2";
            if (kandidaten.Length == 0)
            {
                return new Frachtergebnis(false,
                    spielname + " läuft gerade nicht. Starte das Spiel und lade deinen Spielstand.");
            }

            // With several running instances, only the first one returned is used.
            Process prozess = kandidaten[0];
            ProcessModule? modul;
            // Reading MainModule throws Win32Exception when access to the process is refused.
            try { modul = prozess.MainModule; }
            catch (Win32Exception)
            {
                return new Frachtergebnis(false,
                    "Die App kommt nicht an das Spiel heran. Läuft " + spielname + " vielleicht als Administrator?");
            }
            if (modul is null)
            {
                return new Frachtergebnis(false, "Die App kommt nicht an das Spiel heran.");
            }

            // A missing version becomes "", which matches no entry.
            string version = modul.FileVersionInfo.ProductVersion ?? "";
            // For Spiel == 1 no lookup happens, so that game always gets the unknown-version
            // message.
            Fassung? fassung = auftrag.Spiel == 1
                ? (Fassung?)null
                : Fassungen.FirstOrDefault(f => f.Spiel == version);
            if (fassung is null)
            {
                return new Frachtergebnis(false,
                    "Die Spielversion " + version + " kennt die App noch nicht. " +
                    "Nach einem Spielupdate dauert die Anpassung ein wenig.");
            }

            // Speicher bedienen, lesen und schreiben, Prozessdaten abfragen
            IntPtr zugriff = Linienleger.OpenProcess(0x438, false, prozess.Id);
            if (zugriff == IntPtr.Zero)
            {
                return new Frachtergebnis(false,
                    "Die App kommt nicht an das Spiel heran.");
            }
            try
            {
                // The handle is closed in finally even if the inner Lege throws.
                return Lege(zugriff, (long)modul.BaseAddress, prozess.Id, fassung, auftrag, eigenerAnhaenger,
                    aufbau);
            }
            finally
            {
                Linienleger.CloseHandle(zugriff);
            }
        }
        finally
        {
            // All candidates are disposed, including the ones not used.
            foreach (Process? kandidat in kandidaten)
            {
                kandidat.Dispose();
            }
        }
    }

    // Liest die Strecken zwischen den Städten aus den Angeboten aller Firmen im laufenden Spiel.
    // Ohne Spiel oder bekannte Version bleibt die Antwort leer.
    public static Spielstrecke[] LiesStrecken()
    {
        Process[] kandidaten = Process.GetProcessesByName("eurotrucks2");
        try
        {
            if (kandidaten.Length == 0)
            {
                return [];
            }

            Process prozess = kandidaten[0];

            ProcessModule? modul;
            try { modul = prozess.MainModule; }
            catch (Win32Exception) { return []; }

            // A null module leaves fassung null and returns early, which is why modul! below
            // cannot be null.
            string version = modul?.FileVersionInfo.ProductVersion ?? "";
            Fassung? fassung = modul is null
                ? (Fassung?)null
                : Fassungen.FirstOrDefault(f => f.Spiel == version);
            if (fassung is null)
            {
                return [];
            }

            // Speicher lesen, Prozessdaten abfragen
            IntPtr zugriff = Linienleger.OpenProcess(0x410, false, prozess.Id);
            if (zugriff == IntPtr.Zero)
            {
                return [];
            }
            try
            {
                return LiesStrecken(zugriff, (long)modul!.BaseAddress, fassung);
            }
            finally
            {
                Linienleger.CloseHandle(zugriff);
            }
        }
        finally
        {
            foreach (Process kandidat in kandidaten)
            {
                kandidat.Dispose();
            }
        }
    }

    /// <summary>
    /// For each company with a map entry, its city value is turned into text via
    /// Linienleger.Klartext. It is paired with the city part of each offer's destination and its
    /// distance, and the raw list then goes to Spielstreckenregeln.Bereinige.
    /// </summary>
    private static Spielstrecke[] LiesStrecken(nint zugriff, long basis, Fassung fassung)
    {
        long wirtschaft = Linienleger.Zahl(zugriff, basis + fassung.Wirtschaft);
        List<Spielstrecke> strecken = new();
        foreach (long firma in Liste(zugriff, wirtschaft + Firmenliste, FirmenHoechstens))
        {
            long karte = Linienleger.Zahl(zugriff, firma + FirmaKarte);
            if (karte == 0)
            {
                continue;
            }
            string von = Linienleger.Klartext(
                (ulong)Linienleger.Zahl(zugriff, karte + KarteStadt));
            foreach (Angebot angebot in Angebote(zugriff, firma, false, basis + fassung.Angebot)
                .Concat(Angebote(zugriff, firma, true, basis + fassung.Marktangebot)))
            {
                string ziel = Text(zugriff, angebot.Adresse + AngebotZiel);
                // „Firma.Stadt“ – ohne Punkt bleibt die Strecke stumm
                int punkt = ziel.LastIndexOf('.');
                if (punkt < 0)
                {
                    continue;
                }
                // Distance is read as a 2-byte value, so it ranges 0 to 65535, matching the clamp
                // Lege uses when writing.
                ushort km = BitConverter.ToUInt16(
                    Linienleger.Lies(zugriff, angebot.Adresse + AngebotKm, 2), 0);
                // For a destination "x.y", LastIndexOf finds the last dot and the slice keeps "y".
                strecken.Add(new Spielstrecke(von, ziel[(punkt + 1)..], km));
            }
        }
        return Spielstreckenregeln.Bereinige(strecken);
    }

    /// <summary>
    /// Gathers the offers of every company and finds the start company by its city and company
    /// tokens. It then tries each freight variant from Fassungsreihe in order and rewrites one of
    /// the start company's own offers in place.
    /// </summary>
    private static Frachtergebnis Lege(nint zugriff, long basis, int prozess, Fassung fassung,
        Spielstandauftrag auftrag, bool eigenerAnhaenger, string aufbau)
    {
        long wirtschaft = Linienleger.Zahl(zugriff, basis + fassung.Wirtschaft);
        List<long> firmen = Liste(zugriff, wirtschaft + Firmenliste, FirmenHoechstens);
        if (firmen.Count == 0)
        {
            return new Frachtergebnis(false,
                "Die Firmen im Spiel sind nicht zu finden. Ist ein Spielstand geladen?");
        }

        List<Angebot> angebote = new();
        // Zero means not found; if several companies match both tokens, the last one in the list
        // wins.
        long startfirma = 0;
        ulong stadt = Linienleger.Kuerzel(auftrag.Stadttoken);
        ulong firmenkuerzel = Linienleger.Kuerzel(auftrag.Firmentoken);
        foreach (long firma in firmen)
        {
            long karte = Linienleger.Zahl(zugriff, firma + FirmaKarte);
            if (karte != 0
                && Linienleger.Zahl(zugriff, karte + KarteStadt) == (long)stadt
                && Linienleger.Zahl(zugriff, karte + KarteFirma) == (long)firmenkuerzel)
            {
                startfirma = firma;
            }
            angebote.AddRange(Angebote(zugriff, firma, false, basis + fassung.Angebot));
            angebote.AddRange(Angebote(zugriff, firma, true, basis + fassung.Marktangebot));
        }
        if (startfirma == 0)
        {
            return new Frachtergebnis(false,
                auftrag.Firma + " in " + auftrag.Stadt + " gibt es in deinem Spiel nicht. " +
                "Fehlt dir vielleicht ein DLC?");
        }

        // Each distinct freight pointer is resolved to its token text once; unreadable text
        // becomes "".
        Dictionary<long, string> kuerzel = angebote.Select(a => a.Fracht)
            .Distinct().ToDictionary(f => f, f => Text(zugriff, f + FrachtKuerzel));
        // The start company's offers from the list matching the trailer kind: market list for an
        // own trailer, regular list otherwise.
        List<Angebot> bei = angebote.Where(a => a.Firma == startfirma && a.Markt == eigenerAnhaenger).ToList();
        if (bei.Count == 0)
        {
            return new Frachtergebnis(false,
                eigenerAnhaenger
                    ? $"Bei {auftrag.Firma} in {auftrag.Stadt} steht gerade nichts im Frachtmarkt für eigene " +
                      "Anhänger. Warte etwas im Spiel, bis neue Fracht kommt."
                    : $"Bei {auftrag.Firma} in {auftrag.Stadt} stehen gerade keine Aufträge mit Firmenanhänger. " +
                      "Warte etwas im Spiel, bis neue Aufträge kommen.");
        }

        // Die erste passende Fassung gewinnt. Findet sich kein Angebot mit der Fracht und zieht der Fahrer
        // einen eigenen Anhänger, wird die Fracht in der Frachtreihe des Spiels gesucht.
        foreach (Frachtfassung wahl in Fassungsreihe(auftrag, eigenerAnhaenger, aufbau))
        {
            // Any offer of the right kind carrying this token, with the start company's offers
            // first, since OrderByDescending on a bool puts true first.
            Angebot? treffer = angebote
                .Where(a => a.Markt == eigenerAnhaenger
                    && kuerzel.GetValueOrDefault(a.Fracht) == wahl.Token)
                .OrderByDescending(a => a.Firma == startfirma)
                .FirstOrDefault();
            long rolle = treffer?.Fracht ?? 0;
            if (treffer is null && eigenerAnhaenger)
            {
                // angebote[0] exists here because bei was non-empty; its freight pointer serves as
                // a known freight object for the array scan.
                rolle = FrachtAusReihe(zugriff, prozess, angebote[0].Fracht, wahl.Token);
            }
            if (rolle == 0)
            {
                continue;
            }

            // The offer to overwrite: preferably one already carrying the token, then the one with
            // the largest Ablauf.
            Angebot quelle = bei
                .OrderByDescending(a => kuerzel.GetValueOrDefault(a.Fracht) == wahl.Token)
                .ThenByDescending(a => a.Ablauf)
                .First();
            // With no matching offer, the overwritten offer itself becomes the template for the
            // count and, with a company trailer, the copied fields.
            treffer ??= quelle;

            // Das Ziel steht als „Firma.Stadt“ im Angebot.
            string ziel = auftrag.Zielfirmentoken + "." + auftrag.Zielstadttoken;
            // The destination is written first, so when it does not fit, the offer is still
            // unchanged.
            if (!SchreibeText(zugriff, quelle.Adresse + AngebotZiel, ziel))
            {
                return new Frachtergebnis(false,
                    "Das Ziel passt nicht in das Angebot im Spiel. Sag dem Disponenten Bescheid.");
            }
            // Stückzahl aus Tonnen und Einheit, sonst die des Vorbilds.
            int stueck = int.TryParse(
                Ladungsgewicht.Stueckzahl(auftrag.Tonnen, wahl.EinheitKg ?? auftrag.EinheitKg,
                    treffer.Stueck.ToString(CultureInfo.InvariantCulture)),
                System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out int richtig)
                    ? richtig
                : treffer.Stueck;

            // Schreibe discards write results, so a failed write here is not reported. Km is
            // clamped to 0..65535 (70000 becomes 65535), and the count is at least 1.
            Schreibe(zugriff, quelle.Adresse + AngebotEile, BitConverter.GetBytes((int)0));
            Schreibe(zugriff, quelle.Adresse + AngebotKm,
                BitConverter.GetBytes((ushort)Math.Clamp(auftrag.Km, 0, ushort.MaxValue)));
            Schreibe(zugriff, quelle.Adresse + AngebotFaehrzeit, BitConverter.GetBytes((ushort)0));
            Schreibe(zugriff, quelle.Adresse + AngebotFaehrpreis, BitConverter.GetBytes((int)0));
            Schreibe(zugriff, quelle.Adresse + AngebotFracht, BitConverter.GetBytes(rolle));
            Schreibe(zugriff, quelle.Adresse + AngebotStueck, BitConverter.GetBytes(Math.Max(1, stueck)));
            Schreibe(zugriff, quelle.Adresse + AngebotFuellung, BitConverter.GetBytes(1.0f));
            if (!eigenerAnhaenger)
            {
                // Copies three 8-byte fields from the template offer; when treffer is quelle, the
                // same values are written back.
                foreach (int feld in new[] { AngebotVariante, AngebotDefinition, AngebotZubehoer })
                {
                    Schreibe(zugriff, quelle.Adresse + feld,
                        Linienleger.Lies(zugriff, treffer.Adresse + feld, TextDaten));
                }
            }

            return new Frachtergebnis(true,
                eigenerAnhaenger
                    ? $"{auftrag.Fracht} nach {auftrag.Zielstadt} steht jetzt bei {auftrag.Firma} in " +
                      $"{auftrag.Stadt} im Frachtmarkt. Fahr mit deinem Anhänger hin und nimm die Fracht dort an."
                    : $"{auftrag.Fracht} nach {auftrag.Zielstadt} steht jetzt bei {auftrag.Firma} in " +
                      $"{auftrag.Stadt} unter den Aufträgen. Fahr hin und nimm ihn dort an, der Anhänger steht " +
                      "bereit.");
        }

        // Tells apart "no variant fits the attached trailer body" from "variant fits but the
        // freight is not found".
        if (eigenerAnhaenger && aufbau.Length > 0
            && !Fassungsreihe(auftrag, true, aufbau).Any())
        {
            return new Frachtergebnis(false,
                "Diese Fracht passt nicht auf deinen angehängten Anhänger. " +
                "Häng einen passenden an oder fahr ohne Anhänger hin.");
        }
        return new Frachtergebnis(false,
            eigenerAnhaenger
                ? "Diese Fracht findet die App im Spiel gerade nicht. Versuch es etwas später noch einmal."
                : "Diese Fracht steht gerade bei keiner Firma mit Firmenanhänger. " +
                  "Häng einen eigenen passenden Anhänger an und versuch es noch einmal.");
    }

    // Die Fassungen der Fracht, die gesendete zuerst; mit eigenem Anhänger nur die, die auf ihn passen.
    private static IEnumerable<Frachtfassung> Fassungsreihe(Spielstandauftrag auftrag,
        bool eigenerAnhaenger, string aufbau)
    {
        // The order's variants, or else one variant built from its main fields with no Aufbauten.
        Frachtfassung[] fassungen = auftrag.Fassungen is { Length: > 0 } abgestimmte
            ? abgestimmte
            : [new Frachtfassung(auftrag.Frachttoken, auftrag.Ladung, auftrag.Ladeplatz,
                "", auftrag.EinheitKg)];
        // Only the first comma-separated entry counts, trimmed: " kuehl , x" gives "kuehl"; an
        // empty aufbau gives "".
        string art = aufbau.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .FirstOrDefault() ?? "";
        // Filtering applies only with an own trailer. OrderBy is stable, so variants other than
        // the sent token keep their order.
        return fassungen
            .Where(fassung => !eigenerAnhaenger || PasstAuf(fassung, art))
            .OrderBy(fassung => fassung.Token == auftrag.Frachttoken ? 0 : 1);
    }

    /// <summary>
    /// For "tank", Aufbauten decide when present, otherwise the Ladungsart. For any other art, an
    /// empty mapping (such as for "" or an unknown art) lets every variant pass.
    /// </summary>
    private static bool PasstAuf(Frachtfassung fassung, string art)
    {
        if (art == "tank")
        {
            // Ohne Aufbauten entscheidet die Ladungsart.
            return fassung.Aufbauten.Length > 0
                ? fassung.Aufbauten.Contains("tank", StringComparison.Ordinal)
                : fassung.Ladung == Ladungsart.Tank;
        }
        string[] verwandt = Spielaufbauten(art);
        return verwandt.Length == 0 || verwandt.Any(aufbau =>
            Spielstandschreiber.PasstInAnhaenger(fassung, aufbau));
    }

    // Die Aufbauten des Spiels zu einer Anhängerart der App.
    private static string[] Spielaufbauten(string art) => art switch
    {
        "plane" => ["curtainside"],
        // verdeckt und isoliert
        "koffer" => ["dryvan", "insulated"],
        "kuehl" => ["refrigerated", "insulated"],
        "flach" => ["flatbed"],
        "container" => ["container"],
        "tief" => ["lowbed", "lowboy", "dropdeck"],
        "silo" => ["silo"],
        "holz" => ["log"],
        "kipper" => ["dumper"],
        "vieh" => ["livestock"],
        "auto" => ["car_transporter"],
        _ => [],
    };

    // Sucht die Fracht mit dem Kürzel in der Frachtreihe des Spiels; die gefundene Reihe wird je Prozess gemerkt.
    private static long FrachtAusReihe(nint zugriff, int prozess, long bekannt, string token)
    {
        // The first word of a known freight object; every entry of the sought run must point to an
        // object starting with this value.
        long kennwort = Linienleger.Zahl(zugriff, bekannt);

        lock (Reihenschloss)
        {
            // A cached run is reused only while its first entry still points to an object with
            // that same first word.
            if (Frachtreihen.TryGetValue(prozess, out Frachtreihe vorhanden)
                && Linienleger.Zahl(zugriff, Linienleger.Zahl(zugriff, vorhanden.Anfang)) == kennwort)
            {
                return Suche(zugriff, vorhanden, token);
            }
        }

        long adresse = 0;
        // Walks the address space region by region from 0 until VirtualQueryEx returns 0.
        while (VirtualQueryEx(zugriff, (nint)adresse, out Speicherbereich bereich,
                   (uint)Marshal.SizeOf<Speicherbereich>()) != 0)
        {
            long anfang = bereich.Anfang, groesse = bereich.Groesse;
            if (bereich.Zustand == Belegt && bereich.Schutz == LesenSchreiben && bereich.Art == Privat
                && groesse < BereichHoechstens)
            {
                // Chunks of up to 1 MiB; a 0x250000-byte region is read as 0x100000, 0x100000 and
                // 0x50000.
                for (long auszug = 0; auszug < groesse; auszug += AbschnittGroesse)
                {
                    int menge = (int)Math.Min(AbschnittGroesse, groesse - auszug);
                    byte[] abschnitt = Linienleger.Lies(zugriff, anfang + auszug, menge);
                    // Scans 8-byte-aligned positions for the known freight pointer itself, then
                    // grows a run around each hit.
                    for (int versatz = 0; versatz + TextDaten <= menge; versatz += TextDaten)
                    {
                        if (BitConverter.ToInt64(abschnitt, versatz) != bekannt) { continue; }
                        Frachtreihe reihe = Reihe(zugriff, anfang + auszug + versatz, kennwort);
                        if (reihe.Anzahl < ReiheMindestens) { continue; }
                        long treffer = Suche(zugriff, reihe, token);
                        if (treffer != 0)
                        {
                            // The cache is updated only after the run actually contained the
                            // token.
                            using (Reihenschloss.EnterScope())
                            {
                                Frachtreihen[prozess] = reihe;
                            }

                            return treffer;
                        }
                    }
                }
            }
            // Stops when the next start does not move forward, such as on overflow or a zero size.
            long naechste = anfang + groesse;
            if (naechste <= adresse)
            {
                break;
            }

            adresse = naechste;
        }
        return 0;
    }

    // Von der gefundenen Stelle aus zu Anfang und Ende der Reihe gleicher Klasse.
    private static Frachtreihe Reihe(nint zugriff, long stelle, long klasse)
    {
        // A slot counts when it holds a value above 0x10000 that points to an object whose first
        // word equals klasse.
        bool IstFracht(long adresse)
        {
            long einer = Linienleger.Zahl(zugriff, adresse);
            return einer > 0x10000 && Linienleger.Zahl(zugriff, einer) == klasse;
        }
        // Grows in 8-byte steps in both directions. If anfang ends 16 below stelle and ende 8
        // above, the count is 24 / 8 + 1 = 4.
        long anfang = stelle;
        while (IstFracht(anfang - FeldAnzahl))
        {
            anfang -= FeldAnzahl;
        }
        long ende = stelle;
        while (IstFracht(ende + FeldAnzahl))
        {
            ende += FeldAnzahl;
        }
        return new Frachtreihe(anfang, (int)((ende - anfang) / FeldAnzahl) + 1);
    }

    // Die Fracht in der Reihe, deren Kürzel dem Token gleicht.
    private static long Suche(nint zugriff, Frachtreihe reihe, string token)
    {
        // Reads the whole run in one block and returns the first entry whose token text equals the
        // given one exactly, or 0.
        byte[] eintraege = Linienleger.Lies(zugriff, reihe.Anfang, reihe.Anzahl * FeldAnzahl);
        for (int i = 0; i < reihe.Anzahl; i++)
        {
            long adr = BitConverter.ToInt64(eintraege, i * FeldAnzahl);
            if (adr != 0 && Text(zugriff, adr + FrachtKuerzel) == token)
            {
				return adr;
			}
        }

        return 0;
    }

    // Eine Liste im Speicher des Spiels: Zeiger auf die Einträge und ihre Anzahl.
    private static List<long> Liste(nint zugriff, long kopf, int hoechstens)
    {
        // With a count of 3, 24 bytes are read; zero entries are dropped, so the result can be
        // shorter than the count.
        long anfang = Linienleger.Zahl(zugriff, kopf);
        long anzahl = Linienleger.Zahl(zugriff, kopf + FeldAnzahl);
        if (anfang == 0 || anzahl < 1 || anzahl > hoechstens)
        {
            return new List<long>();
        }
        byte[] eintraege = Linienleger.Lies(zugriff, anfang, (int)anzahl * FeldAnzahl);
        return Enumerable.Range(0, (int)anzahl)
            .Select(i => BitConverter.ToInt64(eintraege, i * FeldAnzahl))
            .Where(eintrag => eintrag != 0)
            .ToList();
    }

    /// <summary>
    /// Keeps only entries whose first word equals the given class address, which tells offer types
    /// apart, and drops offers without freight. The result is lazy, so memory is read when it is
    /// enumerated.
    /// </summary>
    private static IEnumerable<Angebot> Angebote(nint zugriff, long firma, bool markt, long klasse)
    {
        return Liste(zugriff, firma + (markt ? FirmaMarkt : FirmaAngebote), AngeboteHoechstens)
            .Where(angebot => Linienleger.Zahl(zugriff, angebot) == klasse)
            .Select(angebot => new Angebot(
                angebot,
                firma,
                markt,
                Linienleger.Zahl(zugriff, angebot + AngebotFracht),
                BitConverter.ToInt32(Linienleger.Lies(zugriff, angebot + AngebotAblauf, 4), 0),
                BitConverter.ToInt32(Linienleger.Lies(zugriff, angebot + AngebotStueck, 4), 0)))
            .Where(angebot => angebot.Fracht != 0);
    }

    // Ein Text im Speicher des Spiels: ein Verweis auf die Daten, die Länge und der verfügbare Platz.
    private static string Text(nint zugriff, long feld)
    {
        // A length outside 1..64 (such as 0 or 65) gives ""; otherwise exactly that many bytes are
        // decoded as UTF-8, with no terminator needed.
        long anfang = Linienleger.Zahl(zugriff, feld + TextDaten);
        int laenge = BitConverter.ToInt32(Linienleger.Lies(zugriff, feld + TextLaenge, 4), 0);
        if (anfang == 0 || laenge < 1 || laenge > KuerzelHoechstens)
        {
			return "";
		}
		return Encoding.UTF8.GetString(Linienleger.Lies(zugriff, anfang, laenge));
	}

    // Mit dem Abschlussnull und nur im vorhandenen Platz – sprengte der Text ihn, überschriebe er das nächste
    // Feld im Speicher des Spiels.
    private static bool SchreibeText(nint zugriff, long feld, string text)
    {
        // "a.b" needs a capacity of at least 4. Only the bytes and the length are written; the
        // pointer and capacity stay as they are.
        long anfang = Linienleger.Zahl(zugriff, feld + TextDaten);
        int platz = BitConverter.ToInt32(Linienleger.Lies(zugriff, feld + TextPlatz, 4), 0);
        byte[] inhalt = Encoding.UTF8.GetBytes(text);
        if (anfang == 0 || inhalt.Length + 1 > platz)
        {
			return false;
        }

        Schreibe(zugriff, anfang, [.. inhalt, 0]);
        Schreibe(zugriff, feld + TextLaenge, BitConverter.GetBytes(inhalt.Length));
        return true;
    }

    private static void Schreibe(nint zugriff, long adresse, byte[] daten)
    {
        // The WriteProcessMemory result is discarded, so callers cannot tell whether a write took
        // effect.
        _ = Linienleger.WriteProcessMemory(zugriff, (nint)adresse, daten, daten.Length, out _);
    }
}
