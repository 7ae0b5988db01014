using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Karte;

namespace MibeNix.Dispo;

/// <summary>
/// Eine Zeile der Planungsliste. Sie zeigt einen angenommenen Vertrag und hält die
/// Rückfragen vor dem Löschen und vor dem Verschieben des Termins.
/// </summary>
public sealed partial class Planungszeile : ObservableObject
{
    /// <summary>
    /// Keeps the caller's permission separately, because KannLoeschen combines it with the
    /// contract's own state each time it is read instead of storing a fixed result.
    /// </summary>
    private readonly bool _darfLoeschen;

    /// <summary>
    /// heute is passed in rather than read from the clock, so overdue state, penalty percent, plan
    /// state and the postpone right are all computed once for the same day and stay fixed for the
    /// life of the row.
    /// </summary>
    public Planungszeile(Fahrauftrag vertrag, bool disponent, bool darfLoeschen, DateTime heute)
    {
        Vertrag = vertrag;
        _darfLoeschen = darfLoeschen;
        // These four values are snapshots; if the day changes, a new row has to be built to show
        // them correctly.
        Ueberfaellig = vertrag.Ueberfaellig(heute);
        Strafprozent = Disporegeln.Strafprozent(vertrag.FaelligAm, heute);
        Stand = vertrag.Stand(heute);
        // The postpone right is fixed at construction, so ZeigeAufschubknopf can only change
        // through Aufschubfrage, not through the contract.
        KannAufschieben = Disporegeln.DarfAufschieben(vertrag, disponent, heute);
    }

    /// <summary>Der angenommene Vertrag.</summary>
    public Fahrauftrag Vertrag { get; }

    /// <summary>Die Id des Vertrags.</summary>
    public int Id => Vertrag.Id;

    /// <summary>Die Ladung an der Quelle.</summary>
    public string Fracht => Vertrag.Fracht;
    /// <summary>Die Ladung unterwegs.</summary>
    public string Frachttext => Vertrag.Frachttext;
    /// <summary>Die Strecke nach Abholort und Ziel.</summary>
    public string Strecke => Stadtanzeige.Strecke(Vertrag.Strecke);
    /// <summary>Abholort und Ziel.</summary>
    public string SpielKurz => Vertrag.SpielKurz;
    /// <summary>Die Ladung als Text.</summary>
    public string Ladungstext => Vertrag.Ladungstext;
    /// <summary>Der Preis als Text.</summary>
    public string Preistext => Vertrag.Preistext;
    /// <summary>Die Kilometer als Text.</summary>
    public string Kmtext => Vertrag.KmGesamttext;
    /// <summary>Die Fälligkeit als Text.</summary>
    public string Faelligtext => Vertrag.Faelligtext;
    /// <summary>Der Zustand als Text.</summary>
    public string Zustandstext => Vertrag.Zustandstext;
    /// <summary>Der Fortschritt als Text.</summary>
    public string Fortschrittstext => Vertrag.Fortschrittstext;
    /// <summary>
    /// Ob der Fortschritt gezeigt wird: nur wenn es einen Text dazu gibt und der
    /// Vertrag Zuteilungen hat.
    /// </summary>
    public bool ZeigeFortschritt
        => Vertrag.Fortschrittstext.Length > 0 && Vertrag.HatZuteilungen;

    /// <summary>Der Planstand des Vertrags.</summary>
    public Planstand Stand { get; }
    /// <summary>Der Planstand als Text.</summary>
    public string Planstandtext => Stand switch
    {
        Planstand.Komplett => Vertrag.IstErledigt ? Uebersetzung.Text("erledigt") : Uebersetzung.Text("fertig geplant"),
        Planstand.Ueberfaellig => Uebersetzung.Text("überfällig"),
        _ => Vertrag.Tonnen is { } tonnen and > 0
            ? Uebersetzung.Text("{0:N1} von {1:N1} t verplant", Vertrag.TonnenGeplant, tonnen)
            : Uebersetzung.Text("noch nicht geplant"),
    };

    /// <summary>Ob der Vertrag überfällig ist.</summary>
    public bool Ueberfaellig { get; }

    /// <summary>Der Abzug in Prozent je Fahrt.</summary>
    public int Strafprozent { get; }

    /// <summary>Ob der Preis Abzüge bekommt.</summary>
    public bool ZeigeStrafe => Strafprozent > 0 && !Vertrag.IstErledigt;

    /// <summary>Der Abzug als Text.</summary>
    public string Strafetext => Uebersetzung.Text("{0} Prozent Abzug je Fahrt", Strafprozent);

    /// <summary>Ob bereits Abzüge entstanden sind.</summary>
    public bool HatStrafe => Vertrag.StrafeCents > 0;

    /// <summary>Die bisherige Summe der Abzüge als Text.</summary>
    public string Strafesummetext
        => Uebersetzung.Text("Abzug bisher {0:N0} {1}", Vertrag.StrafeCents / 100m, Vertrag.Zeichen);

