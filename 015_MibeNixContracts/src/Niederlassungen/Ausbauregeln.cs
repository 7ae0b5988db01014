using MibeNix.Contracts.Updates;

namespace MibeNix.Contracts.Niederlassungen;

/// <summary>
/// Was ein weiterer Ausbau einer Niederlassung kostet und was das Konto dafür
/// sitzen lässt. Reine Rechensätze, ohne die Bücher.
/// </summary>
public static class Ausbauregeln
{
    /// <summary>
    /// Plätze und Stufen, die eine Niederlassung ohne Ausbau schon hat.
    /// </summary>
    public const int GrundplaetzeWerkstatt = 1;
    /// <summary>
    /// Lager levels and workshop places start at one, truck and trailer spaces at three; Grund and
    /// Ausbauten count purchases only above these.
    /// </summary>
    public const int Grundstufen = 1;
    public const int Grundplaetze = 3;

    /// <summary>Zahl für Platzarten ohne Obergrenze.</summary>
    public const int Unbegrenzt = 2147483647;

    /// <summary>
    /// Aufschlag je Ausbau über dem Grundbestand nach den alten Preisen, 25 v.H.
    /// </summary>
    public const decimal Steigerung = 0.25m;

    /// <summary>Obergrenze eines Ausbaupreises, in Cent.</summary>
    private const double HoechstpreisCents = 1_000_000_000_000_000;

    /// <summary>Ab dieser Fassung gelten die Neupreise.</summary>
    public static readonly System.Version NeuePreiseAb = new(3, 3, 0);

    /// <summary>Faktor für LKW-Plätze, 125 v.H.</summary>
    public const decimal LkwplatzFaktor = 1.25m;

    /// <summary>Ab dieser Fassung richtet sich der Preis eines Ausbaus nach dem Guthaben.</summary>
    public static readonly System.Version KontopreiseAb = new(3, 4, 0);

    /// <summary>Anteil des Guthabens, den ein Ausbau kostet, 2 v.H.</summary>
    public const decimal Kontoanteil = 0.02m;

    /// <summary>
    /// Aufschlag je vorhandenem Ausbau, damit der Preis mit der Firma wächst, 5 v.H.
    /// </summary>
    public const decimal Groessenaufschlag = 0.05m;

    /// <summary>Lagerkapazität zu den Stufen, nie negativ.</summary>
    public static int Lagerkapazitaet(int stufen) => System.Math.Max(0, stufen);

    /// <summary>Mindestpreis in Cent; im Spiel 1 ein Zehntel.</summary>
    private static long MindestCents(int spiel) => spiel == 1 ? 100_000 : 1_000_000;

    /// <summary>
    /// Was ein Ausbau nach dem Guthaben kostet: 2 v.H. des Guthabens, mindestens
    /// der Mindestpreis, je vorhandenem Ausbau 5 v.H. mehr, auf ganze Cent gerundet.
    /// </summary>
    public static long KontopreisCents(long guthabenCents, int ausbauten, int spiel)
        => (long)System.Math.Round(
            System.Math.Max(MindestCents(spiel), (long)System.Math.Round(guthabenCents * Kontoanteil, System.MidpointRounding.AwayFromZero))
            * (1m + Groessenaufschlag * System.Math.Max(0, ausbauten)),
            System.MidpointRounding.AwayFromZero);

    /// <summary>Was das Konto insgesamt sitzen lässt, in der Währung des Spiels.</summary>
    public static decimal Kontopreis(decimal guthaben, int ausbauten, int spiel)
        => KontopreisCents((long)System.Math.Round(guthaben * 100, System.MidpointRounding.AwayFromZero), ausbauten, spiel) / 100m;

    /// <summary>Der Hinweis, wenn das für den Ausbau zu wenig ist; das Bestätigen bleibt gesperrt.</summary>
    public static string Fehltext(decimal guthaben, decimal preis, int spiel) =>
        Anzeigetext.Text("Dafür reicht das Guthaben nicht, es fehlen {0:N0} {1}.", preis - guthaben, spiel == 1 ? "$" : "€");

    /// <summary>Der Neupreis in der Währung des Spiels.</summary>
    public static decimal Neupreis(Ausbauart art, int vorhanden, int spiel)
        => NeupreisCents(art, vorhanden, spiel) / 100m;

    /// <summary>
    /// Base prices for the old pricing scheme, in cents; the game 1 tenth applies only to the new
    /// prices and the balance prices, not here.
    /// </summary>
    private static long GrundpreisCents(Ausbauart art) => art switch
    {
        Ausbauart.Lagerplatz => 1_000_000,
        Ausbauart.Lkwplatz => 2_500_000,
        Ausbauart.Anhaengerplatz => 1_500_000,
        Ausbauart.Werkstattplatz => 4_000_000,
        Ausbauart.Tankstelle => 6_000_000,
        _ => 1_000_000,
    };

