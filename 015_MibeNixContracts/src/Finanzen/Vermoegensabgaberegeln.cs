/*
 * Holds the rules for a one-time wealth levy on a company account, plus small shared types for the
 * statement view and insurance tariffs. The levy path starts with the game string, which selects
 * one of two tier tables. BemessungCents adds the clamped balance and counted transfers, and
 * AbgabeCents applies the marginal rate of each tier to that basis. The date and text helpers turn
 * a due moment into a Berlin calendar date and build announcement, estimate and notice texts,
 * formatting amounts through Steuerregeln.Betragstext with the game's currency flag. The tier
 * tables are static fields that nothing here modifies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;

namespace MibeNix.Contracts.Finanzen
{
    /// <summary>Eine Seite der Kontoauszugs-Ansicht.</summary>
    public sealed record Verlaufseite(
        Verlaufbuchung[] Buchungen,
        int Gesamt,
        bool HatMehr);

    /// <summary>Grenzen der Kontoauszugs-Ansicht.</summary>
    public static class Verlaufregeln
    {
        /// <summary>Wie viele Buchungen eine Seite zeigt.</summary>
        public const int Seitengroesse = 200;

        /// <summary>True für die hier vorgesehenen Spiele.</summary>
        public static bool SpielGueltig(string spiel)
        {
            // Compares the raw string without the Waehrung.Normalisiere call that IstAts uses, so
            // only exactly "ETS2" or "ATS" passes and any other casing or spelling is rejected.
            if (spiel is not "ETS2" and not "ATS")
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Die einmalige Vermögensabgabe auf das Speditionskonto. Was eine Spedition seit der Ankündigung
    /// vom Speditionskonto an Mitglieder oder andere Speditionen überweist, zählt mit.
    /// </summary>
    public static class Vermoegensabgaberegeln
    {
        /// <summary>Ausgabeart im Hauptbuch und im Kontoauszug.</summary>
        public const string Art = "Vermoegensabgabe";

        /// <summary>Art einer Monatsrate.</summary>
        public const string ArtRate = "Vermoegensabgaberate";

        /// <summary>Vorlauf zwischen Ankündigung und Abgabe.</summary>
        public static readonly TimeSpan Vorlauf = TimeSpan.FromDays(7);

        /// <summary>
        /// Tier bounds in cents, in ascending order, each with the rate charged on the part of the
        /// basis between the previous bound and this one. The first tier has rate 0, so its bound
        /// is the exemption limit. The last bound is long.MaxValue, so every non-negative basis
        /// falls inside the table.
        /// </summary>
        private static readonly Steuerstufe[] Ets2 =
        [
            new(2_500_000_000, 0m),
            new(5_000_000_000, 0.50m),
            new(10_000_000_000, 0.70m),
            new(9_223_372_036_854_775_807, 0.90m),
        ];

        /// <summary>
        /// Same shape as Ets2 with each bound divided by ten; the rates are identical.
        /// </summary>
        private static readonly Steuerstufe[] Ats =
        [
            new(250_000_000, 0m),
            new(500_000_000, 0.50m),
            new(1_000_000_000, 0.70m),
            new(9_223_372_036_854_775_807, 0.90m),
        ];

        /// <summary>True für das US-Spiel.</summary>
        public static bool IstAts(string spiel)
        {
            // Any game whose normalised value is not "ATS", including unknown ones, gets the Ets2
            // table from Stufen.
            return Waehrung.Normalisiere(spiel) == "ATS";
        }

        /// <summary>Die Grenzen des Spiels, geteilt durch zehn für das US-Spiel.</summary>
        public static IReadOnlyList<Steuerstufe> Stufen(string spiel)
        {
            return IstAts(spiel) ? Ats : Ets2;
        }

        /// <summary>Unter dieser Größe entsteht keine Abgabe.</summary>
        public static long FreigrenzeCents(string spiel)
        {
            // Upper bound of the zero-rate tier; a basis at or below it yields a levy of 0, for
            // example 250_000_000 cents for ATS.
            return Stufen(spiel)[0].BisCents;
        }

        /// <summary>Maßgebliche Bemessungsgrundlage: Stand am Abgabetag plus angerechnete Umgehung.</summary>
        public static long BemessungCents(long standCents, long umgehungCents)
        {
            // Negative values count as zero, so a negative balance cannot offset transfers: stand
            // -100 with umgehung 500 gives 500.
            return Math.Max(0, standCents) + Math.Max(0, umgehungCents);
        }

        /// <summary>Abgabe zu den gestaffelten Sätzen; kaufmännisch gerundet.</summary>
        public static long AbgabeCents(long bemessungCents, string spiel)
        {
            long bemessung = Math.Max(0, bemessungCents);
            // Lower bound of the current tier; starting at zero makes the first tier cover 0 up to
            // its BisCents.
            long zuvor = 0;
            decimal cents = 0m;
            foreach (Steuerstufe staffel in Stufen(spiel))
            {
                // Stops once the basis lies entirely in earlier tiers; a basis of 0 exits before
                // the first tier and returns 0.
                if (bemessung <= zuvor)
                {
                    break;
                }

                // Taxes only the slice inside this tier. For ETS2 with a basis of 6_000_000_000,
                // the first tier adds 0, the second adds 2_500_000_000 × 0.50 = 1_250_000_000, and
                // the third adds 1_000_000_000 × 0.70 = 700_000_000, giving a total of
                // 1_950_000_000 cents. The long is widened to decimal, so cent fractions survive
                // until the final rounding.
                cents += (Math.Min(bemessung, staffel.BisCents) - zuvor) * staffel.Satz;
                zuvor = staffel.BisCents;
            }

            // Rounds once over the whole sum rather than per tier, moving halves away from zero
            // (12.5 becomes 13).
            return (long)Math.Round(cents, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Resolved on every access; without a "Europe/Berlin" entry the dates use UTC, so a moment
        /// near midnight may show a different day than in Berlin.
        /// </summary>
        private static TimeZoneInfo Zeitzone
        {
            get
            {
                try
                {
                    return TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
                }
                catch (TimeZoneNotFoundException)
                {
                    return TimeZoneInfo.Utc;
                }
            }
        }

        /// <summary>Datum eines UTC-Moments im Datumstext der Ankündigung und des Bescheids.</summary>
        public static string Datumstext(DateTime utc)
        {
            // SpecifyKind marks the value as UTC because ConvertTimeFromUtc rejects a Local kind;
            // the invariant culture keeps the dd.MM.yyyy output the same on every machine.
            return TimeZoneInfo.ConvertTimeFromUtc(
                DateTime.SpecifyKind(utc, DateTimeKind.Utc),
                Zeitzone).ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Titel der Ankündigung.</summary>
        public static string Ankuendigungstitel(DateTime faellig)
        {
            return "Vermögensabgabe am " + Datumstext(faellig);
        }

        /// <summary>Text der Ankündigung.</summary>
        public static string Ankuendigungstext(DateTime faellig)
        {
            // The limits and rates in this text are written out by hand and not read from the Ets2
            // and Ats tables, so changing the tables needs a matching edit here.
            return "Das Finanzsystem wird neu eingestellt. Am " + Datumstext(faellig)
                + " zahlt jede Spedition einmalig eine Vermögensabgabe, wenn mehr als 25 Mio. € (ATS: 2,5 Mio. $)"
                + " auf dem Speditionskonto liegen.\nEs zählt nur der Teil über den Grenzen: von 25 bis 50 Mio. €"
                + " gehen 50 % weg, von 50 bis 100 Mio. € 70 %, darüber 90 %. Für ATS gelten die Grenzen geteilt"
                + " durch 10.\nMaßgeblich ist der Kontostand am Abgabetag. Wer vorher in Fahrzeuge oder Niederlassungen"
                + " investiert, zahlt weniger. Überweisungen vom Speditionskonto an Mitglieder oder andere Speditionen"
                + " ab heute werden dazugerechnet.";
        }

        /// <summary>Hinweistext zum Stichtag mit der Schätzung nach dem heutigen Kontostand.</summary>
        public static string Schaetzungstext(DateTime faellig, long standCents, string spiel)
        {
            bool ats = IstAts(spiel);
            // The estimate uses today's balance alone, without transfers; AbgabeCents turns a
            // negative balance into a levy of 0.
            long abgabe = AbgabeCents(standCents, spiel);
            return "Am " + Datumstext(faellig) + " kommt die einmalige Vermögensabgabe. "
                + $"Nach dem heutigen Kontostand von {Steuerregeln.Betragstext(standCents, ats)}"
                + $" wären es {Steuerregeln.Betragstext(abgabe, ats)}. "
                + "Wer bis dahin in Fahrzeuge oder Niederlassungen investiert, zahlt weniger. "
                + "Überweisungen vom Speditionskonto an Mitglieder oder andere Speditionen ab heute werden dazugerechnet.";
        }

        /// <summary>Text des Bescheids.</summary>
        public static string Bescheidtext(string spiel, long standCents, long umgehungCents, long abgabeCents, long ausKasseCents, long inRatenCents)
        {
            bool ats = IstAts(spiel);
            string text = "Kontostand am Abgabetag: " + Steuerregeln.Betragstext(standCents, ats) + ".\n";
            // The transfer line appears only for a positive amount; zero or negative values leave
            // it out.
            if (umgehungCents > 0)
            {
                text += "Dazugerechnet, weil seit der Ankündigung überwiesen: " + Steuerregeln.Betragstext(umgehungCents, ats) + ".\n";
            }

            // Prints the levy and the debited amount as passed in; this method computes neither
            // and does not compare them with inRatenCents.
            text += "Vermögensabgabe: " + Steuerregeln.Betragstext(abgabeCents, ats) + ".\n"
                + "Vom Speditionskonto abgebucht: " + Steuerregeln.Betragstext(ausKasseCents, ats) + ".";
            if (inRatenCents > 0)
            {
                // The count of three rates and the 5 % surcharge are fixed wording here; the rate
                // amounts are not calculated in this method.
                text += "\nDer Rest kommt in 3 Monatsraten mit 5 % Aufschlag: "
                    + Steuerregeln.Betragstext(inRatenCents, ats) + ".";
            }

            return text;
        }
    }

    /// <summary>Versicherung einer Spedition.</summary>
    public sealed record Versicherungstarif(
        Versicherungsart Art,
        Versicherungsstufe Stufe,
        string Name,
        decimal Erstattung,
        long SelbstbeteiligungCents,
        long DeckungCents,
        long BeitragCents,
        bool NurPruefungenUndReifen = false);

    /// <summary>Eine Zeile im Tarifkasten.</summary>
    public sealed record Tarifzeile(
        Versicherungsart Art,
        Versicherungsstufe Stufe,
        string Name,
        long BeitragCents,
        string Beitragsrechnung,
        IReadOnlyList<string> Punkte,
        bool Aktuell,
        bool Empfohlen,
        bool Ats)
    {
        /// <summary>Beitrag im Anzeigeformat.</summary>
        public string Beitragstext => Steuerregeln.Betragstext(BeitragCents, Ats);

        /// <summary>True, wenn der Tarif wechselbar ist.</summary>
        public bool KannWechseln => !Aktuell;
    }
}
