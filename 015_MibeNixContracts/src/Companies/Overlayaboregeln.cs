using System;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Zeile im Verlaufbuch einer Funktion, mit Vorher und Nachher.
/// </summary>
public sealed class Funktionsverlaufzeile
{
    /// <summary>
    /// With both sides non-empty this reads "Beta auf Alle"; otherwise it falls back to whichever
    /// side is set, and to an empty string when both are null.
    /// </summary>
    public string Was => Vorher is { Length: > 0 } v && Nachher is { Length: > 0 } n
        ? v + " auf " + n
        : Nachher ?? Vorher ?? "";
    /// <summary>
    /// Am is treated as UTC regardless of its stored Kind, then shown in local time; an empty Wer
    /// reads as "automatisch".
    /// </summary>
    public string Wannzeile => $"{DateTime.SpecifyKind(Am, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm} · {(Wer.Length > 0 ? Wer : "automatisch")}";
    public DateTime Am { get; init; }
    public string Vorher { get; init; }
    public string Nachher { get; init; }

    /// <summary>Wer es ausgelöst hat: Name eines Schlüssels oder leer für "automatisch".</summary>
    public string Wer { get; init; } = "";
}


/// <summary>
/// Reine Regeln des Overlay-Abos an einer Stelle: wirksamer Status, Rechte nach Rolle,
/// Geschenkanlässe und -beanstandungen, Laufzeittext und Schlüsselform.
/// </summary>
public static class Overlayaboregeln
{
    /// <summary>Wie lange die probeweise Premiumzeit reicht, die das Overlay nach seinem ersten Start von sich aus einräumt.</summary>
    public const int ProbezeitTage = 14;

    /// <summary>Die Fassung der Texte, die gerade gilt.</summary>
    public const string AktuelleTextversion = "1.0";

    /// <summary>Der Schlüssel der Einstellung für das teamfreie Overlay.</summary>
    public const string TeamfreiEinstellung = "overlay.teamfrei";

    /// <summary>Wie viele Zeichen das Feld "Für wen" mindestens braucht.</summary>
    public const int FuerMindestens = 3;

    /// <summary>Wie viel in das Feld passt: Für wen der Schlüssel ist, eine knappe Notiz, keine Begründung.</summary>
    public const int FuerHoechstens = 80;

    /// <summary>
    /// Was der Status tatsächlich gibt, angesehen am Jetzt: Eine abgelaufene Probezeit
    /// oder ein abgelaufenes Abo zählt als ohne Abo.
    /// </summary>
    public static int Wirksam(int status, DateTime? probeBisAm, DateTime? gueltigBisAm, DateTime jetzt)
    {
        // A trial with no end date counts as expired, while an active subscription with no end
        // date stays active; an end equal to jetzt already counts as over.
        return (OverlayAboStatus)status switch
        {
            OverlayAboStatus.Probezeit when probeBisAm is not { } b || b <= jetzt
                => (int)OverlayAboStatus.Ohne,
            OverlayAboStatus.Aktiv when gueltigBisAm is { } b && b <= jetzt
                => (int)OverlayAboStatus.Ohne,
            _ => status,
        };
    }

    /// <summary>
    /// These checks compare enum order, so they rely on Systemrolle values rising with rank;
    /// reordering the enum changes who may act.
    /// </summary>
    public static bool DarfEntscheiden(Systemrolle rolle) => rolle >= Systemrolle.Gruender;

    public static bool DarfSchluesselPruefen(Systemrolle rolle) => rolle >= Systemrolle.Unterstuetzer;

    public static bool DarfGeschenkErzeugen(Systemrolle rolle) => rolle >= Systemrolle.Admin;

    /// <summary>
    /// Every value not listed, including undefined ones, falls through to "Gewinnspiel".
    /// </summary>
    public static string Anlassname(Geschenkanlass anlass) => anlass switch
    {
        Geschenkanlass.Kulanz => "Kulanz nach Fehler",
        Geschenkanlass.Dank => "Dank fürs Testen",
        Geschenkanlass.Partnerschaft => "Partnerschaft",
        Geschenkanlass.Sonstiges => "Sonstiges",
        _ => "Gewinnspiel",
    };

    public static string Verdeckt(string schluessel)
    {
        // Keys of four characters or fewer are fully masked so the tail never reveals the whole
        // key; longer ones show their last four, e.g. "ABCD-EFGH-IJKL-MNOP" ends in "MNOP".
        return schluessel.Length <= 4 ? "XXXX-XXXX-XXXX-XXXX" : "XXXX-XXXX-XXXX-" + schluessel[^4..];
    }

