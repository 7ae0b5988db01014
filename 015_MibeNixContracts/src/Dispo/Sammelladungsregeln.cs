/*
 * Checks whether an open freight order may be added to a trailer's loading leg before departure.
 * Fehler runs its checks in a fixed order and returns the first failing key. The last check
 * derives the free space with Frei and the loadable tonnage with Zuladung. Fehlertext turns the
 * key into display text.
 */
namespace MibeNix.Contracts.Dispo;

/// Dazuladen vor der Abfahrt.
public static class Sammelladungsregeln
{
    /// <summary>
    /// Minimum tonnage for Zuladung; less than this makes Fehler report "anhaenger_voll".
    /// </summary>
    public const decimal Mindesttonnen = 0.5m;

    /// <summary>
    /// Trims the names and ignores case, so " Berlin" matches "berlin".
    /// </summary>
    public static bool GleicheStrecke(string vonA, string nachA, string vonB, string nachB)
        => string.Equals(vonA.Trim(), vonB.Trim(), StringComparison.OrdinalIgnoreCase)
            && string.Equals(nachA.Trim(), nachB.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <param name="kapazitaet">Ohne ihn fahren Anhänger mit 27 t.</param>
    /// <param name="belegt">Was die schon laufenden Aufträge auf demselben Anhänger tragen.</param>
    public static decimal Frei(decimal kapazitaet, decimal belegt)
        => Math.Max(0m, (kapazitaet > 0m ? kapazitaet : 27m) - belegt);

    /// <summary>
    /// Uses the order's open tonnage only when Tonnen is positive, otherwise the whole free space,
    /// capped by frei and cut to one decimal. With 10 t free and 3.27 t open, the result is 3.2 t;
    /// 0.49 t free gives 0.4 t.
    /// </summary>
    public static decimal Zuladung(Fahrauftrag auftrag, decimal frei)
        => Math.Round(Math.Min(auftrag.Tonnen is > 0m ? auftrag.TonnenOffen : frei, frei), 1, MidpointRounding.ToZero);

    /// <summary>Null nur wenn alles stimmt; sonst ein kurzer Schlüssel.</summary>
    /// <param name="ladung">Die Etappe, zu der beladen werden soll.</param>
    public static string? Fehler(Fahrauftrag auftrag, Dispoanhaenger anhaenger, Etappe ladung, decimal belegt)
    {
        if (!auftrag.IstOffen || auftrag.HatZuteilungen) return "nicht_erlaubt";
        if (!ladung.Beladen || ladung.Erledigt) return "ladung_vorbei";
        if (ladung.Faehrt) return "laeuft_schon";
        if (!Disporegeln.PasstAnhaenger(auftrag.Ladung, anhaenger, auftrag.Spiel)) return "anhaenger_passt_nicht";
        if (!GleicheStrecke(auftrag.VonStadt, auftrag.NachStadt, ladung.Von, ladung.Nach)) return "andere_strecke";
        return Zuladung(auftrag, Frei(anhaenger.Kapazitaet, belegt)) < Mindesttonnen ? "anhaenger_voll" : null;
    }

    /// <summary>
    /// Unlisted keys, including "nicht_erlaubt" and null, get the general text.
    /// </summary>
    public static string Fehlertext(string? fehler) => fehler switch
    {
        "ladung_vorbei" => Anzeigetext.Text("Diese Ladung ist schon gefahren."),
        "laeuft_schon" => Anzeigetext.Text("Diese Ladung wird gerade gefahren. Dazuladen geht nur vor der Abfahrt."),
        "andere_strecke" => Anzeigetext.Text("Dazuladen geht nur mit derselben Ladestadt und derselben Zielstadt."),
        "anhaenger_voll" => Anzeigetext.Text("Auf dem Anhänger ist kein Platz mehr."),
        "anhaenger_passt_nicht" => Anzeigetext.Text("Die Fracht passt nicht auf diesen Anhänger."),
        _ => Anzeigetext.Text("Diese Fracht lässt sich hier nicht dazuladen."),
    };
}
