namespace MibeNix.Contracts.Companies;

/// <summary>Kaufauftrag an den Server.</summary>
public sealed record Schmuckkauf(Schmuckart Art, int Wert, bool Ats);

/// <summary>Schmuckstück anziehen oder abnehmen.</summary>
public sealed record Schmucktragen(Schmuckart Art, int Wert);

/// <summary>Stand des Privat-Shops: was man trägt, was man besitzt, Kasse.</summary>
public sealed record Privatshopstand(
    Schmuck Traegt,
    IReadOnlyList<Schmuckbesitz> Besitz,
    long GuthabenCents,
    long GuthabenAtsCents);

/// <summary>Schmuckstück, Kennung, Beschriftung und Preis zusammen.</summary>
public static class Schmuckregeln
{
    /// <summary>
    /// A factor of 4 that nothing uses.
    /// </summary>
    public const long AlterPreisfaktor = 4;

    /// <summary>Das ganze Angebot.</summary>
    public static IReadOnlyList<Schmuckstueck> Angebot =>
    [
        new(Schmuckart.Rahmen, 1, Anzeigetext.Text("Bronze-Rahmen"),
            Anzeigetext.Text("Ein Bronze-Rahmen um deinen Namen."), 1250000),
        new(Schmuckart.Rahmen, 2, Anzeigetext.Text("Silber-Rahmen"),
            Anzeigetext.Text("Ein Silber-Rahmen um deinen Namen."), 6250000),
        new(Schmuckart.Rahmen, 3, Anzeigetext.Text("Gold-Rahmen"),
            Anzeigetext.Text("Ein Gold-Rahmen um deinen Namen."), 25000000),

        new(Schmuckart.Effekt, 1, Anzeigetext.Text("Blitz-Rahmen"),
            Anzeigetext.Text("Kleine Blitze laufen am Rahmen entlang."), 3125000),
        new(Schmuckart.Effekt, 2, Anzeigetext.Text("Leuchten"),
            Anzeigetext.Text("Dein Name pulsiert langsam in Cyan."), 3125000),
        new(Schmuckart.Effekt, 3, Anzeigetext.Text("Glanz"),
            Anzeigetext.Text("Ein heller Streifen zieht über deinen Namen."), 3125000),
        new(Schmuckart.Effekt, 4, Anzeigetext.Text("Funken"),
            Anzeigetext.Text("Ein paar Funken steigen am Rand auf."), 3125000),

        new(Schmuckart.Titel, 1, Anzeigetext.Text("Kilometerfresser"),
            Anzeigetext.Text("Steht als Titel unter deinem Namen."), 12500000),
        new(Schmuckart.Titel, 2, Anzeigetext.Text("Nachtfahrer"),
            Anzeigetext.Text("Steht als Titel unter deinem Namen."), 12500000),
        new(Schmuckart.Titel, 3, Anzeigetext.Text("Alter Hase"),
            Anzeigetext.Text("Steht als Titel unter deinem Namen."), 12500000),
        new(Schmuckart.Titel, 4, Anzeigetext.Text("König der Landstraße"),
            Anzeigetext.Text("Steht als Titel unter deinem Namen."), 12500000),
    ];

