using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Dispo;
using MibeNix.Services;

namespace MibeNix.Dispo;

/// <summary>
/// Hier plant der Fahrer seine Busfahrten: Linien mit Start, Ziel, verabredeter Dauer, Zwischenhalten und Notiz.
///
/// Offene Linien des Fahrers selbst lassen sich auch ins Spiel legen, siehe auch <see cref="Bustouren.NaechsteAsync"/>.
/// </summary>
public sealed partial class Buslinienbereich : ObservableObject
{
    /// <summary>
    /// Only talks to the server for lists and changes; placing a route into the game goes through
    /// _leger instead.
    /// </summary>
    private readonly ApiClient _api;
    /// <summary>
    /// May be null, in which case KannInsSpiel is false and InsSpielAsync does nothing.
    /// </summary>
    private readonly ILinienleger? _leger;

    public Buslinienbereich(ApiClient api, ILinienleger? leger = null)
    {
        _api = api;
        _leger = leger;
        spielmeldung = "";
        Linien = [];
        Fahrer = [];
        Staedte = [];
        Fristen = [1, 2, 3, 5, 7, 14];
        tage = 3;
        notiz = "";
        Halte = [];
        fehler = "";
    }

    /// <summary>Nur mit einem Leger lässt sich eine Linie ins Spiel legen.</summary>
    public bool KannInsSpiel => _leger is not null;

    /// <summary>Von leer auf etwas schaltet sich die Kachel dazu ein.</summary>
    public bool HatSpielmeldung => Spielmeldung.Length > 0;

    /// <summary>
    /// The route itself is checked inside the command, so that a refused route gives a message
    /// instead of a greyed-out button.
    /// </summary>
    private bool KannLegen(Buslinienplan? linie) => !LegtGerade;

    [RelayCommand(CanExecute = nameof(KannLegen))]
    private async Task InsSpielAsync(Buslinienplan? linie)
    {
        // A null route or no placer returns silently without touching Spielmeldung.
        if (_leger is null || linie is null)
        {
            return;
        }
        // ich is the value last passed to LadeAsync, so before loading it stays 0 and no route
        // matches.
        if (linie.FahrerId != ich)
        {
            Spielmeldung = Uebersetzung.Text("Nur der Fahrer selbst kann die Tour in sein Spiel legen.");
            return;
        }
        if (linie.Status != Buslinienstatus.Offen)
        {
            Spielmeldung = Uebersetzung.Text("Nur offene Touren lassen sich ins Spiel legen.");
            return;
        }

        // Set before the first await so the command disables itself and a second click cannot
        // start a parallel placement.
        LegtGerade = true;
        Spielmeldung = Uebersetzung.Text("Die App sucht deine Haltestelle im Spiel, das dauert ein paar Sekunden.");
        try
        {
            // The placer's returned text replaces the waiting message; only ApiException is turned
            // into a message, other exceptions still pass through finally.
            Spielmeldung = await _leger.LegeAsync(linie);
        }
        catch (ApiException e)
        {
            Spielmeldung = e.Message;
        }
        finally
        {
            // Runs on every exit path, so the button is enabled again even after an error.
            LegtGerade = false;
        }
    }

    /// <summary>Die Linien des Unternehmens.</summary>
    public ObservableCollection<Buslinienplan> Linien { get; }

    /// <summary>Fahrer zur Auswahl für den, der für andere plant.</summary>
    public ObservableCollection<Dispofahrer> Fahrer { get; }

    /// <summary>Die Städte des Spiels zur Auswahl, sortiert.</summary>
    public ObservableCollection<string> Staedte { get; }

    /// <summary>Fristen zur Wahl, in Tagen.</summary>
    public IReadOnlyList<int> Fristen { get; }

    /// <summary>Die Zwischenhalte in der Reihenfolge der Fahrt.</summary>
    public ObservableCollection<string> Halte { get; }

    /// <summary>Ob Zwischenhalte geplant sind.</summary>
    public bool HatHalte => Halte.Count > 0;

