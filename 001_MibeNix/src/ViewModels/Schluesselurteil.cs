/*
 * Turns an entered product key and its looked-up row, which is null when the key is unknown, into
 * a verdict: a colour, a title, an explanation, a list of detail fields and a ready-made reply
 * text. The constructor takes colour and title from the static Stand, so anything that calls Stand
 * directly uses the same rules. Gift keys are decided first and never look at payment status.
 * Schluesselpruefung copies a finished verdict's key, title and colour flags into a history entry
 * stamped with a local clock time.
 */
using MibeNix.Contracts.Companies;

namespace MibeNix.ViewModels;

/// <summary>
/// Was der Prüfer zu einem Produktschlüssel sagt. Gibt <b>immer</b> ein Urteil zurück:
/// Rot heißt, der Schlüssel ist unbekannt oder die Zahlung ist fehlgeschlagen.
/// Gelb heißt: Die Zahlung ist noch offen.
/// Cyan heißt: bezahlt oder geschenkt und noch frei. Grün heißt: eingelöst.
/// </summary>
public sealed class Schluesselurteil
{
    public Schluesselurteil(string eingabe, Produktschluesselzeile zeile, DateTime jetzt)
    {
        // The row's stored key takes precedence; the raw input is shown only when no row was
        // found.
        Schluessel = zeile?.Schluessel ?? eingabe;

        // A null row means the key is unknown. This branch sets every property itself and returns,
        // because all later code dereferences zeile.
        if (zeile is null)
        {
            Farbe = Schluesselfarbe.Rot;
            Titel = "Nicht von uns";
            Erklaerung = "Diesen Schlüssel haben wir nie ausgegeben. Vielleicht ein Tippfehler, oder er stammt nicht aus unserem Shop.";
            // The empty list makes HatFelder false, which happens only in this unknown-key case.
            Felder = Array.Empty<Schluesselfeld>();
            Antwort = $"Den Schlüssel {eingabe} finden wir bei uns nicht. Schau bitte noch einmal in die Mail vom Kauf und schick uns ein Bild davon.";
            return;
        }

        // Colour and title are not set separately here, so they cannot drift from what Stand
        // reports elsewhere.
        var fall = Stand(zeile);
        Farbe = fall.Farbe;
        Titel = fall.Titel;

        // The texts and fields below decide "redeemed" by whether a redemption date exists, and
        // this is null when there is none.
        var eingeloestam = zeile.EingeloestAm is { } ea ? Schluesseltage.Tag(ea) : null;
        var laeuftbis = Schluesseltage.Laeuftbis(zeile.GueltigBisAm, jetzt);
        var gekauftam = Schluesseltage.Tag(zeile.ErstelltAm);
        var ausgestellt = zeile.ErzeugtVon ?? "unbekannt";

        // Gift keys return early, so Kaeufer, Kaufstatus, PreisCents and GekauftAm are never read
        // for them.
        if (zeile.IstGeschenk)
        {
            Erklaerung = eingeloestam is not null
                ? $"Ein Geschenk vom Team, erzeugt von {ausgestellt} am {gekauftam}, eingelöst am {eingeloestam} von {zeile.Wer}. Ein zweites Mal geht nicht."
                : $"Ein Geschenk vom Team, erzeugt von {ausgestellt} am {gekauftam}. Noch frei, lässt sich in der App einlösen.";

            Felder =
            [
                new Schluesselfeld("Paket", $"{zeile.Paketname}, geschenkt"),
                new Schluesselfeld("Erzeugt von", $"{ausgestellt}, am {gekauftam}"),
                new Schluesselfeld("Für", $"{zeile.Fuer} ({zeile.Anlassname})"),
                new Schluesselfeld("Eingelöst", eingeloestam is not null ? $"{zeile.Wer}, am {eingeloestam}" : "noch nicht"),
            ];

            Antwort = eingeloestam is null
                ? "Dein Geschenk-Schlüssel ist in Ordnung. Geh in der App auf Profil, Overlay, \"Schlüssel einlösen\" und trag ihn dort ein. Viel Spaß."
                : $"Der Geschenk-Schlüssel wurde schon am {eingeloestam} eingelöst. Dein Overlay läuft {(laeuftbis is not null ? $"bis {laeuftbis}" : "gerade nicht")}.";
            return;
        }

        // A null or empty Kaeufer falls back to Wer, the redeemer. For example, Kaeufer "" with
        // Wer "x" shows "x".
        var kaeufer = zeile.Kaeufer is { Length: > 0 } k ? k : zeile.Wer;
        // Any Kaufstatus value other than Fehlgeschlagen or Offen reaches the default arms below
        // and is treated as paid.
        var kauf = (OverlayKaufstatus)zeile.Kaufstatus;

        // Arm order matters: a failed or open payment wins over an existing redemption date.
        Erklaerung = kauf switch
        {
            OverlayKaufstatus.Fehlgeschlagen => "Der Schlüssel ist echt, aber die Zahlung ist nicht durchgegangen. Deshalb lässt er sich nicht einlösen.",
            OverlayKaufstatus.Offen => "Der Schlüssel ist echt, die Zahlung ist aber noch nicht bestätigt. Das dauert meist nur ein paar Minuten.",
            _ when eingeloestam is not null => $"Der Schlüssel ist echt und wurde am {eingeloestam} von {zeile.Wer} eingelöst. Ein zweites Mal geht nicht.",
            _ => "Der Schlüssel ist echt, bezahlt und noch frei. Er lässt sich jetzt in der App einlösen.",
        };

        // Three base fields; a redeemed key adds two more, giving five.
        var felder = new List<Schluesselfeld>(3)
        {
            new("Käufer", kaeufer),
            new("Paket", $"{zeile.Paketname}, {(zeile.PreisCents / 100m):N2} €"),
            new("Gekauft", Schluesseltage.Tag(zeile.GekauftAm)),
        };
        if (eingeloestam is not null)
        {
            felder.Add(new Schluesselfeld("Eingelöst von", $"{zeile.Wer}, am {eingeloestam}"));
            felder.Add(new Schluesselfeld("Overlay läuft", laeuftbis is not null ? $"bis {laeuftbis}" : "nicht mehr"));
        }
        Felder = felder;

        // The "(nicht vom Käufer)" note appears only when Wer differs from kaeufer. Because
        // kaeufer falls back to Wer, an empty buyer never triggers it.
        Antwort = kauf switch
        {
            OverlayKaufstatus.Fehlgeschlagen => "Die Zahlung für deinen Schlüssel ist leider nicht durchgegangen. Bitte kauf das Paket noch einmal, das Geld wurde nicht abgebucht.",
            OverlayKaufstatus.Offen => "Deine Zahlung wird gerade noch bestätigt. Versuch es in ein paar Minuten noch einmal.",
            _ when eingeloestam is not null =>
                $"Der Schlüssel wurde schon am {eingeloestam} eingelöst{(zeile.Wer == kaeufer ? "" : " (nicht vom Käufer)")}. " +
                $"Dein Overlay läuft {(laeuftbis is not null ? $"bis {laeuftbis}" : "gerade nicht")}.",
            _ => "Dein Schlüssel ist in Ordnung. Geh in der App auf Profil, Overlay, \"Schlüssel einlösen\" und trag ihn dort ein.",
        };
    }

