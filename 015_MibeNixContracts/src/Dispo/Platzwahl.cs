/*
 * Picks a loading or unloading spot from a game's company spots, falling back step by step to
 * looser matches and finally to the first spot of any kind. Trailer lengths depend on the game and
 * trailer kind, and Firmenplatz bundles each spot with its kind, difficulty and trailer type.
 */
namespace MibeNix.Contracts.Dispo;

/// <summary>Wählt Be- und Entladeplätze aus den Firmenplätzen eines Spiels.</summary>
public static class Platzwahl
{
    public const Int32 Abladen = 0;
    public const Int32 Laden = 1;

    public const Decimal Einzellaenge = 13.7m;
    public const Decimal Doppellaenge = 22.7m;

    /// <summary>
    /// Kind 1 or 2 gives 22.7 m; any other value gives 13.7 m.
    /// </summary>
    public static Decimal Anhaengerlaenge(Int32 anhaengerart) =>
        anhaengerart is 1 or 2 ? Doppellaenge : Einzellaenge;

    public const Decimal AtsEinzellaenge = 16.2m;
    public const Decimal AtsDoppellaenge = 20.4m;
    public const Decimal AtsZuglaenge = 23.8m;

    /// <summary>
    /// For game 1, kind 1 gives 20.4 m, kind 2 gives 23.8 m and anything else 16.2 m. Other games
    /// use the overload above.
    /// </summary>
    public static Decimal Anhaengerlaenge(Int32 spiel, Int32 anhaengerart) =>
        spiel == 1
            ? anhaengerart switch { 1 => AtsDoppellaenge, 2 => AtsZuglaenge, _ => AtsEinzellaenge }
            : Anhaengerlaenge(anhaengerart);

    /// <summary>Ort: ein Ladeplatz-Name; grenze: die nutzbare Länge des Orts in Metern.</summary>
    public static String ZuLangText(String ort, Int32 grenze) =>
        Anzeigetext.Text("Der Anhänger ist zu lang für {0}. Dort passen nur Anhänger bis {1} m.", ort, grenze);

    /// <summary>
    /// Ladeplatz compares this value with Firmenplatz.Anhaengertyp.
    /// </summary>
    public static Int32 Anhaengertyp(Ladungsart ladung) => ladung switch
    {
        Ladungsart.Tieflader => 4,
        Ladungsart.Tank => 2,
        _ => 1,
    };

    public static Spielplatz Ladeplatz(IReadOnlyList<Firmenplatz> plaetze, Ladungsart ladung)
    {
        // Materialized once so the three lookups below scan only loading spots.
        IReadOnlyList<Firmenplatz> laden = [.. plaetze.Where(platz => platz.Platzart == Laden)];
        Int32 typ = Anhaengertyp(ladung);
        // Order: exact trailer type, then type 0, then any loading spot, then the first spot of
        // any kind. An empty list yields null.
        return (laden.FirstOrDefault(platz => platz.Anhaengertyp == typ)
                ?? laden.FirstOrDefault(platz => platz.Anhaengertyp == 0)
                ?? laden.FirstOrDefault()
                ?? plaetze.FirstOrDefault())?.Platz;
    }

    // Abladeplätze nach Schwierigkeit: erst 1, dann 2, dann jeder.
    public static Spielplatz Abladeplatz(IReadOnlyList<Firmenplatz> plaetze) =>
        (plaetze.FirstOrDefault(platz => platz.Platzart == Abladen && platz.Schwierigkeit == 1)
         ?? plaetze.FirstOrDefault(platz => platz.Platzart == Abladen && platz.Schwierigkeit == 2)
         ?? plaetze.FirstOrDefault(platz => platz.Platzart == Abladen)
         ?? plaetze.FirstOrDefault())?.Platz;

    /// <summary>
    /// Unlike Abladeplatz this has no fallback, so it yields null when no unloading spot has
    /// difficulty 2.
    /// </summary>
    public static Spielplatz Abladeplatzmittel(IReadOnlyList<Firmenplatz> plaetze) =>
        plaetze.FirstOrDefault(platz => platz.Platzart == Abladen && platz.Schwierigkeit == 2)?.Platz;
}

public sealed record Firmenplatz(Spielplatz Platz, Int32 Platzart, Int32 Schwierigkeit, Int32 Anhaengertyp);