    /// <summary>
    /// Plant der Fahrer selbst, ist es seine Tour. Wer für andere plant, bekommt den Hinweis für die Fahrer.
    /// </summary>
    public string Einleitung => DarfPlanen
        ? Uebersetzung.Text("Plane hier, wer welche Linie fährt, auf Wunsch mit Zwischenhalten. Der Fahrer nimmt im Busmarkt des Spiels eine Linie mit diesem Start und Ziel, die über die Halte fährt, oder baut sie in der HaulMP-Coach-App nach. Dann wird sie hier abgehakt. Für eine Rundfahrt ist das Ziel wieder die Startstadt.")
        : Uebersetzung.Text("Plane hier deine eigene Tour, auf Wunsch mit Zwischenhalten. Nimm im Busmarkt des Spiels eine Linie mit diesem Start und Ziel, die über deine Halte fährt, oder bau sie in der HaulMP-Coach-App nach. Dann wird sie hier abgehakt. Für eine Rundfahrt nimmst du als Ziel wieder die Startstadt.");

    /// <summary>Die Schaltfläche nennt, was der Knopf gerade tut.</summary>
    public string Anlegentext => DarfPlanen ? Uebersetzung.Text("Linie planen") : Uebersetzung.Text("Eigene Tour planen");

    /// <summary>
    /// Fehler is never null, since every assignment uses a string and the constructor starts it
    /// empty.
    /// </summary>
    public bool HatFehler => Fehler.Length > 0;
    /// <summary>
    /// Not generated from Linien, so every method that replaces the list raises this change by
    /// hand.
    /// </summary>
    public bool KeineLinien => Linien.Count == 0;

    /// <summary>Höchstlänge der Notiz.</summary>
    public int NotizMaximum => 300;

    /// <summary>
    /// The generated setter also raises HatSpielmeldung, keeping the tile in step with the text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatSpielmeldung))]
    private string spielmeldung;

    /// <summary>
    /// Changing this re-queries KannLegen for InsSpielCommand.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InsSpielCommand))]
    private bool legtGerade;

    /// <summary>Der Fahrer, für den geplant wird, wenn man für andere plant.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AnlegenCommand))]
    private Dispofahrer? gewaehlterFahrer;

    /// <summary>Die Startstadt. Gewählt wird sie aus <see cref="Staedte"/>.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AnlegenCommand))]
    private string? vonStadt;

    /// <summary>Die Zielstadt, genauso wie die Startstadt. Für die Rundfahrt kommt dort die Startstadt hin.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(AnlegenCommand))]
    private string? nachStadt;

    /// <summary>Die verabredete Fahrzeit in Tagen.</summary>
    [ObservableProperty]
    private int tage;

    /// <summary>Frei für ein Wort des Fahrers, Hinweis oder Abstimmung.</summary>
    [ObservableProperty]
    private string notiz;

    /// <summary>Darf der Fahrende mehr als seine eigene Tour? Dann plant er auch für andere.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Einleitung))]
    [NotifyPropertyChangedFor(nameof(Anlegentext))]
    [NotifyCanExecuteChangedFor(nameof(AnlegenCommand))]
    private bool darfPlanen;

    /// <summary>
    /// Wer der Fahrende ist, damit ohne Wahl eines Fahrers die eigene Tour angelegt wird.
    /// </summary>
    private int ich;

    /// <summary>Neuer Stopp in Eingabe, wird mit dem Knopf an die Liste gehängt.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(HaltDazuCommand))]
    private string? neuerHalt;

    /// <summary>
    /// Empty means no error; each server action clears it before its call.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatFehler))]
    private string fehler;

