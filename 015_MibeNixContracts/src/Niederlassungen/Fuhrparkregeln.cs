using System;
using System.Linq;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Niederlassungen;

public static class Fuhrparkregeln
{
    public const int NameMaximum = 64;
    public const int KennzeichenMaximum = 16;

    /// Mindestens zwei Zeichen braucht das Kennzeichen.
    public static bool KennzeichenGeht(string roh) =>
        SaeubereKennzeichen(roh).Length >= 2;

    /// Das Kennzeichen ist Anzeige, kein Schluesselwort: Grossschrift,
    /// Buchstaben, Ziffern, Bindestrich, Doppelpunkt und Leerzeichen.
    public static string SaeubereKennzeichen(string roh)
    {
        // Input is trimmed and upper-cased before filtering, so null becomes empty and every other
        // character (dots, umlaut-free symbols, tabs) is dropped; spaces survive only to be
        // collapsed below.
        string reingeschrieben = new((roh ?? "").Trim().ToUpperInvariant()
            .Where(z => char.IsLetterOrDigit(z) || z is '-' or ':' or ' ')
            .ToArray());
        // Doppelte Leerzeichen raus, sonst steht da ein Loch im Kennzeichen.
        while (reingeschrieben.Contains("  ", StringComparison.Ordinal))
            reingeschrieben = reingeschrieben.Replace("  ", " ", StringComparison.Ordinal);
        // Trim again because dropped characters can leave spaces at either end. Cutting to sixteen
        // comes last, so a cut plate may end in a space or hyphen.
        reingeschrieben = reingeschrieben.Trim();
        return reingeschrieben.Length <= KennzeichenMaximum
            ? reingeschrieben
            : reingeschrieben[..KennzeichenMaximum];
    }

    /// Ein Fahrzeug anschaffen. Ein LKW geht mit dem Kaufrecht oder, fuer
    /// einen selbst, mit dem Recht auf einen eigenen; ein Anhaenger braucht
    /// das Anhaengerrecht.
    public static bool DarfKaufen(long rechte, bool anhaenger, bool fuerMich)
    {
        // Trailers ignore the own-vehicle flag; only the trailer right counts.
        if (anhaenger) return Rechtekatalog.Erlaubt(rechte, Recht.AnhaengerKaufen);
        return Rechtekatalog.Erlaubt(rechte, Recht.LkwKaufen)
            || (fuerMich && Rechtekatalog.Erlaubt(rechte, Recht.EigenenLkwKaufen));
    }

    /// Ein Fahrzeug in eine andere Niederlassung stellen. Einen LKW darf
    /// verschieben, wer LKW verwaltet oder fremde verschieben darf, den eigenen
    /// auch mit dem Recht dafuer; einen Anhaenger nur jemand mit dem
    /// Anhaengerrecht.
    public static bool DarfVerschieben(long rechte, bool anhaenger, bool istMeins)
    {
        if (anhaenger) return Rechtekatalog.Erlaubt(rechte, Recht.AnhaengerVerwalten);
        return Rechtekatalog.Erlaubt(rechte, Recht.LkwVerwalten)
            || Rechtekatalog.Erlaubt(rechte, Recht.FremdeLkwVerschieben)
            || (istMeins && Rechtekatalog.Erlaubt(rechte, Recht.EigenenLkwVerschieben));
    }

    /// <summary>
    /// Strictly less than: a depot with 5 spaces and 5 lorries is full; a depot with 0 spaces is
    /// always full.
    /// </summary>
    public static bool PlatzFrei(Niederlassungszeile zeile, bool anhaenger) =>
        anhaenger ? zeile.Anhaenger < zeile.Anhaengerplaetze : zeile.Lkw < zeile.Lkwplaetze;

    /// Warum ein Fahrzeug gerade nicht in diese Niederlassung darf, null wenn
    /// es geht.
    public static string? Umzugssperre(Niederlassungszeile von, Niederlassungszeile nach,
        bool anhaenger, bool inWerkstatt)
    {
        // Moving within the same depot is never blocked, even in the workshop or when full, so
        // this check must stay first.
        if (von.Id == nach.Id) return null;
        // Game is checked before workshop and space, so only the first reason is reported.
        if (von.Spiel != nach.Spiel) return "Die Niederlassung gehört zu einem anderen Spiel.";
        if (inWerkstatt) return "Das Fahrzeug steht in der Werkstatt. Hol es erst heraus.";
        if (!PlatzFrei(nach, anhaenger))
            return $"In {Stadtanzeige.Name(nach.Stadt)} ist kein Stellplatz mehr frei.";
        return null;
    }

    public static bool Bezahlbar(decimal guthaben, Kauffahrzeug fahrzeug) =>
        guthaben >= fahrzeug.Preis;

    /// Was auf der Kaufseite unter der Schaltflaeche steht: was noch fehlt,
    /// jeder Grund einzeln, sonst was der Kauf kostet.
    public static string Kaufhinweis(decimal guthaben, Kauffahrzeug? fahrzeug,
        Niederlassungszeile? wohin, string kennzeichen = "XX", bool ueberGrenze = false)
    {
        if (wohin is null) return Anzeigetext.Text("Wähl eine Niederlassung aus.");
        if (fahrzeug is null) return Anzeigetext.Text("Wähl ein Fahrzeug aus.");
        // The default "XX" passes the two-character check, so callers that omit the plate never
        // get this hint.
        if (!KennzeichenGeht(kennzeichen))
            return Anzeigetext.Text("Trag noch ein Kennzeichen ein, mindestens zwei Zeichen.");
        // When the caller says the depot limit is exceeded anyway, the full-depot hint is skipped
        // and the check moves on to the balance.
        if (!ueberGrenze && !PlatzFrei(wohin, fahrzeug.IstAnhaenger))
            return fahrzeug.IstAnhaenger
                ? Anzeigetext.Text("In {0} sind alle {1} Anhängerplätze belegt.",
                    Stadtanzeige.Name(wohin.Stadt), wohin.Anhaengerplaetze)
                : Anzeigetext.Text("In {0} sind alle {1} LKW-Plätze belegt.",
                    Stadtanzeige.Name(wohin.Stadt), wohin.Lkwplaetze);
        // The missing amount is price minus balance, e.g. price 12000 with balance 9500 shows
        // 2,500 with the vehicle's currency sign.
        if (!Bezahlbar(guthaben, fahrzeug))
            return Anzeigetext.Text("Dafür reicht das Guthaben nicht, es fehlen {0:N0} {1}.",
                fahrzeug.Preis - guthaben, fahrzeug.Zeichen);
        return Anzeigetext.Text("Kostet einmalig {0} aus der Speditionskasse.", fahrzeug.Preistext);
    }

    public static string SaeubereNamen(string roh)
    {
        string sauber = (roh ?? "").Trim();
        // Names are only trimmed and cut to 64 characters; no characters are filtered.
        return sauber.Length <= NameMaximum ? sauber : sauber[..NameMaximum];
    }

    /// Hinweis zur Zuweisung von Fahrer und Fahrzeug: welches Fahrzeug seinen
    /// Fahrer verliert, sonst wer das Fahrzeug bisher faehrt.
    public static string Zuweisungshinweis(Fahrzeugzeile fahrzeug, string? bisherAnderswo)
    {
        // An empty name counts as none and falls through to the current driver.
        if (bisherAnderswo is { Length: > 0 })
            return bisherAnderswo + " bekommt dafür keinen Fahrer mehr.";
        return fahrzeug.Zugewiesen ? "Bisher fährt " + fahrzeug.Fahrer + " damit." : "";
    }
}
