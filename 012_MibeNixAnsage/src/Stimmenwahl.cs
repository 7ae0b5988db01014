using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Wählt unter den installierten Stimmen von Windows.
    /// 
    /// Gewählt wird nach gesprochener Sprache zuerst, innerhalb der Sprache nach der
    /// Reihenfolge der bevorzugten Stimmen; gemiedene Stimmen kommen nie zum Zug.
    /// </summary>
    public static class Stimmenwahl
    {
        /// <summary>Stimmen, die nie gewählt werden.</summary>
        public static readonly string[] Gemieden = ["stefan"];

        /// <summary>Die Stimmen in dieser Reihenfolge bevorzugt.</summary>
        public static readonly string[] Bevorzugt = ["katja", "conrad", "hedda", "markus", "david", "hazel", "guy"];

        /// <summary>Normales Sprechtempo der Stimme der Windows-Laufzeit.</summary>
        public const double Sprechtempo = 1.0;

        /// <summary>Normales Sprechtempo der SAPI-Stimme.</summary>
        public const int SapiTempo = 0;

        /// <summary>Anfangslautstärke der SAPI-Stimme.</summary>
        public const int SapiLautstaerke = 85;

        /// <summary>
        /// Sucht die passende Stimme unter Windows aus: die gesprochene Sprache zuerst, innerhalb
        /// der Sprachen die der Reihenfolge oben nach; auf keine bestimmte Stimme festgelegt.
        /// </summary>
        public static T Waehle<T>(IEnumerable<T> stimmen, Func<T, string> name, Func<T, string> sprache, string wunsch) where T : class
        {
            // Avoided voices are removed first, so they are never chosen, even as the last
            // fallback.
            List<T> erlaubt = stimmen.Where(stimme => !IstGemieden(name(stimme))).ToList();

            T gewaehlt = Beste(
                erlaubt.Where(stimme => Passt(sprache(stimme), wunsch)).ToList(), name);

            // Gibt es zur gewünschten Sprache keine Stimme, zählt jede erlaubte.
            return gewaehlt ?? Beste(erlaubt, name);
        }

        private static T Beste<T>(List<T> stimmen, Func<T, string> name) where T : class
        {
            // OrderBy is stable: voices of equal rank keep the installed order; null if the list
            // is empty.
            return stimmen.OrderBy(stimme => Rang(name(stimme))).FirstOrDefault();
        }

        private static int Rang(string name)
        {
            // Substring match, case-insensitive: e.g. a name containing "conrad" gets rank 1;
            // names matching none get rank 7, after all preferred ones.
            int rang = Array.FindIndex(Bevorzugt, teil => Enthaelt(name, teil));
            return rang >= 0 ? rang : Bevorzugt.Length;
        }

        private static bool Passt(string sprache, string wunsch)
            => wunsch.Length > 0 && sprache.StartsWith(wunsch, System.StringComparison.OrdinalIgnoreCase);

        private static bool IstGemieden(string name)
            => Array.Exists(Gemieden, teil => Enthaelt(name, teil));

        private static bool Enthaelt(string name, string teil)
            => name.Contains(teil, System.StringComparison.OrdinalIgnoreCase);
    }
}
