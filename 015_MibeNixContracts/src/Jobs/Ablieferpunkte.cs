/*
 * Lists the tickable delivery points in display order with wording and hint, and joins ticked
 * points plus a remark into one line of text for the slip. Alle is rebuilt on every read, so
 * Anzeigetext.Text runs anew each time. The slip's sentences follow the order of Alle, not the
 * flag values.
 */
namespace MibeNix.Contracts.Jobs;

public static class Ablieferpunkte
{
    /// <summary>
    /// Die ankreuzbaren Punkte in ihrer Reihenfolge, mit Wortlaut und Hinweis in der Anzeigesprache.
    /// </summary>
    public static IReadOnlyList<(Ablieferpunkt Punkt, string Wortlaut, string Hinweis)> Alle =>
    [
        (Ablieferpunkt.OhneVorbehalt,
            Anzeigetext.Text("Ladung ohne Vorbehalt übernommen"),
            Anzeigetext.Text("Standardfall — Empfänger erhebt keine Einwände.")),
        (Ablieferpunkt.VerspaeteteAblieferung,
            Anzeigetext.Text("Verspätete Ablieferung"),
            Anzeigetext.Text("Zeitfenster des Empfängers überschritten.")),
        (Ablieferpunkt.Transportschaeden,
            Anzeigetext.Text("Transportschäden festgestellt"),
            Anzeigetext.Text("Vorbehalt wird angemeldet, Disposition wird informiert.")),
        (Ablieferpunkt.VollstaendigPlombeUnversehrt,
            Anzeigetext.Text("Ladung vollständig, Plombe unversehrt"),
            Anzeigetext.Text("Stückzahl und Verschluss geprüft.")),
        (Ablieferpunkt.KuehlketteEingehalten,
            Anzeigetext.Text("Kühlkette durchgehend eingehalten"),
            Anzeigetext.Text("Nur bei Kühlfracht — wird je Ladungstyp eingeblendet.")),
    ];

    /// <summary>
    /// Der Wortlaut der angekreuzten Punkte, so wie er den Zettel füllt.
    /// </summary>
    public static string AlsZettelfeld(Ablieferpunkt punkte, string bemerkung)
    {
        // HasFlag is true when every bit of the entry's value is also set in punkte.
        var saetze = Alle
            .Where(eintrag => punkte.HasFlag(eintrag.Punkt))
            .Select(eintrag => eintrag.Wortlaut)
            .ToList();
        // An empty remark adds no sentence.
        if (bemerkung.Length > 0)
            saetze.Add(bemerkung);
        // Each piece gets a full stop unless it already ends with one. If the wording reads
        // "Verspätete Ablieferung" and the remark is "Tor 3", the result is "Verspätete
        // Ablieferung. Tor 3.". With nothing ticked and no remark, the result is empty.
        return string.Join(" ", saetze.Select(satz => satz.EndsWith('.') ? satz : satz + "."));
    }
}
