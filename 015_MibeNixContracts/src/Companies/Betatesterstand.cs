/*
 * Carries one user's beta tester status, the minimums for applying and the user's current counts,
 * and derives every display string from them. Stand picks one state key in a fixed order of
 * priority. Stempel, Standtitel and Standsatz each map that key to text, so the key strings must
 * match exactly across these switches. The progress members compare each count against its
 * minimum, and Anteil turns that into a fraction from 0 to 1.
 */
using System;

namespace MibeNix.Contracts.Companies
{
    public sealed record Betatesterstand
    {
        /// <summary>
        /// Only the first six parameters are required. The four counts default to 0, and with both
        /// minimums at 0 the order check and the account-age check count as met.
        /// </summary>
        public Betatesterstand(int Status, DateTime? SeitAm, bool DiscordVerknuepft,
            string? DiscordName, bool DarfBewerben, int TageBisErneuteBewerbung,
            int MindestAuftraege = 0, int MindestKontoTage = 0,
            int AbgelieferteAuftraege = 0, int KontoTageAlt = 0)
        {
            this.Status = Status;
            this.SeitAm = SeitAm;
            this.DiscordVerknuepft = DiscordVerknuepft;
            this.DiscordName = DiscordName;
            this.DarfBewerben = DarfBewerben;
            this.TageBisErneuteBewerbung = TageBisErneuteBewerbung;
            this.MindestAuftraege = MindestAuftraege;
            this.MindestKontoTage = MindestKontoTage;
            this.AbgelieferteAuftraege = AbgelieferteAuftraege;
            this.KontoTageAlt = KontoTageAlt;
        }

        // 0 nicht Beta, 1 Beta-Tester, 2 pausiert
        public int Status { get; init; }
        /// <summary>
        /// Seittext treats this value as UTC whatever its Kind, converts it to local time and
        /// formats it as day.month.year. A null value gives an empty string.
        /// </summary>
        public DateTime? SeitAm { get; init; }
        public bool DiscordVerknuepft { get; init; }
        public string? DiscordName { get; init; }
        /// <summary>
        /// This only decides between Bewerben and Wartet once all conditions are met, and it has no
        /// effect on Stand otherwise.
        /// </summary>
        public bool DarfBewerben { get; init; }
        /// <summary>
        /// Any positive value puts Stand into Gesperrt ahead of the conditions, even when all of
        /// them are met.
        /// </summary>
        public int TageBisErneuteBewerbung { get; init; }
        public int MindestAuftraege { get; init; }
        public int MindestKontoTage { get; init; }
        public int AbgelieferteAuftraege { get; init; }
        public int KontoTageAlt { get; init; }

        public bool IstAktiv => Status == 1;

        // pausiert
        public bool IstDeaktiviert => Status == 2;

        public bool AuftraegeErfuellt => AbgelieferteAuftraege >= MindestAuftraege;
        public bool KontoTageErfuellt => KontoTageAlt >= MindestKontoTage;
        /// <summary>
        /// Meeting both count minimums is not enough, because a linked Discord account is required
        /// as well.
        /// </summary>
        public bool AlleErfuellt => AuftraegeErfuellt && KontoTageErfuellt && DiscordVerknuepft;

        public string Auftraegetext => Anzeigetext.Text(
            "Mindestens {0} abgelieferte Aufträge, du hast {1}", MindestAuftraege, AbgelieferteAuftraege);

        public string KontoTagetext => Anzeigetext.Text(
            "Konto mindestens {0} Tage alt, deins ist {1} Tage alt",
            MindestKontoTage, KontoTageAlt);

        public string Discordtext => DiscordVerknuepft
            ? Anzeigetext.Text("Discord ist verknüpft")
            : Anzeigetext.Text("Discord-Konto verknüpfen");

        // Tester, Pausiert, Bewerben, Wartet, Gesperrt, Voraus
        public string Stand => IstAktiv ? "Tester" :
            (IstDeaktiviert ? "Pausiert" :
            (TageBisErneuteBewerbung > 0 ? "Gesperrt" :
            (AlleErfuellt ? (DarfBewerben ? "Bewerben" : "Wartet") : "Voraus")));

        /// <summary>
        /// Stand is checked in a fixed order: active, then paused, then a running lockout, then the
        /// three conditions. For example, Status 0 with no lockout, all conditions met and
        /// DarfBewerben false gives Wartet, which maps to "In Prüfung". The default arm covers
        /// Voraus and any key not listed, so a renamed key in Stand silently falls back to it.
        /// </summary>
        public string Stempel => Stand switch
        {
            "Tester" => "Beta-Tester",
            "Pausiert" => "Pausiert",
            "Gesperrt" => "Abgelehnt",
            "Bewerben" => "Bereit",
            "Wartet" => "In Prüfung",
            _ => "Noch kein Tester"
        };

        public string Standtitel => Stand switch
        {
            "Tester" => "Open Beta fahren",
            "Pausiert" => "Status pausiert",
            "Gesperrt" => "Diesmal nicht",
            "Bewerben" => "Bewerbung schreiben",
            "Wartet" => "Bewerbung eingereicht",
            _ => "So wirst du Beta-Tester"
        };

