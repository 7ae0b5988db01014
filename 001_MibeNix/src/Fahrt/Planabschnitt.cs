namespace MibeNix.Fahrt;

/// <summary>
/// Ein Stück der Strecke, so wie das Fahrzeugdisplay es zeigt.
/// </summary>
/// <param name="Fracht">Was am Stück los ist: Ladung oder Fahrt.</param>
/// <param name="Tonnen">Wie viel geladen ist.</param>
/// <param name="Von">Der Ort, an dem die Strecke losgeht.</param>
/// <param name="Nach">Der Ort, zu dem sie führt.</param>
/// <param name="Km">Die Strecke dazu.</param>
/// <param name="Beladen">Ob das Stück beladen ist; getrennt geführt, damit
/// es nicht in den Text von <c>Fracht</c> oder <c>Km</c> fließt.</param>
/// <param name="Faehrt">Ob das Stück eine Fahrt ist.</param>
/// <param name="Merke">Ein Hinweis zum Stück.</param>
public sealed record Planabschnitt(string Fracht, string Tonnen, string Von, string Nach, string Km, bool Beladen, bool Faehrt, string Merke)
{
    /// <summary>Fracht und Tonnen: der Kopf der Seite, so wie die Seite ihn
    /// gleich als Überschrift stehen hat.</summary>
    public string Kopf => Tonnen.Length > 0
        ? Uebersetzung.Text("{0} · {1}", Fracht, Tonnen)
        : Fracht;

    /// <summary>
    /// An empty Km gives an empty suffix, so no lone separator dot is left after the header;
    /// otherwise the text is the dot, a space and Km, e.g. "· 120 km".
    /// </summary>
    public string Kmzusatz => Km.Length > 0 ? "· " + Km : "";
}
