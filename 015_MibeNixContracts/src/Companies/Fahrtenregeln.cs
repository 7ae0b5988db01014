using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Regeln rund um Fahrten, die der Server und die Oberflächen teilen: was eine
/// Besatzung darf, welche Zustände es gibt und wie eine Fahrt aussieht, die Aufmerksamkeit
/// braucht. Die Zahlen, Wörter und Farbtöne sind die Tabelle der Auswertung, geändert wird
/// an einer Stelle.
/// </summary>
public static class Fahrtenregeln
{
    /// <summary>Ein Grund soll für das Archiv etwas taugen, nicht bloß ausgefüllt sein.</summary>
    public const int GrundMindestens = 3;

    public const int GrundHoechstens = 300;

    /// <summary>So lange bleibt eine entfernte Fahrt im Papierkorb, bevor sie weg ist.</summary>
    public const int PapierkorbTage = 30;

    /// <summary>Mehr Zeilen liefert eine Abfrage nicht.</summary>
    public const int Hoechstzahl = 50;

    /// <summary>Fracht, Ort, Ziel.</summary>
    public const int TextHoechstens = 120;

    public const float StreckeHoechstens = 20_000f;

    public const float GewichtHoechstens = 500_000f;

    /// <summary>So lange darf eine Fahrt offen sein, bevor die Aufmerksamkeitsliste sie zeigt.</summary>
    public const int OffenTage = 1;

    /// <summary>Eine Abweichung vom Plan darunter, in Prozent, wird nicht gezeigt.</summary>
    public const int AbweichungZeigenAb = 15;

    /// <summary>Mehr Ereignisse hängt eine Fahrt nicht an.</summary>
    public const int EreignisseHoechstens = 200;

    // Der Filter wandert als Wort über die Adresszeile der Seite.

    public const string FilterLiegt = "liegt";

    public const string FilterAuffaellig = "auffaellig";

    /// <summary>
    /// Every role except Aus may read; changing needs Leser or higher, so the order of the role
    /// enum matters here.
    /// </summary>
    public static bool DarfSehen(Systemrolle rolle) => rolle != Systemrolle.Aus;

    public static bool DarfAendern(Systemrolle rolle) => rolle >= Systemrolle.Leser;

    /// <summary>
    /// Only 0, 1 and 2 are valid states; they must stay in step with Zustandsname and Zustand.
    /// </summary>
    public static bool ZustandTaugt(int status) => status is 0 or 1 or 2;

    public static string Zustandsname(int status) => status switch
    {
        0 => "Läuft",
        1 => "Abgeliefert",
        2 => "Abgebrochen",
        _ => "Unbekannt",
    };

    public static bool GrundTaugt(string? grund)
    {
        // Null counts as empty, and surrounding whitespace does not count towards the length, so "
        // ab  " fails with 2 characters.
        var laenge = (grund ?? "").Trim().Length;
        return laenge >= GrundMindestens && laenge <= GrundHoechstens;
    }

    /// <summary>
    /// Both bounds are inclusive; NaN fails every comparison and so is rejected.
    /// </summary>
    public static bool StreckeTaugt(float km) => km is >= 0 and <= StreckeHoechstens;

    public static bool GewichtTaugt(float kg) => kg is >= 0 and <= GewichtHoechstens;

    /// <summary>Der Schaden in Prozent, zwischen 0 und 100.</summary>
    public static bool SchadenTaugt(float prozent) => prozent is >= 0 and <= 100;

    /// <summary>
    /// Geprüft wird nur die Länge ohne Leerraum am Rand.
    /// </summary>
    public static bool TextTaugt(string? text) => (text ?? "").Trim().Length <= TextHoechstens;

    /// <summary>
    /// A running drive (status 0) cannot be deleted.
    /// </summary>
    public static bool LoeschenMoeglich(int status) => status != 0;

    /// <summary>Die Beschriftung, unter der das Büro die Gruppe findet.</summary>
    public static string Filtername(Fahrtenfilter filter) => filter switch
    {
        Fahrtenfilter.Laufend => "Laufend",
        Fahrtenfilter.Liegt => "Über 1 Tag offen",
        Fahrtenfilter.Abgeliefert => "Abgeliefert",
        Fahrtenfilter.Abgebrochen => "Abgebrochen",
        Fahrtenfilter.Auffaellig => "Auffällig",
        Fahrtenfilter.Papierkorb => "Papierkorb",
        _ => "Alle",
    };

    /// <summary>Der Zustand, nach dem sich eine Gruppe eingrenzt.</summary>
    public static int? Zustand(Fahrtenfilter filter) => filter switch
    {
        Fahrtenfilter.Laufend => 0,
        Fahrtenfilter.Abgeliefert => 1,
        Fahrtenfilter.Abgebrochen => 2,
        _ => null,
    };

