namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Ampel und die Sätze dazu. Zwei Schwellen: Mehr als ein Fünftel der
/// Fahrten von heute im Spiel abgebrochen heißt Warnung, mehr als ein
/// Zehntel heißt Hinweis. Erst ab 20 Fahrten am Tag, sonst reicht eine
/// Fahrt für einen roten Balken. Fahrten, die lange ohne Lebenszeichen
/// offen stehen, heißen ebenfalls Hinweis.
/// </summary>
public static class Lageregeln
{
    /// <summary>Ab dieser Zeit gilt eine Fahrt als liegengeblieben.</summary>
    public static readonly TimeSpan LiegtAb = TimeSpan.FromHours(24);

    /// <summary>
    /// So viele Fahrten stehen im Panel schlimmstenfalls. Damit das
    /// Panel nicht endlos wächst; wie viele es insgesamt sind, zählt
    /// LiegtGesamt.
    /// </summary>
    public const int HoechsteLiegt = 25;

    /// <summary>Bis hierhin ist ein Abbruchanteil noch normal.</summary>
    public const int AbbruchNormalBis = 10;

    /// <summary>
    /// Über diesem Wert steht die Ampel auf Warnung, nicht mehr nur Hinweis.
    /// </summary>
    public const int AbbruchAlarmAb = 20;

    /// <summary>
    /// Bei weniger Fahrten als diesem Wert gilt der Abbruchanteil nicht
    /// als auffällig, weil eine einzige abgebrochene Fahrt sonst schon
    /// einen roten Balken ergäbe.
    /// </summary>
    public const int AbbruchMindestFahrten = 20;

    /// <summary>So viele Fahrten stehen unter "Unterwegs" schlimmstenfalls.</summary>
    public const int HoechsteUnterwegs = 25;

    /// <summary>
    /// Der Anteil von teil an ganz in vollen Prozent, kaufmännisch
    /// gerundet. Ohne ganz ist er 0.
    /// </summary>
    public static int Anteil(int teil, int ganz) =>
        ganz > 0
            ? (int)Math.Round(
                teil * 100.0 / ganz,
                MidpointRounding.AwayFromZero)
            : 0;

    /// <summary>
    /// Genug Fahrten für einen aussagekräftigen Anteil. Eine abgebrochene
    /// Fahrt von einer ist 100 Prozent und keine Auskunft.
    /// </summary>
    private static bool GenugFahrten(Lagebild lage) =>
        lage.FahrtenHeute >= AbbruchMindestFahrten;

    /// <summary>
    /// Die Ampel für den Kopf der Lage. Warnung hat Vorrang vor Hinweis.
    /// Bei zu wenigen Fahrten am Tag zählt der Abbruchanteil nicht.
    /// </summary>
    public static Lageampel Ampel(Lagebild lage) =>
        GenugFahrten(lage) &&
        lage.Abbruchanteil > AbbruchAlarmAb
            ? Lageampel.Warnung
            : GenugFahrten(lage) &&
              lage.Abbruchanteil > AbbruchNormalBis
            ? Lageampel.Hinweis
            : lage.OhneLebenszeichen > 0
            ? Lageampel.Hinweis
            : Lageampel.Gut;

    /// <summary>
    /// Collects one sentence per finding in a fixed order: the abort share first, then stale trips.
    /// It never holds more than two entries, and Ampelkopf relies on that.
    /// </summary>
    private static List<string> Auffaelliges(Lagebild lage)
    {
        List<string> zeilen = [];
        // This uses the same gate and threshold as the Hinweis branch of Ampel, so the text and
        // the light stay in step. Above AbbruchAlarmAb this same sentence is still the only abort
        // line.
        if (GenugFahrten(lage) &&
            lage.Abbruchanteil > AbbruchNormalBis)
        {
            zeilen.Add(
                $"Heute sind {lage.Abbruchanteil} " +
                $"% der Fahrten abgebrochen, normal ist " +
                $"bis {AbbruchNormalBis} %.");
        }
        // The condition counts trips with no sign of life, but the sentence counts all stale
        // trips. A stale trip that is online or paused alone adds no line.
        if (lage.OhneLebenszeichen > 0)
        {
            // The singular form is used only when exactly one trip is stale. In that case it must
            // be the silent one, so the "davon" part is left out.
            zeilen.Add(
                lage.LiegtGesamt == 1
                    ? "1 Fahrt steht seit über einem Tag " +
                      "offen."
                    : $"{lage.LiegtGesamt} Fahrten stehen " +
                      $"seit über einem Tag offen, " +
                      $"{lage.OhneLebenszeichen} davon ohne " +
                      $"Lebenszeichen.");
        }
        return zeilen;
    }

    /// <summary>
    /// Die Überschrift neben der Ampel, abhängig davon, wie viele Dinge
    /// auffallen und ob die Ampel auf Warnung steht.
    /// </summary>
    public static string Ampelkopf(Lagebild lage)
    {
        // This is at most 2, so anything other than 0 or 2 gets the singular heading.
        int anzahl = Auffaelliges(lage).Count;
        // Warnung is checked before the count, so a warning with two findings still reads
        // "Achtung:".
        return anzahl == 0
            ? "Alles normal:"
            : Ampel(lage) == Lageampel.Warnung
            ? "Achtung:"
            : anzahl == 2
            ? "Zwei Sachen brauchen einen Blick:"
            : "Eine Sache braucht einen Blick:";
    }

    /// <summary>
    /// Der kleine Satz unter der Ampel. Fällt nichts auf, nennt er, wer
    /// in der App ist und wer fährt. Fällt nur eine Sache auf, steht dazu
    /// ausdrücklich, dass alles andere normal ist.
    /// </summary>
    public static string Ampelsatz(Lagebild lage)
    {
        // With no findings, the sentence falls back to the App and driving counts instead.
        List<string> zeilen = Auffaelliges(lage);
        if (zeilen.Count == 0)
        {
            return $"{lage.Online} in der App, " +
                   $"{lage.Fahren} fahren gerade.";
        }
        // A single finding gets the reassurance appended, which makes two sentences joined by a
        // space.
        if (zeilen.Count == 1)
        {
            zeilen.Add("Alles andere sieht normal aus.");
        }
        return string.Join(" ", zeilen);
    }

    /// <summary>
    /// Das Alter einer Fahrt in Worten.
    /// </summary>
    public static string Alter(DateTime begonnen, DateTime jetzt)
    {
        // A start time later than jetzt would give a negative span, and that is shown as just now.
        TimeSpan alter = jetzt - begonnen;
        if (alter < TimeSpan.Zero)
        {
            return "gerade eben";
        }
        // The casts truncate. For example, 47 hours gives 1 day, and 119 minutes gives 1 hour.
        int tage = (int)alter.TotalDays;
        if (tage >= 1)
        {
            return tage == 1
                ? "seit 1 Tag"
                : $"seit {tage} Tagen";
        }
        int stunden = (int)alter.TotalHours;
        if (stunden >= 1)
        {
            return stunden == 1
                ? "seit 1 Stunde"
                : $"seit {stunden} Stunden";
        }
        // Anything under a minute, including zero, is shown as 1 minute.
        int minuten = Math.Max(1, (int)alter.TotalMinutes);
        return minuten == 1
            ? "seit 1 Minute"
            : $"seit {minuten} Minuten";
    }

    /// <summary>
    /// Wer die Lage sehen darf: jede Rolle außer dem einfachen Benutzer.
    /// </summary>
    public static bool DarfSehen(Systemrolle rolle) =>
        rolle != Systemrolle.Benutzer;
}
