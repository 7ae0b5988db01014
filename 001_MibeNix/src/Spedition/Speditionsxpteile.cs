/*
 * View-model pieces for an XP display: level cells and stage rows, history rows built from
 * Xpeintrag entries, selectable options, and a table of vector path strings for symbols. Cells,
 * stages and options each hold a RelayCommand that hands their level, or the option itself, to a
 * callback supplied by the creator, so the handling lives with the caller. History rows format
 * sign, local time and a detail line once, at construction. Afterwards only Offen, Gesperrt and
 * Gewaehlt change, through properties the toolkit generates with change notification.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.Spedition;

public sealed record Xpkachel(string Name, string Wert);

public sealed record Xpquelle(string Name, double Anteil, string Wert);

public sealed partial class Xpzelle : ObservableObject
{
    /// <summary>
    /// All state is fixed here; the command captures level, so running it calls waehle with this
    /// cell's level and nothing else.
    /// </summary>
    public Xpzelle(int level, long schwelle, bool erreicht, bool hier,
        bool belohnung, bool naechste, bool fokus, Action<int> waehle)
    {
        Level = level;
        Hinweis = Uebersetzung.Text("Level {0}, ab {1:N0} XP", level, schwelle);
        Erreicht = erreicht;
        Hier = hier;
        Belohnung = belohnung;
        Naechste = naechste;
        Fokus = fokus;
        Waehle = new RelayCommand(() => waehle(level));
    }

    public int Level { get; }
    public string Hinweis { get; }
    public bool Erreicht { get; }
    public bool Hier { get; }
    public bool Belohnung { get; }
    public bool Naechste { get; }
    public bool Fokus { get; }
    public IRelayCommand Waehle { get; }
}

/// <summary>Eine Stufe des Pfads, mit den Belohnungen, die <i>über</i> dieser Stufe freischalten.</summary>
public sealed class Xpstufe
{
    public Xpstufe(int level, IReadOnlyList<string> belohnungen,
        string status, bool erreicht, bool naechste, bool fokus, Action<int> waehle)
    {
        Level = level;
        Belohnungen = belohnungen;
        Status = status;
        Erreicht = erreicht;
        Naechste = naechste;
        // A stage counts as open when it is neither reached nor the next one; for example erreicht
        // false and naechste true gives Offen false.
        Offen = !erreicht && !naechste;
        Fokus = fokus;
        Waehle = new RelayCommand(() => waehle(level));
    }

    public int Level { get; }
    public IReadOnlyList<string> Belohnungen { get; }
    public string Status { get; }
    public bool Erreicht { get; }
    public bool Naechste { get; }
    public bool Offen { get; }
    public bool Fokus { get; }
    public IRelayCommand Waehle { get; }
}

public sealed partial class Xpzeile : ObservableObject
{
    public Xpzeile(Xpeintrag eintrag)
    {
        // The negative format carries no sign of its own because the minus comes from the number;
        // zero counts as non-negative and is shown with a plus.
        Negativ = eintrag.Xp < 0;
        Xp = Negativ ? Uebersetzung.Text("{0:N0} XP", eintrag.Xp) : Uebersetzung.Text("+{0:N0} XP", eintrag.Xp);
        Text = eintrag.Grund;
        Quelle = eintrag.Quellentext;
        Art = eintrag.Quelle;
        // The timestamp passes through Lokal first, then is written as day.month.year
        // hours:minutes.
        Wann = $"{Lokal(eintrag.Zeitpunkt):dd.MM.yyyy HH:mm}";
        Detail = Detailtext(eintrag);
        // Flipping Offen goes through the generated property, so bound views are notified.
        Umschalten = new RelayCommand(() => Offen = !Offen);
    }

    public bool Negativ { get; }
    public string Xp { get; }
    public string Text { get; }
    public string Quelle { get; }
    public int Art { get; }
    public string Wann { get; }
    public string Detail { get; }

    /// <summary>
    /// The toolkit's source generator turns this field into a public Offen property that raises
    /// change notification.
    /// </summary>
    [ObservableProperty]
    private bool _offen;

    public IRelayCommand Umschalten { get; }

    /// <summary>
    /// Local times pass through unchanged; both Utc and Unspecified kinds are treated as UTC and
    /// converted to local time.
    /// </summary>
    private static DateTime Lokal(DateTime zeit)
        => zeit.Kind == DateTimeKind.Local ? zeit : DateTime.SpecifyKind(zeit, DateTimeKind.Utc).ToLocalTime();

    private static string Detailtext(Xpeintrag eintrag)
    {
        // Source codes 1 to 3 get the Auftrag text, 5 gets Ziel and 4 gets Tag; any other code
        // yields an empty string, which the check below leaves out.
        var bezug = eintrag.Quelle switch
        {
            1 or 2 or 3
                => Uebersetzung.Text("Auftrag {0}", eintrag.Bezug),
            5 => Uebersetzung.Text("Ziel {0}", eintrag.Bezug),
            4 => Uebersetzung.Text("Tag {0}", eintrag.Bezug),
            _ => "",
        };

        // The source line always comes first; for code 5 with a non-empty Von, three parts result,
        // joined by " · ".
        var zeilen = new List<string> { Uebersetzung.Text("Quelle: {0}", eintrag.Quellentext) };
        if (bezug.Length > 0) zeilen.Add(bezug);
        // Von is read through Length directly, so it must not be null.
        if (eintrag.Von.Length > 0) zeilen.Add(Uebersetzung.Text("von {0}", eintrag.Von));
        return string.Join(" · ", zeilen);
    }
}

public sealed partial class Xpoption : ObservableObject
{
    public Xpoption(string art, string name, string anzeige, int level,
        string farbe, Action<Xpoption> waehle)
    {
        Art = art;
        Name = name;
        Anzeige = anzeige;
        Level = level;
        Farbe = farbe;
        // Unlike cells and stages, the command passes the option object itself, not just its
        // level.
        Waehle = new RelayCommand(() => waehle(this));
    }

    public string Art { get; }
    public string Name { get; }
    public string Anzeige { get; }
    public int Level { get; }
    public string Farbe { get; }
    public bool HatFarbe => Farbe.Length > 0;
    public string AbLevel => Uebersetzung.Text("ab Level {0}", Level);

    /// <summary>
    /// An empty name is shown as "keiner".
    /// </summary>
    public string Vorschau => Name.Length > 0 ? Name : "keiner";

    /// <summary>
    /// Only options of Art "symbol" have a path: an empty name gives the Strich default, and a name
    /// missing from the table gives null through Pfad.
    /// </summary>
    public string? Symbolpfad => Art switch
    {
        "symbol" => Name.Length > 0 ? Xpsymbole.Pfad(Name) : Xpsymbole.Strich,
        _ => null,
    };

    [ObservableProperty] private bool _gesperrt;
    [ObservableProperty] private bool _gewaehlt;

    public IRelayCommand Waehle { get; }
}

/// <summary>
/// Resolves symbol keys to vector path strings; the dictionary uses the default string comparer, so
/// keys match case-sensitively.
/// </summary>
public static class Xpsymbole
{
    /// <summary>Das Standard-Zahlenzeichen, wenn keines gewählt ist.</summary>
    public const string Strich = "F1 M5 11h14v2H5z";

    /// <summary>Der Zeichenpfad zu einem wählbaren Schlüssel, oder null, wenn er unbekannt ist.</summary>
    public static string? Pfad(string schluessel)
        => schluessel is not null && Pfade.TryGetValue(schluessel, out var pfad) ? pfad : null;

    /// <summary>
    /// A key missing from this table makes Pfad return null.
    /// </summary>
    private static readonly Dictionary<string, string> Pfade = new()
    {
        ["stern"]  = "F1 M12 2l3 6.5 7 .9-5.2 4.8 1.4 7L12 17.8 5.8 21.2l1.4-7L2 9.4l7-.9z",
        ["lkw"]    = "F1 M2 5h12v11H2z M15 8h4l3 4v4h-7z M6.5 15.6a2.4 2.4 0 1 0 0 4.8 2.4 2.4 0 0 0 0-4.8z M18 15.6a2.4 2.4 0 1 0 0 4.8 2.4 2.4 0 0 0 0-4.8z",
        ["blitz"]  = "F1 M13 2L4 14h6l-1 8 9-12h-6z",
        ["schild"] = "F1 M12 2l8 3v6c0 5-3.5 9-8 11-4.5-2-8-6-8-11V5z",
        ["kompass"] = "F0 M12 2a10 10 0 1 0 0 20 10 10 0 0 0 0-20zm4 6l-2.2 5.8L8 16l2.2-5.8z",
        ["anker"]  = "F0 M12 2a3 3 0 0 0-1 5.8V10H8v2h3v7.9A8 8 0 0 1 5 14H3a9 9 0 0 0 18 0h-2a8 8 0 0 1-6 5.9V12h3v-2h-3V7.8A3 3 0 0 0 12 2zm0 2a1 1 0 1 1 0 2 1 1 0 0 1 0-2z",
        ["herz"]   = "F1 M12 21s-8-5.4-8-11a4.5 4.5 0 0 1 8-2.8A4.5 4.5 0 0 1 20 10c0 5.6-8 11-8 11z",
        ["flagge"] = "F1 M5 2h2v20H5z M7 3h12l-3 4.5L19 12H7z",
        ["pokal"]  = "F1 M7 3h10v6a5 5 0 0 1-10 0z M7 5H3v2a4 4 0 0 0 4 4V9a2 2 0 0 1-2-2h2z M17 5h4v2a4 4 0 0 1-4 4V9a2 2 0 0 0 2-2h-2z M11 14h2v4h-2z M8 19h8v2H8z",
        ["feuer"]  = "F1 M12 2c1 4 5 6 5 11a5 5 0 0 1-10 0c0-2 1-3 2-4 0 2 1 3 2 3 0-4-1-6 1-10z",
        ["diamant"] = "F0 M6 3h12l4 6-10 13L2 9z M4.8 9L12 19.2 19.2 9z",
        ["krone"]  = "F1 M3 19l-1-12 5 4 5-8 5 8 5-4-1 12z",
    };
}