    /// <summary>Der Filter als Wort, <c>null</c> wo es keines gibt.</summary>
    public static string? Filterwort(Fahrtenfilter filter) => filter switch
    {
        Fahrtenfilter.Liegt => FilterLiegt,
        Fahrtenfilter.Auffaellig => FilterAuffaellig,
        _ => null,
    };

    /// <summary>
    /// Das, was das Büro an einer Fahrt als Erstes erkennen soll.
    /// </summary>
    public static IReadOnlyList<Fahrtmarke> Marken(Adminfahrt fahrt, DateTime jetztUtc)
    {
        var marken = new List<Fahrtmarke>();
        // A drive without an end is measured up to now, so an open drive keeps growing in
        // duration.
        var dauer = (fahrt.Beendet ?? jetztUtc) - fahrt.Gestartet;
        var offenDauer = TimeSpan.FromDays(OffenTage);

        if (fahrt.Laeuft && dauer > offenDauer)
        {
            marken.Add(new Fahrtmarke("offen über einen Tag", true));
        }

        // Empty city names mark the drive yellow but do not stop the remaining checks.
        if (fahrt.VonStadt.Length == 0 || fahrt.NachStadt.Length == 0)
        {
            marken.Add(new Fahrtmarke("ohne Start und Ziel", false));
        }

        // The checks below only apply to delivered drives with a known end; everything else
        // returns here.
        if (fahrt.Status != 1 || fahrt.Beendet is null)
        {
            return marken;
        }

        if (Auffaelligkeitsregeln.ZuSchnellAbgeliefert(fahrt.StreckeKm, dauer))
        {
            marken.Add(new Fahrtmarke($"{fahrt.StreckeKm:N0} km in unter einer Minute", true));
        }

        if (Auffaelligkeitsregeln.StreckePasstNicht(fahrt.StreckeKm, fahrt.PlanKm))
        {
            // StreckePasstNicht is expected to fail for a PlanKm of zero, otherwise this division
            // would show infinity.
            marken.Add(new Fahrtmarke($"{fahrt.StreckeKm / fahrt.PlanKm:0.#}-mal so weit wie geplant", true));
        }

        // Unlike the red mark for running drives, a finished drive that took over a day only gets
        // a yellow mark.
        if (dauer > offenDauer)
        {
            marken.Add(new Fahrtmarke("lief über einen Tag", false));
        }

        return marken;
    }

    /// <summary>
    /// Die Farbe des Streifens der Zeile, abgeleitet aus <see cref="Marken"/> und dem Zustand.
    /// </summary>
    public static string Streifen(Adminfahrt fahrt, DateTime jetztUtc)
    {
        // The trash wins over every mark, so deleted drives are not checked at all.
        if (fahrt.ImPapierkorb)
        {
            return "navy";
        }

        var marken = Marken(fahrt, jetztUtc);
        if (marken.Any(marke => marke.Rot))
        {
            return "rot"; // Rot gewinnt, auch wenn noch eine gelbe Marke dazukommt.
        }

        if (marken.Count > 0)
        {
            return "gelb";
        }

        // Without marks, a delivered drive shows green once it has been billed and amber until
        // then.
        return fahrt.Status switch
        {
            0 => "cyan",
            2 => "rot",
            _ => fahrt.Abgerechnet ? "gruen" : "amber",
        };
    }

    /// <summary>Die Abweichung zum Plan in ganzen Prozent, aber nur wenn es weh tut.</summary>
    public static int? Abweichung(float gefahren, float geplant)
    {
        if (gefahren <= 0 || geplant <= 0)
        {
            return null;
        }

        // Example: 1150 km driven against 1000 planned gives +15 and is shown, while 1140 gives
        // +14 and returns null.
        var prozent = (int)Math.Round((gefahren - geplant) / geplant * 100f);
        return Math.Abs(prozent) < AbweichungZeigenAb ? null : prozent;
    }

    /// <summary>
    /// Ein Zeitpunkt in UTC als Ortszeit.
    /// </summary>
    private static DateTime Ortszeit(DateTime utc) =>
        DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();

    /// <summary>Taggenau: heute, gestern oder das volle Datum.</summary>
    public static string Zeitkurz(DateTime wannUtc, DateTime jetztUtc)
    {
        var wann = Ortszeit(wannUtc);
        var heute = Ortszeit(jetztUtc).Date;
        // Both times are compared as local calendar days, so shortly after midnight a drive from
        // minutes ago already counts as yesterday.
        if (wann.Date == heute)
        {
            return $"heute {wann:HH:mm}";
        }

        if (wann.Date == heute.AddDays(-1))
        {
            return $"gestern {wann:HH:mm}";
        }

        return $"{wann:dd.MM. HH:mm}";
    }

    /// <summary>Wann genau: nur die Uhrzeit am Tag selbst, sonst mit Datum.</summary>
    public static string Uhrzeit(DateTime wannUtc, DateTime jetztUtc)
    {
        var wann = Ortszeit(wannUtc);
        return wann.Date == Ortszeit(jetztUtc).Date ? $"{wann:HH:mm}" : $"{wann:dd.MM. HH:mm}";
    }

