using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Wo die mitgelieferten Ansagen im Programm stecken – und welchen Namen sie dort tragen.
    /// 
    /// Manche Sätze bestehen aus festen Teilen und eingesetzten Werten (etwa einem Namen);
    /// die werden über ihre festen Teile erkannt.
    /// </summary>
    public static class Ansagearchiv
    {
        /// <summary>Wo die Dateien im Programm liegen.</summary>
        private const string Ordner = "MibeNix.Ansage.Ansagen.";

        /// <summary>
        /// Satz → Dosenname, für alles was eine Ansage ist: Bestätigungen, Hinweise der
        /// Auftragslogik und die Navigationsansagen aus den zugehörigen Fällen.
        /// </summary>
        private static readonly Dictionary<string, string> Dosen;

        /// <summary>
        /// Fester Teil + Trennwort + fester Teil → Dosenname. Für die Sätze, in denen ein Name
        /// mitten im Satz steht und vom Umfeld gelöst werden muss.
        /// </summary>
        private static readonly (string Vorn, string Mitte, string Dose)[] Muster =
        [
            ("Für die Niederlassung ", "ist noch keine Firma eingetragen", "ohnefirma"),

            ("Dein LKW ", "in der fremden Werkstatt", "werkstatt"),
            ("Dein LKW ", "steht in der Werkstatt", "werkstatt"),
            ("Dein LKW ", "wartet auf einen Mechaniker", "mechaniker"),
            ("Dein LKW ", "hat einen schweren Schaden", "schaden"),
            ("Dein LKW ", "wird gerade repariert", "repariert"),
        ];

        /// <summary>
        /// Built once per process; the navigation sentences are generated from Naviansage, so their
        /// keys always match what Naviansage.Text and Dann produce at call time.
        /// </summary>
        static Ansagearchiv()
        {
            // Case-insensitive lookup, so a sentence differing only in letter case still finds its
            // clip; the punctuation and wording must match exactly.
            Dosen = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
            {
                ["Auftrag wurde erfolgreich gestartet."] = "gestartet",
                ["Auftrag gestartet. LKW-Abweichung erkannt, Mietkosten werden berechnet."] = "abweichung",
                ["Der Auftrag wurde pausiert."] = "pausiert",
                ["Der Auftrag wurde fortgesetzt."] = "fortgesetzt",
                ["Fracht stimmt nicht überein. Auftrag pausiert."] = "frachtfehler",
                ["Auftrag wurde erfolgreich abgeliefert."] = "abgeliefert",
                ["Auftrag abgebrochen."] = "abgebrochen",
                ["Auftragsabschluss fehlgeschlagen. MibeNix versucht es erneut."] = "fehlgeschlagen",
                ["Neue Bewerbung eingegangen."] = "bewerbung",
                ["Du darfst mit gemieteten LKW keine Fracht fahren."] = "mietlkw",
                ["Du fährst nicht mit dem LKW, der dir zugewiesen ist."] = "lkwfalsch",
                ["Dir ist in Euro Truck Simulator 2 kein LKW zugewiesen. Ohne zugewiesenen LKW (Kauf oder Miete) kannst du keine Fracht fahren. Ein LKW aus dem anderen Spiel zählt dafür nicht."] = "keinlkwets",
                ["Dir ist in American Truck Simulator kein LKW zugewiesen. Ohne zugewiesenen LKW (Kauf oder Miete) kannst du keine Fracht fahren. Ein LKW aus dem anderen Spiel zählt dafür nicht."] = "keinlkwats",

                // Was die Auftragslogik selbst spricht, wenn ein Auftrag nicht wie gewünscht an-
                // kommt.
                ["Halte kurz an. Der Auftragszettel zum Unterschreiben kommt erst im Stand, damit er dir beim Fahren nicht dazwischenkommt."] = "anhalten",
                ["Die Fahrt läuft schon. Sie wird nicht mehr eingetragen, der nächste Auftrag zählt wieder."] = "laeuftschon",
                ["Kein Anhänger angekuppelt."] = "keinanhaenger",
                ["Das Spiel meldet keine Fracht."] = "keinefracht",
                ["Der Anhänger ist leer."] = "leer",
                ["Der Auflieger ist noch nicht beladen. Der Auftrag zählt ab dem Beladen."] = "beladen",
                ["Das Spiel meldet kein Ziel."] = "keinziel",
                ["Das Spiel meldet keine Startstadt."] = "keinstart",

                ["Tour kann nicht eingetragen werden, weil ein nicht erlaubter Geld-Mod aktiv ist."] = "geldmod",
            };

            // Every case gets one entry per distance stage, one for the immediate form (stage
            // null) and one for the follow-up form, e.g. "navi-" + stage name + "-" + case part.
            foreach (Ansagefall fall in Naviansage.Faelle)
            {
                foreach (Ansagestufe stufe in Naviansage.Stufen)
                {
                    // The indexer, not Add: if two generated sentences coincide, the later one
                    // silently wins instead of throwing during static construction.
                    Dosen[Naviansage.Text(fall, stufe)] = "navi-" + stufe.Name + "-" + fall.Teil;
                }

                Dosen[Naviansage.Text(fall, null)] = "navi-jetzt-" + fall.Teil;
                Dosen[Naviansage.Dann(fall)] = "navi-dann-" + fall.Teil;
            }

            // Set after the loop, so these two entries override any generated sentence with the
            // same wording.
            Dosen["Bitte rechts einordnen."] = "navi-einordnen-rechts";
            Dosen["Bitte links einordnen."] = "navi-einordnen-links";
        }

        /// <summary>Alle Sätze, die ein Stimmsatz mitbringen muss (Grundlage der Prüfwerkzeuge).</summary>
        public static IReadOnlyCollection<string> Texte => Dosen.Keys;

        /// <summary>Findet zu einem Satz den Dosennamen – auch für die Sätze mit eingesetztem Namen.</summary>
        private static string Dose(string text)
        {
            // Trimmed first so leading or trailing whitespace from callers does not miss the exact
            // match.
            string gesucht = text.Trim();
            if (Dosen.TryGetValue(gesucht, out string name))
            {
                return name;
            }

            // Only reached when no exact sentence matches; the first pattern whose start and
            // middle part both occur wins, so order matters for overlapping patterns. Matching
            // here is ordinal and case-sensitive, unlike the dictionary.
            foreach ((string vorn, string mitte, string datei) in Muster)
            {
                if (gesucht.StartsWith(vorn, System.StringComparison.Ordinal) && gesucht.Contains(mitte, System.StringComparison.Ordinal))
                {
                    return datei;
                }
            }

            // Null means "not an announcement"; callers then fall back to speech synthesis.
            return null;
        }

        /// <summary>
        /// Resource name is folder + voice part + "-" + clip name + ".mp3"; the embedded files must
        /// be named exactly this way.
        /// </summary>
        private static string Pfad(string name, Ansagestimme stimme)
            => $"{Ordner}{Ansagestimmen.Ordnerteil(stimme)}-{name}.mp3";

        /// <summary>Voller Dateiname der Dose; null wenn der Satz keine Ansage ist.</summary>
        public static string Namen(string text, Ansagestimme stimme)
        {
            string dose = Dose(text);
            return dose == null ? null : Pfad(dose, stimme);
        }

        /// <summary>Die Schallkonserve des Satzes; null wenn es keine Ansage ist.</summary>
        public static Stream Oeffne(string text, Ansagestimme stimme)
        {
            string name = Namen(text, stimme);
            // GetManifestResourceStream returns null for a missing resource, so a known sentence
            // without a clip for this voice also yields null.
            return name == null ? null : Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        }

        /// <summary>
        /// Dateinamen aus der Liste, zu denen der Stimmsatz keine Datei hat – Grundlage der
        /// Prüfwerkzeuge. Eine Ansage ohne Datei spricht die ergänzende Stimme.
        /// </summary>
        public static IReadOnlyList<string> Fehlende(Ansagestimme stimme)
        {
            // A set, because several sentences share one clip name (for example both workshop
            // patterns use "werkstatt"); each clip is checked once.
            HashSet<string> dosen = new HashSet<string>(Dosen.Values);
            dosen.UnionWith(Muster.Select(muster => muster.Dose));

            // Opening each resource just to test for null; the returned streams are not disposed
            // here.
            return dosen.Where(name => Assembly.GetExecutingAssembly().GetManifestResourceStream(Pfad(name, stimme)) == null).ToList();
        }
    }
}
