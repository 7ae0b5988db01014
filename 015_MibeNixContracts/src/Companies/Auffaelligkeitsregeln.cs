namespace MibeNix.Contracts.Companies;

/// <summary>
/// Wann eine abgeschlossene Fahrt als auffällig gilt. Das Team sieht sie unter
/// "Auffälliges".
/// </summary>
public static class Auffaelligkeitsregeln
{
    /// <summary>Der betrachtete Zeitraum in Tagen.</summary>
    public const int Tage = 30;

    /// <summary>Die Art des Schildes "Bot-Verdacht".</summary>
    public const string BotArt = "bot";

    /// <summary>Die Kachel "Bot-Verdacht" im Auffälliges-Raster, als Text.</summary>
    public const string BotTitel = "Bot-Verdacht";

    /// <summary>Der Vermerk für eine Fahrt, die automatisch gelöscht wurde, weil sie unter einer Minute abgeliefert war.</summary>
    public const string AutomatischGeloescht = "Automatisch: unter einer Minute abgeliefert";

    /// <summary>Der Vermerk, mit dem das Team Fahrten aus dem Auffälligen nimmt.</summary>
    public const string Aussortiert = "Unter Auffälliges aussortiert";

    /// <summary>Ein Höchsttempo über diesem Wert gilt als auffällig.</summary>
    public const int Hoechsttempo = 300;

    /// <summary>Eine lange Strecke in weniger Minuten gilt als auffällig.</summary>
    public const int Mindestminuten = 1;

    /// <summary>Ab dieser Strecke in km zählt eine zu kurze Dauer.</summary>
    public const int LangeStrecke = 50;

    /// <summary>Mehr als so viel mal die geplante Strecke (plus Zuschlag) gilt als zu weit.</summary>
    public const float StreckenVielfaches = 2f;

    /// <summary>Pauschaler Zuschlag in km auf die erlaubte Strecke.</summary>
    public const int StreckenZuschlagKm = 300;

    /// <summary>Höchstzahl an Fahrten.</summary>
    public const int Hoechstzahl = 50;

    /// <summary>Das Merkzeichen am Konto des Fahrers.</summary>
    public const string Merkzeichen = "Auffaellig";

    /// <summary>Der Vermerk "geprüft und in Ordnung".</summary>
    public const string Geprueft = "geprüft, harmlos";

    /// <summary>Der Vermerk, der eine Prüfung zurücknimmt.</summary>
    public const string WiederOffen = "wieder offen";

    /// <summary>Die Spalte für den Teamvermerk an Auffälligem.</summary>
    public const string Notizspalte = "AuffaelligNotiz";

    /// <summary>Die Spalte für den, der ihn zuletzt geschrieben hat.</summary>
    public const string Bearbeiterspalte = "AuffaelligBearbeiter";

    /// <summary>Wie lang der Vermerk sein darf.</summary>
    public const int NotizHoechstens = 300;

    /// <summary>Über diesem Tempo ist der Grund "Höchsttempo" rot statt gelb.</summary>
    public const int TempoRotAb = 250;

    /// <summary>Das Ende der Tempo-Skala.</summary>
    public const int TempoSkala = 320;

    /// <summary>Die Grenze für den Erlös je Kilometer.</summary>
    public const int ErloesJeKmGrenze = 500;

    /// <summary>Das Ende der Skala für den Erlös je Kilometer.</summary>
    public const int ErloesJeKmSkala = 30000;

    /// <summary>Die Skala der Strecken-Kachel als Vielfaches der geplanten Strecke.</summary>
    public const float StreckeSkala = 4f;

    /// <summary>Auffälliges ist dem Team vorbehalten.</summary>
    public static bool DarfSehen(Systemrolle rolle) => (int)rolle >= (int)Systemrolle.Bearbeiter;

    /// <summary>Eine lange Strecke in unter einer Minute abgeliefert.</summary>
    public static bool ZuSchnellAbgeliefert(float strecke, TimeSpan dauer) =>
        strecke > LangeStrecke && dauer < TimeSpan.FromMinutes(Mindestminuten);

    /// <summary>Dasselbe mit der Dauer in ganzen Minuten.</summary>
    private static bool ZuKurz(float strecke, int minuten) =>
        strecke > LangeStrecke && minuten < Mindestminuten;