    /// <summary>Der alte Preis: Grundpreis, je Ausbau über dem Grundbestand 25 v.H. mehr, in Cent.</summary>
    public static long PreisCents(Ausbauart art, int vorhanden) =>
        (long)System.Math.Round(GrundpreisCents(art) * (1m + Steigerung * System.Math.Max(0, vorhanden - Grund(art))),
            System.MidpointRounding.AwayFromZero);

    /// <summary>Der alte Preis in der Währung des Spiels.</summary>
    public static decimal Preis(Ausbauart art, int vorhanden) =>
        PreisCents(art, vorhanden) / 100m;

    /// <summary>
    /// Was ein weiterer Ausbau nach den Neupreisen kostet, in ganzen Cent.
    /// Begrenzte Platzarten steigen geometrisch vom Grund- bis zum Höchstpreis
    /// ihrer Spanne, LKW-Plätze je Kauf um 25 v.H.; im Spiel 1 ein Zehntel.
    /// </summary>
    public static long NeupreisCents(Ausbauart art, int vorhanden, int spiel)
    {
        // grund and hoechst are cents before the game-1 division; for Tankstelle both are equal,
        // so its new price is flat.
        var (grund, hoechst) = Spanne(art);
        // Counts purchases beyond the base stock, never below zero. For example, five trailer
        // spaces with three base give kauf = 2.
        var kauf = System.Math.Max(0, vorhanden - Grund(art));
        double folge;
        // Endlos holds only for Lkwplatz, whose Hoechstens is Unbegrenzt; Spanne gives it a zero
        // ceiling, so the geometric range below would not work for it.
        if (Endlos(art))
        {
            // The LKW space has no ceiling. The price has to grow anyway, or the tenth
            // one sells for the same money as the first; the cap below keeps the
            // conversion back to whole cents well inside long.
            folge = grund * System.Math.Pow(1.25, kauf);
        }
        else
        {
            // The ladder runs from grund at the first purchase to hoechst at purchase hoechstMenge
            // - 1, and kauf is clamped there. For Werkstattplatz, 5 - 1 = 4 steps, each times 50
            // to the power 1/3, so roughly 2,000,000 €, 7,400,000 €, 27,000,000 €, then
            // 100,000,000 €.
            var hoechstMenge = Hoechstens(art) - Grund(art);
            folge = hoechstMenge <= 1
                ? grund
                : grund * System.Math.Pow((double)hoechst / grund, (double)System.Math.Min(kauf, hoechstMenge - 1) / (hoechstMenge - 1));
        }
        // Die Decke liegt unter double.MaxValue, sonst rundet (long) ausserhalb des
        // Bereichs auf kleine Zahlen.
        var cents = (long)System.Math.Round(System.Math.Min(folge, HoechstpreisCents), System.MidpointRounding.AwayFromZero);
        // Integer division truncates, so game 1 drops any remainder below ten cents.
        return spiel == 1 ? cents / 10 : cents;
    }

    /// <summary>Ob die Fassung schon die Neupreise hat.</summary>
    public static bool NeuePreise(string fassung) =>
        System.Version.TryParse(fassung, out var f) && f.Dreistellig() >= NeuePreiseAb;

    /// <summary>Ob die Fassung schon die Kontopreise hat.</summary>
    public static bool Kontopreise(string fassung) =>
        System.Version.TryParse(fassung, out var f) && f.Dreistellig() >= KontopreiseAb;

    /// <summary>
    /// These amounts are in cents: Lagerplatz runs from 1,000,000 to 50,000,000 in game currency.
    /// They are used only by the new prices, while GrundpreisCents serves the old ones.
    /// </summary>
    private static (long grund, long hoechst) Spanne(Ausbauart art) => art switch
    {
        Ausbauart.Lagerplatz => (100_000_000, 5_000_000_000),
        Ausbauart.Anhaengerplatz => (100_000_000, 5_000_000_000),
        Ausbauart.Werkstattplatz => (200_000_000, 10_000_000_000),
        Ausbauart.Tankstelle => (1_000_000_000, 1_000_000_000),
        _ => (100_000_000, 0),
    };

    /// <summary>Was die Platzart ohne Ausbau schon hat.</summary>
    private static int Grund(Ausbauart art) => art switch
    {
        Ausbauart.Lagerplatz => Grundstufen,
        Ausbauart.Werkstattplatz => GrundplaetzeWerkstatt,
        Ausbauart.Tankstelle => 0,
        _ => Grundplaetze,
    };

