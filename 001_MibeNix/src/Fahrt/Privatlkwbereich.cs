using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;

namespace MibeNix.Fahrt;

/// <summary>
/// Kaufen und verwalten des Privatflotten-LKW auf dem Heimatmonitor. Auswahl und
/// Kaufen liegen hier beisammen: erst wählt der Fahrer aus der Liste, dann fragt der
/// Monitor, ob gekauft werden soll.
/// </summary>
public sealed partial class Privatlkwbereich : ObservableObject
{
    private readonly IDashboardquelle _quelle;

    [ObservableProperty] private bool _geladen;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HatFehler))] private string _fehler = "";
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Kauffrage))] [NotifyPropertyChangedFor(nameof(Darlehensfrage))] [NotifyPropertyChangedFor(nameof(KannKaufen))] private Privatkatalogwagen? _auswahl;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KannKaufen))] private bool _fragtKauf;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KannKaufen))] private bool _laeuft;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Darlehensfrage))] private string _darlehensgeber = "";
    [ObservableProperty] private bool _darlehenMoeglich;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(Fahrzeuggeldsatz))][NotifyPropertyChangedFor(nameof(Fahrzeuggeldmonat))][NotifyPropertyChangedFor(nameof(ZeigeFahrzeuggeldsatz))][NotifyPropertyChangedFor(nameof(ZeigeFahrzeuggeldmonat))]private Fahrzeuggeldstand? _fahrzeuggeld;

    public Privatlkwbereich(IDashboardquelle quelle)
    {
        _quelle = quelle;
        Eigene = new ObservableCollection<Privatwagenzeile>();
        Katalog = new ObservableCollection<Privatkatalogwagen>();
        Darlehen = new ObservableCollection<Lkwdarlehen>();
    }

    /// <summary>Die Flotte des Fahrers.</summary>
    public ObservableCollection<Privatwagenzeile> Eigene { get; }

    /// <summary>Das Angebot. Es wird einmal aus dem Stand gefüllt.</summary>
    public ObservableCollection<Privatkatalogwagen> Katalog { get; }

    /// <summary>Ob die letzte Aktion einen Fehler gemeldet hat.</summary>
    public bool HatFehler => Fehler.Length > 0;

    /// <summary>Ob der Fahrer noch keinen eigenen LKW hat.</summary>
    public bool KeinLkw => Eigene.Count == 0;

    /// <summary>Ob ein Wagen ausgewählt, die Frage noch nicht offen und keine Aktion läuft.</summary>
    public bool KannKaufen => Auswahl is not null && !FragtKauf && !Laeuft;

    /// <summary>Die Frage des Monitors zur Auswahl.</summary>
    public string Kauffrage
    {
        // With no selection the question is empty, so the screen never gets null.
        get
        {
            Privatkatalogwagen? w = Auswahl;
            return w is null ? "" : Privatlkwregeln.Kauffrage(w);
        }
    }

    /// <summary>
    /// Die Frage nach dem Darlehen zur Auswahl. Leer,
    /// wenn kein Geber mitspielt oder nichts ausgesucht ist.
    /// </summary>
    public string Darlehensfrage
        => Auswahl is { } wagen && Darlehensgeber.Length > 0
            ? Darlehensregeln.Kauffrage(wagen, Darlehensgeber)
            : "";

    /// <summary>
    /// Die Darlehen aus dem letzten Stand, geordnet wie der Dienst sie liefert.
    /// </summary>
    public ObservableCollection<Lkwdarlehen> Darlehen { get; }

    /// <summary>Wie viele eigene Wagen gesperrt sind.</summary>
    public int Gesperrte => Eigene.Count(zeile => zeile.Wagen.Gesperrt);

    /// <summary>
    /// Only the first row marked active counts; if there are several, the rest are ignored.
    /// </summary>
    private Privatwagenzeile? AktiveZeile => Eigene.FirstOrDefault(zeile => zeile.Wagen.Aktiv);

    /// <summary>Der Wagen, mit dem gefahren wird.</summary>
    public string Aktivtext => AktiveZeile?.Wagen.Kopf ?? (KeinLkw ? Uebersetzung.Text("Noch kein eigener LKW") : Uebersetzung.Text("Kein LKW aktiv"));

    /// <summary>Der Hinweis darunter: sein Zustand, oder wo man einen wählt oder kauft.</summary>
    public string Aktivhinweis => AktiveZeile?.Wagen.Zustandtext
        ?? (KeinLkw
            ? Uebersetzung.Text("Unter Papiere und LKW kannst du dir einen eigenen LKW kaufen.")
            : Uebersetzung.Text("Unter Papiere und LKW wählst du aus, mit welchem du fährst."));

    /// <summary>
    /// Der Satz als Prozentzahl, wie der Monitor ihn zeigt. Leer, solange nichts
    /// gemeldet wurde.
    /// </summary>
    public string Fahrzeuggeldsatz => Fahrzeuggeld?.Satzzeile ?? "";

    /// <summary>
    /// Der Monatsbetrag. Leer, solange nichts gemeldet wurde.
    /// </summary>
    public string Fahrzeuggeldmonat => Fahrzeuggeld?.Standzeile ?? "";

    /// <summary>
    /// Ob der Monitor für den Satz einen Wert hat.
    /// </summary>
    public bool ZeigeFahrzeuggeldsatz => Fahrzeuggeld?.ZeigeSatz ?? false;

    /// <summary>
    /// Ob der Monatsbetrag zu sehen ist: nur mit Satz und eigenem LKW.
    /// </summary>
    public bool ZeigeFahrzeuggeldmonat => (Fahrzeuggeld?.ZeigeSatz ?? false) && !KeinLkw;

    /// <summary>Lädt den Stand und das Fahrzeuggeld vom Dienst.</summary>
    public async Task LadeAsync()
    {
        // The state is taken over before the vehicle allowance is fetched, so the lists already
        // show while the second call is still pending.
        Privatlkwstand? stand = await _quelle.PrivatlkwAsync();
        Uebernimm(stand);
        Fahrzeuggeldstand? f = await _quelle.FahrzeuggeldAsync();
        // Setting this raises the four allowance properties; ZeigeFahrzeuggeldmonat also depends
        // on KeinLkw, which is why Uebernimm raises it separately.
        Fahrzeuggeld = f;
    }

    private void Uebernimm(Privatlkwstand? stand)
    {
        // A null state leaves everything unchanged, including Geladen, so the screen keeps its
        // previous content.
        if (stand is null)
        {
            return;
        }
        Eigene.Clear();
        foreach (Privatwagen wagen in stand.Eigene)
        {
            // Each row gets a reference to this view model and the workshop list of this state;
            // without workshops an empty list is passed, never null.
            Eigene.Add(new Privatwagenzeile(this, wagen, stand.Werkstaetten ?? []));
        }
        // Der Katalog füllt sich nur einmal.
        if (Katalog.Count == 0)
        {
            foreach (Privatkatalogwagen w in stand.Katalog)
            {
                Katalog.Add(w);
            }
        }
        DarlehenMoeglich = stand.DarlehenMoeglich;
        Darlehensgeber = stand.Darlehensgeber ?? "";
        Darlehen.Clear();
        foreach (Lkwdarlehen d in stand.Darlehen ?? [])
        {
            Darlehen.Add(d);
        }
        Geladen = true;
        // These properties are computed from the collections or from Darlehensgeber and have no
        // change notification of their own, so they are raised here by hand after every takeover.
        OnPropertyChanged(nameof(Darlehensfrage));
        OnPropertyChanged(nameof(KeinLkw));
        OnPropertyChanged(nameof(ZeigeFahrzeuggeldmonat));
        OnPropertyChanged(nameof(Gesperrte));
        OnPropertyChanged(nameof(Aktivtext));
        OnPropertyChanged(nameof(Aktivhinweis));
    }

    /// <summary>Öffnet die Frage des Monitors, sofern etwas ausgewählt ist.</summary>
    [RelayCommand]
    private void FrageKauf() => FragtKauf = Auswahl is not null;

    /// <summary>Schließt die Frage wieder.</summary>
    [RelayCommand]
    private void LassKauf() => FragtKauf = false;

    [RelayCommand]
    private Task Kaufe()
    {
        // The selection is read once, so a change during the await does not switch the truck being
        // bought.
        Privatkatalogwagen? wagen = Auswahl;
        return wagen is null
            ? Task.CompletedTask
            : FuehreAusAsync(
                () => _quelle.KaufeLkwAsync(wagen.Id),
                () =>
                {
                    // Only after a successful purchase are the question closed and the selection
                    // cleared; this also sets KannKaufen to false until something is chosen again.
                    FragtKauf = false;
                    Auswahl = null;
                });
    }

    /// <summary>Wie <see cref="Kaufe"/>, mit Darlehen.</summary>
    [RelayCommand]
    private Task KaufeMitDarlehen()
    {
        Privatkatalogwagen? wagen = Auswahl;
        return wagen is null
            ? Task.CompletedTask
            : FuehreAusAsync(
                () => _quelle.KaufeLkwAsync(wagen.Id, default, true),
                () =>
                {
                    FragtKauf = false;
                    Auswahl = null;
                });
    }

    /// <summary>Wählt einen Eigenen als den gefahrenen oder schaltet ihn wieder ab.</summary>
    public Task SchalteAsync(Privatwagen wagen, bool aktiv)
        => FuehreAusAsync(() => _quelle.SchalteLkwAsync(wagen.Id, aktiv));

    /// <summary>Versichert den Wagen.</summary>
    public Task VersichereAsync(Privatwagen wagen)
        => FuehreAusAsync(() => _quelle.VersichereLkwAsync(wagen.Id));

    /// <summary>Verkauft den Wagen.</summary>
    public Task VerkaufeAsync(Privatwagen wagen)
        => FuehreAusAsync(() => _quelle.VerkaufeLkwAsync(wagen.Id));

    /// <summary>Lässt den Wagen reparieren.</summary>
    public Task RepariereAsync(Privatwagen wagen)
        => FuehreAusAsync(() => _quelle.RepariereLkwAsync(wagen.Id));

    /// <summary>Lässt den Wagen in der gewählten Werkstatt reparieren.</summary>
    public Task RepariereInAsync(Privatwagen wagen, Privatwerkstatt werkstatt)
        => FuehreAusAsync(() => _quelle.RepariereLkwInAsync(wagen.Id, werkstatt.NiederlassungId));

    /// <summary>
    /// Ruft eine Aktion des Dienstes auf und übernimmt den neuen Stand oder zeigt den Fehler.
    /// Solange sie läuft, wird über <see cref="Laeuft"/> keine weitere gestartet.
    /// </summary>
    private async Task FuehreAusAsync(Func<Task<(Privatlkwstand? Stand, string? Fehler)>> aktion, Action? danach = null)
    {
        // Guards against overlapping service calls: while one action runs, every further call
        // returns at once, so a double click neither buys twice nor lets two results overwrite
        // each other.
        if (Laeuft)
        {
            return;
        }
        Laeuft = true;
        Fehler = "";
        try
        {
            (Privatlkwstand? stand, string? fehler) = await aktion();
            // A non-null state counts as success even when an error text comes with it; that text
            // is then dropped and only the state is taken over.
            if (stand is not null)
            {
                Uebernimm(stand);
                // The follow-up runs only after the new state has been taken over, so clearing the
                // selection never happens when the call failed.
                danach?.Invoke();
                return;
            }
            // On failure the purchase question is closed as well, so the driver sees the error
            // instead of a still-open question.
            Fehler = fehler ?? "";
            FragtKauf = false;
        }
        finally
        {
            // Reset in finally, so an exception from the service does not leave every later action
            // blocked.
            Laeuft = false;
        }
    }
}