        /// <summary>
        /// Only the Gesperrt text depends on a number: a value of 1 reads as tomorrow, and 3 reads
        /// as "In 3 Tagen".
        /// </summary>
        public string Standsatz => Stand switch
        {
            "Tester" => "Du bist Beta-Tester.",
            "Pausiert" => "Dein Beta-Tester-Status ist pausiert. Ein Team-Mitglied schaltet dich wieder frei, eine neue Bewerbung brauchst du nicht.",
            "Gesperrt" => TageBisErneuteBewerbung == 1
                ? "Deine letzte Bewerbung wurde abgelehnt. Morgen kannst du dich neu bewerben."
                : $"Deine letzte Bewerbung wurde abgelehnt. In {TageBisErneuteBewerbung} Tagen kannst du dich neu bewerben.",
            "Bewerben" => "Alles erfüllt. Schreib kurz, warum du dabei sein willst.",
            "Wartet" => "Deine Bewerbung ist eingegangen. Wir melden uns, sobald entschieden ist.",
            _ => "Die Open Beta ist für Beta-Tester. Sind alle drei Punkte erfüllt, kannst du dich bewerben."
        };

        // TT.MM.JJJJ, leer ohne Datum
        public string Seittext => SeitAm is { } seit
            ? DateTime.SpecifyKind(seit, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM.yyyy")
            : "";

        public string Auftraegeziel => $"{MindestAuftraege} abgelieferte Aufträge";
        public string KontoTageziel => $"Konto mindestens {MindestKontoTage} Tage alt";
        /// <summary>
        /// This shows the raw counts, so 7 delivered against a minimum of 5 reads "7 / 5", while
        /// Auftraegeanteil stops at 1.
        /// </summary>
        public string Auftraegezahl => $"{AbgelieferteAuftraege} / {MindestAuftraege}";

        /// <summary>
        /// The singular is used only for exactly 1, so 0 reads "0 Tage".
        /// </summary>
        public string KontoTagezahl => KontoTageAlt == 1 ? "1 Tag" : $"{KontoTageAlt} Tage";

        /// <summary>
        /// A linked account with no stored name, whether null or empty, shows the fallback word.
        /// The null-forgiving operator only silences the nullable warning after that check.
        /// </summary>
        public string Discordzahl => DiscordVerknuepft
            ? (string.IsNullOrEmpty(DiscordName) ? "verknüpft" : DiscordName!)
            : "fehlt";

        /// <summary>
        /// The remainder is computed only when the minimum is not met, so it is at least 1. For
        /// example, a minimum of 5 with 3 delivered gives "Noch 2 Aufträge".
        /// </summary>
        public string Auftraegerest => AuftraegeErfuellt
            ? "Erreicht"
            : $"Noch {MindestAuftraege - AbgelieferteAuftraege} Aufträge";

        public string KontoTagerest => KontoTageErfuellt
            ? "Erreicht"
            : $"Noch {MindestKontoTage - KontoTageAlt} Tage";

        /// <summary>
        /// This builds on Discordzahl, so the prefix is followed by the name or by its fallback
        /// word.
        /// </summary>
        public string Discordrest => DiscordVerknuepft
            ? "Verknüpft als " + Discordzahl
            : "Damit wir dir die Beta-Rolle geben können";

        // 0 bis 1
        public double Auftraegeanteil => Anteil(AbgelieferteAuftraege, MindestAuftraege);
        public double KontoTageanteil => Anteil(KontoTageAlt, MindestKontoTage);

        /// <summary>
        /// A minimum of zero or below counts as complete and returns 1 without dividing. Otherwise
        /// the ratio is clamped, so 3 of 5 gives 0.6 and 7 of 5 gives 1.0.
        /// </summary>
        private static double Anteil(int hat, int braucht) => braucht <= 0 ? 1
            : Math.Clamp((double)hat / braucht, 0.0, 1.0);

        /// <summary>
        /// Returns all ten constructor values in constructor order.
        /// </summary>
        public void Deconstruct(out int Status, out DateTime? SeitAm, out bool DiscordVerknuepft,
            out string? DiscordName, out bool DarfBewerben, out int TageBisErneuteBewerbung,
            out int MindestAuftraege, out int MindestKontoTage,
            out int AbgelieferteAuftraege, out int KontoTageAlt)
        {
            Status = this.Status;
            SeitAm = this.SeitAm;
            DiscordVerknuepft = this.DiscordVerknuepft;
            DiscordName = this.DiscordName;
            DarfBewerben = this.DarfBewerben;
            TageBisErneuteBewerbung = this.TageBisErneuteBewerbung;
            MindestAuftraege = this.MindestAuftraege;
            MindestKontoTage = this.MindestKontoTage;
            AbgelieferteAuftraege = this.AbgelieferteAuftraege;
            KontoTageAlt = this.KontoTageAlt;
        }
    }
}
