/*
 * Turns company data rows into ready-to-show values for an admin view: money strings, bar
 * fractions, relative dates, status words and filter checks. Firmenzahlen holds the number and
 * date rules. Each card or tile class wraps one contract row and works out its values in the
 * constructor or on each property read, calling Firmenzahlen for formatting. The Passt filter
 * methods take string keys from the view and return true for any key they do not know, so an empty
 * filter shows everything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.ViewModels;

/// <summary>Eine Wahlzeile für die Dialogliste von Auswahlfeldern.</summary>
public sealed record Dialogwahl(int Id, string Name, string Kennung = "")
{
    /// <summary>Wird im Auswahlfeldtext angezeigt.</summary>
    public override string ToString() => Name;
}

/// <summary>
/// Reine Zahlenregeln für die Anzeige: Geldbeträge, Balkenanteile
/// und lesbare Zeitangaben.
/// </summary>
public static class Firmenzahlen
{
    /// <summary>
    /// German culture is cached once; it gives a dot as thousands separator and a comma for
    /// decimals in every format below.
    /// </summary>
    private static readonly CultureInfo Deutsch = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>240350 Cent wird "2.404 €". ATS schreibt stattdessen "$".</summary>
    public static string Geld(long cents, bool ats = false)
    {
        var vorzeichen = cents < 0 ? "- " : "";
        // The sign is split off first so that only the "- " prefix marks negatives. Math.Round on
        // decimal rounds halves to even: 240350 cents is 2403.50, which becomes 2404, while 240250
        // becomes 2402.
        var euro = Math.Round(Math.Abs(cents) / 100m).ToString("N0", Deutsch);
        return vorzeichen + euro + (ats ? " $" : " €");
    }

    /// <summary>Große Kassen bekommen Mio, kleine bleiben genau.</summary>
    public static string Mio(long cents, bool ats = false)
    {
        // 100_000_000 cents is one million euros; smaller amounts fall back to the exact
        // whole-euro format.
        if (Math.Abs(cents) < 100_000_000)
            return Geld(cents, ats);
        var vorzeichen = cents < 0 ? "- " : "";
        // 250_000_000 cents becomes 2.5, printed as "2,5 Mio €" with the German comma.
        var euro = (Math.Abs(cents) / 100_000_000m).ToString("0.0", Deutsch);
        return vorzeichen + euro + (ats ? " Mio $" : " Mio €");
    }

    /// <summary>Für Buchungen: Einnahmen bekommen ein klares Plus davor.</summary>
    public static string Vorzeichen(long cents, bool ats = false)
        => (cents > 0 ? "+ " : "") + Geld(cents, ats);

    /// <summary>Zeitpunkt UTC aus der Datenschicht wird Ortszeit in Worten.</summary>
    public static string Zuletzt(DateTime? wann)
    {
        // A null timestamp means the member was never seen.
        if (wann is not { } zeit) return "nie";
        // The Kind is forced to UTC whatever it was, so ToLocalTime always converts; the date is
        // cut only after conversion, so 23:30 UTC yesterday can count as today locally.
        var ortstag = DateTime.SpecifyKind(zeit, DateTimeKind.Utc).ToLocalTime().Date;
        // This is a difference of calendar days, not of 24-hour spans. A future timestamp gives a
        // negative count, which still reads "heute"; from 7 days on the full date is shown.
        var tage = (DateTime.Now.Date - ortstag).Days;
        return tage switch
        {
            <= 0 => "heute",
            1 => "gestern",
            < 7 => $"vor {tage} Tagen",
            _ => ortstag.ToString("dd.MM.yyyy", Deutsch)
        };
    }

    /// <summary>Anteil zwischen 0 und 1 für Balken.</summary>
    public static double Anteil(long teil, long ganz)
        => ganz <= 0 ? 0d : Math.Clamp((double)teil / ganz, 0d, 1d);
}

/// <summary>
/// Ein einziger Fahrzeugbalken pro Speditionskarte.
/// </summary>
public sealed class Flottenbalken
{
    /// <summary>
    /// The five counts are the segments of one stacked bar, in this order.
    /// </summary>
    public Flottenbalken(int fahrt, int frei, int miete, int werkstatt, int panne)
    {
        Fahrt = fahrt; Frei = frei; Miete = miete; Werkstatt = werkstatt; Panne = panne;
        // Gesamt is fixed here, so every later share uses the same denominator.
        Gesamt = fahrt + frei + miete + werkstatt + panne;
    }

    public int Fahrt { get; }
    public int Frei { get; }
    public int Miete { get; }
    public int Werkstatt { get; }
    public int Panne { get; }
    public int Gesamt { get; }

    public bool HatFahrzeuge => Gesamt > 0;

    /// <summary>
    /// Each Bis value is the right edge of its segment as a fraction of the whole. For counts 2, 1,
    /// 0, 1, 0 (total 4) the edges are 0.5, 0.75, 0.75, 1 and 1, and an empty segment has zero
    /// width.
    /// </summary>
    public double BisFahrt => Firmenzahlen.Anteil(Fahrt, Gesamt);
    public double BisFrei => Firmenzahlen.Anteil(Fahrt + Frei, Gesamt);
    public double BisMiete => Firmenzahlen.Anteil(Fahrt + Frei + Miete, Gesamt);
    public double BisWerkstatt => Firmenzahlen.Anteil(Fahrt + Frei + Miete + Werkstatt, Gesamt);
    /// <summary>
    /// The last edge is set to 1 instead of being computed, so the bar always reaches its end when
    /// any vehicle exists.
    /// </summary>
    public double BisPanne => HatFahrzeuge ? 1 : 0;

    public string Zeile
    {
        get
        {
            var teile = new List<string>();
            if (Fahrt > 0) teile.Add($"{Fahrt} mit Fahrer");
            if (Frei > 0) teile.Add($"{Frei} ohne Fahrer");
            if (Miete > 0) teile.Add($"{Miete} Miete");
            if (Werkstatt > 0) teile.Add($"{Werkstatt} Werkstatt");
            if (Panne > 0) teile.Add($"{Panne} Panne");
            // Categories with zero vehicles are left out; when all are zero the fixed text
            // replaces the list.
            return teile.Count > 0 ? string.Join(" · ", teile) : "Keine Fahrzeuge.";
        }
    }
}

/// <summary>
/// Eine Spedition in der Übersicht.
/// </summary>
public sealed class Speditionskarte
{
    public Speditionskarte(Speditionsadminzeile zeile)
    {
        Zeile = zeile;
        // The row's fields map onto the bar segments in this order: with driver, without driver,
        // rented, workshop, breakdown.
        Balken = new Flottenbalken(zeile.MitFahrer, zeile.OhneFahrer, zeile.Miete, zeile.Werkstatt, zeile.Panne);
    }

    public Speditionsadminzeile Zeile { get; }
    public Flottenbalken Balken { get; }
    public int Id => Zeile.Id;
    public string Name => Zeile.Name;

    /// <summary>Bis zu drei Buchstaben. Ohne Tag steht am Anfang des Namens.</summary>
    public string Kuerzel => Speditionsbild.Kuerzel(Zeile.Tag, Zeile.Name);

    public string Unterzeile
    {
        get
        {
            var tag = Zeile.Tag;
            // A missing owner reads "ohne Inhaber"; the bracketed tag is added in front only when
            // it is not empty.
            return tag is { Length: > 0 }
                ? $"[{tag}] · {(Zeile.Besitzer.Length > 0 ? Zeile.Besitzer : "ohne Inhaber")}"
                : (Zeile.Besitzer.Length > 0 ? Zeile.Besitzer : "ohne Inhaber");
        }
    }

    public int Mitglieder => Zeile.MemberCount;
    public int Lkw => Zeile.Lkw;
    /// <summary>
    /// No ATS flag is passed, so the cash always shows the euro sign.
    /// </summary>
    public string Kasse => Firmenzahlen.Mio(Zeile.KasseEts2Cents);
    public bool KasseMinus => Zeile.KasseEts2Cents < 0;

    public bool HatProblem => Zeile.Panne + Zeile.Werkstatt > 0 || Zeile.Locked;

    /// <summary>
    /// The first matching case wins: locked, then breakdown, then missing tax, then workshop. A
    /// company with none gets an empty hint.
    /// </summary>
    public string Hinweis => Zeile.Locked ? "gesperrt" : Zeile.Panne > 0 ? "Panne"
        : Zeile.SteuerFehlt ? "Steuer" : Zeile.Werkstatt > 0 ? "Werkstatt" : "";
    /// <summary>
    /// Locked and breakdown count as red; a tax or workshop hint alone counts as yellow.
    /// </summary>
    public bool HinweisRot => Zeile.Locked || Zeile.Panne > 0;
    public bool HinweisGelb => !HinweisRot && Hinweis.Length > 0;

    /// <summary>Schaltflächenfilter.</summary>
    public bool Passt(string filter) => filter switch
    {
        "problem" => HatProblem,
        "steuer" => Zeile.SteuerFehlt,
        "minus" => KasseMinus,
        "gesperrt" => Zeile.Locked,
        _ => true
    };
}

/// <summary>Kurzname einer Spedition für ein Bild ohne Logodatei.</summary>
public static class Speditionsbild
{
    public static string Kuerzel(string? tag, string name)
    {
        // The tag is used when it is not empty, otherwise the name. Anything that is not a letter
        // or digit is dropped, so tag "AB-1" gives "AB1" and name "Müller & Co" gives "MÜL".
        var quelle = string.IsNullOrEmpty(tag) ? name : tag;
        var kern = new string(quelle.Where(char.IsLetterOrDigit).ToArray());
        // If nothing is left after filtering, a question mark is shown.
        return kern.Length == 0 ? "?" : kern[..Math.Min(3, kern.Length)].ToUpperInvariant();
    }
}

/// <summary>Ein Kassenbalken, Anteil am größten Posten.</summary>
public sealed class Kassenbalken
{
    public Kassenbalken(Kassenartzeile zeile, long hoechster, bool gewaehlt)
    {
        Zeile = zeile;
        // Width is the absolute amount relative to the largest entry, so expenses and income share
        // one scale. The 0.01 floor keeps tiny or zero amounts visible, and a largest value of
        // zero or less gives every bar the floor.
        Anteil = Math.Max(0.01, Firmenzahlen.Anteil(Math.Abs(zeile.Cents), hoechster));
        Gewaehlt = gewaehlt;
    }

    public Kassenartzeile Zeile { get; }
    public string Schluessel => Zeile.Name;
    public string Name => Zeile.Name;
    /// <summary>
    /// As with the company card, no ATS flag is passed, so amounts show euros.
    /// </summary>
    public string Betrag => Firmenzahlen.Mio(Zeile.Cents);
    public bool Plus => Zeile.Cents > 0;
    public double Anteil { get; }
    public bool Gewaehlt { get; }
}

/// <summary>Eine Zeile der Kassenbewegungen.</summary>
public sealed class Kassenbuchungskarte
{
    public Kassenbuchungskarte(Speditionsbuchung buchung, bool ats, bool darf)
    {
        Buchung = buchung;
        Ats = ats;
        Darf = darf;
    }

    public Speditionsbuchung Buchung { get; }
    public bool Ats { get; }

    /// <summary>Wer das Recht zum Zurückbuchen hat, sieht zusätzlich den Schalter.</summary>
    public bool Darf { get; }
    /// <summary>
    /// The stored time is treated as UTC and shown in local time as day.month. hour:minute, without
    /// a year.
    /// </summary>
    public string Wann => DateTime.SpecifyKind(Buchung.CreatedAt, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM. HH:mm", CultureInfo.InvariantCulture);
    public string Art => Buchung.Artname;
    /// <summary>
    /// Bookings of type "Admin" are marked as made by the team.
    /// </summary>
    public bool IstTeam => Buchung.Type == "Admin";
    public string Zweck => Buchung.Reference ?? "";
    public string Wer => Buchung.DriverName ?? "";
    public string Betrag => Firmenzahlen.Vorzeichen(Buchung.AmountCents, Ats);
    public bool Minus => Buchung.AmountCents < 0;

    /// <summary>
    /// The undo switch needs both the viewer's right and the booking's own undo flag.
    /// </summary>
    public bool ZeigeZurueck => Darf && Buchung.KannZurueck;
    public bool Zurueckgebucht => Buchung.IstZurueckgebucht;

    /// <summary>Filter nach Richtung und Art, Suche über Zweck, Fahrername und Art.</summary>
    public bool Passt(string art, string? kategorie, string suche)
    {
        // "ein" drops expenses and "aus" drops income; a zero booking passes both.
        if (art == "ein" && Buchung.AmountCents < 0) return false;
        if (art == "aus" && Buchung.AmountCents > 0) return false;
        // A null category matches all; otherwise the booking's type name must match exactly.
        if (kategorie is { } k && Art != k) return false;
        // Search is a case-insensitive substring check on purpose, driver name and type joined by
        // spaces; an empty search matches every booking.
        return suche.Length == 0 || $"{Zweck} {Wer} {Art}".Contains(suche, StringComparison.OrdinalIgnoreCase);
    }
}

/// <summary>Eine Niederlassung als Kachel.</summary>
public sealed class Firmenniederlassung
{
    public Firmenniederlassung(Niederlassungszeile zeile, int index)
    {
        Zeile = zeile;
        Index = index;
    }

    public Niederlassungszeile Zeile { get; }
    /// <summary>Platz im Gitter.</summary>
    public int Index { get; }

    public string Stadt => Zeile.Stadt;
    /// <summary>
    /// Game code 1 means ATS; any other value shows ETS2.
    /// </summary>
    public string Spiel => Zeile.Spiel == 1 ? "ATS" : "ETS2";

    /// <summary>Ohne zugeordnete Firma steht "keine Firma".</summary>
    public string Firma
    {
        get
        {
            var name = Zeile.Firma;
            return name is { Length: > 0 } ? name : "keine Firma";
        }
    }

    /// <summary>
    /// Only trucks outside the workshop count against the truck slots; a null list counts as empty.
    /// </summary>
    public string Lkw => $"{(Zeile.Lkws ?? []).Count(f => !f.InWerkstatt)}/{Zeile.Lkwplaetze}";
    public string Anhaenger => $"{(Zeile.Anhaengerliste ?? []).Length}/{Zeile.Anhaengerplaetze}";
    public string Werkstatt => $"{Zeile.Werkstatt.Length}/{Zeile.Werkstattplaetze}";
    public int Lager => Zeile.Lagerstufen;
    public string Tankstelle => Zeile.HatTankstelle ? "ja" : "nein";

    public string Fahrzeugzeile
    {
        get
        {
            // Unlike the slot count, this counts every truck, including those in the workshop,
            // plus all trailers. Exactly one gets the singular sentence.
            var anzahl = (Zeile.Lkws ?? []).Length + (Zeile.Anhaengerliste ?? []).Length;
            return anzahl == 1 ? "1 Fahrzeug steht hier." : $"{anzahl} Fahrzeuge stehen hier.";
        }
    }
}

/// <summary>Ein Fahrzeug für die Niederlassungsseite mit fertigen Anzeigewerten.</summary>
public sealed class Firmenfahrzeug
{
    public Firmenfahrzeug(Fahrzeugzeile fahrzeug, Firmenniederlassung niederlassung, bool darf)
    {
        Fahrzeug = fahrzeug;
        Niederlassung = niederlassung;
        Darf = darf;
        // Status precedence is workshop, breakdown, rental, then driver. A rented truck with a
        // driver that is in the workshop is "werkstatt", and only a vehicle with none of these
        // flags and no driver is "frei".
        Stand = fahrzeug.InWerkstatt ? "werkstatt" : fahrzeug.StehtStill ? "panne"
            : fahrzeug.IstMiete ? "miete" : string.IsNullOrEmpty(fahrzeug.Fahrer) ? "frei" : "fahrt";
    }

    public Fahrzeugzeile Fahrzeug { get; }
    public Firmenniederlassung Niederlassung { get; }

    /// <summary>Schaltflächen erscheinen nur bei passendem Recht und Stand.</summary>
    public bool Darf { get; }

    /// <summary>Einer der fünf Stände, Werkstatt vor Panne vor Miete vor Fahrer.</summary>
    public string Stand { get; }

    public bool IstAnhaenger => Fahrzeug.IstAnhaenger;
    /// <summary>
    /// Without a custom name, make and model are joined and trimmed, so a missing part leaves no
    /// stray space.
    /// </summary>
    public string Name => string.IsNullOrEmpty(Fahrzeug.Eigenname) ? (Fahrzeug.Marke + " " + Fahrzeug.Modell).Trim() : Fahrzeug.Eigenname!;
    public string Kennzeichen => Fahrzeug.Kennzeichen is { Length: > 0 } kz ? kz : "-";
    public string Standort => Niederlassung.Stadt;
    public bool HatFahrer => !string.IsNullOrEmpty(Fahrzeug.Fahrer);
    public string Fahrer => Fahrzeug.Fahrer ?? "";
    /// <summary>
    /// Unknown condition shows "-"; N0 here uses the current culture, not the fixed German one.
    /// </summary>
    public string Verschleiss => Fahrzeug.ZustandBekannt ? $"{Fahrzeug.Verschleiss:N0} %" : "-";

    /// <summary>Ab 30 Prozent gilt der Verschleiß als hoch.</summary>
    public bool VerschleissHoch => Fahrzeug.ZustandBekannt && Fahrzeug.Verschleiss >= 30f;
    public string Km => Fahrzeug.GefahreneKm.ToString("N0", CultureInfo.GetCultureInfo("de-DE"));

    public string Standtext => Stand switch
    {
        "werkstatt" => "Werkstatt",
        "panne" => "Panne",
        "miete" => "Miete",
        "fahrt" => "mit Fahrer",
        _ => "ohne Fahrer"
    };

    public bool StandGruen => Stand == "fahrt";
    public bool StandGelb => Stand == "werkstatt";
    public bool StandRot => Stand == "panne";
    public bool StandAmber => Stand == "miete";
    public bool StandGrau => Stand == "frei";

    /// <summary>
    /// Workshop and breakdown buttons appear only in their matching status; release and assign
    /// depend on whether a driver is set, so at most one of these two shows.
    /// </summary>
    public bool ZeigeWerkstatt => Darf && Stand == "werkstatt";
    public bool ZeigePanne => Darf && Stand == "panne";
    public bool ZeigeLoesen => Darf && HatFahrer;
    public bool ZeigeZuweisen => Darf && !HatFahrer;

    /// <summary>Schaltflächenfilter, Standort kommt dazu wenn eine Kachel gewählt ist.</summary>
    public bool Passt(string filter, int? niederlassung)
    {
        // The location filter compares the tile's grid index, not a database id; null means any
        // location.
        if (niederlassung is { } n && Niederlassung.Index != n) return false;
        // Status keys are compared straight against Stand. "fahrt" is not a key here, so it and
        // any unknown key match all vehicles.
        return filter switch
        {
            "lkw" => !IstAnhaenger,
            "anh" => IstAnhaenger,
            "werkstatt" or "panne" or "frei" or "miete" => Stand == filter,
            _ => true
        };
    }
}

/// <summary>Ein Mitglied der Spedition.</summary>
public sealed class Firmenmitglied
{
    public Firmenmitglied(Adminmitglied mitglied, bool darfRolle, bool darfEntfernen)
    {
        Mitglied = mitglied;
        // The owner never gets role or remove buttons, whatever rights the viewer has.
        ZeigeRolle = darfRolle && !mitglied.IstInhaber;
        ZeigeEntfernen = darfEntfernen && !mitglied.IstInhaber;
    }

    public Adminmitglied Mitglied { get; }
    public int UserId => Mitglied.UserId;
    public string Name => Mitglied.Name;
    /// <summary>
    /// Owner status overrides any stored role; a null role reads "ohne Rolle".
    /// </summary>
    public string Rolle => Mitglied.IstInhaber ? "Inhaber" : Mitglied.Rolle ?? "ohne Rolle";
    public bool IstInhaber => Mitglied.IstInhaber;

    /// <summary>Gehalt in Euro, in Cent übergeben damit die Rundung stimmt.</summary>
    public string Gehalt => Firmenzahlen.Geld((long)(Mitglied.Gehalt * 100m));

    public string Zuletzt => Firmenzahlen.Zuletzt(Mitglied.Zuletzt);
    public int Fahrten => Mitglied.Fahrten30;
    public int Bussgelder => Mitglied.Bussgelder30;
    /// <summary>
    /// Twenty or more fines in the last 30 days flags the member.
    /// </summary>
    public bool VieleBussgelder => Mitglied.Bussgelder30 >= 20;

    public bool ZeigeRolle { get; }
    public bool ZeigeEntfernen { get; }
}

/// <summary>Eine Rollenzeile mit Gehaltssätzen und Mitgliederzahl.</summary>
public sealed record Firmenrolle(string Name, string Gehalt, int Mitglieder);

/// <summary>Ein Eintrag der Firmenaktivität.</summary>
public sealed record Firmenverlauf(string Wann, string Text, string Von);
