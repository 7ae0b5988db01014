using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Niederlassungen
{
    /// <summary>
    /// Eine Stadt, in der eine Niederlassung gekauft werden kann.
    /// Der Preis ist eine Festzahl in Cent, keine Formel.
    /// </summary>
    public sealed record Kaufstadt(int Id, int Spiel, string Land, string Stadt,
        string Dlc, bool IstProMods, int Stufe, long PreisCents)
    {
        /// <summary>
        /// The price is stored as whole cents so it stays exact; for example 12345678 cents becomes
        /// 123456.78.
        /// </summary>
        public decimal Preis => PreisCents / 100m;

        /// Der angezeigte Name der Stadt, mit dem Land dahinter
        public string Ort => Stadtanzeige.Name(Stadt) + ", " + Land;

        /// <summary>
        /// Only 1 and 2 are named explicitly; any other tier value, including 0 or negatives, is
        /// shown as a small city.
        /// </summary>
        public string Stufentext => Stufe == 1 ? Anzeigetext.Text("Große Stadt")
                                  : Stufe == 2 ? Anzeigetext.Text("Mittlere Stadt")
                                  : Anzeigetext.Text("Kleine Stadt");

        /// Ist die Stadt im Grundspiel, oder muss ein Addon dafür da sein?
        public bool BrauchtDlc => !String.Equals(Dlc, "base",
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Eine Firma, die eine Spedition im Spiel mitbringt</summary>
    public sealed record Kauffirma(string Kennung, string Name)
    {
        /// So steht sie in der Firmenwahl: der Name, und wenn es eine Kennung gibt,
        /// die Kennung dahinter
        public string Anzeige => Kennung.Length > 0 ? Name + "  (" + Kennung + ")" : Name;
    }

    /// <summary>Die eigenen Niederlassungen, die kaufbaren Städte und das Guthaben</summary>
    public sealed record Niederlassungsblatt(Niederlassungszeile[] Meine,
        Kaufstadt[] Kaufbar, decimal Guthaben);

    /// <summary>Ein Kauf am PC. Hinter der Firma steht, welche sich öffnet.</summary>
    public sealed record Niederlassungkauf(int StadtId, string? Firma = null);

    /// <summary>Eine Firma nachtragen.</summary>
    public sealed record Firmennachtrag(int Id, string Firma);

    /// <summary>Die Regeln für den Reiter</summary>
    public static class Niederlassungsregeln
    {
        /// <summary>
        /// This constant is not referenced by any check shown here.
        /// </summary>
        public const int HoechstzahlJeSpedition = 30;

        /// Der Text, wenn es die Stadt schon bei dieser Firma gibt
        public static string Belegthinweis =>
            Anzeigetext.Text("Bei dieser Firma hast du hier schon eine Niederlassung.");

        /// Gibt es die Stadt schon bei dieser Firma?
        public static bool SchonDa(IEnumerable<Niederlassungszeile> meine,
            Kaufstadt stadt, string firma) =>
            meine.Any(n => n.Spiel == stadt.Spiel
                        && String.Equals(n.Stadt, stadt.Stadt, StringComparison.OrdinalIgnoreCase)
                        && String.Equals(n.Firma ?? "", firma ?? "", StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Equality counts as affordable, so a balance exactly equal to the price allows the
        /// purchase.
        /// </summary>
        public static bool Bezahlbar(decimal guthaben, Kaufstadt stadt) =>
            guthaben >= stadt.Preis;

        /// <summary>
        /// Kann sie abgegeben werden? Nur wenn sie leer ist.
        /// </summary>
        public static bool Aufloesbar(Niederlassungszeile zeile) => zeile.Leer;

        /// <summary>
        /// Die Rückgabe ist festgelegt: sechzig Prozent des Kaufpreises,
        /// in Cent, kaufmännisch gerundet.
        /// </summary>
        public static long RueckgabeCents(long kaufpreisCents) =>
            kaufpreisCents <= 0 ? 0
            : (long)Math.Round(kaufpreisCents * Rueckgabesatz, MidpointRounding.AwayFromZero);

        /// <summary>Die Rückgabe in ganzen Beträgen, gerechnet über Cent</summary>
        public static decimal Rueckgabe(decimal kaufpreis) =>
            RueckgabeCents((long)Math.Round(kaufpreis * 100, MidpointRounding.AwayFromZero)) / 100m;

        /// Sechzig Prozent, fest
        public const decimal Rueckgabesatz = 0.60m;

        /// <summary>
        /// A purchase price of zero or below gives the fixed "nothing back" text instead of a
        /// computed amount, matching RueckgabeCents returning 0 for such prices.
        /// </summary>
        public static string Aufloesehinweis(decimal kaufpreis, int spiel)
        {
            // Game 1 shows dollars, every other game shows euros; Kaufhinweis picks the currency
            // the same way.
            string w = spiel == 1 ? "$" : "€";
            return kaufpreis <= 0
                ? "Du bekommst nichts zurück, der Kaufpreis ist nicht bekannt."
                : $"Du bekommst {Rueckgabe(kaufpreis):N0} {w} zurück, " +
                  $"das sind {Rueckgabesatz:P0} vom Kaufpreis.";
        }

        /// <summary>
        /// The order matters: an existing branch is reported before affordability, so a duplicate
        /// never shows a price or a shortage message.
        /// </summary>
        public static string Kaufhinweis(decimal guthaben, Kaufstadt stadt, bool schonDa)
        {
            if (schonDa) return Belegthinweis;
            if (!Bezahlbar(guthaben, stadt)) return Anzeigetext.Text("Dafür reicht das Guthaben nicht.");
            return Anzeigetext.Text("Kostet einmalig {0:N0} {1}.",
                stadt.Preis, stadt.Spiel == 1 ? "$" : "€");
        }
    }

    /// <summary>
    /// Fuhrparkschild - welches Kennzeichen ein LKW im Fuhrpark trägt.
    /// </summary>
    public sealed record Fuhrparkschild(int Spiel, string Marke, string Modell,
        string Kennzeichen, string Land)
    {
        /// <summary>
        /// Das Kürzel des Landes zum Kennzeichen.
        /// </summary>
        public string Laenderkuerzel => Laenderkennung.Kuerzel(Land, Spiel == 1);
    }

    /// <summary>
    /// Die Zuordnung vom Kennzeichenschild zum LKW über Marke und Modell.
    /// </summary>
    public static class Fuhrparkschilder
    {
        /// <summary>Welches Schild zu diesem LKW gehört - null, wenn keines passt</summary>
        public static Fuhrparkschild? Fuer(IReadOnlyList<Fuhrparkschild> schilder,
            bool ats, string marke, string modell)
        {
            // Game 1 is treated as the American game here, the same as the dollar sign in the
            // hints; every other value is matched as game 0.
            int spiel = ats ? 1 : 0;

            // Leere Schilder fallen weg, bevor die Stelle gezählt wird.
            var gueltige = schilder.Where(s => s.Spiel == spiel
                                            && s.Kennzeichen.Length > 0).ToList();

            // Each name tuple carries its position within the filtered list, so the index returned
            // below must be read against that list and not the raw input.
            var namen = gueltige.Select((schild, stelle) =>
                (Stelle: stelle, schild.Marke, schild.Modell)).ToList();

            // A null result means no plate matched, and the method then returns null instead of
            // indexing.
            int? stelle = Jobs.LkwZuordnung.Welcher(marke, modell, namen);
            return stelle is null ? null : gueltige[stelle.Value];
        }
    }
}