    /// <summary>Wie lange eine Fahrt gedauert oder warum sie kein Ende hat.</summary>
    public static string Dauertext(Adminfahrt fahrt, DateTime jetztUtc)
    {
        if (fahrt.Laeuft)
        {
            var laeuft = jetztUtc - fahrt.Gestartet;
            // Under one day the exact duration is shown; from then on only whole days, with the
            // singular form for exactly one day.
            return laeuft.TotalDays < OffenTage
                ? $"läuft seit {Spanne(laeuft)}"
                : $"offen seit {(int)laeuft.TotalDays} Tagen".Replace("offen seit 1 Tagen", "offen seit 1 Tag");
        }

        // A finished drive whose end was never recorded gets a text instead of a duration.
        return fahrt.Beendet is { } ende
            ? Spanne(ende - fahrt.Gestartet)
            : "Ende nicht erfasst";
    }

    /// <summary>
    /// The hours are truncated, so 90 minutes reads as "1 Std. 30 Min." and 25 hours as "25 Std. 0
    /// Min.".
    /// </summary>
    public static string Spanne(TimeSpan dauer) => dauer.TotalMinutes < 1
        ? "unter einer Minute"
        : dauer.TotalMinutes < 60
            ? $"{(int)dauer.TotalMinutes} Min."
            : $"{(int)dauer.TotalHours} Std. {dauer.Minutes} Min.";

    /// <summary>
    /// Der Anfang des Verlaufs, in der Sprache des Büros.
    /// </summary>
    public static string Starttext(string? von) =>
        von?.Length > 0 ? $"Auftrag angenommen in {von}" : "Auftrag angenommen";

    /// <summary>
    /// So geht eine Fahrt zu Ende. Eine laufende Fahrt ist kein Ende und die Zeile entfällt.
    /// </summary>
    public static string? Endtext(int status, string? nach) => status switch
    {
        1 => nach?.Length > 0 ? $"Abgeliefert in {nach}" : "Abgeliefert",
        2 => "Abgebrochen",
        _ => null,
    };

    /// <summary>
    /// Der Farbton, unter dem die Fahrtenspalte die Meldung zeigt. Das Grün ist nur für die
    /// Abgabe gedacht.
    /// </summary>
    public static string Ereignston(Spielereignisart art) => art switch
    {
        Spielereignisart.Abgeliefert => "gruen",
        Spielereignisart.Abgebrochen => "rot",
        Spielereignisart.Bussgeld or Spielereignisart.OhneLicht => "gelb",
        _ => "cyan",
    };

    /// <summary>
    /// Die Prüfung einer Änderung: was angenommen werden darf und was die Seite erklären
    /// soll. <c>null</c> heißt, die Änderung ist zulässig.
    /// </summary>
    public static string? Beanstandung(Fahrtaenderung aenderung)
    {
        // The checks run in a fixed order and only the first failing one is reported.
        if (!GrundTaugt(aenderung.Grund))
        {
            return $"Bitte eine Begründung mit mindestens {GrundMindestens} Zeichen eingeben.";
        }

        if (!ZustandTaugt(aenderung.Status))
        {
            return "Diesen Zustand gibt es nicht.";
        }

        if (!StreckeTaugt(aenderung.StreckeKm))
        {
            return $"Die Strecke muss zwischen 0 und {StreckeHoechstens:N0} km liegen.";
        }

        // The three texts share one limit and one message, so the page cannot tell which of them
        // was too long.
        if (!TextTaugt(aenderung.Fracht) || !TextTaugt(aenderung.VonStadt) || !TextTaugt(aenderung.NachStadt))
        {
            return $"Fracht und Orte dürfen höchstens {TextHoechstens} Zeichen lang sein.";
        }

        if (!GewichtTaugt(aenderung.GewichtKg))
        {
            return $"Das Gewicht muss zwischen 0 und {GewichtHoechstens:N0} kg liegen.";
        }

        if (!SchadenTaugt(aenderung.FrachtSchadenProzent) || !SchadenTaugt(aenderung.AnhaengerSchadenProzent))
        {
            return "Der Schaden muss zwischen 0 und 100 Prozent liegen.";
        }

        return null;
    }

    /// <summary>Die Reihenfolge der Umschalter im Büro.</summary>
    public static IReadOnlyList<Fahrtenfilter> Filterfolge { get; } =
    [
        Fahrtenfilter.Alle,
        Fahrtenfilter.Laufend,
        Fahrtenfilter.Liegt,
        Fahrtenfilter.Abgeliefert,
        Fahrtenfilter.Abgebrochen,
        Fahrtenfilter.Auffaellig,
        Fahrtenfilter.Papierkorb,
    ];
}
