using System;
using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Companies
{
    /// <summary>
    /// Die Regeln der Jobagentur für KI-Fahrer. Wer einen Job frei hat, sieht die Bewerber des Tages, wählt einen aus und
    /// bezahlt die Vermittlung.
    /// </summary>
    public static class Jobagenturregeln
    {
        /// <summary>Wie viele Bewerber an einem Tag vorsprechen.</summary>
        public const int BewerberJeTag = 4;

        /// <summary>Wie viele Kilometer ein KI-Fahrer in einer Stunde schafft.</summary>
        public const int KmJeStunde = 1000;

        /// <summary>
        /// Die Kennung, an der die Seite ihre Fahrer wiedererkennt.
        /// </summary>
        public const string Steamkennung = "ki:";

        /// <summary>
        /// Was ein Lastzug im Durchschnitt auf 100 Kilometer verbraucht.
        /// </summary>
        public const double LiterJe100Km = 33.0;

        /// <summary>
        /// Die Ersatzstrecke für eine Tour ohne bekannte Entfernung.
        /// </summary>
        public const int ErsatzKm = 300;

        /// <summary>
        /// Was ein Kilometer den Motor kostet.
        /// </summary>
        public const float VerschleissMotorJeKm = 0.00001f;

        /// <summary>
        /// Was ein Kilometer am Fahrgestell kostet, also an der Zugmaschine, und getrennt von der Kiste hinten dran, die hat ihr eigenes Blech.
        /// </summary>
        public const float VerschleissFahrgestellJeKm = 0.000008f;

        /// <summary>
        /// Was ein Kilometer die Reifen kostet.
        /// </summary>
        public const float VerschleissReifenJeKm = 0.000015f;

        /// <summary>
        /// Was ein Kilometer den Auflieger kostet, wenn er einen dabei hat.
        /// </summary>
        public const float VerschleissAnhaengerJeKm = 0.000006f;

        /// <summary>
        /// Das Kennzeichen, an dem die Anzeige ein Auto von einem unterscheidet, das ein richtiger Mensch fährt.
        /// </summary>
        public const string Fahrzeugkennung = "KI";

        /// <summary>
        /// Welcher Anteil der Fahrzeit nach einer Tour als Pause folgt.
        /// </summary>
        public const double PauseJeFahrzeit = 1.0 / 6;

        public const int TourMindestKm = 150;
        public const int TourHoechstKm = 1500;
        public const string ErsatzFracht = "Stückgut";

        public static readonly TimeSpan Mindestfahrzeit = TimeSpan.FromMinutes(2);
        public static readonly TimeSpan Mindestpause = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Was eine Tour je Kilometer in ETS2 einbringt.
        /// </summary>
        public const decimal ErloesJeKmEts2 = 75m;

        /// <summary>
        /// Was eine Tour je Kilometer in ATS einbringt.
        /// </summary>
        public const decimal ErloesJeKmAts = 57m;

        /// <summary>Die Ersatzmasse einer Fracht, wenn keine bekannt ist.</summary>
        public const decimal ErsatzFrachtKg = 15000m;

        /// <summary>
        /// The applicant names are drawn by index from these lists, so reordering or resizing them
        /// changes the names of every day's applicants.
        /// </summary>
        private static readonly string[] Vornamen =
        {
            "Jonas", "Lena", "Markus", "Sabine", "Tobias", "Katrin", "Stefan", "Melanie", "Daniel", "Nadine",
            "Florian", "Jessica", "Christian", "Sandra", "Patrick", "Nicole", "Sebastian", "Anja", "Dennis", "Julia",
            "Andreas", "Steffi", "Marco", "Tanja", "Kevin", "Vanessa", "Thomas", "Kerstin", "Michael", "Birgit"
        };

        private static readonly string[] Nachnamen =
        {
            "Krüger", "Schulz", "Becker", "Hoffmann", "Wagner", "Richter", "Koch", "Bauer", "Klein", "Wolf",
            "Neumann", "Schwarz", "Zimmermann", "Braun", "Hartmann", "Lange", "Krause", "Meier", "Lehmann", "Huber",
            "Fuchs", "Vogel", "Keller", "Jung", "Berger", "Winkler", "Lorenz", "Baumann", "Albrecht", "Franke"
        };

        /// <summary>
        /// Negative distances earn nothing, and the result is rounded to cents. For example, 300 km
        /// in ETS2 gives 300 × 75 = 22,500 €.
        /// </summary>
        public static decimal Toureinnahme(double km, bool ats) =>
            decimal.Round((decimal)Math.Max(0.0, km) * (ats ? ErloesJeKmAts : ErloesJeKmEts2), 2);

        public static TimeSpan Pause(double letzteKm)
        {
            // The rest is a sixth of the driving time, and that driving time already has its
            // two-minute floor. For example, 600 km takes 36 minutes of driving, which gives 6
            // minutes of rest, so the ten-minute minimum applies.
            var pause = Fahrdauer(letzteKm) * PauseJeFahrzeit;
            return pause < Mindestpause ? Mindestpause : pause;
        }

        public static bool PauseVorbei(DateTime? zuletztAngekommen, double letzteKm, DateTime jetzt)
        {
            if (zuletztAngekommen is DateTime angekommen)
            {
                // The rest ends exactly at arrival plus rest, so the boundary moment already
                // counts as over.
                return angekommen + Pause(letzteKm) <= jetzt;
            }
            // A driver with no recorded arrival may start at once.
            return true;
        }

        /// <summary>
        /// Ob einer der Fahrer gerade in einem Spiel fährt.
        /// </summary>
        public static bool MenschFaehrt(IEnumerable<string> spieleDerFahrer) =>
            spieleDerFahrer.Any(spiel => !string.IsNullOrWhiteSpace(spiel));

        /// <summary>Von fünf echten Fahrern an ist Schluss, dann fährt keine KI mehr los.</summary>
        public const int EchteFahrerGrenze = 5;

        /// <summary>
        /// The block starts at exactly five real drivers, not above five.
        /// </summary>
        public static bool KiGesperrt(int echteFahrer) => echteFahrer >= EchteFahrerGrenze;

        public static string Sperrgrund => $"Fährt nicht, die Spedition hat {EchteFahrerGrenze} echte Fahrer";

        public static string Sperrhinweis
        {
            get => Anzeigetext.Text("Deine Spedition hat {0} echte Fahrer. Ab da stellt die Jobagentur keine KI-Fahrer mehr ein, und eingestellte KI-Fahrer fahren nicht mehr. Sinkt die Zahl wieder, fahren sie weiter.", EchteFahrerGrenze);
        }

        /// <summary>
        /// Experience is clamped to 0..100 and the rise is rounded to whole 50 € steps. For
        /// example, experience 50 gives 48 steps, so 2400 + 2400 = 4800. Experience 100 gives 96
        /// steps, which is 7200. Experience 1 gives 0.96, rounded to 1 step, which is 2450.
        /// </summary>
        public static decimal Monatsbrutto(int erfahrung) =>
            Rollenregeln.PruefeLohn(2400m + Math.Round(Math.Clamp(erfahrung, 0, 100) * 48m / 50m) * 50m, true);

        public static string Lohntext(decimal monatsbrutto) => Anzeigetext.Text("{0:N0} € brutto im Monat", monatsbrutto);

        /// <summary>
        /// The cut-offs are exclusive upper bounds, so 25 already counts as experienced. Values
        /// below zero fall into the lowest band.
        /// </summary>
        public static string Erfahrungstext(int erfahrung) => erfahrung switch
        {
            < 25 => Anzeigetext.Text("Anfänger"),
            < 50 => Anzeigetext.Text("Erfahren"),
            < 75 => Anzeigetext.Text("Routiniert"),
            _ => Anzeigetext.Text("Profi")
        };

        /// <summary>
        /// A tendency of 65 or more counts as rough.
        /// </summary>
        public static string Fahrstiltext(int schadensneigung) => schadensneigung switch
        {
            < 30 => Anzeigetext.Text("fährt vorsichtig"),
            < 65 => Anzeigetext.Text("fährt normal"),
            _ => Anzeigetext.Text("fährt rabiat")
        };

        public static TimeSpan Fahrdauer(double km)
        {
            // Negative distances count as zero. For example, 1500 km takes 1.5 hours, and anything
            // under about 33 km is raised to two minutes.
            var dauer = TimeSpan.FromHours(Math.Max(0.0, km) / KmJeStunde);
            return dauer < Mindestfahrzeit ? Mindestfahrzeit : dauer;
        }

        public static IReadOnlyList<Kibewerber> Tagesbewerber(int spedition, DateOnly tag)
        {
            // The seed depends only on the company and the day, so every call on the same day
            // returns the same applicants for that company. The multiplication is unchecked int
            // arithmetic and wraps for very large company numbers. Changing the number or order of
            // the Next calls below changes every day's applicants.
            var zufall = new Random(spedition * 7919 + tag.DayNumber);
            var bewerber = new List<Kibewerber>();
            for (int i = 0; i < BewerberJeTag; i++)
            {
                // The upper bound is exclusive, so experience runs from 5 to 95.
                int erfahrung = zufall.Next(5, 96);
                // Damage tendency falls as experience rises, shifted by up to 20 either way and
                // kept within 0 to 100. For example, experience 80 with an offset of -20 gives 0.
                int schadensneigung = Math.Clamp(100 - erfahrung + zufall.Next(-20, 21), 0, 100);
                string name = Vornamen[zufall.Next(Vornamen.Length)] + " " + Nachnamen[zufall.Next(Nachnamen.Length)];
                // Applicants are created with id 0.
                bewerber.Add(new Kibewerber(0, name, erfahrung, schadensneigung, Monatsbrutto(erfahrung)));
            }
            return bewerber;
        }

        /// <summary>
        /// Das Geld, das die Seite für die Vermittlung nimmt, bevor der Fahrer das erste Mal fährt.
        /// </summary>
        public const decimal Vermittlungsgebuehr = 10000m;
    }

    /// <summary>Was der Fahrer zu seinem Kilometergeld sagt.</summary>
    public sealed record Kilometersatzwunsch(decimal Satz);

    /// <summary>Was der Fahrer zum Zahltag des Gehalts sagt.</summary>
    public sealed record Lohntagwunsch(int Tag);

    /// <summary>Der Zahltag, wie die Seite ihn sieht, neben der Angabe, ob der Fahrer ihn noch ändern darf.</summary>
    public sealed record Lohntagstand(int Tag, bool DarfAendern)
    {
        /// <summary>Der Hinweis zum Zahltag.</summary>
        public string Hinweis => Kilometergeldregeln.Lohntaghinweis(Tag);
    }

    /// <summary>Was die Seite dem Fahrer zu seinem Kilometergeld im Monat meldet.</summary>
    public sealed record Kilometergeldstand(decimal Satz, int Jahr, int Monat, double KmEts, double KmAts, double PrivatKmEts = 0.0, double PrivatKmAts = 0.0, bool OhneSpedition = false, int Lohntag = 1);

    /// <summary>Was der Fahrer an Gehalt bekommt.</summary>
    public sealed record Gehaltstand(decimal Brutto, int Lohntag, bool Laeuft, bool OhneSpedition = false)
    {
        public decimal Netto => Lohnrechner.Netto(Brutto);
        public string Kopf => Anzeigetext.Text("Gehalt im Monat");
        /// <summary>
        /// Zero or negative gross pay shows as no salary, which matches the checks in Zeile.
        /// </summary>
        public string Betragtext => Brutto > 0 ? Anzeigetext.Text("{0:N2} € brutto", Brutto) : Anzeigetext.Text("Kein Gehalt");
        public string Zeile
        {
            get
            {
                // Being without a company is checked before the amount, so it wins even when a
                // gross salary is set.
                if (OhneSpedition)
                {
                    return Anzeigetext.Text("Ohne Spedition gibt es kein Gehalt.");
                }
                if (Brutto <= 0)
                {
                    return Anzeigetext.Text("Deine Rolle hat kein festes Gehalt.");
                }
                // Before the start date the line names the month of Beginn together with the net
                // amount, not a pay day.
                if (!Laeuft)
                {
                    return Anzeigetext.Text("Ab 1. {0} gibt es für deine Rolle {1:N2} € netto im Monat.", Steuerregeln.Monatswort(Kilometergeldregeln.Beginn.ToDateTime(TimeOnly.MinValue)), Netto);
                }
                return Anzeigetext.Text("{0:N2} € netto. Zahltag ist der {1}. jedes Monats.", Netto, Lohntag);
            }
        }
    }

    /// <summary>
    /// Die Regeln zum Zahltag des Gehalts und zum Tag, von dem an es gezahlt wird.
    /// </summary>
    public static class Kilometergeldregeln
    {
        /// <summary>Der Tag, von dem an das Gehalt gezahlt wird.</summary>
        public static readonly DateOnly Beginn = new(2026, 12, 1);

        /// <summary>Der späteste Tag im Monat, der Zahltag sein kann.</summary>
        public const int LohntagHoechstens = 28;

        public const string Satzhinweis = "Das Kilometergeld gibt es nicht mehr. Das Gehalt stellst du in der Rolle ein, unter Rolle bearbeiten.";

        /// <summary>Ob das Gehalt an diesem Tag schon gezahlt wird.</summary>
        public static bool Laeuft(DateOnly tag) => tag >= Beginn;

        /// <summary>Ob der Tag für den Zahltag zulässig ist.</summary>
        public static bool LohntagGueltig(int tag) => tag >= 1 && tag <= LohntagHoechstens;

        public static string Lohntagfehler => Anzeigetext.Text("Der Lohntag muss zwischen dem 1. und dem {0}. liegen.", LohntagHoechstens);

        public static string Lohntaghinweis(int tag) => Anzeigetext.Text("Das Gehalt kommt jeden Monat am {0}. Bis dahin muss genug in der Kasse sein.", tag);

        public static string Lohntagtitel => "Neuer Zahltag fürs Gehalt";

        public static string Lohntagtext(string spedition, int tag) => $"{spedition} zahlt das Gehalt ab jetzt am {tag}. jedes Monats aus.";
    }
}