    /// <summary>
    /// Das Laden holt die Linien und, wenn noch keine vorliegt, die Stadtliste und übernimmt die Fahrerliste.
    /// </summary>
    public async Task LadeAsync(IReadOnlyList<Dispofahrer> fahrer, bool darfPlanen, int ich)
    {
        // Set first so that Fuer and the planning texts already use the new role while the lists
        // load.
        DarfPlanen = darfPlanen;
        this.ich = ich;
        Ersetze(Fahrer, fahrer);
        Fehler = "";
        try
        {
            Ersetze(Linien, await _api.BuslinienAsync());
            // Cities are fetched only once per instance; later loads keep the sorted list.
            if (Staedte.Count == 0)
            {
                // Sorted with the current culture, ignoring case.
                Ersetze(Staedte, (await _api.BusstaedteAsync()).Order(StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true)));
            }
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        // Raised even after a failure, since Linien may already have been replaced before the city
        // call failed.
        OnPropertyChanged(nameof(KeineLinien));
    }

    /// <summary>
    /// At most eight stops; with eight listed the command stays disabled.
    /// </summary>
    private bool KannHaltDazu() => NeuerHalt is { Length: > 0 } && Halte.Count < 8;

    /// <summary>Der Stopp geht ans Ende der Fahrt, das Eingabefeld wird geleert.</summary>
    [RelayCommand(CanExecute = nameof(KannHaltDazu))]
    private void HaltDazu()
    {
        // Repeats the CanExecute check, because a command can still be executed directly.
        if (NeuerHalt is not { Length: > 0 } halt)
        {
            return;
        }
        Halte.Add(halt);
        // Clearing the input disables the command again until something new is typed.
        NeuerHalt = null;
        MeldeHalte();
    }

    [RelayCommand]
    private void HaltWeg(string? halt)
    {
        if (halt is null)
        {
            return;
        }
        // Removes only the first equal entry, so if a stop name appears twice one copy stays.
        Halte.Remove(halt);
        MeldeHalte();
    }

    /// <summary>
    /// Halte changes are not observed, so HatHalte and the eight-stop limit have to be refreshed by
    /// hand.
    /// </summary>
    private void MeldeHalte()
    {
        OnPropertyChanged(nameof(HatHalte));
        HaltDazuCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Für wen die Linie geplant wird. Bei den eigenen Touren steht der Fahrende selbst bereit.</summary>
    private int? Fuer() => DarfPlanen ? GewaehlterFahrer?.Id : (ich > 0 ? ich : null);

    /// <summary>
    /// Those who plan for others need a chosen driver; otherwise ich must be positive.
    /// </summary>
    private bool KannAnlegen() => Fuer() is not null && VonStadt is { Length: > 0 } && NachStadt is { Length: > 0 };

    [RelayCommand(CanExecute = nameof(KannAnlegen))]
    private async Task AnlegenAsync()
    {
        // Recomputes the conditions of KannAnlegen, since they may have changed before execution.
        if (Fuer() is not { } fahrer || VonStadt is not { Length: > 0 } von || NachStadt is not { Length: > 0 } nach)
        {
            return;
        }

        Fehler = "";
        try
        {
            // The stops are copied into a new array, so clearing Halte afterwards does not empty
            // the request; the server's reply replaces the whole list.
            Ersetze(Linien, await _api.BuslinieAnlegenAsync(new Buslinienwunsch(fahrer, von, nach, Tage, Notiz, [.. Halte])));
            // Note and stops are cleared only on success, so a failed request keeps the input for
            // another try.
            Notiz = "";
            Halte.Clear();
            MeldeHalte();
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        OnPropertyChanged(nameof(KeineLinien));
    }

    [RelayCommand]
    private async Task LoeschenAsync(Buslinienplan? linie)
    {
        if (linie is null)
        {
            return;
        }

        Fehler = "";
        try
        {
            // The server returns the remaining routes, which replace the local list instead of
            // removing one item.
            Ersetze(Linien, await _api.BuslinieLoeschenAsync(linie.Id));
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        OnPropertyChanged(nameof(KeineLinien));
    }

    /// <summary>
    /// Clear and then Add raise one reset and one change per item, and bound views see the same
    /// collection instance.
    /// </summary>
    private static void Ersetze<T>(ObservableCollection<T> ziel, IEnumerable<T> neu)
    {
        ziel.Clear();
        foreach (T eintrag in neu)
        {
            ziel.Add(eintrag);
        }
    }
}
