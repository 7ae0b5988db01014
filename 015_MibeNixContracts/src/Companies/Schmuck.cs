namespace MibeNix.Contracts.Companies;

/// <summary>Was einer trägt: Rahmen, Effekt, Titel, Krone, Treue, Team und Advent.
/// <c>0</c> heißt nicht mitgebracht.</summary>
public sealed partial record Schmuck(int Rahmen = 0, int Effekt = 0, int Titel = 0, DateTime? AnfangSeit = null,
    DateTime? DabeiSeit = null, int Team = 0, int Advent = 0)
{
    /// <summary>
    /// One shared instance with every default: all values 0 and both dates null. Since records are
    /// immutable, everyone can reuse it.
    /// </summary>
    public static readonly Schmuck Keiner = new Schmuck();

    /// <summary>
    /// Only values above zero count, so negative values also mean nothing is worn.
    /// </summary>
    public bool HatRahmen => Rahmen > 0;
    public bool HatEffekt => Effekt > 0;
    public bool HatTitel => Titel > 0;
    /// <summary>Die Krone trägt, wer von Anfang an dabei ist.</summary>
    public bool HatKrone => AnfangSeit is not null;

    /// <summary>Die Monate bei der Spedition, von <see cref="DabeiSeit"/> an gezählt.</summary>
    public int Monate => DabeiSeit is { } zeit ? Schmuckregeln.Monate(zeit, DateTime.UtcNow) : 0;

    /// <summary>
    /// Monate is worked out again from UtcNow on every read. Two reads close together can disagree
    /// at a month boundary. Without DabeiSeit it is 0.
    /// </summary>
    public bool HatTreue => Monate >= 1;
    public int Treuestufe => Schmuckregeln.Treuestufe(Monate);
    /// <summary>
    /// Exactly one month gets the singular text.
    /// </summary>
    public string Treuetext => Monate == 1 ? Anzeigetext.Text("1 Monat dabei") : Anzeigetext.Text("{0} Monate dabei", Monate);
    public bool HatTeam => Team > 0;
    /// <summary>
    /// The team value goes through Gesund before Name. Teamname uses the same value without the
    /// sentence around it.
    /// </summary>
    public string Teamtext => HatTeam ? Anzeigetext.Text("{0} im MibeNix-Team", Systemrollen.Name(Systemrollen.Gesund(Team))) : "";
    public string Teamname => HatTeam ? Systemrollen.Name(Systemrollen.Gesund(Team)) : "";
    /// <summary>
    /// Advent is a bit field: bit 0 is the badge, bit 1 is all doors opened. IstLeer checks Advent
    /// == 0, so any set bit makes the profile non-empty.
    /// </summary>
    public bool HatAdvent => (Advent & 1) != 0;
    public bool HatAlleTuerchen => (Advent & 2) != 0;
    /// <summary>Die Adventszeile des Abzeichens.</summary>
    public string Adventtext => Adventsregeln.Abzeichentext(Advent);

    /// <summary>Die Zeilen unter dem Namen, leere fallen weg.</summary>
    public string Abzeichentext => string.Join("\n", new[] { Kronentext, Teamtext, HatTreue ? Treuetext : "", Adventtext }.Where(zeile => zeile.Length > 0));

    /// <summary>Ob gar nichts getragen wird.</summary>
    public bool IstLeer => !HatRahmen && !HatEffekt && !HatTitel && !HatKrone && !HatTreue && !HatTeam && Advent == 0;
    public string Titeltext => HatTitel ? Schmuckregeln.Name(Schmuckart.Titel, Titel) : "";
    /// <summary>
    /// The line appears as soon as AnfangSeit is set, and is shown in the form day.month.year.
    /// </summary>
    public string Kronentext => AnfangSeit is { } seit ? Anzeigetext.Text("Von Anfang an dabei, seit {0:dd.MM.yyyy}", seit) : "";

    /// <summary>Die Kennungen von Rahmen und Effekt.</summary>
    public string Rahmenart => Schmuckregeln.Kennung(Schmuckart.Rahmen, Rahmen);
    /// <summary>
    /// Kennung is also called when the value is 0, so no badge is worn.
    /// </summary>
    public string Effektart => Schmuckregeln.Kennung(Schmuckart.Effekt, Effekt);
}
