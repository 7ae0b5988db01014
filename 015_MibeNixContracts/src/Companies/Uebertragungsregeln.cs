/*
 * Holds the stateless rules for handing one company over to another as a whole. A raw selection is
 * checked against size limits, then against the offer (amounts, items, months and vehicle places),
 * and then normalised by Bereinigt so that equivalent selections compare equal. Pruefwert hashes
 * the normalised selection together with debt lines so that a later confirmation can be matched
 * against the state at request time with GleicherPruefwert. The credit helpers work out how much
 * of each game's balance moves and how the transfer tax is set against a reserve. The remaining
 * methods build the German messages, blocking reasons, cleanup notes and the preview shown to both
 * sides; validators return one of the message constants, or null when the input passes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MibeNix.Contracts.Finanzen;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Regeln, Prüfungen und Texte für die Übertragung einer Firma als Ganzes an eine andere.
/// </summary>
public static class Uebertragungsregeln
{
    /// <summary>
    /// Schaltet das Geben und Annehmen frei.
    /// </summary>
    public static readonly bool Freigegeben = true;
    /// <summary>
    /// Lifetime of a request in days, used by Verfaellt. The texts Verfallen and Anfragetext spell
    /// out "sieben Tage" literally, so changing this value means changing those strings as well.
    /// </summary>
    public const int Gueltigkeitstage = 7;
    /// <summary>
    /// Maximum number of detail lines kept per hindrance by Hindernis; any further lines only add
    /// to the remaining count.
    /// </summary>
    public const int HindernisEintraege = 10;

    /// <summary>
    /// Höchstlänge einer Zeile in der Auflistung eines Hindernisses. Längere Zeilen werden abgeschnitten.
    /// </summary>
    private const int HindernisZeilenlaenge = 140;
    /// <summary>
    /// Days added to the current time by SicherungBis.
    /// </summary>
    public const int Aufbewahrungstage = 30;
    /// <summary>
    /// Upper limit in cents for a partial amount, 100_000_000_000 cents being 1_000_000_000 whole
    /// units. PruefeBetrag checks it before comparing against the balance, and it does not apply
    /// when the whole balance is chosen.
    /// </summary>
    public const long Hoechstbetrag = 100_000_000_000;
    /// <summary>
    /// Array length cap applied by PruefeEingabe to the raw arrays before deduplication, so 6000
    /// copies of the same id are still rejected.
    /// </summary>
    public const int Hoechstmenge = 5000;
    /// <summary>
    /// Name length cap; a longer name is reported with the same NameFalsch message as a wrong name.
    /// </summary>
    public const int HoechstlaengeName = 200;

    /// <summary>
    /// Game keys passed to Betrag and on to Waehrung.Zeichen, and also shown in the debt lines.
    /// </summary>
    public const string Ets2 = "ETS2";
    public const string Ats = "ATS";
    public const string ArtBuchung = "Uebertragung";
    public const string Protokollspalte = "Übertragung";

    /// <summary>
    /// The messages below serve as error results: the validating methods return one of them
    /// unchanged, or null when everything passes.
    /// </summary>
    public const string NurGleicheArt = "Eine Übertragung geht nur zwischen zwei Firmen derselben Art: Spedition zu Spedition oder Busunternehmen zu Busunternehmen.";
    public const string NichtDieselbe = "Die Firma lässt sich nicht an sich selbst übertragen.";
    public const string ZielUnbekannt = "Diese Firma gibt es nicht.";
    public const string NurInhaber = "Das darf nur, wer in dieser Firma das Recht Spedition löschen hat.";
    public const string NurZielinhaber = "Zustimmen oder ablehnen darf nur, wer in der Zielfirma das Recht Spedition löschen hat.";
    public const string NameFalsch = "Der eingegebene Name stimmt nicht.";
    public const string QuelleGesperrt = "Die Firma ist gesperrt. Eine Übertragung geht nicht.";
    public const string ZielGesperrt = "Die Zielfirma ist gesperrt. Eine Übertragung geht nicht.";
    public const string KeineStartrolle = "Die Zielfirma hat keine Startrolle. Ohne sie lassen sich keine Mitglieder aufnehmen.";
    public const string AuswahlFremd = "Die Auswahl enthält etwas, das nicht zu dieser Firma gehört.";
    public const string BetragNegativ = "Ein Betrag darf nicht negativ sein.";
    public const string BetragZuHoch = "Der Betrag ist größer als das Guthaben.";
    public const string BetragZuGross = "Der Betrag ist zu groß.";
    public const string BetragNachSteuerZuHoch = "Der Betrag ist größer als das Guthaben nach Abzug der Steuer, die bei der Übertragung bezahlt wird.";
    public const string MonatUngueltig = "Der gewählte Monat gibt es bei den Fahrten nicht.";
    public const string PlatzFehlt = "Für jedes Fahrzeug, dessen Standort nicht mitgeht, muss ein freier Platz gewählt werden.";
    public const string PlatzFremd = "Ein gewählter Platz gehört nicht zur Zielfirma oder passt nicht zum Spiel.";
    public const string PlatzVoll = "Am gewählten Standort ist kein Platz mehr frei.";
    public const string Standgeaendert = "Seit der Anfrage hat sich etwas geändert. Die Anfrage gilt nicht mehr, bitte neu stellen.";
    /// <summary>
    /// The "sieben Tagen" in this text has to match Gueltigkeitstage.
    /// </summary>
    public const string Verfallen = "Die Anfrage ist nach sieben Tagen verfallen.";
    public const string NichtMehrOffen = "Diese Anfrage ist nicht mehr offen.";
    public const string ZuVieleStandorte = "Die Zielfirma hätte danach mehr Niederlassungen, als erlaubt sind.";
    public const string StandortSchonDa = "Die Zielfirma hat dort schon eine Niederlassung bei derselben Firma.";
    public const string Fehlgeschlagen = "Die Übertragung ist fehlgeschlagen. Es wurde nichts verändert.";
    public const string BitteNochmal = "Gerade läuft etwas anderes. Bitte versuch es gleich noch einmal.";

    /// <summary>
    /// Title that pairs with the message from Fahrtabbruchtext.
    /// </summary>
    public const string Fahrtabbruchtitel = "Fahrt abgebrochen";

    /// <summary>
    /// The expiry keeps the creation time of day, so a request expires exactly seven days to the
    /// tick after it was created.
    /// </summary>
    public static DateTime Verfaellt(DateTime erstellt) => erstellt.AddDays(Gueltigkeitstage);
    /// <summary>
    /// Inclusive bound: at the exact expiry moment the request already counts as expired. DateTime
    /// comparison ignores Kind, so both values must use the same clock (both UTC or both local).
    /// </summary>
    public static bool Abgelaufen(DateTime verfaellt, DateTime jetzt) => jetzt >= verfaellt;

    /// <summary>
    /// Returns the current time plus Aufbewahrungstage, i.e. thirty days later.
    /// </summary>
    public static DateTime SicherungBis(DateTime jetzt) => jetzt.AddDays(Aufbewahrungstage);

    /// <summary>
    /// Accepts exactly four ASCII digits, a dash and a month from 01 to 12. [0-9] is used instead
    /// of \d so that non-Latin digits do not match, and a month of 00 or 13 fails.
    /// </summary>
    private static readonly Regex Monatsform = new(@"^[0-9]{4}-(0[1-9]|1[0-2])$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Null-safe, so it can be used directly as a predicate in SauberText and PruefeAuswahl.
    /// </summary>
    public static bool MonatGueltig(string monat) => monat is not null && Monatsform.IsMatch(monat);

    // ------------------------------------------------------------------
    // Auswahl ordnen und begrenzen
    // ------------------------------------------------------------------

    /// <summary>Positiv, eindeutig, aufsteigend.</summary>
    private static int[] Sauber(int[] werte) =>
        werte is null ? [] : [.. werte.Where(w => w > 0).Distinct().Order()];

    /// <summary>
    /// Invalid month keys are dropped silently, then duplicates are removed. Because the keys are
    /// fixed-width yyyy-MM strings, ordinal sorting is also chronological.
    /// </summary>
    private static string[] SauberText(string[] werte) =>
        werte is null ? [] : [.. werte.Where(MonatGueltig).Select(w => w).Distinct().Order(StringComparer.Ordinal)];

    /// <summary>
    /// Produces a canonical copy: every id list holds only positive, unique, ascending values, and
    /// the month list is filtered and sorted. When a "whole balance" flag is set its cents are
    /// forced to 0, so Pruefwert gives the same hash whatever amount was sent alongside the flag.
    /// </summary>
    public static Uebertragungsauswahl Bereinigt(Uebertragungsauswahl auswahl)
    {
        // A null selection becomes a fresh selection with the type's default values instead of an
        // error; callers that need to reject null do so in PruefeEingabe or PruefeAuswahl.
        if (auswahl is null) return new();
        return new()
        {
            Ets2Ganz = auswahl.Ets2Ganz,
            Ets2Cents = auswahl.Ets2Ganz ? 0 : auswahl.Ets2Cents,
            AtsGanz = auswahl.AtsGanz,
            AtsCents = auswahl.AtsGanz ? 0 : auswahl.AtsCents,
            Niederlassungen = Sauber(auswahl.Niederlassungen),
            Lkw = Sauber(auswahl.Lkw),
            Anhaenger = Sauber(auswahl.Anhaenger),
            Mitglieder = Sauber(auswahl.Mitglieder),
            Rollen = Sauber(auswahl.Rollen),
            Fahrtmonate = SauberText(auswahl.Fahrtmonate),
            Verlauf = auswahl.Verlauf,
            Versicherungen = auswahl.Versicherungen,
            Werbung = auswahl.Werbung,
            Partnerschaften = Sauber(auswahl.Partnerschaften),
            Webhooks = auswahl.Webhooks,
            ApiZugang = auswahl.ApiZugang,
            Ziele = auswahl.Ziele,
            Dlcs = auswahl.Dlcs,
        };
    }

    // ------------------------------------------------------------------
    // Guthaben: was geht, was kommt vorher weg
    // ------------------------------------------------------------------

    /// <summary>
    /// Was vom Guthaben mitgeht: alles oder der gewünschte Teil, ohne Guthaben nichts.
    /// </summary>
    public static long Gutschrift(long saldoCents, bool ganz, long wunschCents)
    {
        // A zero or negative balance gives no credit; a negative balance is handled separately as
        // debt through SchuldCents.
        if (saldoCents <= 0) return 0;
        // Example: with a balance of 5000 cents, a wish of 8000 gives 5000, a wish of -10 gives 0,
        // and choosing the whole balance gives 5000.
        return ganz ? saldoCents : Math.Clamp(wunschCents, 0, saldoCents);
    }

    /// <summary>Ein negativer Saldo als Schuld.</summary>
    public static long SchuldCents(long saldoCents) => saldoCents < 0 ? -saldoCents : 0;

    /// <summary>
    /// Was die empfangende Firma auf sich bucht: die Gutschrift, abzüglich der Schuld, die voll mitkommt.
    /// </summary>
    public static long Aenderung(long saldoCents, bool ganz, long wunschCents)
        => Gutschrift(saldoCents, ganz, wunschCents) - SchuldCents(saldoCents);

    /// <summary>
    /// Das Guthaben, über das bei der Übertragung entschieden wird: der Saldo abzüglich einer positiven Steuerkasse.
    /// </summary>
    public static long Effektiv(long saldoCents, long steuerKasseCents) => saldoCents - Math.Max(0, steuerKasseCents);

    /// <summary>
    /// Returns null when the amount fits, otherwise one message. The order of the checks decides
    /// which message wins.
    /// </summary>
    private static string PruefeBetrag(long saldoCents, long steuerKasseCents, bool ganz, long wunschCents)
    {
        // With the whole balance chosen the wish amount is otherwise ignored; only a negative
        // value is rejected.
        if (ganz) return wunschCents < 0 ? BetragNegativ : null;
        if (wunschCents < 0) return BetragNegativ;
        // The absolute limit is checked before the balance, so an oversized wish reports
        // BetragZuGross even when the balance is also too small.
        if (wunschCents > Hoechstbetrag) return BetragZuGross;

        // Gepasst wird gegen das Guthaben abzüglich der Steuer aus dem Überschuss der Steuerkasse.
        var effektiv = Effektiv(saldoCents, steuerKasseCents);
        // Example: balance 10000 and tax reserve 3000 give an effective 7000. A wish of 7000
        // passes, 8000 fits the raw balance but not the taxed one and gives
        // BetragNachSteuerZuHoch, and 12000 gives BetragZuHoch. A negative effective balance is
        // clamped to 0, so a wish of 0 still passes.
        if (wunschCents <= Math.Max(0, effektiv)) return null;
        return wunschCents > Math.Max(0, saldoCents) ? BetragZuHoch : BetragNachSteuerZuHoch;
    }

    /// <summary>
    /// Die Grenze gegen das Guthaben, nachdem mit dem aktuellen Stand bezahlt wurde.
    /// </summary>
    public static string PruefeNachSteuer(Uebertragungsauswahl auswahl, long saldoEts2Cents, long saldoAtsCents)
    {
        // Applied to balances after the tax has actually been paid. A choice of the whole balance
        // always passes here, and a negative balance counts as 0, so any partial amount above 0
        // fails.
        var roh = Bereinigt(auswahl);
        if (!roh.Ets2Ganz && roh.Ets2Cents > Math.Max(0, saldoEts2Cents)) return BetragNachSteuerZuHoch;
        if (!roh.AtsGanz && roh.AtsCents > Math.Max(0, saldoAtsCents)) return BetragNachSteuerZuHoch;
        return null;
    }

    /// <summary>
    /// Verrechnet die Übertragungssteuer gegen die Rücklage. Die Rücklage deckt die zuerst
    /// angegebene Steuer, ein Rest geht auf den nächsten Posten, bis es reicht. Was nicht reicht, wird
    /// nachgefordert. Eine negative Rücklage zählt als nichts da.
    /// </summary>
    public static (long[] EinbehaltAus, long[] alsSchuld) VerrechneSteuer(long ruecklageCents, IReadOnlyList<long> steuerCents)
    {
        // Works through the taxes in list order, with each entry drawing on what is left of the
        // reserve. Example: reserve 500 and taxes [300, 400] give withheld [300, 200] and debt [0,
        // 200]. Negative taxes count as 0, and both result arrays are the same length as the
        // input.
        var rest = Math.Max(0, ruecklageCents);
        var aus = new long[steuerCents.Count];
        var schuld = new long[steuerCents.Count];
        for (var i = 0; i < steuerCents.Count; i++)
        {
            var steuer = Math.Max(0, steuerCents[i]);
            aus[i] = Math.Min(rest, steuer);
            rest -= aus[i];
            schuld[i] = steuer - aus[i];
        }
        return (aus, schuld);
    }

    // ------------------------------------------------------------------
    // Fahrtmonate
    // ------------------------------------------------------------------

    /// <summary>
    /// Die Monate, die nicht weggelassen werden können.
    /// </summary>
    public static string[] PflichtMonate(DateTime jetzt, bool vormonatAngelegt)
    {
        // First day of jetzt's month at midnight, marked as UTC. Year and month are taken from
        // jetzt as given, whatever its Kind.
        var aktuell = new DateTime(jetzt.Year, jetzt.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        var vormonat = aktuell.AddMonths(-1);
        var liste = new List<string>();
        // The current month is mandatory only when Kilometergeldregeln.Laeuft returns true for its
        // first day, and it comes first in the result.
        if (Kilometergeldregeln.Laeuft(DateOnly.FromDateTime(aktuell))) liste.Add(Monatsschluessel(aktuell));
        // The previous month is added only when vormonatAngelegt is false and Laeuft also holds
        // for that month.
        if (!vormonatAngelegt && Kilometergeldregeln.Laeuft(DateOnly.FromDateTime(vormonat)))
            liste.Add(Monatsschluessel(vormonat));
        return [.. liste];
    }

    /// <summary>
    /// For four-digit years this produces keys that match Monatsform, so mandatory months also pass
    /// MonatGueltig.
    /// </summary>
    public static string Monatsschluessel(DateTime monat) => monat.ToString("yyyy-MM", CultureInfo.InvariantCulture);

    /// <summary>
    /// Die Pflichtmonate gehören zur Auswahl.
    /// </summary>
    public static Uebertragungsauswahl MitPflicht(Uebertragungsauswahl auswahl, Uebertragungsangebot angebot)
    {
        // The result is the user's cleaned month list joined with every month the offer marks as
        // mandatory, deduplicated and sorted, so a user cannot drop a mandatory month. The
        // mandatory keys come from the offer as they are and are not run through MonatGueltig.
        var roh = Bereinigt(auswahl);
        var pflicht = angebot.Fahrtmonate.Where(m => m.Pflicht).Select(m => m.Monat);
        return new Uebertragungsauswahl
        {
            Ets2Ganz = roh.Ets2Ganz,
            Ets2Cents = roh.Ets2Cents,
            AtsGanz = roh.AtsGanz,
            AtsCents = roh.AtsCents,
            Niederlassungen = roh.Niederlassungen,
            Lkw = roh.Lkw,
            Anhaenger = roh.Anhaenger,
            Mitglieder = roh.Mitglieder,
            Rollen = roh.Rollen,
            Fahrtmonate = [.. roh.Fahrtmonate.Concat(pflicht).Distinct().Order(StringComparer.Ordinal)],
            Verlauf = roh.Verlauf,
            Versicherungen = roh.Versicherungen,
            Werbung = roh.Werbung,
            Partnerschaften = roh.Partnerschaften,
            Webhooks = roh.Webhooks,
            ApiZugang = roh.ApiZugang,
            Ziele = roh.Ziele,
            Dlcs = roh.Dlcs,
        };
    }

    // ------------------------------------------------------------------
    // Prüfen und übernehmen
    // ------------------------------------------------------------------

    private static string Pruefe(int[] gewaehlt, Uebertragungsposten[] vorhanden)
    {
        // Each chosen id must exist in the offered list; the first unknown id gives AuswahlFremd.
        // An offered item with a non-empty Gesperrt text blocks the transfer, and that text itself
        // is returned as the error.
        foreach (var id in gewaehlt)
        {
            var posten = vorhanden.FirstOrDefault(p => p.Id == id);
            if (posten is null) return AuswahlFremd;
            if (!string.IsNullOrEmpty(posten.Gesperrt)) return posten.Gesperrt;
        }
        return null;
    }

    /// <summary>
    /// A null array counts as within the limit.
    /// </summary>
    private static bool Zuviel<T>(T[] werte) => werte is not null && werte.Length > Hoechstmenge;

    /// <summary>
    /// Grenzen auf das Roh-Objekt, vor <see cref="Bereinigt"/>.
    /// </summary>
    public static string PruefeEingabe(Uebertragungswunsch wunsch)
    {
        // A missing request or missing selection is reported as AuswahlFremd. A null name is
        // treated as empty, so it passes the length check.
        var roh = wunsch?.Auswahl;
        if (roh is null) return AuswahlFremd;
        if ((wunsch.Name ?? "").Length > HoechstlaengeName) return NameFalsch;
        // Every id list and the month list are checked on their raw lengths, before duplicates are
        // removed.
        if (Zuviel(roh.Niederlassungen) || Zuviel(roh.Lkw) || Zuviel(roh.Anhaenger) || Zuviel(roh.Mitglieder)
            || Zuviel(roh.Rollen) || Zuviel(roh.Fahrtmonate) || Zuviel(roh.Partnerschaften))
            return AuswahlFremd;
        return null;
    }

    /// <summary>
    /// Grenzen auf die Zusage, wie bei der Eingabe.
    /// </summary>
    public static string PruefeEingabe(Uebertragungszusage zusage)
    {
        // Any malformed confirmation is reported as Standgeaendert. A check value longer than 64
        // characters, the hex length of SHA-256, is rejected here; a shorter one passes this check
        // and then fails in GleicherPruefwert.
        if (zusage is null) return Standgeaendert;
        if ((zusage.Pruefwert ?? "").Length > 64 || Zuviel(zusage.Plaetze)) return Standgeaendert;
        return null;
    }

    /// <summary>Was die Zielfirma an einer Auswahl selbst prüft, ohne Vertrauen in die Eingabe.</summary>
    public static string PruefeAuswahl(Uebertragungsauswahl roh, Uebertragungsangebot angebot)
    {
        // Order of checks: ETS2 amount, ATS amount, raw month syntax, item ids per list, then
        // months against the offer. Through ?? only the first error is returned.
        if (roh is null) return AuswahlFremd;
        var fehler = PruefeBetrag(angebot.KasseEts2Cents, angebot.SteuerKasseEts2Cents, roh.Ets2Ganz, roh.Ets2Cents)
            ?? PruefeBetrag(angebot.KasseAtsCents, angebot.SteuerKasseAtsCents, roh.AtsGanz, roh.AtsCents);
        if (fehler is not null) return fehler;
        // Runs on the raw months because Bereinigt would silently drop an invalid key; this way a
        // malformed month is reported instead of ignored.
        if (roh.Fahrtmonate?.Any(monat => !MonatGueltig(monat)) == true) return MonatUngueltig;

        // After cleaning, ids of 0 or below and duplicates have already been removed, so they are
        // ignored rather than reported as foreign.
        var auswahl = Bereinigt(roh);
        fehler = Pruefe(auswahl.Niederlassungen, angebot.Niederlassungen)
            ?? Pruefe(auswahl.Lkw, angebot.Lkw)
            ?? Pruefe(auswahl.Anhaenger, angebot.Anhaenger)
            ?? Pruefe(auswahl.Mitglieder, angebot.Mitglieder)
            ?? Pruefe(auswahl.Rollen, angebot.Rollen)
            ?? Pruefe(auswahl.Partnerschaften, angebot.Partnerschaften);
        if (fehler is not null) return fehler;

        // Ein Monat, den es im Angebot nicht gibt, ist ungültig.
        foreach (var monat in auswahl.Fahrtmonate)
            if (angebot.Fahrtmonate.All(m => m.Monat != monat)) return MonatUngueltig;
        return null;
    }

    /// <summary>
    /// Fahrzeuge, deren Standort nicht mitgeht.
    /// </summary>
    public static Uebertragungsposten[] OhneStandort(Uebertragungsangebot angebot, Uebertragungsauswahl auswahl)
    {
        // A chosen lorry or trailer ends up in this list when the location it refers to (Bezug) is
        // not among the chosen locations, so the target needs a place for it.
        var roh = Bereinigt(auswahl);
        var liste = new List<Uebertragungsposten>();
        liste.AddRange(angebot.Lkw.Where(f => roh.Lkw.Contains(f.Id) && !roh.Niederlassungen.Contains(f.Bezug)));
        liste.AddRange(angebot.Anhaenger.Where(f => roh.Anhaenger.Contains(f.Id) && !roh.Niederlassungen.Contains(f.Bezug)));
        return [.. liste];
    }

    /// <summary>
    /// Der Platz für die Fahrzeuge ohne mitreisenden Standort. Genau einer je Stück.
    /// </summary>
    public static string PruefePlaetze(Uebertragungsangebot angebot, Uebertragungsauswahl auswahl, Uebertragungsplatz[] plaetze)
    {
        // Builds the same set of vehicles as OhneStandort, split into lorries and trailers, and
        // compares the sorted ids with the vehicle ids in the places. Example: lorries [4, 9] need
        // places, but places exist only for [4] → PlatzFehlt. A second place for the same vehicle,
        // or a place for a vehicle whose location moves with it, also breaks the equality.
        var roh = Bereinigt(auswahl);
        // A null place array counts as no places.
        var platze = plaetze ?? [];
        var lkw = angebot.Lkw.Where(f => roh.Lkw.Contains(f.Id) && !roh.Niederlassungen.Contains(f.Bezug))
            .Select(f => f.Id).Order().ToArray();
        var anh = angebot.Anhaenger.Where(f => roh.Anhaenger.Contains(f.Id) && !roh.Niederlassungen.Contains(f.Bezug))
            .Select(f => f.Id).Order().ToArray();
        var fuerLkw = platze.Where(p => !p.Anhaenger).Select(p => p.FahrzeugId).Order().ToArray();
        var fuerAnh = platze.Where(p => p.Anhaenger).Select(p => p.FahrzeugId).Order().ToArray();
        // Returns only PlatzFehlt or null; the place lists must match the vehicle lists one for
        // one.
        if (!lkw.SequenceEqual(fuerLkw) || !anh.SequenceEqual(fuerAnh)) return PlatzFehlt;
        return null;
    }

    /// <summary>
    /// Was eine Übertragung sperrt.
    /// </summary>
    public static string[] Sperren(Uebertragungslage quelle, Uebertragungslage ziel)
    {
        // An empty result means nothing blocks the transfer. Open role changes, name applications
        // and shared tours count only for the source; open owner changes and other transfer
        // requests count for both companies.
        var liste = new List<string>();
        if (quelle.Gesperrt) liste.Add(QuelleGesperrt);
        if (ziel.Gesperrt) liste.Add(ZielGesperrt);
        Haenge(liste, quelle.OffeneRollenwechsel, "Ein Rollenwechsel ist noch offen.", "{0} Rollenwechsel sind noch offen.");
        Haenge(liste, quelle.OffeneNamensantraege, "Ein Namensantrag ist noch offen.", "{0} Namensanträge sind noch offen.");
        Haenge(liste, quelle.OffeneGeteilteTouren, "Eine geteilte Tour mit einer Partnerspedition läuft noch.", "{0} geteilte Touren mit Partnerspeditionen laufen noch.");
        if (quelle.OffeneInhaberwechsel > 0 || ziel.OffeneInhaberwechsel > 0)
            liste.Add("Bei einer der beiden Firmen läuft ein Inhaberwechsel. Erst abschließen oder absagen.");
        if (quelle.AndereAnfragen > 0 || ziel.AndereAnfragen > 0)
            liste.Add("Für eine der beiden Firmen läuft schon eine andere Übertragung.");
        return [.. liste];
    }

    /// <summary>
    /// Zero or negative counts give null so the caller adds nothing. Example: 1 gives the singular
    /// sentence, 3 gives "3 Rollenwechsel sind noch offen.".
    /// </summary>
    private static string Satz(int anzahl, string einzahl, string mehrzahl) =>
        anzahl switch { < 1 => null, 1 => einzahl, _ => string.Format(CultureInfo.InvariantCulture, mehrzahl, anzahl) };

    /// <summary>
    /// Adds the sentence only when Satz produced one.
    /// </summary>
    private static void Haenge(List<string> liste, int anzahl, string einzahl, string mehrzahl)
    {
        var satz = Satz(anzahl, einzahl, mehrzahl);
        if (satz is not null) liste.Add(satz);
    }

    /// <summary>
    /// Was die Durchführung abbricht oder löscht, mit Anzahlen und den zugehörigen Einzelzeilen.
    /// </summary>
    public static Uebertragungshindernis[] Hindernisse(Uebertragungslage quelle,
        IReadOnlyDictionary<string, string[]> eintraege)
    {
        // Goes through Hindernisarten in table order and creates an entry only when the count from
        // the source is positive. The detail lines are looked up by the kind key; a missing key
        // gives no detail lines but keeps the entry and its count.
        var liste = new List<Uebertragungshindernis>();
        foreach (var (art, anzahl, einzahl, mehrzahl) in Hindernisarten)
        {
            var gesamt = anzahl(quelle);
            var satz = Satz(gesamt, einzahl, mehrzahl);
            if (satz is null) continue;
            var konkret = eintraege.TryGetValue(art, out var zeilen) ? zeilen : [];
            liste.Add(Hindernis(art, satz, konkret, gesamt));
        }
        return [.. liste];
    }

    /// <summary>
    /// Shared by Hindernisse and Aufraeumsaetze; the order of the table is the order of the output.
    /// The key strings in the first column must match the dictionary keys passed to Hindernisse.
    /// </summary>
    private static readonly (string art, Func<Uebertragungslage, int> anzahl, string einzahl, string mehrzahl)[] Hindernisarten =
    {
        ("laufende-fahrten", l => l.LaufendeFahrten, "Eine laufende Fahrt wird abgebrochen.", "{0} laufende Fahrten werden abgebrochen."),
        ("nicht-abgerechnete-fahrten", l => l.NichtAbgerechneteFahrten, "Eine Fahrt ist noch nicht abgerechnet und wird gelöscht.", "{0} Fahrten sind noch nicht abgerechnet und werden gelöscht."),
        ("fahrzeuge-in-werkstatt", l => l.FahrzeugeInWerkstatt, "Ein Fahrzeug steht in der Werkstatt oder im Pannendienst und wird freigegeben.", "{0} Fahrzeuge stehen in der Werkstatt oder im Pannendienst und werden freigegeben."),
        ("werkstattauftraege", l => l.OffeneWerkstattauftraege, "Ein offener Werkstattauftrag wird abgebrochen.", "{0} offene Werkstattaufträge werden abgebrochen."),
        ("fahrauftraege", l => l.OffeneFahrauftraege, "Ein offener Fahrauftrag wird gelöscht.", "{0} offene Fahraufträge werden gelöscht."),
        ("teilebestellungen", l => l.OffeneTeilebestellungen, "Eine offene Teilebestellung oder Umlagerung wird abgebrochen und gelöscht.", "{0} offene Teilebestellungen oder Umlagerungen werden abgebrochen und gelöscht."),
        ("leerfahrten", l => l.OffeneLeerfahrten, "Eine offene Leerfahrt wird gelöscht.", "{0} offene Leerfahrten werden gelöscht."),
        ("buslinien", l => l.OffeneBuslinien, "Ein offener Linienplan wird gelöscht.", "{0} offene Linienpläne werden gelöscht."),
    };

    /// <summary>
    /// Ein Hinweis mit höchstens <see cref="HindernisEintraege"/> Zeilen, jede gekürzt auf
    /// <see cref="HindernisZeilenlaenge"/> Zeichen. Was darüber hinausgeht, zählt als weitere.
    /// </summary>
    public static Uebertragungshindernis Hindernis(string art, string text,
        IEnumerable<string> eintraege, int gesamt)
    {
        // Lines are trimmed, empty lines are dropped, and longer lines are cut to
        // HindernisZeilenlaenge characters.
        var zeilen = eintraege.Select(zeile => zeile.Trim()).Where(zeile => zeile.Length > 0)
            .Select(zeile => zeile.Length <= HindernisZeilenlaenge
                ? zeile : zeile.Substring(0, HindernisZeilenlaenge)).ToArray();
        // At most HindernisEintraege lines are kept, in the order they came in.
        var vorhanden = zeilen.Take(HindernisEintraege).ToArray();
        // The "more" count is the total minus the lines shown, never below 0. Example: total 25
        // with 10 lines shown gives 15 more; a total of 3 with 5 given lines keeps 5 lines and
        // gives 0.
        return new Uebertragungshindernis(art, text, vorhanden, Math.Max(0, gesamt - vorhanden.Length), true);
    }

    /// <summary>
    /// Die Sätze der Hindernisse, ohne Einzelzeilen.
    /// </summary>
    public static string[] Aufraeumsaetze(Uebertragungslage quelle)
    {
        // Produces the same sentences as Hindernisse, in the same order, without the dictionary or
        // detail lines.
        var liste = new List<string>();
        foreach (var (_, anzahl, einzahl, mehrzahl) in Hindernisarten) Haenge(liste, anzahl(quelle), einzahl, mehrzahl);
        return [.. liste];
    }

    /// <summary>Was bei der Durchführung tatsächlich abgebrochen oder gelöscht wurde, als Protokollzeilen.</summary>
    public static string[] Bereinigungsnotizen(Uebertragungsbereinigung bereinigung)
    {
        // Past-tense log lines from the counts of the cleanup that was actually done; counters at
        // 0 produce no line.
        var liste = new List<string>();
        foreach (var (anzahl, einzahl, mehrzahl) in Bereinigungssaetze) Haenge(liste, anzahl(bereinigung), einzahl, mehrzahl);
        return [.. liste];
    }

    /// <summary>
    /// One entry per cleanup counter, in output order. It mirrors Hindernisarten, but in past tense
    /// and with its own order.
    /// </summary>
    private static readonly (Func<Uebertragungsbereinigung, int> anzahl, string einzahl, string mehrzahl)[] Bereinigungssaetze =
    {
        (b => b.LaufendeFahrten, "Eine laufende Fahrt wurde abgebrochen.", "{0} laufende Fahrten wurden abgebrochen."),
        (b => b.NichtAbgerechneteFahrten, "Eine nicht abgerechnete Fahrt wurde gelöscht.", "{0} nicht abgerechnete Fahrten wurden gelöscht."),
        (b => b.Werkstattauftraege, "Ein Werkstattauftrag wurde abgebrochen, Kosten und Teile sind zurückgebucht.", "{0} Werkstattaufträge wurden abgebrochen, Kosten und Teile sind zurückgebucht."),
        (b => b.FreigegebeneFahrzeuge, "Ein Fahrzeug wurde aus Werkstatt oder Pannendienst freigegeben.", "{0} Fahrzeuge wurden aus Werkstatt oder Pannendienst freigegeben."),
        (b => b.Fahrauftraege, "Ein offener Fahrauftrag wurde gelöscht.", "{0} offene Fahraufträge wurden gelöscht."),
        (b => b.Teilebestellungen, "Eine Teilebestellung wurde abgebrochen, die Kosten sind zurückgebucht.", "{0} Teilebestellungen wurden abgebrochen, die Kosten sind zurückgebucht."),
        (b => b.Leerfahrten, "Eine offene Leerfahrt wurde gelöscht.", "{0} offene Leerfahrten wurden gelöscht."),
        (b => b.Buslinien, "Ein offener Linienplan wurde gelöscht.", "{0} offene Linienpläne wurden gelöscht."),
    };

    /// <summary>
    /// Prüfwert über beide Firmen, die bereinigte Auswahl und die Schuldenzeilen, als SHA-256 in
    /// kleinen Hex-Ziffern. Die Reihenfolge der Felder ist fest.
    /// </summary>
    public static string Pruefwert(int von, int nach, Uebertragungsauswahl auswahl, IEnumerable<string> schuldenzeilen)
    {
        // Hashing the cleaned selection makes the input order, duplicates and the cents next to a
        // "whole" flag irrelevant. Each field has its own prefix, so an empty list in one field
        // cannot be mistaken for another. The debt lines are sorted ordinally, so their order in
        // the input does not change the hash either.
        var a = Bereinigt(auswahl);
        string[] felder =
        {
            $"v{von}", $"n{nach}",
            $"e{(a.Ets2Ganz ? "G" : a.Ets2Cents.ToString(CultureInfo.InvariantCulture))}",
            $"a{(a.AtsGanz ? "G" : a.AtsCents.ToString(CultureInfo.InvariantCulture))}",
            $"nl{string.Join(',', a.Niederlassungen)}", $"lk{string.Join(',', a.Lkw)}",
            $"an{string.Join(',', a.Anhaenger)}", $"mi{string.Join(',', a.Mitglieder)}",
            $"ro{string.Join(',', a.Rollen)}", $"fm{string.Join(',', a.Fahrtmonate)}",
            $"ve{(a.Verlauf ? 1 : 0)}", $"vs{(a.Versicherungen ? 1 : 0)}", $"we{(a.Werbung ? 1 : 0)}",
            $"pa{string.Join(',', a.Partnerschaften)}", $"wh{(a.Webhooks ? 1 : 0)}",
            $"ap{(a.ApiZugang ? 1 : 0)}", $"zi{(a.Ziele ? 1 : 0)}", $"dl{(a.Dlcs ? 1 : 0)}",
            $"sd{string.Join(';', schuldenzeilen.Order(StringComparer.Ordinal))}",
        };
        // The fields are joined with line feeds; changing any prefix, the order of fields or a
        // separator changes every hash and invalidates check values computed earlier.
        var eingabe = string.Join('\n', felder);
        // Convert.ToHexString gives uppercase letters, so the result is lowered to 64 lowercase
        // hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(eingabe))).ToLowerInvariant();
    }

    /// <summary>
    /// Both values must be exactly 64 characters. The comparison is byte-for-byte and
    /// case-sensitive, so an uppercase version of the same hash does not match. FixedTimeEquals
    /// takes the same time no matter where the bytes differ.
    /// </summary>
    public static bool GleicherPruefwert(string a, string b)
        => a is not null && a.Length == 64 && b is not null && b.Length == 64
           && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(a), Encoding.ASCII.GetBytes(b));

    // ------------------------------------------------------------------
    // Worttexte
    // ------------------------------------------------------------------

    public static string Betrag(long cents, string spiel)
    {
        // German-style formatting: Example: -123456 cents → abs 123456 → N0 gives "1,234", the
        // comma is replaced with a dot → "1.234", the remainder is 56 → "-1.234,56" plus the
        // currency sign for the game. Math.Abs throws OverflowException for long.MinValue.
        var betrag = Math.Abs(cents);
        var euro = (betrag / 100).ToString("N0", CultureInfo.InvariantCulture).Replace(',', '.');
        var rest = (betrag % 100).ToString("00", CultureInfo.InvariantCulture);
        return (cents < 0 ? "-" : "") + euro + "," + rest + " " + Waehrung.Zeichen(spiel);
    }

    /// <summary>
    /// Unlike Satz this always returns text, and a count of 0 uses the plural; callers only call it
    /// for positive counts.
    /// </summary>
    private static string Zeile(int anzahl, string einzahl, string mehrzahl) =>
        string.Format(CultureInfo.InvariantCulture, anzahl == 1 ? einzahl : mehrzahl, anzahl);

    /// <summary>Negative Konten und Schulden als Zeilen, ohne Abzug der Steuerkasse.</summary>
    public static string[] PruefwertZeilen(Uebertragungsangebot angebot)
    {
        // Uses the raw balances without deducting the tax reserve, so a change in the reserve
        // alone does not change these lines.
        var zeilen = new List<string>();
        if (angebot.KasseEts2Cents < 0) zeilen.Add("Das Konto in ETS2 steht im Minus: " + Betrag(angebot.KasseEts2Cents, Ets2));
        if (angebot.KasseAtsCents < 0) zeilen.Add("Das Konto in ATS steht im Minus: " + Betrag(angebot.KasseAtsCents, Ats));
        foreach (var schuld in angebot.Schulden)
            zeilen.Add($"{schuld.Titel} ({schuld.Spiel}): {Betrag(schuld.Cents, schuld.Spiel)}");
        return [.. zeilen];
    }

    /// <summary>
    /// Die Zeilen, die in den Hinweis beim Bestätigen kommen: negative Konten nach der Steuerkasse,
    /// Schulden und Steuer.
    /// </summary>
    public static string[] SchuldenZeilen(Uebertragungsangebot angebot)
    {
        // Uses the balances after the positive tax reserve is deducted. Example: balance 1000 and
        // reserve 3000 give -2000, and the line reads "steht nach der Steuer im Minus". The words
        // "nach der Steuer" appear only when the reserve is positive. Debts and taxes are listed
        // after the balances.
        var zeilen = new List<string>();
        var ets2Effektiv = Effektiv(angebot.KasseEts2Cents, angebot.SteuerKasseEts2Cents);
        var atsEffektiv = Effektiv(angebot.KasseAtsCents, angebot.SteuerKasseAtsCents);
        if (ets2Effektiv < 0)
            zeilen.Add($"Das Konto in {Ets2} steht{(angebot.SteuerKasseEts2Cents > 0 ? " nach der Steuer" : "")} im Minus: {Betrag(ets2Effektiv, Ets2)}");
        if (atsEffektiv < 0)
            zeilen.Add($"Das Konto in {Ats} steht{(angebot.SteuerKasseAtsCents > 0 ? " nach der Steuer" : "")} im Minus: {Betrag(atsEffektiv, Ats)}");
        foreach (var schuld in angebot.Schulden)
            zeilen.Add($"{schuld.Titel} ({schuld.Spiel}): {Betrag(schuld.Cents, schuld.Spiel)}");
        foreach (var steuer in angebot.Steuer)
            zeilen.Add($"{steuer.Titel} ({steuer.Spiel}): {Betrag(steuer.Cents, steuer.Spiel)}");
        return [.. zeilen];
    }

    /// <summary>
    /// Applies MitPflicht first so that mandatory months are counted, then collects what goes to
    /// the target (geht), what is left behind or lost (weg), and the debt lines.
    /// </summary>
    public static Uebertragungsvorschau Vorschau(Uebertragungsangebot angebot, Uebertragungsauswahl roh)
    {
        var auswahl = MitPflicht(roh, angebot);
        var geht = new List<string>();
        var weg = new List<string>();

        // With a positive effective balance the credit goes and any remainder is listed as left
        // behind. A negative effective balance gives no line here; it appears through
        // SchuldenZeilen.
        void Geld(long saldo, bool ganz, long wunsch, string spiel)
        {
            var gutschrift = Gutschrift(saldo, ganz, wunsch);
            if (gutschrift > 0) geht.Add("Konto " + spiel + ": " + Betrag(gutschrift, spiel));
            if (saldo - gutschrift > 0) weg.Add($"Konto {spiel}: {Betrag(saldo - gutschrift, spiel)} Rest");
        }

        // Gerechnet wird mit dem Guthaben nach Abzug der Steuerkasse.
        Geld(Effektiv(angebot.KasseEts2Cents, angebot.SteuerKasseEts2Cents), auswahl.Ets2Ganz, auswahl.Ets2Cents, Ets2);
        // Both currencies are worked out on the effective balance, matching the checks in
        // PruefeBetrag.
        Geld(Effektiv(angebot.KasseAtsCents, angebot.SteuerKasseAtsCents), auswahl.AtsGanz, auswahl.AtsCents, Ats);

        // Counts only offered items; a chosen id that is not in the offer affects neither side.
        void Teilen(Uebertragungsposten[] alle, int[] gewaehlt, string einzahl, string mehrzahl)
        {
            var mit = alle.Count(p => gewaehlt.Contains(p.Id));
            var ohne = alle.Length - mit;
            if (mit > 0) geht.Add(Zeile(mit, "{0} " + einzahl, "{0} " + mehrzahl));
            if (ohne > 0) weg.Add(Zeile(ohne, "{0} " + einzahl, "{0} " + mehrzahl));
        }

        Teilen(angebot.Niederlassungen, auswahl.Niederlassungen, "Niederlassung", "Niederlassungen");
        // Art 1 uses the bus words; any other value uses the lorry words.
        Teilen(angebot.Lkw, auswahl.Lkw, angebot.Art == 1 ? "Bus" : "Lkw", angebot.Art == 1 ? "Busse" : "Lkw");
        Teilen(angebot.Anhaenger, auswahl.Anhaenger, "Anhänger", "Anhänger");
        Teilen(angebot.Mitglieder, auswahl.Mitglieder, "Mitglied", "Mitglieder");
        Teilen(angebot.Rollen, auswahl.Rollen, "Rolle", "Rollen");
        Teilen(angebot.Partnerschaften, auswahl.Partnerschaften, "Partnerschaft", "Partnerschaften");

        // Trips in mandatory months always go with the company, whatever the selection says; other
        // months go or stay depending on the cleaned selection.
        var pflicht = angebot.Fahrtmonate.Where(m => m.Pflicht).Sum(m => m.Fahrten);
        var gewaehlt = angebot.Fahrtmonate.Where(m => !m.Pflicht && auswahl.Fahrtmonate.Contains(m.Monat)).Sum(m => m.Fahrten);
        var ohnediese = angebot.Fahrtmonate.Where(m => !m.Pflicht && !auswahl.Fahrtmonate.Contains(m.Monat)).Sum(m => m.Fahrten);
        if (pflicht > 0) geht.Add(Zeile(pflicht, "{0} abgeschlossene Fahrt des laufenden Monats (geht immer mit, das Fahrzeuggeld der Fahrer wird dann bei der Zielfirma abgerechnet)",
            "{0} abgeschlossene Fahrten des laufenden Monats (gehen immer mit, das Fahrzeuggeld der Fahrer wird dann bei der Zielfirma abgerechnet)"));
        if (gewaehlt > 0) geht.Add(Zeile(gewaehlt, "{0} abgeschlossene Fahrt", "{0} abgeschlossene Fahrten"));
        if (ohnediese > 0) weg.Add(Zeile(ohnediese, "{0} abgeschlossene Fahrt", "{0} abgeschlossene Fahrten"));

        // Open insurance claims are always listed as lost; no selection moves them.
        if (angebot.OffeneVersicherungsantraege > 0) weg.Add(Zeile(angebot.OffeneVersicherungsantraege,
            "{0} offener Versicherungsantrag (noch nicht ausgezahlt, geht endgültig verloren)",
            "{0} offene Versicherungsanträge (noch nicht ausgezahlt, gehen endgültig verloren)"));

        // A feature the source does not have produces no line; otherwise it lands in geht when
        // switched on and in weg when switched off.
        void Schalter(bool an, bool vorhanden, string name)
        {
            if (!vorhanden) return;
            (an ? geht : weg).Add(name);
        }

        // The booking history is always treated as present, so it always appears on one side.
        Schalter(auswahl.Verlauf, true, "Buchungsverlauf (als Archiv, ohne Einfluss auf das Guthaben)");
        Schalter(auswahl.Versicherungen, angebot.HatVersicherungen, "Laufende Versicherungen");
        Schalter(auswahl.Werbung, angebot.HatWerbung, "Laufende Werbung");
        Schalter(auswahl.Webhooks, angebot.HatWebhooks, "Discord-Webhooks (nur, wo die Zielfirma keinen hat)");
        Schalter(auswahl.ApiZugang, angebot.HatApiZugang, "API-Zugang (nur, wenn die Zielfirma keinen hat)");
        Schalter(auswahl.Ziele, angebot.HatZiele, "Speditionsziele");
        Schalter(auswahl.Dlcs, angebot.HatDlcs, "DLC-Einstellungen");

        return new(
            [.. geht],
            [.. weg],
            SchuldenZeilen(angebot));
    }

    public static string Anfragetitel(string von) => "Übertragung von " + von;

    /// <summary>
    /// Message for the requesting side.
    /// </summary>
    public static string Gestellttext(string nach, string starter) =>
        starter + " hat angefragt, eure Firma an " + nach + " zu übertragen. Unter Spedition kannst du die Anfrage zurückziehen.";

    /// <summary>
    /// Message for the target; it also hardcodes the seven-day lifetime.
    /// </summary>
    public static string Anfragetext(string von, string starter) =>
        starter + " möchte " + von + " an deine Firma übertragen. Unter Spedition siehst du, was mitkommt "
        + "und was gelöscht wird. Schulden kommen immer mit. Ohne Antwort verfällt die Anfrage nach sieben Tagen.";

    public static string Abgelehnttext(string nach, string wer) => wer + " hat die Übertragung an " + nach + " abgelehnt.";

    public static string Zurueckgezogentext(string von) => "Die Anfrage zur Übertragung von " + von + " wurde zurückgezogen.";

    /// <summary>
    /// Both arguments are read through Length, so they must not be null. An empty freight name is
    /// replaced with "ohne Frachtname", and an empty route is left out along with its comma.
    /// </summary>
    public static string Fahrtabbruchtext(string fracht, string strecke) =>
        "Deine Fahrt " + (fracht.Length > 0 ? fracht : "ohne Frachtname")
        + (strecke.Length > 0 ? ", " + strecke : "") + " wurde abgebrochen, weil die Firma an eine andere übertragen wurde.";

    public static string Mitgliedertitel(string von, string nach) => von + " wurde an " + nach + " übertragen";

    /// <summary>
    /// For members who move to the target; the text says they receive its start role.
    /// </summary>
    public static string MitgliedMit(string von, string nach) =>
        von + " wurde an " + nach + " übertragen. Du bist jetzt dort Mitglied und hast die Startrolle.";

    /// <summary>
    /// For members who do not move; the text tells them they no longer belong to any company.
    /// </summary>
    public static string MitgliedOhne(string von, string nach) =>
        von + " wurde an " + nach + " übertragen und ist aufgelöst. Du bist keiner Firma mehr zugeordnet.";

    public static string Fertigtitel(string von, string nach) => von + " ist jetzt bei " + nach;

    /// <summary>
    /// Notes are appended with single spaces; they fit the sentences from Bereinigungsnotizen,
    /// which each end with a period. An empty array leaves only the first sentence.
    /// </summary>
    public static string Fertigtext(string von, string nach, string[] notizen) =>
        $"Die Übertragung von {von} an {nach} ist durchgeführt."
        + (notizen.Length == 0 ? "" : " " + string.Join(" ", notizen));
}
