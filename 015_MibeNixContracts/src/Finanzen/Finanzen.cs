using System;

namespace MibeNix.Contracts.Finanzen
{
    /// <summary>Ein neuer Kredit.</summary>
    public sealed record Kreditwunsch(decimal Summe, bool Ats);

    /// <summary>Sofortige Rückzahlung eines Kredits.</summary>
    public sealed record Kredittilgung(int KreditId);

    /// <summary>
    /// Eine Kreditzeile auf dem Tablet. Fertige Texte, der Client rechnet nichts nach.
    /// </summary>
    public sealed record Kreditzeile(
        int Id,
        decimal Summe,
        decimal Schuld,
        decimal Rest,
        decimal Rate,
        DateTime Aufgenommen,
        DateTime NaechsteRate,
        bool Laeuft,
        bool Ats)
    {
        public string Zeichen => Ats ? "$" : "€";

        /// <summary>
        /// N0 shows no fractional digits, so any cents in Summe are rounded away in the display.
        /// </summary>
        public string Summentext => $"{Summe:N0} {Zeichen}";

        public string Resttext => $"{Rest:N0} {Zeichen}";

        public string Ratentext => Anzeigetext.Text("{0:N0} {1} je Woche", Rate, Zeichen);

        /// <summary>Nach wie vielen Wochen ist der Kredit glatt abgezahlt.</summary>
        public int OffeneWochen => Rate <= 0 ? 0 : (int)Math.Ceiling(Rest / Rate);

        /// <summary>
        /// The singular text applies only when exactly one week is left. Zero weeks, including a
        /// zero rate, uses the plural form.
        /// </summary>
        public string Wochentext => OffeneWochen == 1
            ? Anzeigetext.Text("noch 1 Woche")
            : Anzeigetext.Text("noch {0} Wochen", OffeneWochen);

        /// <summary>
        /// The date is converted to local time before formatting. A DateTime of unspecified kind is
        /// treated as UTC here.
        /// </summary>
        public string Faelligtext => Anzeigetext.Text("nächste Rate am {0:dd.MM.yyyy}", NaechsteRate.ToLocalTime());

        /// <summary>Der Text beim Tilgen.</summary>
        public string Tilgungstext => Anzeigetext.Text("Rest von {0:N0} {1} sofort zurückzahlen", Rest, Zeichen);
    }

    /// <summary>
    /// Die feste Rechnung der Bank.
    /// </summary>
    public static class Kreditregeln
    {
        public const decimal Mindestsumme = 10000;

        public const decimal Hoechstsumme = 500000;

        /// <summary>20 Prozent Zins, auf ganze Beträge gerundet.</summary>
        public const decimal Zinssatz = 0.20m;

        /// <summary>Die Rate je Woche, 10 Prozent der Schuld.</summary>
        public const decimal Wochensatz = 0.10m;

        public static readonly TimeSpan Woche = TimeSpan.FromDays(7);

        public static decimal Schuld(decimal summe)
        {
            // Negative sums count as zero, and the result is rounded half away from zero to whole
            // units. For example, 10000 becomes 12000, and 12345 becomes 14814.
            return decimal.Round(Math.Max(0, summe) * (1 + Zinssatz), 0, MidpointRounding.AwayFromZero);
        }

        public static decimal Rate(decimal schuld)
        {
            // The debt is clamped at zero and rounded half away from zero. The rounded rate times
            // Wochen can miss the debt: 14814 gives 1481, ten rates make 14810, and OffeneWochen
            // then counts an eleventh week.
            return decimal.Round(Math.Max(0, schuld) * Wochensatz, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>In wie viele Wochen der Kredit abgezahlt ist.</summary>
        public static int Wochen => (int)Math.Ceiling(1 / Wochensatz);

        public static bool SummeTaugt(decimal summe)
        {
            // Both limits are inclusive, so exactly 10000 and exactly 500000 are allowed.
            return summe >= Mindestsumme && summe <= Hoechstsumme;
        }

        /// <summary>Der Hinweistext zur gewünschten Summe.</summary>
        public static string Hinweis(decimal summe, bool ats, bool schonEinerOffen)
        {
            string zeichen = ats ? "$" : "€";
            // The open-loan check comes first, so it wins over any complaint about the amount.
            if (schonEinerOffen)
            {
                return Anzeigetext.Text("Es läuft schon ein Kredit. Erst wenn der abbezahlt ist, geht ein neuer.");
            }
            if (summe < Mindestsumme)
            {
                return Anzeigetext.Text("Weniger als {0:N0} {1} leiht dir niemand.", Mindestsumme, zeichen);
            }
            if (summe > Hoechstsumme)
            {
                return Anzeigetext.Text("Mehr als {0:N0} {1} gibt es nicht.", Hoechstsumme, zeichen);
            }
            // The rate is computed from the rounded debt, matching what Schuld and Rate give when
            // the loan is booked.
            decimal schuld = Schuld(summe);
            return Anzeigetext.Text("{0:N0} {1} jetzt, zurück {2:N0} {1} in {3} Wochenraten zu je {4:N0} {1}.",
                summe, zeichen, schuld, Wochen, Rate(schuld));
        }
    }

    /// <summary>
    /// Die feste Mechanik der Privatpfändung: wer unter minus 50.000 fällt, verliert
    /// jede Woche ein Fahrzeug.
    /// </summary>
    public static class Pfaendungsregeln
    {
        /// <summary>Unter dieser Grenze zieht der Staat Fahrzeuge.</summary>
        public const decimal Grenze = -50000;

        /// <summary>Wie oft ein Fahrzeug eingezogen wird.</summary>
        public static readonly TimeSpan Takt = TimeSpan.FromDays(7);

        /// <summary>Die Frist der Vorwarnung.</summary>
        public static readonly TimeSpan Vorwarnung = TimeSpan.FromDays(3);

        /// <summary>Liegt der Kontostand unter der Grenze: Fahrzeuge sind fällig.</summary>
        public static bool Faellig(decimal kontostand)
        {
            // The comparison is strict, so a balance of exactly -50000 is not yet due.
            return kontostand < Grenze;
        }

        public static string Warntext(decimal kontostand, bool ats)
        {
            string zeichen = ats ? "$" : "€";
            return $"Das Konto steht bei {kontostand:N0} {zeichen}. " +
                $"Unter {Grenze:N0} {zeichen} wird jede Woche ein Fahrzeug eingezogen.";
        }
    }

    /// <summary>
    /// Ein Posten der Lebenshaltung.
    /// </summary>
    public sealed record Lebenskostenposten(string Name, long Cents, bool Ats)
    {
        /// <summary>
        /// Cents are divided as decimal, and N0 rounds the shown amount to whole units, so 150
        /// cents shows as 2.
        /// </summary>
        public string Betragtext => $"{(decimal)Cents / 100:N0} {(Ats ? "$" : "€")}";
    }
}