    /// <summary>Ob der Vertrag erledigt ist.</summary>
    public bool IstErledigt => Vertrag.IstErledigt;

    /// <summary>Der Trailer, dem er zugeteilt ist.</summary>
    public string Trailertext => Vertrag.Zuteilungen.Length == 0
        ? Uebersetzung.Text("noch kein Trailer")
        : Uebersetzung.Text("Trailer: {0}", string.Join(", ", Vertrag.Zuteilungen
            .Select(zuteilung => zuteilung.Kennzeichen.Length > 0
                ? zuteilung.Kennzeichen : zuteilung.Anhaenger)));

    /// <summary>Ob der Vertrag noch gelöscht werden darf.</summary>
    public bool KannLoeschen => Disporegeln.DarfLoeschen(Vertrag, _darfLoeschen);

    /// <summary>Ob der Vertrag als Rückfracht läuft.</summary>
    public bool IstRueckfracht => Vertrag.RueckfrachtZu is not null;
    /// <summary>Die Erklärung zur Rückfracht.</summary>
    public string Rueckfrachttext => Vertrag.Rueckfrachttext;

    /// <summary>Ob der Löschknopf gezeigt wird.</summary>
    public bool ZeigeLoeschknopf => KannLoeschen && !Loeschfrage;

    /// <summary>Die Erklärung unter dem Löschknopf.</summary>
    public string Loeschfragetext => Vertrag.Loeschstrafe <= 0
        ? Uebersetzung.Text("Wirklich löschen? Noch ist nichts gefahren, darum kostet das keine Strafe. Sobald die erste Fahrt gefahren ist, kostet das Löschen {0} Prozent vom Preis.", Disporegeln.Loeschstrafprozent)
        : Uebersetzung.Text("Wirklich löschen? Zurückgeben geht nicht. Das Löschen kostet die Spedition {0} Strafe, das sind {1} Prozent vom Preis.", Vertrag.Loeschstrafetext, Disporegeln.Loeschstrafprozent);

    /// <summary>
    /// Only switches the row into its confirm state; the deletion itself is not performed here.
    /// </summary>
    [RelayCommand]
    private void FrageLoeschen() => Loeschfrage = true;

    /// <summary>
    /// Cancelling just leaves the confirm state, which brings the delete button back through
    /// ZeigeLoeschknopf.
    /// </summary>
    [RelayCommand]
    private void BehalteAuftrag() => Loeschfrage = false;

    /// <summary>Ob der Termin verschoben werden darf.</summary>
    public bool KannAufschieben { get; }

    /// <summary>Die zur Wahl stehenden Tage des Aufschubs.</summary>
    public IReadOnlyList<string> Aufschubwahl { get; } =
        [.. Enumerable.Range(1, 5).Select(tage => tage == 1
            ? Uebersetzung.Text("1 Tag")
            : Uebersetzung.Text("{0} Tage", tage))];

    /// <summary>Wie viele Tage verschoben wird.</summary>
    public int AufschubTage => Math.Clamp(AufschubIndex + 1, 1, 5);

    /// <summary>Der Termin danach.</summary>
    public DateTime? NeuerTermin => Vertrag.FaelligAm?.AddDays(AufschubTage);

    /// <summary>Die Erklärung des Aufschubs.</summary>
    public string Aufschubfragetext => Uebersetzung.Text("Neuer Termin: {0:dd.MM.yyyy}. Dafür gehen {1} Prozent vom Preis ab, das sind {2}. Verschieben geht nur einmal.", NeuerTermin, Disporegeln.AufschubAbzugProzent, Vertrag.Aufschubabzugtext);

    /// <summary>Ob der Aufschubknopf gezeigt wird.</summary>
    public bool ZeigeAufschubknopf => KannAufschieben && !Aufschubfrage;

    /// <summary>
    /// Like the delete question, this only opens the confirmation; AufschubTage and NeuerTermin are
    /// what the confirm step shows.
    /// </summary>
    [RelayCommand]
    private void FrageAufschub() => Aufschubfrage = true;

    /// <summary>
    /// Cancelling hides the question and shows the postpone button again, without touching
    /// AufschubIndex.
    /// </summary>
    [RelayCommand]
    private void BehalteTermin() => Aufschubfrage = false;

    /// <summary>
    /// ZeigeLoeschknopf depends on this flag, so it must be notified whenever the flag changes or
    /// the button and the question would both be visible.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeLoeschknopf))]
    private bool _loeschfrage;

    /// <summary>
    /// Index into Aufschubwahl, which runs from 0 to 4 for 1 to 5 days; the default 4 preselects 5
    /// days. AufschubTage clamps, so an index of -1 still counts as 1 day and anything above 4 as 5
    /// days.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AufschubTage))]
    [NotifyPropertyChangedFor(nameof(Aufschubfragetext))]
    private int _aufschubIndex = 4;

    /// <summary>
    /// Hides the postpone button while the question is open, so the two never appear together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAufschubknopf))]
    private bool _aufschubfrage;
}
