using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Messwerte einer Fahrt. Die Felder dürfen leer bleiben; der Bot
/// wertet nur aus, was da ist.
/// </summary>
public sealed record Botkurzwerte(
    double? LenkStreuung,
    double? OhneEingabeProzent,
    int? LaengsteRuheSek,
    double? Taktwert,
    Botgeraeteart Geraeteart,
    bool Ausgenommen,
    double? TempomatProzent,
    int? FahrSekunden);

/// <summary>Die Note aus EINER Fahrt: 0 bis 100 und die Gründe dazu.</summary>
public sealed record Botbewertung(int Punkte, IReadOnlyList<string> Gruende);

/// <summary>
/// Eine Messlinie. Start ist der Wert, bei dem die Linie bei 0 Punkten beginnt,
/// Voll der Wert, bei dem sie ihre vollen Punkte ausgibt.
/// </summary>
public sealed record Botmassstab(double Start, double Voll, int Punkte);

/// <summary>
/// Die Regeln, nach denen der Bot Fahrten und Konten bewertet.
/// </summary>
public static class Botregeln
{
    public const string Phase = "Messen";

    public const bool NurAnzeigen = true;

    /// <summary>Wie lange eine Fahrt mindestens gedauert haben muss, damit Lenkung, Eingabe und Takt zählen.</summary>
    public const int MindestFahrSekunden = 900;

    /// <summary>Ab so viel Prozent Tempomat gilt eine Fahrt als Tempomatfahrt.</summary>
    public const double TempomatDauerhaftProzent = 80;

    public const int SchildRuheSek = 21600;

    public const double SchildOhneEingabeProzent = 95;

    public const double SchildLenkStreuung = 0.01;

    public const int SchildFahrtPunkte = 40;

    /// <summary>Der Mehrfachkonten-Zuschlag gilt erst von so vielen Konten auf einem Gerät an.</summary>
    public const int MehrfachkontenAb = 3;

    /// <summary>Der Mehrfachkonten-Zuschlag bei MehrfachkontenAb Konten.</summary>
    public const int MehrfachkontenPunkte = 30;

    /// <summary>Der Mehrfachkonten-Zuschlag je weiterem Konto über MehrfachkontenAb hinaus.</summary>
    public const int MehrfachkontenJeWeiteres = 5;

    /// <summary>Der Mehrfachkonten-Zuschlag ist nach oben gedeckelt.</summary>
    public const int MehrfachkontenHoechstens = 50;

    /// <summary>Gewicht der schlechtesten Fahrt in der Kontonote.</summary>
    public const double GewichtBeste = 0.6;

    /// <summary>Gewicht der zweitschlechtesten Fahrt.</summary>
    public const double GewichtZweite = 0.25;

    /// <summary>Gewicht der drittschlechtesten Fahrt.</summary>
    public const double GewichtDritte = 0.15;

    /// <summary>Ab so vielen Punkten gilt etwas als auffällig.</summary>
    public const int MeldeAb = 30;

    /// <summary>Ab so vielen Punkten gilt etwas als stark auffällig.</summary>
    public const int StarkAb = 60;

    /// <summary>Um so viele Punkte muss die Zahl steigen, damit ein Stand "in Ordnung" wieder offen wird.</summary>
    public const int WiederOffenPlus = 25;

    public const int FahrtenFuerKonto = 50;

    public const int Tage = 30;

    public const int Loeschtage = 90;

    public const int GeraeteJeKonto = 20;

    public const int Hoechstzahl = 200;

    /// <summary>Die Länge einer Gerätekennung in Hexzeichen.</summary>
    public const int KennungLaenge = 64;

    /// <summary>Trennt die Gründe im gespeicherten Text.</summary>
    public const string Trenner = "\n";

    public const string ProtokollTabelle = "Botverdacht";

    public const string ProtokollSpalte = "Stand";

    public static bool DarfSehen(Systemrolle rolle)
    {
        return rolle is Systemrolle.Admin or Systemrolle.Mitarbeiter;
    }

    /// <summary>
    /// Wie weit ein Wert von Start nach Voll gewandert ist, zwischen 0 und 1.
    /// </summary>
    private static double Anteil(double wert, Botmassstab massstab)
    {
        // Start may lie above Voll (steering, rhythm): the divisor turns negative, so smaller
        // values still move the share toward 1. Example LenkungLenkrad at 0.0175: (0.0175 - 0.030)
        // / (0.005 - 0.030) = 0.5.
        return Math.Clamp((wert - massstab.Start) / (massstab.Voll - massstab.Start), 0d, 1d);
    }