    /// <summary>
    /// Die Art des Schildes: "minute" vor "tempo", sonst "weit".
    /// </summary>
    public static string Art(float strecke, int minuten, int tempo)
    {
        // A long, too-short delivery outranks the speed check, so a trip that is both gets the
        // "minute" badge; anything left is assumed to be the distance case.
        if (ZuKurz(strecke, minuten)) return "minute";
        if (tempo > Hoechsttempo) return "tempo";
        return "weit";
    }

    /// <summary>
    /// Was daran nicht passt, etwa "240 km in unter einer Minute, 320 km/h, mehr als 300".
    /// Leer, wenn alles stimmt.
    /// </summary>
    public static string Grund(float strecke, float geplant, int minuten, int tempo)
    {
        var liste = new List<string>();
        // The reasons are joined with ", " in a fixed order (minute, speed, distance); an empty
        // list gives the empty string that IstAuffaellig treats as normal.
        if (ZuKurz(strecke, minuten)) liste.Add($"{strecke:N0} km in unter einer Minute");
        if (tempo > Hoechsttempo)
            liste.Add($"{tempo} km/h, mehr als {Hoechsttempo}");
        if (StreckePasstNicht(strecke, geplant))
            liste.Add($"{strecke / geplant:0.#}-mal so weit wie geplant");
        return string.Join(", ", liste);
    }

    /// <summary>Ob es mindestens einen Grund gibt.</summary>
    public static bool IstAuffaellig(float strecke, float geplant, int minuten, int tempo) =>
        Grund(strecke, geplant, minuten, tempo).Length > 0;

    /// <summary>Mehr als doppelt so weit wie geplant, mit Zuschlag.</summary>
    public static bool StreckePasstNicht(float gefahren, float geplant)
    {
        // Without a plan (geplant 0 or less) the distance is never flagged, which also keeps the
        // divisions in Grund and Gruende away from zero. Example: 100 km planned allows up to 500
        // km.
        return geplant > 0 && gefahren > geplant * StreckenVielfaches + StreckenZuschlagKm;
    }


    /// <summary>Eine leere Notiz ist erlaubt.</summary>
    public static bool NotizTaugt(string? text) => (text ?? "").Trim().Length <= NotizHoechstens;
    /// <summary>
    /// Die Gründe einzeln, rot die harten Beweise, gelb die Hinweise.
    /// </summary>
    public static IReadOnlyList<Auffaelliggrund> Gruende(float strecke, float geplant, int minuten, int tempo)
    {
        var liste = new List<Auffaelliggrund>();
        if (ZuKurz(strecke, minuten))
        {
            liste.Add(new Auffaelliggrund(true,
                $"{strecke:N0} km in unter einer Minute",
                "So schnell kann niemand abliefern. Fast immer ein Mod oder ein Fehler beim Spielstand."));
        }
        if (tempo > Hoechsttempo)
        {
            // Only speeds above 250 km/h count as hard evidence, so 251 to 300 never reach here,
            // and every flagged speed over 300 shows red.
            liste.Add(new Auffaelliggrund(tempo > TempoRotAb,
                $"{tempo} km/h Höchsttempo",
                $"Über der Grenze von {Hoechsttempo} km/h. Der Begrenzer im Spiel ist meist aus oder getunt."));
        }
        if (StreckePasstNicht(strecke, geplant))
        {
            // A detour is only ever a hint (yellow), never hard evidence.
            liste.Add(new Auffaelliggrund(false,
                $"{strecke / geplant:0.0}-mal so weit wie geplant",
                "Großer Umweg oder falsch gemessen, zum Beispiel nach einem Fahrzeugwechsel."));
        }
        return liste;
    }

    /// <summary>
    /// Der Erlös geteilt durch die gefahrene Strecke, gerundet. Ohne gefahrene Strecke 0.
    /// </summary>
    public static decimal ErloesJeKm(decimal erloes, float strecke) =>
        strecke > 0 ? Math.Round(erloes / (decimal)strecke) : 0m;

    /// <summary>Der Vermerk als Text.</summary>
    public static string Marke(string? nachher) => nachher switch
    {
        Geprueft => "in Ordnung",
        WiederOffen => "wieder geöffnet",
        _ => nachher ?? "",
    };

    /// <summary>Die Dauer als Text.</summary>
    public static string Dauer(int minuten)
    {
        // Zero or negative durations are shown as "unter einer Minute" rather than a number.
        if (minuten <= 0) return "unter einer Minute";
        // Example: 135 minutes gives "2 h 15 min"; the minutes are padded to two digits.
        if (minuten >= 60) return $"{minuten / 60} h {minuten % 60:00} min";
        return $"{minuten} min";
    }
}
