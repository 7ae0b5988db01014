using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Jobs
{
    /// <summary>
    /// Welcher zugewiesene Wagen gerade fährt — gerechnet aus Marke und Modell, die die Telemetrie
    /// liefert (siehe TelemetrieStand.Lkw*).
    ///
    /// Der Name allein taugt dafür nicht: das Spiel nennt jeden Wagen selbst, und der Fahrer kann
    /// seinem eine Kennung geben. Die Zuweisung muss also auch dann treffen, wenn der Name nichts
    /// hergibt.
    ///
    /// Was hier NICHT passieren darf: hat keiner der zugewiesenen dieselbe Marke, wird auf „irgendeinen"
    /// gegriffen. Ein Fahrer ohne Wagen zählt dann als abrechenbar.
    /// </summary>
    public static partial class LkwZuordnung
    {
        /// <summary>Worte, die den Wagen benennen — nach diesen Zeichen wird zerlegt, kleingeschrieben.</summary>
        private static readonly char[] Worttrenner = { ' ', '-', '/', '(', ')', '.', ',' };

        /// <summary>Modellnamen der Telemetrie (Marke|Modell als Kennung), auf die Bezeichnung
        /// des Katalogs gebracht.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> Modellalias =
            new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal)
            {
                ["scania|seriesscaniart2016"] = "R 2016",
                ["scania|r2009"] = "R",          // das alte R-Modell vor dem Facelift
                ["scania|snextgeneration"] = "S",
                ["volvo|fh16"] = "FH3",
                ["volvo|fh162012"] = "FH4",
                ["volvo|fh2021"] = "FH5",
                ["volvo|fh2022"] = "FH5",
                ["volvo|fhaero"] = "FH6",
                ["volvo|fh6aero"] = "FH6",
                ["volvo|fh2024"] = "FH6",
                ["daf|xf105"] = "XF 105",
                ["daf|xfeuro6"] = "XF Euro 6",
                ["daf|xg"] = "NGD",
                ["man|tgxeuro6"] = "TGX",
                ["man|tgxeuro5"] = "TGX",
                ["man|tgxtg3"] = "TGX",
                ["freightliner|cascadia2019"] = "Cascadia",
                ["volvo|vnl2018"] = "VNL",
            };

        // Bezeichnungen des Katalogs, die auf einen anderen Modellnamen gebracht werden
        private static readonly System.Collections.Generic.Dictionary<string, string> Katalogalias =
            new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal)
            {
                ["daf|xgxg"] = "NGD"
            };

        /// <summary>Nur die Kennung des Wortes. Fahrernamen und selbst gewählte Wagennamen sind
        /// nicht normiert — „LKW 1", „LKW1" und „Lkw-1" sollen dieselbe Frage stellen.</summary>
        public static string Kennung(string wert)
        {
            // A null value counts as empty, so Kennung never throws and yields "" for null, empty
            // or punctuation-only input; "Lkw-1" and "LKW 1" both become "lkw1".
            var w = wert ?? "";
            return new string(w.Where(char.IsLetterOrDigit)
                .Select(char.ToLowerInvariant).ToArray());
        }

        /// <summary>Das Modell des Katalogs, über die Aliase des Katalogs vereinheitlicht.</summary>
        private static string NormalisiereKatalog(string marke, string modell)
        {
            // The key is built from the identifiers of brand and model, so "XG XG" from the
            // catalog becomes "daf|xgxg" and maps to "NGD"; otherwise the trimmed model is
            // returned unchanged.
            var d = (modell ?? "").Trim();
            return Katalogalias.TryGetValue(Kennung(marke) + "|" + Kennung(d), out var alt) ? alt : d;
        }

        /// <summary>
        /// Das Modell, wie die Telemetrie es meldet, auf die Bezeichnung gebracht, die der Katalog
        /// dafuer kennt. Unbekannte Modelle bleiben, wie sie sind.
        /// </summary>
        public static string NormalisiereModell(string marke, string modell)
        {
            // Trimming before the empty check means a model of only spaces comes back as "", which
            // Passt then treats as a missing model.
            var d = (modell ?? "").Trim();
            if (d.Length == 0) return d;
            // Only the identifiers form the key, so "FH 16" and "fh-16" from Volvo both hit
            // "volvo|fh16" and become "FH3".
            var schluessel = Kennung(marke) + "|" + Kennung(d);
            return Modellalias.TryGetValue(schluessel, out var alt) ? alt : d;
        }

        /// <summary>Die Worte des Wagens — getrennt, kleingeschrieben, leere Worte verworfen.</summary>
        public static string[] Woerter(string wert)
            => (wert ?? "").Split(Worttrenner, StringSplitOptions.RemoveEmptyEntries)
                .Select(w => Kennung(w)).Where(w => w.Length > 0).ToArray();

        /// <summary>
        /// Passt das, was die Telemetrie meldet, auf das, was für diesen Fahrer eingetragen ist?
        ///
        /// Die Marke muss genau stimmen. Beim Modell zählt die Lesart des Katalogs (siehe
        /// NormalisiereKatalog). Gleiche Modelle passen, ebenso wenn das eine mit dem anderen
        /// beginnt oder die Worte des einen Teil der Worte des anderen sind.
        /// </summary>
        public static bool Passt(string telemetrieMarke, string telemetrieModell,
            string defMarke, string defModell)
        {
            // A missing brand on either side never matches, even when both models agree.
            var markeT = Kennung(telemetrieMarke);
            var markeD = Kennung(defMarke);
            if (markeT.Length == 0 || markeD.Length == 0 || markeT != markeD) return false;

            // Telemetry and catalog use different alias tables, so each side has to be normalised
            // with its own table before comparing.
            telemetrieModell = NormalisiereModell(telemetrieMarke, telemetrieModell);
            defModell = NormalisiereKatalog(defMarke, defModell);
            var modellT = Kennung(telemetrieModell);
            var modellD = Kennung(defModell);

            // Fehlt auf einer Seite das Modell, genuegt die Marke.
            if (modellT.Length == 0 || modellD.Length == 0) return true;
            // Prefix match in either direction: "TGX" and "TGX 18.500" match. This also lets a
            // short model like "R" match any Scania model starting with "r".
            if (modellT == modellD) return true;

            // Derselbe Wagen mit angehaengter Motorisierung oder Baujahr: der eine Name beginnt
            // mit dem anderen.
            if (modellD.StartsWith(modellT, StringComparison.Ordinal)
                || modellT.StartsWith(modellD, StringComparison.Ordinal)) return true;

            // Oder beide Seiten auf die Worte gebrochen, und die eine muss Teil der anderen sein.
            var woerterT = Woerter(telemetrieModell);
            // Word subsets use the normalised names, so "XF Euro 6" matches "Euro 6 XF" even
            // though neither is a prefix of the other.
            var woerterD = Woerter(defModell);
            return IstTeilmenge(woerterT, woerterD) || IstTeilmenge(woerterD, woerterT);
        }

        /// <summary>Ob jedes Wort der einen Seite auch in der anderen steht; eine leere Seite passt nie.</summary>
        private static bool IstTeilmenge(string[] teil, string[] ganz) => teil.Length > 0 && teil.All(ganz.Contains);

        /// <summary>Welchem der zugewiesenen Wagen eine fahrende Fahrt gehört.</summary>
        public static int? Welcher(string telemetrieMarke, string telemetrieModell,
            IReadOnlyList<(int Nummer, string Marke, string Modell)> zugewiesen)
        {
            // An empty list is answered before any matching, so the brand fallback below never
            // runs on it.
            if (zugewiesen.Count == 0) return null;

            // Den passendsten nehmen, nicht den erstpassenden: bei mehreren Wagen derselben Marke
            // wäre sonst die Reihenfolge in der Liste die ganze Zuordnung.
            var treffer = zugewiesen
                .Where(lkw => Passt(telemetrieMarke, telemetrieModell, lkw.Marke, lkw.Modell))
                .OrderByDescending(lkw => Naehe(telemetrieMarke, telemetrieModell, lkw.Modell))
                .ToList();
            // OrderByDescending is stable, so when two trucks score the same the earlier one in
            // the list wins.
            if (treffer.Count > 0) return treffer[0].Nummer;

            // Nichts passt — ist die Marke nur einmal zugewiesen, ist die Lage trotzdem eindeutig.
            var marke = Kennung(telemetrieMarke);
            // Without a reported brand the fallback cannot be unambiguous, so it gives no answer.
            if (marke.Length == 0) return null;
            var vonDerMarke = zugewiesen
                .Where(l => Kennung(l.Marke) == marke).ToList();
            // Two or more trucks of the same brand stay unresolved rather than picking one of
            // them.
            return vonDerMarke.Count == 1 ? (int?)vonDerMarke[0].Nummer : null;
        }

        /// <summary>Wie genau der zugewiesene Wagen zu dem passt, der gemeldet wird. Die
        /// Gleichheit kommt zuerst; erst darunter zählt, wieviel vom Anfang übereinstimmt.</summary>
        private static int Naehe(string telemetrieMarke, string telemetrieModell, string defModell)
        {
            // The catalog side is normalised with the telemetry brand, which is the same brand,
            // since Passt has already required equal brands.
            var gemeldet = Kennung(NormalisiereModell(telemetrieMarke, telemetrieModell));
            var zugewiesen = Kennung(NormalisiereKatalog(telemetrieMarke, defModell));
            // An exact match ranks above any prefix length; an empty model never counts as exact.
            if (gemeldet.Length > 0 && gemeldet == zugewiesen) return int.MaxValue;

            // Length of the common prefix: "fh5" against "fh6" gives 2.
            var n = 0;
            while (n < gemeldet.Length && n < zugewiesen.Length && gemeldet[n] == zugewiesen[n]) n++;
            return n;
        }

        /// <summary>
        /// Ein weiter gefasster Abgleich: passt der Wagen nicht schon nach <see cref="Passt"/>,
        /// genuegt bei gleicher Marke ein gemeinsamer Anfang des Modells von mindestens drei
        /// Zeichen.
        /// </summary>
        public static bool DarfAlsAbrechnungGelten(string telemetrieMarke, string telemetrieModell,
            string zugewiesenMarke, string zugewiesenModell)
        {
            // Same as Passt first; the looser rule below only applies after that has failed.
            if (Passt(telemetrieMarke, telemetrieModell, zugewiesenMarke, zugewiesenModell)) return true;

            // The brand still has to match exactly, as in Passt.
            var markeT = Kennung(telemetrieMarke);
            var markeZ = Kennung(zugewiesenMarke);
            if (markeT.Length == 0 || markeZ.Length == 0 || markeT != markeZ) return false;

            telemetrieModell = NormalisiereModell(telemetrieMarke, telemetrieModell);
            var modellT = Kennung(telemetrieModell);
            // The assigned model is compared raw here, without catalog aliases.
            var modellEig = Kennung(zugewiesenModell);
            if (modellT.Length == 0 || modellEig.Length == 0) return true;

            var n = 0;
            while (n < modellT.Length && n < modellEig.Length && modellT[n] == modellEig[n]) n++;
            // At least three shared leading characters: "tgx26" against "tgx18" passes, "fh5"
            // against "fh6" does not.
            return n >= 3;
        }

        /// <summary>
        /// Ob der gemeldete Wagen zu irgendeinem Eintrag des Katalogs passt.
        /// </summary>
        public static bool IstBekannterKatalogwagen(string telemetrieMarke, string telemetrieModell,
            IReadOnlyList<(string Marke, string Modell)> katalog)
            => katalog.Any(eintrag => DarfAlsAbrechnungGelten(telemetrieMarke, telemetrieModell,
                eintrag.Marke, eintrag.Modell));
    }
}
