namespace MibeNix.Contracts.Companies;


/// Was an den sichtbaren Bereichen zählt.
public static class Eingangsregeln
{
    /// Mehr an Inhalten gehört nicht in den Eingang: zwölf Posten, keine mehr.
    public const int HoechstePosten = 12;

    /// Wie viel ein einzelner Bereich an Inhalten hergeben darf: Drei von jeder genügt.
    public const int PostenJeQuelle = 3;

    /// Wie eine Zahl an der Kachel steht. Über 99 steht nur noch "99+".
    public static string Anzeige(int zahl) => zahl <= 99 ? zahl.ToString() : "99+";

    /// In welchem Ton ein offenstehender Bereich auf der Kachel lebt. Fehler stehen auf Achtung, Tickets
    /// und Anträge auf Hinweis.
    public static Kachelton Ton(Adminbereich bereich) => bereich switch
    {
        Adminbereich.Fehler => Kachelton.Achtung,
        Adminbereich.Tickets or Adminbereich.Antraege => Kachelton.Hinweis,
        _ => Kachelton.Ruhig,
    };

    /// Was der Eingang von dem Auffälligen zeigt, was die Rolle sehen darf: zuerst nach Ton, dann das
    /// Neueste zuerst, zwölf Zeilen, keine mehr.
    public static IReadOnlyList<Eingangsposten> Ordne(Systemrolle rolle, IEnumerable<Eingangsposten> posten) =>
        posten.Where(eintrag => Adminbereiche.Darf(rolle, eintrag.Bereich))
            .OrderByDescending(eintrag => eintrag.Ton)
            .ThenByDescending(eintrag => eintrag.Zeit)
            .Take(HoechstePosten)
            .ToList();

    /// Wie alt ein Eintrag ist, in Worten.
    public static string Zeit(DateTime wannUtc, DateTime jetztUtc)
    {
        // A time in the future gives a negative age, which also reads "gerade eben".
        var alter = jetztUtc - wannUtc;
        if (alter < TimeSpan.FromMinutes(1)) return "gerade eben";
        // Casting truncates, so 59 minutes 59 seconds reads "vor 59 Min" and never rounds up to an
        // hour.
        if (alter < TimeSpan.FromHours(1)) return $"vor {(int)alter.TotalMinutes} Min";
        if (alter < TimeSpan.FromDays(1)) return $"vor {(int)alter.TotalHours} Std";
        // Days are truncated too, so 47 hours reads "vor 1 Tag".
        var tage = (int)alter.TotalDays;
        return tage == 1 ? "vor 1 Tag" : $"vor {tage} Tagen";
    }

    /// <summary>
    /// Reads as area name and age, for example a name followed by "· vor 3 Std".
    /// </summary>
    public static string Zeile(Eingangsposten posten, DateTime jetztUtc) =>
        $"{Adminbereiche.Info(posten.Bereich).Name} · {Zeit(posten.Zeit, jetztUtc)}";

    /// Wie der Eingang die wartenden Bewerbungen nennt.
    public static string Bewerbungen(int zahl) =>
        zahl == 1 ? "1 Bewerbung wartet" : $"{zahl} Bewerbungen warten";

    /// Was der Eingang zur API sagt: ob sie antwortet, und wenn bekannt, in welcher Fassung.
    public static string Apizeile(bool erreichbar, string fassung) =>
        erreichbar ? (fassung.Length > 0 ? $"API läuft, Fassung {fassung}" : "API läuft") : "API antwortet nicht";

    /// Wie lange ein auffälliger Posten als neu gilt: zwei Tage.
    public static readonly TimeSpan AuffaelligNeu = TimeSpan.FromDays(2);
}