    /// <summary>Farbe und Titel zu einer Zeile. Geschenk schlägt Kauf:
    /// Bei einem Geschenk-Schlüssel zählt der Kaufstatus nicht.</summary>
    public static (Schluesselfarbe Farbe, string Titel) Stand(Produktschluesselzeile zeile)
    {
        // This gift check comes before any payment check, which is why a gift's Kaufstatus cannot
        // change its colour.
        if (zeile.IstGeschenk)
            return zeile.IstEingeloest
                ? (Schluesselfarbe.Gruen, "Geschenk eingelöst")
                : (Schluesselfarbe.Cyan, "Geschenk, noch frei");

        // Unlike the constructor's texts, this uses the IstEingeloest flag, not the redemption
        // date, to choose between green and cyan.
        return (OverlayKaufstatus)zeile.Kaufstatus switch
        {
            OverlayKaufstatus.Fehlgeschlagen => (Schluesselfarbe.Rot, "Zahlung fehlgeschlagen"),
            OverlayKaufstatus.Offen => (Schluesselfarbe.Gelb, "Zahlung noch offen"),
            _ => zeile.IstEingeloest
                ? (Schluesselfarbe.Gruen, "Eingelöst")
                : (Schluesselfarbe.Cyan, "Bezahlt, noch nicht eingelöst"),
        };
    }

    public string Schluessel { get; }
    public Schluesselfarbe Farbe { get; }
    /// <summary>
    /// These four flags are mutually exclusive because each one compares the single Farbe value.
    /// </summary>
    public bool IstGruen => Farbe == Schluesselfarbe.Gruen;
    public bool IstGelb => Farbe == Schluesselfarbe.Gelb;
    public bool IstRot => Farbe == Schluesselfarbe.Rot;
    public bool IstCyan => Farbe == Schluesselfarbe.Cyan;
    public string Titel { get; }
    public string Erklaerung { get; }
    public IReadOnlyList<Schluesselfeld> Felder { get; }
    public bool HatFelder => Felder.Count > 0;
    public string Antwort { get; }
}

/// <summary>
/// Ein Eintrag in der Liste der letzten Prüfungen: Schlüssel, Titel und Farbe des Urteils,
/// dazu die Uhrzeit der Prüfung.
/// </summary>
public sealed class Schluesselpruefung
{
    /// <summary>
    /// The verdict's values are copied, not referenced, so the entry keeps no link to the
    /// Schluesselurteil.
    /// </summary>
    public Schluesselpruefung(Schluesselurteil urteil, DateTime jetzt)
    {
        Schluessel = urteil.Schluessel;
        Titel = urteil.Titel;
        IstGruen = urteil.IstGruen;
        IstGelb = urteil.IstGelb;
        IstRot = urteil.IstRot;
        IstCyan = urteil.IstCyan;
        // ToLocalTime leaves a Local time unchanged and treats an Unspecified time as UTC. HH:mm
        // gives a 24-hour clock, for example 14:05.
        Uhrzeit = $"{jetzt.ToLocalTime():HH:mm}";
    }

    public string Schluessel { get; }
    public string Titel { get; }
    public bool IstGruen { get; }
    public bool IstGelb { get; }
    public bool IstRot { get; }
    public bool IstCyan { get; }
    public string Uhrzeit { get; }
}