    private static int Punkte(double wert, Botmassstab massstab)
    {
        // Math.Round rounds halves to the even number by default, so a share of 0.5 on OhneEingabe
        // gives 12.5 and becomes 12, not 13.
        return (int)Math.Round(Anteil(wert, massstab) * massstab.Punkte);
    }

    /// <summary>
    /// Ob die Fahrt lang genug ist; ohne bekannte Dauer gilt sie als lang.
    /// </summary>
    private static bool Lang(Botkurzwerte werte)
    {
        return werte.FahrSekunden is null or >= MindestFahrSekunden;
    }

    private static bool TempomatFahrt(Botkurzwerte werte)
    {
        return werte.TempomatProzent is { } tempomat && tempomat >= TempomatDauerhaftProzent;
    }

    /// <summary>
    /// For steering and rhythm a smaller spread is more suspicious, so Start is the larger value.
    /// With a wheel the four lines add up to at most 30 + 25 + 30 + 15 = 100 points.
    /// </summary>
    public static readonly Botmassstab LenkungLenkrad = new(0.030, 0.005, 30);
    public static readonly Botmassstab LenkungTastatur = new(0.050, 0.010, 15);
    public static readonly Botmassstab OhneEingabe = new(85, 99, 25);
    public static readonly Botmassstab Ruhe = new(3 * 3600, 8 * 3600, 30);
    public static readonly Botmassstab TaktLenkrad = new(0.060, 0.010, 15);
    public static readonly Botmassstab TaktTastatur = new(0.040, 0.010, 5);

    /// <summary>
    /// A fixed comma format keeps the reason texts the same whatever the server culture is. 3.5
    /// hours appear as "3,5".
    /// </summary>
    private static readonly NumberFormatInfo Deutsch = new()
    {
        NumberDecimalSeparator = ",",
        NumberGroupSeparator = ".",
    };

