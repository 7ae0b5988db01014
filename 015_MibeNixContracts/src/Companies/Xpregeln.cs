using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MibeNix.Contracts.Companies
{
    /// Die Regeln der verdienten XP, eine Stelle für Server, Statistik und Aussehen.
    /// Eine Fahrt gibt XP nach ihrer Strecke; ein höheres Level öffnet Belohnungen, die Speditionen sich fürs Aussehen aussuchen.
    public static class Xpregeln
    {
        /// Wie eine Buchung entstanden ist.
        public const int QuelleFahrt = 1, QuelleQualitaet = 2, QuelleBonus = 3, QuelleZusammen = 4, QuelleZiel = 5, QuelleTeam = 6;

        /// Die Freischaltung eines Spielers: ein Geschenk des Teams oder eine Sperre.
        public const int FreischaltungGeschenk = 1, FreischaltungSperre = 2;

        /// <summary>
        /// Action names of a team intervention; Eingriffsfehler accepts exactly these four and
        /// rejects any other text.
        /// </summary>
        public const string AktionVergeben = "vergeben", AktionAbziehen = "abziehen", AktionFreischalten = "freischalten", AktionSperren = "sperren";

        /// Eine Fahrt zählt mit ihrer Strecke, zehn Kilometer geben einen Punkt.
        /// Unter zwanzig Kilometern gibt es nichts.
        public const int KmProXp = 10;
        /// <summary>
        /// A trip of exactly 20 km counts and gives 2 points by distance, which the minimum lifts
        /// to 5.
        /// </summary>
        public const int MindestKm = 20;
        /// Eine zählende Fahrt gibt mindestens fünf Punkte und nie mehr als vierhundert.
        public const int MindestXpJeFahrt = 5, HoechstXpJeFahrt = 400;
        /// Anteile der Grund-XP für eine schonende und für eine disponierte Fahrt.
        public const int QualitaetProzent = 25, DispoProzent = 50;
        /// Schonend ist die Fahrt mit höchstens einem Prozent Schaden.
        public const double QualitaetHoechstSchaden = 1.0;
        /// <summary>
        /// Fixed amounts that are not scaled by distance; of these, only BonusXp is applied in this
        /// class.
        /// </summary>
        public const int BonusXp = 100, ZusammenXp = 150, ZusammenMindestFahrer = 3, ZielXp = 500;
        /// Höchstens 2000 Punkte am Tag je Fahrer.
        public const int TageslimitJeFahrer = 2000;

        /// Der Faktor der Levelformel, XP = 120 × (Level − 1)².
        public const int LevelFaktor = 120;
        /// Höchster erreichbarer Level.
        public const int HoechstesLevelUeberhaupt = 100;
        /// Die Länge des Slogans, dem einzigen Freitext der Belohnungen.
        public const int SloganHoechstens = 60;

        /// Die größte einzelne Änderung des Punktestands durch das Team.
        public const int EingriffHoechstens = 1_000_000;
        /// <summary>
        /// How many recent entries are listed, fewer for a driver than in the admin view.
        /// </summary>
        public const int LetzteEintraege = 20, LetzteEintraegeAdmin = 100;

        /// Die Arten von Belohnung, an denen der Schlüssel hängt.
        public const string ArtRahmen = "rahmen", ArtNamensfarbe = "namensfarbe", ArtAkzentfarbe = "akzentfarbe";
        public const string ArtSymbol = "symbol", ArtAusweis = "ausweis", ArtSlogan = "slogan", ArtPraktisch = "praktisch";
        /// Die freie Wahl einer Farbe, ein einziger Schlüssel weil beliebig viele Farben möglich sind.
        public const string FreieFarbe = "frei";

        /// <summary>
        /// Exactly six hex digits after the hash; short forms like #FFF and alpha channels do not
        /// match.
        /// </summary>
        private static readonly Regex Farbmuster = new(@"^#[0-9A-Fa-f]{6}$");

        /// Wie die Quelle heißt, für die Bestätigung und den Verlauf.
        public static string Quellenname(int quelle) => quelle switch
        {
            QuelleFahrt => Anzeigetext.Text("Fahrt"),
            QuelleQualitaet => Anzeigetext.Text("Qualität"),
            QuelleBonus => Anzeigetext.Text("Bonusauftrag"),
            QuelleZusammen => Anzeigetext.Text("Zusammen gefahren"),
            QuelleZiel => Anzeigetext.Text("Speditionsziel"),
            QuelleTeam => Anzeigetext.Text("Team"),
            _ => Anzeigetext.Text("Sonstiges"),
        };

        /// Die XP, die ein Level mindestens braucht.
        /// XP = 120 × (Level − 1)².
        public static long Schwelle(int level)
        {
            // Levels outside 1 to 100 are clamped first, so Schwelle(0) is 0 and Schwelle(150)
            // equals Schwelle(100), 1,176,120.
            int stufe = Math.Clamp(level, 1, HoechstesLevelUeberhaupt) - 1;
            // Casting to long before multiplying keeps the product out of int range; for example
            // level 11 needs 120 × 10² = 12,000 XP.
            return (long)LevelFaktor * stufe * stufe;
        }

        /// Das höchste Level, das die XP erreichen, mindestens 1 und höchstens 100.
        public static int LevelAusXp(long xp)
        {
            // Zero and negative balances, possible after deductions, count as level 1.
            if (xp <= 0) return 1;
            // The square root only gives an estimate and can miss by one through floating point;
            // the loops below settle it against exact thresholds. For example 12,000 XP gives 1 +
            // √100 = 11.
            int stufe = (int)Math.Min(HoechstesLevelUeberhaupt, 1 + (long)Math.Sqrt(xp / (double)LevelFaktor));
            while (stufe < HoechstesLevelUeberhaupt && Schwelle(stufe + 1) <= xp) stufe++;
            while (stufe > 1 && Schwelle(stufe) > xp) stufe--;
            // Here Schwelle(stufe) <= xp < Schwelle(stufe + 1) holds, except at level 100.
            return stufe;
        }

        /// Wie viel bis zum nächsten Level noch fehlt.
        public static long XpBisNaechstesLevel(long xp)
        {
            // At level 100 nothing is missing, so the result is 0 and never negative.
            int level = LevelAusXp(xp);
            // Negative XP counts as 0, so the distance is never larger than the next threshold.
            return level >= HoechstesLevelUeberhaupt ? 0 : Schwelle(level + 1) - Math.Max(0, xp);
        }

        /// Der Tag einer Zeit in UTC, für die Tagesgrenze je Fahrer, 20260701 für den 01.07.2026.
        public static long Tageszahl(DateTime zeit)
        {
            // Unspecified times are taken as UTC already; only local times are converted, so the
            // same moment always falls on the same day.
            var utc = zeit.Kind == DateTimeKind.Local ? zeit.ToUniversalTime() : zeit;
            // The number grows with the date, so it can be compared and used as a key.
            return utc.Year * 10_000L + utc.Month * 100 + utc.Day;
        }

        /// Die XP einer vollen Fahrt nach ihrer Strecke, oder null unter zwanzig Kilometern.
        public static int FahrtGrundXp(double km)
            => !double.IsFinite(km) || km < MindestKm
                ? 0
                : Math.Clamp((int)Math.Floor(km / KmProXp), MindestXpJeFahrt, HoechstXpJeFahrt);

        /// Zerlegt die Gutschrift einer Fahrt in ihre Anteile.
        /// Der Bonus kommt als fester Betrag obendrauf.
        public static Xpfahrt FahrtXp(double km, double schadenProzent, bool dispo, bool bonusauftrag)
        {
            // Returns 0 under 20 km and for NaN or infinite distances.
            int grund = FahrtGrundXp(km);
            // A trip that does not count gets no quality share and no bonus either, even for a
            // bonus order.
            if (grund == 0) return new(0, 0, 0);
            int qualitaet = 0;
            // NaN damage never counts as careful. For example 157 km gives base 15, and careful
            // adds 4 (3.75 rounded).
            if (double.IsFinite(schadenProzent) && schadenProzent <= QualitaetHoechstSchaden) qualitaet += Anteil(grund, QualitaetProzent);
            // Both shares add up; careful and dispatched together give 75 percent of the base, at
            // most 300 with the 400 cap.
            if (dispo) qualitaet += Anteil(grund, DispoProzent);
            return new(grund, qualitaet, bonusauftrag ? BonusXp : 0);
        }

        /// Die prozentualen Anteile runden kaufmännisch, die Hälften also nach oben.
        private static int Anteil(int xp, int prozent) => (int)Math.Round(xp * prozent / 100.0, MidpointRounding.AwayFromZero);

        /// Die Tagesgrenze hält, von unten aufgefüllt: zuerst bleibt die Fahrt, dann die Qualität, zuletzt der Bonus.
        public static Xpfahrt MitTageslimit(Xpfahrt xp, long heuteSchon)
        {
            // If today's total is already at or over the limit, rest is 0; clamping also keeps a
            // negative heuteSchon from giving more than the limit.
            int rest = (int)Math.Clamp(TageslimitJeFahrer - heuteSchon, 0, TageslimitJeFahrer);
            // Filled from the trip first. For example, with 1,950 already today and 60 + 45 + 100,
            // the result is 50 + 0 + 0.
            int fahrt = Math.Min(xp.Fahrt, rest);
            rest -= fahrt;
            int qualitaet = Math.Min(xp.Qualitaet, rest);
            rest -= qualitaet;
            int bonus = Math.Min(xp.Bonus, rest);
            // The sum never exceeds the remaining daily amount; whatever is cut is lost.
            return new(fahrt, qualitaet, bonus);
        }

        /// <summary>
        /// Counts different drivers, so three or more are needed; the same driver twice counts
        /// once, to the extent the caller counts that way.
        /// </summary>
        public static bool ZusammenGilt(int verschiedeneFahrer) => verschiedeneFahrer >= ZusammenMindestFahrer;

        /// Der feste Katalog der Belohnungen, jede mit dem Level, ab dem sie freigeschaltet ist.
        private static List<Xpbelohnung> BaueKatalog()
        {
            // Keys have the form art:name, as Schluessel builds them; Finde returns the first
            // match, so a key must not occur twice.
            var katalog = new List<Xpbelohnung>
            {
                new("rahmen:bronze", ArtRahmen, Anzeigetext.Text("Bronze-Rahmen"), 5, ""),
                new("rahmen:silber", ArtRahmen, Anzeigetext.Text("Silber-Rahmen"), 15, ""),
                new("rahmen:gold", ArtRahmen, Anzeigetext.Text("Gold-Rahmen"), 30, ""),
                new("rahmen:diamant", ArtRahmen, Anzeigetext.Text("Diamant-Rahmen"), 50, ""),
                new("rahmen:flamme", ArtRahmen, Anzeigetext.Text("Flammen-Rahmen"), 70, ""),
                new("rahmen:krone", ArtRahmen, Anzeigetext.Text("Kronen-Rahmen"), 100, ""),
            };
            // The eight fixed name colours come at level 3; their value is the hex colour that
            // SchluesselDerNamensfarbe compares against.
            foreach (var (nummer, name, farbe) in new[]
            {
                ("rot", "Rot", "#E5484D"), ("orange", "Orange", "#F2994A"), ("gelb", "Gelb", "#F2C94C"), ("gruen", "Grün", "#4CAF50"), ("tuerkis", "Türkis", "#26C6DA"), ("blau", "Blau", "#4C8DF6"), ("violett", "Violett", "#9B6BF2"), ("rosa", "Rosa", "#F26BB5"),
            })
                katalog.Add(new($"namensfarbe:{nummer}", ArtNamensfarbe, Anzeigetext.Text(name), 3, farbe));
            // The free colour covers any hex value outside the fixed list, so it has one single
            // key.
            katalog.Add(new($"namensfarbe:{FreieFarbe}", ArtNamensfarbe, Anzeigetext.Text("Freie Namensfarbe"), 40, ""));
            katalog.Add(new($"akzentfarbe:{FreieFarbe}", ArtAkzentfarbe, Anzeigetext.Text("Akzentfarbe"), 20, ""));
            foreach (var (nummer, name, level) in new[]
            {
                ("stern", "Stern", 8), ("lkw", "LKW", 14), ("blitz", "Blitz", 20), ("schild", "Schild", 27), ("kompass", "Kompass", 34), ("anker", "Anker", 42), ("herz", "Herz", 50), ("flagge", "Flagge", 58), ("pokal", "Pokal", 66), ("feuer", "Feuer", 74), ("diamant", "Diamant", 82), ("krone", "Krone", 90),
            })
                katalog.Add(new($"symbol:{nummer}", ArtSymbol, Anzeigetext.Text(name), level, ""));
            // Style keys match Schluessel(ArtAusweis, stil) with the trimmed style name from the
            // wish.
            katalog.Add(new($"ausweis:streifen", ArtAusweis, Anzeigetext.Text("Ausweis-Stil Streifen"), 10, ""));
            katalog.Add(new($"ausweis:wellen", ArtAusweis, Anzeigetext.Text("Ausweis-Stil Wellen"), 25, ""));
            katalog.Add(new($"ausweis:karo", ArtAusweis, Anzeigetext.Text("Ausweis-Stil Karo"), 45, ""));
            katalog.Add(new($"ausweis:strahlen", ArtAusweis, Anzeigetext.Text("Ausweis-Stil Strahlen"), 60, ""));
            katalog.Add(new($"ausweis:carbon", ArtAusweis, Anzeigetext.Text("Ausweis-Stil Carbon"), 80, ""));
            // The slogan key uses the name "frei"; Aussehenfehler builds it with FreieFarbe, which
            // has that same value.
            katalog.Add(new($"slogan:frei", ArtSlogan, Anzeigetext.Text("Slogan im Ausweis"), 12, ""));
            katalog.Add(new($"praktisch:xpverlauf", ArtPraktisch, Anzeigetext.Text("XP-Verlauf"), 6, ""));
            return katalog;
        }

        /// <summary>
        /// Built once at type initialisation and never changed afterwards.
        /// </summary>
        public static IReadOnlyList<Xpbelohnung> Katalog { get; } = BaueKatalog();

        /// <summary>
        /// Exact, case-sensitive comparison; an unknown key gives null.
        /// </summary>
        public static Xpbelohnung? Finde(string schluessel) => Katalog.FirstOrDefault(belohnung => belohnung.Schluessel == schluessel);

        public static string Schluessel(string art, string name) => $"{art}:{name}";

        /// Ob ein Schlüssel freigeschaltet ist. Eine Sperre des Teams geht vor, dann ein Geschenk;
        /// sonst entscheidet das höchste erreichte Level.
        public static bool IstFreigeschaltet(string schluessel, int hoechstesLevel, IEnumerable<Xpfreischaltung> freischaltungen)
        {
            var belohnung = Finde(schluessel);
            if (belohnung == null) return false;
            // Only the first entry for a key counts; if several exist, the order of the collection
            // decides.
            var eintrag = freischaltungen.FirstOrDefault(f => f.Schluessel == schluessel);
            // A ban wins even when the level is high enough; a gift unlocks regardless of level.
            if (eintrag?.Art == FreischaltungSperre) return false;
            if (eintrag?.Art == FreischaltungGeschenk) return true;
            return hoechstesLevel >= belohnung.Level;
        }

        /// <summary>
        /// Returns the keys in catalogue order.
        /// </summary>
        public static string[] Freigeschaltetes(int hoechstesLevel, IReadOnlyCollection<Xpfreischaltung> freischaltungen)
            => Katalog.Where(b => IstFreigeschaltet(b.Schluessel, hoechstesLevel, freischaltungen)).Select(b => b.Schluessel).ToArray();

        /// Die neu freigeschalteten Belohnungen beim Aufstieg, für die Bestätigung und den Glückwunsch.
        public static IReadOnlyList<Xpbelohnung> NeueBelohnungen(int vonLevel, int bisLevel)
        {
            var liste = new List<Xpbelohnung>();
            // Half-open range: the reward of the start level counts as already owned, the one of
            // the target level as new; with vonLevel >= bisLevel the list is empty.
            liste.AddRange(Katalog.Where(b => b.Level > vonLevel && b.Level <= bisLevel).OrderBy(b => b.Level));
            return liste;
        }

        /// Ob eine Farbe im Format #RRGGBB geschrieben ist.
        public static bool FarbeGueltig(string? farbe) => farbe != null && Farbmuster.IsMatch(farbe);

        /// Die Farbe großgeschrieben.
        public static string NormaleFarbe(string farbe) => farbe.ToUpperInvariant();

        /// Der Schlüssel der Belohnung, die zu einer gewählten Namensfarbe gehört, die freie Farbe sonst.
        public static string SchluesselDerNamensfarbe(string hex)
            => Katalog.FirstOrDefault(b => b.Art == ArtNamensfarbe && string.Equals(b.Wert, hex, StringComparison.OrdinalIgnoreCase))?.Schluessel
               ?? Schluessel(ArtNamensfarbe, FreieFarbe);

        /// Prüft einen Wunsch gegen die Freischaltungen, null wenn alles steht wie gewünscht, sonst die Erklärung.
        /// Leere Teile gelten als zulässig.
        public static string? Aussehenfehler(Aussehenwunsch wunsch, int hoechstesLevel, IReadOnlyCollection<Xpfreischaltung> freischaltungen)
        {
            bool Frei(string schluessel) => IstFreigeschaltet(schluessel, hoechstesLevel, freischaltungen);
            string rahmen = wunsch.Rahmen ?? "";
            // Empty parts mean "none chosen" and are not checked; the checks run in order and the
            // first failure is returned.
            if (rahmen.Length > 0 && !Frei(Schluessel(ArtRahmen, rahmen))) return Anzeigetext.Text("Dieser Rahmen ist noch nicht freigeschaltet.");
            string namensfarbe = wunsch.Namensfarbe ?? "";
            if (namensfarbe.Length > 0)
            {
                if (!FarbeGueltig(namensfarbe)) return Anzeigetext.Text("Die Namensfarbe ist ungültig.");
                // A fixed colour needs its own reward; any other valid hex needs the free name
                // colour at level 40. Case does not matter.
                if (!Frei(SchluesselDerNamensfarbe(namensfarbe))) return Anzeigetext.Text("Diese Namensfarbe ist noch nicht freigeschaltet.");
            }
            string akzentfarbe = wunsch.Akzentfarbe ?? "";
            if (akzentfarbe.Length > 0)
            {
                if (!FarbeGueltig(akzentfarbe)) return Anzeigetext.Text("Die Akzentfarbe ist ungültig.");
                // The accent colour has only the free key, so every valid colour is allowed
                // together with it.
                if (!Frei(Schluessel(ArtAkzentfarbe, FreieFarbe))) return Anzeigetext.Text("Die Akzentfarbe ist noch nicht freigeschaltet.");
            }
            string symbol = wunsch.Symbol ?? "";
            if (symbol.Length > 0 && !Frei(Schluessel(ArtSymbol, symbol))) return Anzeigetext.Text("Dieses Symbol ist noch nicht freigeschaltet.");
            string stil = wunsch.Stil ?? "";
            if (stil.Length > 0 && !Frei(Schluessel(ArtAusweis, stil))) return Anzeigetext.Text("Dieser Ausweis-Stil ist noch nicht freigeschaltet.");
            // Length is measured after trimming; whitespace at the edges does not count toward the
            // 60 characters.
            string slogan = (wunsch.Slogan ?? "").Trim();
            if (slogan.Length > 0)
            {
                if (slogan.Length > SloganHoechstens) return Anzeigetext.Text("Der Slogan darf höchstens {0} Zeichen haben.", SloganHoechstens);
                // Control characters such as line breaks are rejected.
                if (slogan.Any(char.IsControl)) return Anzeigetext.Text("Der Slogan enthält ungültige Zeichen.");
                if (!Frei(Schluessel(ArtSlogan, FreieFarbe))) return Anzeigetext.Text("Der Slogan ist noch nicht freigeschaltet.");
            }
            return null;
        }

        /// Der Wunsch gesäubert, Farben groß und einheitlich, leere Teile auf leer.
        public static Aussehenwunsch Bereinigt(Aussehenwunsch wunsch)
            => new((wunsch.Rahmen ?? "").Trim(), NormaleFarbeOderLeer(wunsch.Namensfarbe), NormaleFarbeOderLeer(wunsch.Akzentfarbe),
                (wunsch.Symbol ?? "").Trim(), (wunsch.Slogan ?? "").Trim(), (wunsch.Stil ?? "").Trim());

        /// <summary>
        /// Invalid colours are kept only trimmed, not uppercased, so Aussehenfehler still rejects
        /// them.
        /// </summary>
        private static string NormaleFarbeOderLeer(string? farbe) => FarbeGueltig(farbe) ? NormaleFarbe(farbe!) : (farbe ?? "").Trim();

        /// Ob ein Eingriff in Ordnung ist, null bei Ja, sonst die Erklärung.
        public static string? Eingriffsfehler(Xpeingriff eingriff)
        {
            // Deserialised requests can arrive without a body.
            if (eingriff == null) return Anzeigetext.Text("Die Anfrage war unvollständig.");
            switch (eingriff.Aktion)
            {
                case AktionVergeben:
                case AktionAbziehen:
                {
                    // Direction comes from the action; the amount is always positive, 1 to
                    // 1,000,000.
                    int xp = eingriff.Xp;
                    if (xp < 1 || xp > EingriffHoechstens) return Anzeigetext.Text("Die XP müssen zwischen 1 und {0} liegen.", EingriffHoechstens);
                    return null;
                }
                case AktionFreischalten:
                case AktionSperren:
                    // Only keys from the catalogue can be unlocked or banned.
                    return Finde(eingriff.Schluessel) == null ? Anzeigetext.Text("Diese Belohnung gibt es nicht.") : null;
                default:
                    return Anzeigetext.Text("Diese Aktion gibt es nicht.");
            }
        }
    }
}