    /// <summary>
    /// Für die Anzeige der Laufzeit: ein knappes Wort dazu, ohne Augenblick-Rechnereien in der
    /// Seite. Leer, wenn keine Zeit mehr da ist.
    /// </summary>
    public static string Laufzeit(DateTime? bisUtc, DateTime jetztUtc)
    {
        // A missing end or one at or before now yields an empty string, which callers treat as
        // "not running".
        if (bisUtc is not { } bis || bis <= jetztUtc)
        {
            return "";
        }

        var rest = bis - jetztUtc;
        var lokal = DateTime.SpecifyKind(bis, DateTimeKind.Utc).ToLocalTime();
        // Whole units are truncated, not rounded: 2 days 23 hours shows "2 Tage", and 1 day 20
        // hours shows "1 Tag".
        var wann = rest.TotalDays >= 2 ? Anzeigetext.Text("{0} Tage", (int)rest.TotalDays)
            : rest.TotalDays >= 1 ? Anzeigetext.Text("1 Tag")
            : rest.TotalHours >= 2 ? Anzeigetext.Text("{0} Stunden", (int)rest.TotalHours)
            : rest.TotalHours >= 1 ? Anzeigetext.Text("1 Stunde")
            : Anzeigetext.Text("unter einer Stunde");
        return Anzeigetext.Text("Läuft noch {0}, bis {1:dd.MM.yyyy} um {2:HH:mm} Uhr", wann, lokal, lokal);
    }

    /// <summary>
    /// Warum ein Geschenkwunsch abgelehnt wird, bevor er gestellt wird, und null, wenn nicht.
    /// </summary>
    public static string? Geschenkbeanstandung(Geschenkwunsch wunsch)
    {
        // Enum.IsDefined catches values cast from raw input that match no member.
        if (!Enum.IsDefined(wunsch.Paket))
        {
            return "Bitte ein Paket wählen.";
        }

        if (!Enum.IsDefined(wunsch.Anlass))
        {
            return "Bitte einen Anlass wählen.";
        }

        // Trimming happens before both length checks, so padding spaces count toward neither the
        // minimum of 3 nor the maximum of 80.
        var fuer = (wunsch.Fuer ?? "").Trim();
        if (fuer.Length < FuerMindestens)
        {
            return "Bitte eintragen, für wen der Schlüssel ist.";
        }

        if (fuer.Length > FuerHoechstens)
        {
            return "Für wen: höchstens " + FuerHoechstens + " Zeichen.";
        }

        return null;
    }

    /// <summary>
    /// Bringt eine Eingabe in die Schlüsselform: ohne Leerraum, in Großbuchstaben, und bei
    /// genau 16 Buchstaben oder Ziffern in vier Gruppen mit Bindestrichen.
    /// </summary>
    public static string Schluesselform(string eingabe)
    {
        // Whitespace anywhere is removed before grouping, so "abcd efgh ijkl mnop" becomes
        // "ABCD-EFGH-IJKL-MNOP"; input that already has dashes is 19 characters long and is
        // returned unchanged.
        var roh = new string((eingabe ?? "").Where(zeichen => !char.IsWhiteSpace(zeichen)).ToArray()).ToUpperInvariant();
        return roh.Length == 16 && roh.All(char.IsLetterOrDigit)
            ? string.Join('-', Enumerable.Range(0, 4).Select(gruppe => roh.Substring(gruppe * 4, 4)))
            : roh;
    }
}

/// <summary>
/// Ein Produktschlüssel als Zeile einer Liste, ob gekauft oder verschenkt.
/// </summary>
public sealed class Produktschluesselzeile
{
    /// <summary>Die 16 Zeichen, unverkürzt.</summary>
    public string Schluessel { get; set; } = "";
    public int UserId { get; init; }
    public int Paket { get; init; }
    public int PreisCents { get; init; }
    public int Kaufstatus { get; init; }
    public DateTime GekauftAm { get; init; }
    public DateTime ErstelltAm { get; init; }
    public DateTime? EingeloestAm { get; init; }
    public DateTime? GueltigBisAm { get; init; }
    public bool IstEingeloest => EingeloestAm is not null;