    /// <summary>
    /// Bewertet eine Fahrt.
    /// </summary>
    public static Botbewertung Bewerte(Botkurzwerte werte)
    {
        var gruende = new List<string>();
        var punkte = 0;

        // Exempt drives return 0 with no reasons before any measurement is read.
        if (werte.Ausgenommen)
        {
            return new Botbewertung(0, gruende);
        }

        var tastatur = werte.Geraeteart == Botgeraeteart.Tastatur;
        var lang = Lang(werte);
        var tempomat = TempomatFahrt(werte);

        if (lang && werte.LenkStreuung is { } lenkung)
        {
            var abzug = Punkte(lenkung, tastatur ? LenkungTastatur : LenkungLenkrad);
            if (abzug > 0)
            {
                punkte += abzug;
                gruende.Add("Lenkung ungewöhnlich gleichmäßig");
            }
        }

        // Cruise-control drives naturally run long without input, so this check and the rhythm
        // check skip them.
        if (lang && !tempomat && werte.OhneEingabeProzent is { } ohneEingabe)
        {
            var abzug = Punkte(ohneEingabe, OhneEingabe);
            if (abzug > 0)
            {
                punkte += abzug;
                gruende.Add($"{ohneEingabe.ToString("0", Deutsch)} % der Fahrzeit ohne Eingabe bei Tempo über 20 km/h");
            }
        }

        // The longest rest counts even on short or cruise-control drives, because it is the only
        // check without the lang and tempomat conditions.
        if (werte.LaengsteRuheSek is { } ruhe)
        {
            var abzug = Punkte(ruhe, Ruhe);
            if (abzug > 0)
            {
                punkte += abzug;
                gruende.Add($"{(ruhe / 3600d).ToString("0.#", Deutsch)} Stunden am Stück ohne Taste und ohne Pause");
            }
        }

        if (lang && !tempomat && werte.Taktwert is { } takt)
        {
            var abzug = Punkte(takt, tastatur ? TaktTastatur : TaktLenkrad);
            if (abzug > 0)
            {
                punkte += abzug;
                gruende.Add("Gas und Bremse in auffällig gleichem Takt");
            }
        }

        // The cap only takes effect if the lines ever add up to more than 100.
        return new Botbewertung(Math.Min(100, punkte), gruende);
    }

    /// <summary>
    /// Der Zuschlag für ein Gerät mit mehreren Konten.
    /// </summary>
    public static int Mehrfachkonten(int konten)
    {
        // Examples: 2 accounts give 0, 3 give 30, 4 give 35, and from 7 on the result stays at 50.
        return konten < MehrfachkontenAb
            ? 0
            : Math.Min(MehrfachkontenHoechstens, MehrfachkontenPunkte + ((konten - MehrfachkontenAb) * MehrfachkontenJeWeiteres));
    }

    /// <summary>
    /// Die Note eines Kontos aus seinen drei schlechtesten Fahrten und dem Mehrfachkonten-Zuschlag.
    /// </summary>
    public static Botbewertung Konto(IReadOnlyList<Botbewertung> fahrten, int geraeteKonten)
    {
        // Sorting highest first makes index 0 the worst drive. The weights 0.6, 0.25 and 0.15 add
        // up to 1, so three equal drives keep their score.
        var sortiert = fahrten.OrderByDescending(fahrt => fahrt.Punkte).ToList();

        // With fewer than three drives the missing weights count as 0: a single drive with 80
        // points gives only 48. Example 80, 50, 20: 48 + 12.5 + 3 = 63.5, rounded half to even
        // gives 64.
        var punkte = 0d;
        if (sortiert.Count > 0)
        {
            punkte += sortiert[0].Punkte * GewichtBeste;
        }

        if (sortiert.Count > 1)
        {
            punkte += sortiert[1].Punkte * GewichtZweite;
        }

        if (sortiert.Count > 2)
        {
            punkte += sortiert[2].Punkte * GewichtDritte;
        }

        var gruende = new List<string>();
        // Only the worst drive lends its reasons, and only if it scored at all.
        if (sortiert.Count > 0 && sortiert[0].Punkte > 0)
        {
            gruende.AddRange(sortiert[0].Gruende);
        }

        // The count covers all drives passed in, not just the three weighted ones.
        var auffaellig = sortiert.Count(fahrt => fahrt.Punkte >= MeldeAb);
        if (auffaellig > 1)
        {
            gruende.Add($"{auffaellig} von {sortiert.Count} Fahrten mit Verdacht");
        }

        if (Mehrfachkonten(geraeteKonten) > 0)
        {
            gruende.Add($"Gerät mit {geraeteKonten} Konten");
        }

        // The device surcharge is added after rounding. The sum is capped at 100, so a maximum
        // surcharge of 50 alone reaches "stark auffällig".
        return new Botbewertung((int)Math.Min(100, Math.Round(punkte) + Mehrfachkonten(geraeteKonten)), gruende);
    }

    /// <summary>
    /// Ob die neue Zahl übernommen wird: immer bei offenem Stand, bei "in Ordnung"
    /// nur, wenn sie um mindestens WiederOffenPlus gestiegen ist.
    /// </summary>
    public static bool Uebernehmen(Botstand stand, int alt, int neu)
    {
        // A confirmed state never takes a new value. "In Ordnung" from 40 only accepts 65 or more.
        return stand == Botstand.Offen || (stand == Botstand.InOrdnung && neu >= alt + WiederOffenPlus);
    }

    /// <summary>
    /// Was aus dem Stand nach der neuen Zahl wird: "in Ordnung" wird wieder offen,
    /// wenn die Zahl um mindestens WiederOffenPlus steigt.
    /// </summary>
    public static Botstand Folgestand(Botstand stand, int alt, int neu)
    {
        // Uses the same threshold as Uebernehmen, so a taken value on "in Ordnung" always reopens
        // the state.
        return stand == Botstand.InOrdnung && neu >= alt + WiederOffenPlus
            ? Botstand.Offen
            : stand;
    }

    public static bool Meldenswert(int punkte)
    {
        return punkte >= MeldeAb;
    }

    public static string Stufe(int punkte)
    {
        return punkte >= StarkAb
            ? "stark auffällig"
            : (punkte >= MeldeAb ? "auffällig" : "unauffällig");
    }

    public static string Standtext(Botstand stand)
    {
        // Every other value, including Offen, shows as "offen".
        return stand switch
        {
            Botstand.InOrdnung => "in Ordnung",
            Botstand.Bestaetigt => "bestätigt",
            _ => "offen",
        };
    }

    /// <summary>
    /// Fügt die Gründe zu einem Text zusammen.
    /// </summary>
    public static string Gruendetext(IEnumerable<string> gruende)
    {
        return string.Join(Trenner, gruende);
    }

    /// <summary>
    /// Zerlegt einen Gründetext wieder in seine Gründe.
    /// </summary>
    public static IReadOnlyList<string> Gruendeliste(string? text)
    {
        // Empty and whitespace-only lines are dropped and entries trimmed. A reason that itself
        // contains a newline comes back as several reasons.
        return string.IsNullOrWhiteSpace(text)
            ? []
            : text.Split(Trenner, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>Ob eine Gerätekennung aus genau KennungLaenge kleinen Hexzeichen besteht.</summary>
    public static bool KennungTaugt(string? kennung)
    {
        // Null gives false through the null-conditional comparison. Uppercase hex characters are
        // rejected.
        return kennung?.Length == KennungLaenge && kennung.All(zeichen => zeichen is >= '0' and <= '9' or >= 'a' and <= 'f');
    }
}
