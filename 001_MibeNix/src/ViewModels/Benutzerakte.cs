/*
 * Turns a user profile record and the viewer's own system role into display text, colour flags and
 * buttons, and wraps beta-tester rows into cards and columns for a second screen. Benutzerakte
 * takes one UtcNow instant in its constructor and fixes the checks, steps, action buttons,
 * subscriptions and active-warning count from it; its other properties are recomputed from the
 * profile on every read. Benutzereingriffe.Knopf decides each action button's label, permission
 * and refusal reason, and both the step list and the action row go through it. Betatesterkarte
 * pairs a tester row with its plan's thresholds, and Betatesterspalte holds an observable list of
 * such cards that Fuelle replaces as a whole.
 */
using System;
using System.Collections.Generic;
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels
{
    /// <summary>Ein Schritt der Akte, mit seinem Knopf.</summary>
    public sealed record Aktenschrittknopf(
        Aktenschritt Schritt,
        Benutzereingriffknopf Knopf)
    {
        public string Titel => Schritt.Titel;

        public string Satz => Schritt.Satz;

        /// <summary>Ob der Schritt einen Knopf hergibt.</summary>
        public bool HatKnopf => Schritt.HatKnopf;

        /// <summary>
        /// Der Knopf dazu. Nur wenn der Schritt einen hergibt und man ihn darf.
        /// </summary>
        public bool ZeigeKnopf => HatKnopf && Knopf.Darf;
    }

    /// <summary>Die Knöpfe der Eingriffe in eine Akte.</summary>
    public static class Benutzereingriffe
    {
        /// <summary>Warum der Knopf hier nicht geht.</summary>
        public static string Grund(Systemrolle eigene, Systemrolle ab) =>
            eigene >= ab ? "Nur bei Personen unter deiner Stufe" : $"Erst ab {Systemrollen.Name(ab)}";

        /// <summary>Der Knopf zu einem Eingriff bei dieser Akte.</summary>
        public static Benutzereingriffknopf Knopf(
            Benutzereingriff eingriff, Benutzersteckbrief brief, Systemrolle eigene)
        {
            // ab is the target's own role and feeds the permission rules, while the reason texts
            // for the role-gated actions are built against Teammitglied2.
            var ab = brief.Systemrolle;
            // Arguments are action, label, allowed and reason. Messaging, the second-window toggle
            // and the financial statement are open to every viewer. Rollenwechsel checks only the
            // viewer's role, and tickets and logs are gated by admin area. Labels follow the
            // current state, so a locked profile shows "Entsperren". Sperren also passes two flags
            // derived from Gesperrt. An unknown action gets an empty, disallowed button.
            return eingriff switch
            {
                Benutzereingriff.NachrichtSchicken => new(eingriff, "Nachricht schicken", true),
                Benutzereingriff.NamenAendern => new(eingriff, "Namen ändern",
                    Benutzerregeln.DarfUmbenennen(eigene, ab), Grund(eigene, Systemrolle.Teammitglied2)),
                Benutzereingriff.ZweitenLoginVerbieten => new(eingriff,
                    brief.Zweitfenster ? "Zweites Fenster verbieten" : "Zweites Fenster erlauben", true),
                Benutzereingriff.Sperren => new(eingriff, brief.Gesperrt ? "Entsperren" : "Sperren",
                    Benutzerregeln.DarfSperren(eigene, ab),
                    Grund(eigene, Systemrolle.Teammitglied2),
                    !brief.Gesperrt, brief.Gesperrt),
                Benutzereingriff.Finanzauszug => new(eingriff, "Finanzauszug ansehen", true),
                Benutzereingriff.Verwarnen => new(eingriff, "Verwarnen",
                    Verwarnungsregeln.DarfVerwarnen(eigene, ab), Grund(eigene, Systemrolle.Teammitglied2)),
                Benutzereingriff.Rollenwechsel => new(eingriff, "Rolle wechseln",
                    Rollenwechselregeln.DarfAnfragen(eigene), Grund(eigene, Systemrolle.Teammitglied2)),
                Benutzereingriff.TicketOeffnen => new(eingriff, "Ticket öffnen",
                    Adminbereiche.Darf(eigene, Adminbereich.Supportplatz),
                    Adminbereiche.Sperrgrund(eigene, Adminbereich.Supportplatz)),
                Benutzereingriff.LogsOeffnen => new(eingriff, "Logs öffnen",
                    Adminbereiche.Darf(eigene, Adminbereich.Fehlerberichte),
                    Adminbereiche.Sperrgrund(eigene, Adminbereich.Fehlerberichte)),
                _ => new(eingriff, "", false)
            };
        }
    }

    /// <summary>Ein Feld der Prüfung und ob es vom Bot stammt.</summary>
    public sealed record Pruefkarte(
        Aktenpruefung Pruefung,
        bool IstBot,
        int UserId)
    {
        /// <summary>
        /// Every display member forwards to the wrapped check, and IstBot and UserId are set by
        /// Benutzerakte when the card is built.
        /// </summary>
        public string Titel => Pruefung.Titel;

        public string Zeile => Pruefung.Zeile;

        public bool IstGut => Pruefung.IstGut;

        public bool IstWarnung => Pruefung.IstWarnung;

        public bool IstSchlecht => Pruefung.IstSchlecht;
    }

    /// <summary>Eine Benutzerakte für die Fensteransicht, schon ausgesprochen.</summary>
    public sealed class Benutzerakte
    {
        public Benutzerakte(Benutzersteckbrief brief, Systemrolle eigene)
        {
            Brief = brief;
            // One instant for the checks, steps, subscriptions and warning count, so that these
            // cannot disagree when a deadline passes during construction.
            var jetzt = DateTime.UtcNow;
            // Must come before Blicksatz and Pruefkarten, which both read this list.
            Pruefungen = Aktenregeln.Pruefungen(brief, jetzt);
            Blicksatz = Aktenregeln.Blicksatz(Pruefungen);
            // The bot light is the last check, and only there when the file has a bot summary.
            Pruefkarten = [.. Pruefungen.Select((p, i) => new Pruefkarte(p, brief.Bot is not null && i == Pruefungen.Count - 1, brief.Id))];
            // Each step's button comes from the same Knopf rules as the action row, so the two
            // stay consistent.
            Schritte = [.. Aktenregeln.Schritte(brief, jetzt).Select(s => new Aktenschrittknopf(s, Benutzereingriffe.Knopf(s.Eingriff, brief, eigene)))];
            // This array fixes the order and set of the nine buttons in the action row.
            Eingriffe = [.. new[] { Benutzereingriff.NachrichtSchicken, Benutzereingriff.NamenAendern, Benutzereingriff.ZweitenLoginVerbieten,
                Benutzereingriff.Sperren, Benutzereingriff.Finanzauszug, Benutzereingriff.Verwarnen, Benutzereingriff.Rollenwechsel,
                Benutzereingriff.TicketOeffnen, Benutzereingriff.LogsOeffnen }.Select(e => Benutzereingriffe.Knopf(e, brief, eigene))];
            Abos = Aktenregeln.Abos(brief, jetzt);
            // The three permission values depend only on the viewer's role, not on the profile
            // shown.
            DarfVerwarnungenSehen = Verwarnungsregeln.DarfSehen(eigene);
            AktiveVerwarnungen = Verwarnungsregeln.AktiveZahl(brief.Verwarnungen, jetzt);
            DarfTeamnotizen = Teamnotizregeln.DarfSehen(eigene);
        }

        public Benutzersteckbrief Brief { get; }

        public int Id => Brief.Id;

        public string Name => Brief.Name;

        public string Initialen => Ereigniswissen.Initialen(Brief.Name);

        public string Kopfzeile
        {
            get
            {
                var sped = Brief.Spedition;
                var rolle = Brief.Rolle;
                // Empty parts are dropped together with their separator. With no Spedition and
                // role "Fahrer", the line starts "ohne Spedition · Fahrer".
                return (!string.IsNullOrEmpty(sped) ? sped : "ohne Spedition")
                    + (!string.IsNullOrEmpty(rolle) ? " · " + rolle : "")
                    + $" · dabei seit {Brief.AngemeldetOrt:dd.MM.yyyy}"
                    + $" · Nummer {Brief.Id}";
            }
        }

        public string Standtext
        {
            get
            {
                // When unlocked, the text is "online" or a relative time since Zuletzt.
                if (!Brief.Gesperrt)
                    return Brief.Online ? "online" : Benutzerregeln.Vor(Brief.Zuletzt, DateTime.UtcNow);
                // Treats the stored lock end as UTC and shows its date in local time. A lock
                // without an end date shows plain "gesperrt".
                return Brief.SperrBis is { } bis
                    ? $"gesperrt bis {DateTime.SpecifyKind(bis, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}"
                    : "gesperrt";
            }
        }

        /// <summary>
        /// Exactly one of the three state flags is true: red when locked, green when unlocked and
        /// online, grey otherwise.
        /// </summary>
        public bool StandRot => Brief.Gesperrt;

        public bool StandGruen => !Brief.Gesperrt && Brief.Online;

        public bool StandGrau => !StandRot && !StandGruen;

        private bool FassungAlt => Aktenregeln.FassungAlt(Brief.AppVersion, Brief.AktuelleFassung);

        public string Fassungstext
        {
            get
            {
                var version = Brief.AppVersion;
                // A known version gets " Beta" and then " alt" appended, for example "v Beta alt"
                // for an outdated beta build. An empty version gives "Fassung unbekannt".
                return !string.IsNullOrEmpty(version)
                    ? version + (Brief.AufOpenBeta ? " Beta" : "") + (FassungAlt ? " alt" : "")
                    : "Fassung unbekannt";
            }
        }

        /// <summary>
        /// Yellow takes precedence over cyan, so an outdated beta build shows yellow, and exactly
        /// one of the three flags holds.
        /// </summary>
        public bool FassungGelb => FassungAlt;

        public bool FassungCyan => !FassungAlt && Brief.AufOpenBeta;

        public bool FassungGrau => !FassungGelb && !FassungCyan;

        public IReadOnlyList<Aktenpruefung> Pruefungen { get; }

        public string Blicksatz { get; }

        /// <summary>Die Zeilen der Prüfung als Felder.</summary>
        public IReadOnlyList<Pruefkarte> Pruefkarten { get; }

        /// <summary>Spalten im Raster, mindestens eine, damit der Raster nicht zusammenfällt.</summary>
        public int Pruefspalten => Math.Max(Pruefkarten.Count, 1);

        public IReadOnlyList<Akteneintrag> Verlauf => Brief.Verlauf;

        /// <summary>
        /// The Has and Keine pairs are complements, so a view can bind visibility to either without
        /// a converter.
        /// </summary>
        public bool HatVerlauf => Brief.Verlauf.Count > 0;

        public IReadOnlyList<Aktenschrittknopf> Schritte { get; }

        /// <summary>Die Knöpfe der Eingriffe, alle schon mit Grund.</summary>
        public IReadOnlyList<Benutzereingriffknopf> Eingriffe { get; }

        public IReadOnlyList<Abozeile> Abos { get; }

        public bool DarfVerwarnungenSehen { get; }

        public IReadOnlyList<Verwarnung> Verwarnungen => Brief.Verwarnungen;

        public bool HatVerwarnungen => Brief.Verwarnungen.Count > 0;

        public bool KeineVerwarnungen => Brief.Verwarnungen.Count == 0;

        /// <summary>
        /// Fixed at construction, so the title and hint use that snapshot even though the warning
        /// list itself is read live.
        /// </summary>
        public int AktiveVerwarnungen { get; }

        public string Verwarnungstitel =>
            Verwarnungsregeln.Stufentext(AktiveVerwarnungen, Brief.Verwarnungen.Count);

        public string Stufenhinweis => Verwarnungsregeln.Stufenhinweis(AktiveVerwarnungen);

        /// <summary>
        /// The hint counts as present only when its text is non-empty.
        /// </summary>
        public bool HatStufenhinweis => Stufenhinweis.Length > 0;

        public bool DarfTeamnotizen { get; }

        public IReadOnlyList<Teamnotiz> Teamnotizen => Brief.Teamnotizen;

        public bool HatTeamnotizen => Brief.Teamnotizen.Count > 0;

        public bool KeineTeamnotizen => Brief.Teamnotizen.Count == 0;
    }

    /// <summary>Eine Betatesterkarte für die Fensteransicht, schon ausgesprochen.</summary>
    public sealed class Betatesterkarte
    {
        /// <summary>Unter dieser Tageszahl warnt die eigene Uhr gelb.</summary>
        public const int Warntage = 7;

        public Betatesterkarte(
            Betatesterzeile zeile,
            Betatestereinstellungen? regeln,
            bool darf)
        {
            Zeile = zeile;
            // Without a plan, the threshold is 28 days and the other thresholds are 0, so every
            // requirement passes. The floor of 1 keeps the division in Uhranteil from being by
            // zero: a plan value of 0 becomes 1.
            Entzugtage = Math.Max(1, regeln?.EntzugNachTagenOhneBewertung ?? 28);
            MindestAuftraege = regeln?.MindestAuftraege ?? 0;
            MindestKontoTage = regeln?.MindestKontoTage ?? 0;
            Sperrtage = regeln?.SperreNachAblehnungTage ?? 0;
            Darf = darf;
        }

        public Betatesterzeile Zeile { get; }

        /// <summary>Die eigene Schwelle des Plans, gegen die die Uhr hier läuft.</summary>
        public int Entzugtage { get; }

        /// <summary>Die Schwelle für die Zahl der Aufträge.</summary>
        public int MindestAuftraege { get; }

        /// <summary>Das Mindest-Kontoalter aus dem Plan.</summary>
        public int MindestKontoTage { get; }

        /// <summary>Die Sperrfrist aus dem Plan, gegen die die Ablehnungszeile geht.</summary>
        public int Sperrtage { get; }

        public bool Darf { get; }

        public int UserId => Zeile.UserId;

        public string Name => Zeile.Wer;

        public bool IstOffen => Zeile.IstOffeneBewerbung;

        public bool IstAktiv => Zeile.IstAktiv;

        public bool IstPausiert => Zeile.IstDeaktiviert;

        public bool IstAbgelehnt => Zeile.IstAbgelehnt;

        public bool IstEhemalig => Zeile.IstEhemalig;

        public string Statustext
        {
            get
            {
                // The first matching status wins, in the order active, paused, open, rejected.
                // Anything else reads "Ehemalig".
                if (IstAktiv) return "Aktiv";
                if (IstPausiert) return "Pausiert";
                if (IstOffen) return "Bewerbung offen";
                return IstAbgelehnt ? "Abgelehnt" : "Ehemalig";
            }
        }

        /// <summary>
        /// The chip flags mirror the row flags directly rather than Statustext's precedence. Only
        /// ChipGrau repeats its fallback.
        /// </summary>
        public bool ChipGruen => IstAktiv;

        public bool ChipGelb => IstPausiert;

        public bool ChipCyan => IstOffen;

        public bool ChipRot => IstAbgelehnt;

        public bool ChipGrau => !IstAktiv && !IstPausiert && !IstOffen && !IstAbgelehnt;

        /// <summary>Die eigene Uhr des Testers: Tage, die ohne Sterne bis zum Entzug bleiben.</summary>
        public int RestTage => Entzugtage - Zeile.TageOhneBewertung;

        /// <summary>
        /// With a 28-day threshold and 25 days without a rating, RestTage is 3: BaldEntzug is true
        /// and FaelltRaus is false. RestTage goes negative once the threshold is exceeded.
        /// </summary>
        public bool BaldEntzug => IstAktiv && RestTage <= Warntage;

        public bool FaelltRaus => IstAktiv && RestTage <= 0;

        /// <summary>Der volle Kreis im Fortschritt der Uhr, kleiner je weiter die Frist verstreicht.</summary>
        public double Uhranteil => Math.Clamp((double)Math.Max(0, RestTage) / Entzugtage, 0, 1);

        /// <summary>
        /// The colour bands ignore status: 2 or fewer is red, 3 to 7 is yellow, above 7 is green.
        /// </summary>
        public bool UhrRot => RestTage <= 2;

        public bool UhrGelb => RestTage is > 2 and <= Warntage;

        public bool UhrGruen => RestTage > Warntage;

        /// <summary>
        /// One day left uses the singular sentence. Zero or fewer reads as dropping out at the next
        /// check.
        /// </summary>
        public string Uhrtext => RestTage > 0
            ? (RestTage == 1
                ? "Noch 1 Tag ohne Sterne bis zum Entzug"
                : $"Noch {RestTage} Tage ohne Sterne bis zum Entzug")
            : "Fällt bei der nächsten Prüfung raus";

        public bool HatNeueSterne => IstAktiv && Zeile.NeueSterne > 0;

        /// <summary>
        /// A count equal to its threshold passes.
        /// </summary>
        public bool AuftraegeOk => Zeile.AbgelieferteAuftraege >= MindestAuftraege;

        public bool KontoOk => Zeile.KontoTageAlt >= MindestKontoTage;

        public bool DiscordOk => Zeile.HatDiscord;

        public string Auftraegechip => $"{Zeile.AbgelieferteAuftraege} Aufträge";

        public string Kontochip => $"Konto {Zeile.KontoTageAlt} Tage";

        public string Discordchip => Zeile.HatDiscord
            ? (string.IsNullOrEmpty(Zeile.DiscordName) ? "Discord verknüpft" : "Discord " + Zeile.DiscordName)
            : "Discord fehlt";

        public string Motivation => Zeile.Motivation;

        /// <summary>
        /// Motivations longer than 70 characters are cut to the first 70 and get "..." inside the
        /// quotes. A 100-character text shows 70 characters.
        /// </summary>
        public string Motivationkurz => Zeile.Motivation.Length <= 70
            ? "\"" + Zeile.Motivation + "\""
            : "\"" + Zeile.Motivation[..70] + "...\"";

        public string Bewerbungsetikett => $"BEWERBUNG VOM {Zeile.BewerbungErstelltOrt:dd.MM.}";

        public string Grund => string.IsNullOrEmpty(Zeile.AblehnungsgrundKategorie)
            ? "Ohne Grund"
            : Zeile.AblehnungsgrundKategorie;

        /// <summary>
        /// The decision time is read as UTC, converted to local time and shifted by Sperrtage. With
        /// no plan that shift is 0, so the date is the decision day. It is null while undecided,
        /// and then both rejection texts show only the reason.
        /// </summary>
        public DateTime? NeuAb => Zeile.BewerbungEntschiedenAm is { } am
            ? DateTime.SpecifyKind(am, DateTimeKind.Utc).ToLocalTime().AddDays(Sperrtage)
            : null;

        public string Ablehnzeile => NeuAb is { } neu
            ? $"{Grund}, neu ab {neu:dd.MM.}"
            : Grund;

        public string Ablehnsatz => NeuAb is { } neu
            ? $"Grund: {Grund}. Neu bewerben ab {neu:dd.MM.}"
            : "Grund: " + Grund + ".";

        public string Pausezeile => string.IsNullOrEmpty(Zeile.Notiz) ? "Uhr steht" : Zeile.Notiz;

        public string Ehemaligzeile => Zeile.Infozeile;

        /// <summary>
        /// Only active or paused testers with a start date get this text. HatSeit then tests
        /// whether it is empty.
        /// </summary>
        public string Seittext => (IstAktiv || IstPausiert) && Zeile.SeitOrt is { } seit
            ? $"Tester seit {seit:dd.MM.yyyy}"
            : "";

        public bool HatSeit => Seittext.Length > 0;

        public bool ZeigeAnnehmen => Darf && IstOffen;

        public bool ZeigeAblehnen => Darf && IstOffen;

        /// <summary>
        /// An open application without a linked Discord account shows a locked accept button
        /// instead of a free one.
        /// </summary>
        public bool AnnehmenGeht => Zeile.HatDiscord;

        public bool AnnehmenFrei => ZeigeAnnehmen && AnnehmenGeht;

        public bool AnnehmenGesperrt => ZeigeAnnehmen && !AnnehmenGeht;

        public bool ZeigeErinnern => Darf && IstAktiv;

        public bool ZeigePausieren => Darf && IstAktiv;

        public bool ZeigeWiederAktiv => Darf && IstPausiert;

        public bool ZeigeEntziehen => Darf && (IstAktiv || IstPausiert);

        /// <summary>
        /// These three also cover the reject, pause and revoke buttons, which share their
        /// conditions. Only ZeigeRolleAnstossen lies outside this flag.
        /// </summary>
        public bool HatKnoepfe => ZeigeAnnehmen || ZeigeErinnern || ZeigeWiederAktiv;

        /// <summary>
        /// Available for any status, as long as Discord is linked.
        /// </summary>
        public bool ZeigeRolleAnstossen => Darf && Zeile.HatDiscord;
    }

    /// <summary>Eine Spalte des Bildschirms, ein Statusraster mit Beschriftung.</summary>
    public sealed class Betatesterspalte : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public required string Titel { get; init; }

        public required string Satz { get; init; }

        /// <summary>
        /// Derived from Karten, but changes to the collection alone raise no notice for it. Fuelle
        /// raises one.
        /// </summary>
        public int Anzahl => Karten.Count;

        public bool Leer => Karten.Count == 0;

        public System.Collections.ObjectModel.ObservableCollection<Betatesterkarte> Karten { get; } = new();

        /// <summary>
        /// Replaces the contents in place, so bindings keep the same collection instance, then
        /// announces Anzahl and Leer so they are reread. Refill through this method to keep the
        /// count and the empty flag current.
        /// </summary>
        public void Fuelle(IEnumerable<Betatesterkarte> karten)
        {
            Karten.Clear();
            foreach (var karte in karten)
                Karten.Add(karte);
            OnPropertyChanged(nameof(Anzahl));
            OnPropertyChanged(nameof(Leer));
        }
    }
}
