/*
 * Wraps one workshop suggestion together with its part stock and the game flag so it can be picked
 * in a list. Urgent suggestions start out selected, and Gewaehlt is the only value that changes.
 * Stock text and internal price both depend on whether a part is needed and is in stock.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Niederlassungen;

public sealed partial class Werkstattpostenwahl : ObservableObject
{
    public Werkstattpostenwahl(Werkstattvorschlag vorschlag, int bestand, bool ats)
    {
        Vorschlag = vorschlag;
        Bestand = bestand;
        Ats = ats;
        // The backing field is set directly, so no change notification is raised during
        // construction.
        _gewaehlt = vorschlag.Dringend;
    }

    public Werkstattvorschlag Vorschlag { get; }
    public int Bestand { get; }
    private bool Ats { get; }

    public string Name => Vorschlag.Name;
    public string Hinweis => Vorschlag.Hinweis;
    public string Stundentext => Vorschlag.Stundentext;
    public string Bild => Vorschlag.Bild;
    public bool HatBild => Bild.Length > 0;
    public bool Dringend => Vorschlag.Dringend;
    public bool BrauchtTeil => Vorschlag.Teil is not null;
    /// <summary>
    /// Suggestions that need no part always count as in stock.
    /// </summary>
    public bool ImLager => !BrauchtTeil || Bestand > 0;

    public string Lagertext => BrauchtTeil
        ? (Bestand > 0
            ? Uebersetzung.Text("· {0} im Lager", Bestand)
            : Uebersetzung.Text("· nicht im Lager, wird mitbestellt"))
        : "";

    public string Zeichen => Ats ? "$" : "€";
    /// <summary>
    /// A part that is needed but has no stock shows the price with the part ordered along;
    /// otherwise a positive internal price is shown, and zero or less shows "Teil aus dem Lager".
    /// </summary>
    public string Preisintern => BrauchtTeil && !ImLager
        ? $"{Vorschlag.Mitbestellpreis:N0} {Zeichen}"
        : (Vorschlag.PreisIntern > 0 ? $"{Vorschlag.PreisIntern:N0} {Zeichen}" : Uebersetzung.Text("Teil aus dem Lager"));
    public string Preisextern => $"{Vorschlag.PreisExtern:N0} {Zeichen}";

    [ObservableProperty]
    private bool _gewaehlt;
}