    /// <summary>
    /// Eine Betriebstankstelle gibt es höchstens einmal; alles andere lässt sich
    /// hier bauen.
    /// </summary>
    public static bool KannBauen(Ausbauart art, int vorhanden) =>
        art != Ausbauart.Tankstelle || vorhanden < Hoechstens(Ausbauart.Tankstelle);

    /// <summary>
    /// Wie viele Ausbauten über den Grundbestand die Firma hat; die Tankstelle
    /// zählt als einer.
    /// </summary>
    public static int Ausbauten(int lkwplaetze, int anhaengerplaetze, int werkstattplaetze, int lagerstufen, bool tankstelle) =>
        System.Math.Max(0, lkwplaetze - Grundplaetze)
        + System.Math.Max(0, anhaengerplaetze - Grundplaetze)
        + System.Math.Max(0, werkstattplaetze - GrundplaetzeWerkstatt)
        + System.Math.Max(0, lagerstufen - Grundstufen)
        + (tankstelle ? 1 : 0);

    /// <summary>
    /// Wie viele Plätze einer Art höchstens gehen; LKW-Plätze ohne Grenze.
    /// </summary>
    public static int Hoechstens(Ausbauart art) => art switch
    {
        Ausbauart.Lkwplatz => Unbegrenzt,
        Ausbauart.Anhaengerplatz => 15,
        Ausbauart.Werkstattplatz => 5,
        Ausbauart.Tankstelle => 1,
        _ => 13,
    };

    /// <summary>
    /// Ob die Platzart keine Obergrenze hat.
    /// </summary>
    public static bool Endlos(Ausbauart art) => Hoechstens(art) == Unbegrenzt;

    /// <summary>
    /// Ob noch ein weiterer Platz dieser Art geht.
    /// </summary>
    public static bool GehtNoch(Ausbauart art, int vorhanden) =>
        vorhanden < Hoechstens(art);

    /// <summary>
    /// Reicht das Guthaben für den nächsten Ausbau. Gleich ist genug.
    /// </summary>
    public static bool Bezahlbar(decimal guthaben, Ausbauart art, int vorhanden) =>
        guthaben >= Preis(art, vorhanden);

    /// <summary>Was die Platzarten heißen.</summary>
    public static string Name(Ausbauart art) => art switch
    {
        Ausbauart.Lkwplatz => Anzeigetext.Text("LKW-Stellplatz"),
        Ausbauart.Anhaengerplatz => Anzeigetext.Text("Trailer-Stellplatz"),
        Ausbauart.Werkstattplatz => Anzeigetext.Text("Werkstattplatz"),
        Ausbauart.Tankstelle => Anzeigetext.Text("Betriebstankstelle"),
        _ => Anzeigetext.Text("Regal"),
    };

    /// <summary>
    /// This follows the new prices, while Bezahlbar checks against the old Preis, so the two can
    /// disagree about whether a purchase is affordable. The limit is checked before the price, so a
    /// full space type never shows a price.
    /// </summary>
    public static string Hinweis(decimal guthaben, Ausbauart art, int vorhanden, int spiel)
    {
        var zeichen = spiel == 1 ? "$" : "€";
        if (!GehtNoch(art, vorhanden))
            return Anzeigetext.Text("Mehr als {0} gehen hier nicht.", Hoechstens(art));
        var preis = Neupreis(art, vorhanden, spiel);
        // Equal balance is enough, matching Bezahlbar; the missing amount is always positive here.
        if (guthaben < preis)
            return Anzeigetext.Text("Dafür reicht das Guthaben nicht, es fehlen {0:N0} {1}.", preis - guthaben, zeichen);
        var was = art switch
        {
            Ausbauart.Lagerplatz => Anzeigetext.Text("Ein weiteres Regal, einmalig {0:N0} {1}.", preis, zeichen),
            Ausbauart.Werkstattplatz => Anzeigetext.Text("Ein weiterer Werkstattplatz, einmalig {0:N0} {1}.", preis, zeichen),
            Ausbauart.Tankstelle => Anzeigetext.Text("Eine Betriebstankstelle mit {0:N0} l Tank, einmalig {1:N0} {2}.", 20000, preis, zeichen),
            _ => Anzeigetext.Text("Ein weiterer {0}, einmalig {1:N0} {2}.", Name(art), preis, zeichen),
        };
        // The fuel tank size of 20,000 l exists only in this text.
        return was;
    }
}