    // Ohne Kauf ist der Schlüssel ein Geschenk.
    public int? KaufId { get; init; }
    /// <summary>
    /// A null KaufId is the only thing that marks a key as a gift.
    /// </summary>
    public bool IstGeschenk => KaufId is null;

    /// <summary>Wer ihn erzeugt hat.</summary>
    public string ErzeugtVon { get; init; }

    /// <summary>Für wen der Schlüssel ist.</summary>
    public string Fuer { get; init; }
    public int? Anlass { get; init; }
    /// <summary>
    /// Anlass is stored as an int and cast back, so a value outside the enum is named
    /// "Gewinnspiel".
    /// </summary>
    public string Anlassname => Anlass is not { } a ? "" : Overlayaboregeln.Anlassname((Geschenkanlass)a);

    public string Paketname => Overlaypakete.Info((OverlayPaket)Paket).Item1;

    public string Zustandstext => IstEingeloest ? "Eingelöst" : "Offen";

    /// <summary>
    /// Any status other than paid or failed, including undefined values, reads as payment still
    /// open.
    /// </summary>
    public string Kaufzeile => (OverlayKaufstatus)Kaufstatus switch
    {
        OverlayKaufstatus.Bezahlt => $"Bezahlt, {PreisCents / 100m:N2} €",
        OverlayKaufstatus.Fehlgeschlagen => "Zahlung fehlgeschlagen",
        _ => "Zahlung noch offen",
    };

    /// <summary>
    /// GekauftAm is taken as UTC whatever its stored Kind.
    /// </summary>
    public string Unterzeile => $"{Wer} · {Paketname} · gekauft am {DateTime.SpecifyKind(GekauftAm, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}";

    /// <summary>Ob und wie lange das Overlay des Käufers gerade läuft.</summary>
    public string Overlayzeile
    {
        get
        {
            // This reads the clock on every access, so the text can change between two reads.
            var rest = Overlayaboregeln.Laufzeit(GueltigBisAm, DateTime.UtcNow);
            return string.IsNullOrEmpty(rest) ? "Das Overlay des Käufers läuft gerade nicht" : "Overlay des Käufers: " + rest;
        }
    }
    public string Wer { get; init; } = "";

    public string Kaeufer { get; init; } = "";
}

/// <summary>
/// Wohin die Rechnung geht.
/// </summary>
public sealed record Rechnungsdaten(string Vorname, string Nachname, string Strasse, string Plz, string Ort, string Land, string Email);

/// <summary>
/// Was an Rechnungsdaten gültig ist: Feldlängen, Land und E-Mail-Adresse.
/// </summary>
public static class Rechnungsdatenregeln
{
    /// <summary>
    /// Der Grund, warum die Rechnung so nicht geht, null wenn sie es tut.
    /// </summary>
    public static string Beanstandung(Rechnungsdaten daten)
    {
        // Every field is trimmed before its check, so whitespace-only input counts as empty; a
        // null field throws here instead of returning a message.
        if (daten.Vorname.Trim().Length is > 80 or 0)
        {
            return Anzeigetext.Text("Bitte einen gültigen Vornamen eintragen.");
        }

        if (daten.Nachname.Trim().Length is > 80 or 0)
        {
            return Anzeigetext.Text("Bitte einen gültigen Nachnamen eintragen.");
        }

        if (daten.Strasse.Trim().Length is > 120 or 0)
        {
            return Anzeigetext.Text("Bitte Straße und Hausnummer eintragen.");
        }

        if (daten.Plz.Trim().Length is > 12 or 0)
        {
            return Anzeigetext.Text("Bitte eine gültige Postleitzahl eintragen.");
        }

        if (daten.Ort.Trim().Length is > 80 or 0)
        {
            return Anzeigetext.Text("Bitte einen gültigen Ort eintragen.");
        }

        // Land must be exactly two characters after trimming; the letters themselves are not
        // checked.
        if (daten.Land.Trim().Length != 2)
        {
            return Anzeigetext.Text("Bitte ein Land auswählen.");
        }

        var email = daten.Email.Trim();
        // Only the presence and position of '@' is checked; "a@b" passes, while "@a" and "a@" do
        // not.
        if (email.Length is > 160 or 0 || !email.Contains('@') || email.StartsWith('@') || email.EndsWith('@'))
        {
            return Anzeigetext.Text("Bitte eine gültige E-Mail-Adresse eintragen.");
        }

        return null;
    }
}
