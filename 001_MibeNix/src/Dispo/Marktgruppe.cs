using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MibeNix.Dispo;

/// <summary>
/// Ein Abschnitt des Frachtmarktes: eine fortlaufende Liste von Karten mit ihrer
/// Überschrift, der Zahl der Aufträge in ihr und dem Knopf für die nächste Seite,
/// wenn es noch mehr gibt. Die Seiten gelten je Abschnitt, nicht für den ganzen Markt.
/// </summary>
public sealed partial class Marktgruppe : ObservableObject
{
    /// <summary>
    /// One page adds at most 24 cards.
    /// </summary>
    private const int Seitengroesse = 24;
    /// <summary>
    /// 24 * 40 = 960 cards per section; Fehlen only divides this again to get at most 40 pages.
    /// </summary>
    private const int Abschnittgrenze = Seitengroesse * 40;
    /// <summary>
    /// Starts on the first page with an empty list and a count of 0, so Zeige stays false until
    /// Uebernimm is called.
    /// </summary>
    public Marktgruppe(string titel, string zusatz)
    {
        _titel = titel;
        _zusatz = zusatz;
        Seiten = 1;
        Karten = [];
    }

    /// <summary>Die Überschrift.</summary>
    private readonly string _titel;

    /// <summary>Der Zusatz in der Überschrift.</summary>
    private readonly string _zusatz;

    /// <summary>Die Zahl der Aufträge im Abschnitt.</summary>
    private int _anzahl;

    /// <summary>Wie viele Seiten dieser Abschnitt zeigt.</summary>
    public int Seiten { get; private set; }

    /// <summary>Meldet, dass mehr von diesem Abschnitt gezeigt werden soll.</summary>
    public event Action? MehrVerlangt;

    /// <summary>Die Überschrift.</summary>
    public string Titel => Uebersetzung.Text(_titel);

    /// <summary>Die Karten dieser Seite.</summary>
    public ObservableCollection<Marktkarte> Karten { get; }

    /// <summary>Ob der Abschnitt etwas zeigt.</summary>
    public bool Zeige => _anzahl > 0;

    /// <summary>Die Überschrift mit der Zahl der Aufträge.</summary>
    public string Untertitel => _zusatz.Length > 0 ? $"{_anzahl}, {Uebersetzung.Text(_zusatz)}" : $"{_anzahl}";

    /// <summary>
    /// Wie viele Karten die nächste Seite anhängt, höchstens eine volle Seite;
    /// nach der letzten erlaubten Seite keine mehr.
    /// </summary>
    public int Fehlen => Seiten >= Abschnittgrenze / Seitengroesse
        ? 0
        : Math.Min(Seitengroesse, Math.Max(0, _anzahl - Karten.Count));

    /// <summary>Ob der Knopf für die nächste Seite gezeigt wird.</summary>
    public bool ZeigeMehr => Fehlen > 0;

    /// <summary>Die Beschriftung des Knopfes.</summary>
    public string Mehrtext => Uebersetzung.Text("Weitere {0} zeigen", Fehlen);

    /// <summary>Setzt den Abschnitt auf die erste Seite zurück.</summary>
    public void VonVorn() => Seiten = 1;

    /// <summary>Der Fahrer will mehr von diesem Abschnitt.</summary>
    public void NaechsteSeite() => Seiten++;

    /// <summary>Übernimmt die Karten und die Gesamtzahl des Abschnitts.</summary>
    public void Uebernimm(IReadOnlyList<Marktkarte> karten, int anzahl)
    {
        // The count can be larger than the number of cards handed over; the difference is what
        // Fehlen offers as the next page.
        _anzahl = anzahl;
        Karten.Clear();
        foreach (Marktkarte karte in karten)
            Karten.Add(karte);
        // These properties are computed and have no setters of their own, so they must be
        // announced by hand after the count and the cards change, or the view keeps old values.
        OnPropertyChanged(nameof(Zeige));
        OnPropertyChanged(nameof(Untertitel));
        OnPropertyChanged(nameof(ZeigeMehr));
        OnPropertyChanged(nameof(Mehrtext));
    }

    /// <summary>
    /// Raises the page count before the event fires, so a listener already sees the new Seiten when
    /// it loads more; the cards themselves only change through the next Uebernimm.
    /// </summary>
    [RelayCommand]
    private void MehrZeigen()
    {
        NaechsteSeite();
        MehrVerlangt?.Invoke();
    }
}

/// <summary>Ein Knopf im Filter des Marktes; die Anzahl der Angebote hinter dem Filter erscheint an seinem Rand.</summary>
public sealed record Marktknopf(string Name, string Wert, int Anzahl, bool An)
{
    /// <summary>Der Text des Knopfes mit der Anzahl.</summary>
    public string Text => $"{Name} {Anzahl}";
}