    /// <summary>Stichtag: nur wer sich vorher angemeldet hat, bekommt einen Anfang.</summary>
    public static readonly DateTime AnfangBis = new(2026, 8, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Returns null for an unknown kind or value; lookups scan the list linearly, and since Angebot
    /// builds a new list on every access, each call allocates it afresh.
    /// </summary>
    public static Schmuckstueck? Finde(Schmuckart art, int wert) =>
        Angebot.FirstOrDefault(stueck => stueck.Art == art && stueck.Wert == wert);

    /// <summary>Der Anzeigename eines Stücks; leer, wenn es das Stück nicht gibt.</summary>
    public static string Name(Schmuckart art, int wert) =>
        Finde(art, wert)?.Name ?? "";

    /// <summary>Wie die Art heißt.</summary>
    public static string Artname(Schmuckart art)
    {
        // Every kind other than Rahmen and Effekt, including undefined enum values, is named as
        // Titel.
        return art switch
        {
            Schmuckart.Rahmen => Anzeigetext.Text("Rahmen"),
            Schmuckart.Effekt => Anzeigetext.Text("Effekt"),
            _                      => Anzeigetext.Text("Titel"),
        };
    }

    /// <summary>Die feste Kennung eines Rahmens oder Effekts; sonst leer.</summary>
    public static string Kennung(Schmuckart art, int wert)
    {
        // These keys cover only the frames 1 to 3 and effects 1 to 4 of the offer; titles and any
        // other value give an empty string, so new frames or effects need a key here as well.
        return art switch
        {
            Schmuckart.Rahmen when wert == 1 => "bronze",
            Schmuckart.Rahmen when wert == 2 => "silber",
            Schmuckart.Rahmen when wert == 3 => "gold",
            Schmuckart.Effekt when wert == 1 => "blitz",
            Schmuckart.Effekt when wert == 2 => "leuchten",
            Schmuckart.Effekt when wert == 3 => "glanz",
            Schmuckart.Effekt when wert == 4 => "funken",
            _                           => "",
        };
    }

    /// <summary>Der Dollarpreis: ein Zehntel der Euro-Cents.</summary>
    public static long Dollarpreis(long euroCents) => euroCents / 10;

    /// <summary>Der Anmeldezeitpunkt, wenn er vor dem Stichtag liegt; sonst keiner.</summary>
    public static DateTime? Anfang(DateTime angemeldetUtc) =>
        angemeldetUtc < AnfangBis ? angemeldetUtc : null;

    /// <summary>Wie viele volle Monate zwischen zwei Tagen liegen.</summary>
    public static int Monate(DateTime seit, DateTime jetzt)
    {
        // Counts calendar months first, then drops one if the day of month is not yet reached:
        // from 31 Jan to 28 Feb gives 1 - 1 = 0 full months.
        var monate = (jetzt.Year - seit.Year) * 12 + jetzt.Month - seit.Month;
        if (jetzt.Day < seit.Day)
            monate--;
        // Clamps to zero so a start after the current time never yields negative months or a
        // negative loyalty stage.
        return Math.Max(0, monate);
    }

    /// <summary>Die Treuestufe zur Monatsanzahl.</summary>
    public static int Treuestufe(int monate) =>
        monate switch
        {
            >= 12 => 4,
            >= 6  => 3,
            >= 3  => 2,
            >= 1  => 1,
            _     => 0,
        };

    /// <summary>Was man gerade trägt, aus den getragenen Stücken des Besitzes.</summary>
    public static Schmuck Traegt(IEnumerable<Schmuckbesitz> besitz, DateTime? anfangSeit,
        DateTime? dabeiSeit = null, int team = 0, int advent = 0)
    {
        // Materialized once so the three lookups below do not enumerate the source again.
        var getragen = besitz.Where(stueck => stueck.Getragen).ToList();
        // Local function over the worn items; if no worn item of that kind exists, FirstOrDefault
        // yields 0, so 0 means nothing is worn. If several are worn, the first in the given order
        // wins.
        int Wert(Schmuckart art) =>
            getragen.Where(stueck => stueck.Art == art).Select(stueck => stueck.Wert).FirstOrDefault();
        return new Schmuck(Wert(Schmuckart.Rahmen), Wert(Schmuckart.Effekt), Wert(Schmuckart.Titel),
            anfangSeit, dabeiSeit, team, advent);
    }

    /// <summary>
    /// Display text only; the permanent ownership and immediate wearing it promises are enforced
    /// elsewhere.
    /// </summary>
    public static string Kaufhinweis =>
        Anzeigetext.Text("Einmal gekauft, gehört es dir für immer. Du trägst es sofort.");
}
