/*
 * Shows a company's level and XP progress and lets permitted members choose its appearance.
 * LadeAsync fetches an Xpstand from the ApiClient, and Uebernimm rebuilds every option list, tile,
 * source row, ladder cell and entry from it. SpeichereAsync sends the current choice and passes
 * the returned state through the same Uebernimm. Each selected-value property routes its change
 * into AuswahlGeaendert, which re-marks the options and raises the dependent notifications; the
 * _stellt flag silences that path while SetzeAuswahl assigns everything at once. The saved choice
 * in _gespeichert, compared in Bereinigt form, drives HatAenderungen and with it whether Save and
 * Discard can run.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>
/// Das Aussehen der Spedition mit Level und XP.
/// Gerechnet wird auf dem Server, hier wird nur dargestellt und gewählt:
/// Rahmen, Namensfarbe, Akzentfarbe, Symbol, Slogan und der Stil des
/// Ausweises. Eine freie Farbe darf man erst wählen, wenn ihre Freischaltung
/// erreicht ist. Geändert werden dürfen sie
/// nur vom Inhaber und von Mitgliedern mit dem Recht, Einstellungen zu
/// bearbeiten, für alle anderen sind die Schaltflächen aus.
/// </summary>
public sealed partial class SpeditionsxpViewModel : ObservableObject
{
    /// <summary>Zeit der Quellentabelle aus den letzten Einträgen.</summary>
    private const int Quellentage = 30;

    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    /// <summary>
    /// Last state taken from the server, kept only when it reports Verfuegbar; while it is null,
    /// the derived properties fall back to level 1, 0 XP or empty text.
    /// </summary>
    private Xpstand? _stand;
    /// <summary>
    /// True only while SetzeAuswahl assigns several properties; AuswahlGeaendert and both
    /// free-colour handlers return early on it, so a full assignment ends in one refresh and does
    /// not feed back into the selection.
    /// </summary>
    private bool _stellt;
    /// <summary>
    /// Set by the first Uebernimm, even one without state; until then a load always takes the
    /// server's selection, and a failed load clears the view.
    /// </summary>
    private bool _hatGeladen;
    /// <summary>
    /// Level shown in the ladder detail; Uebernimm resets it to the next reward level (or the top
    /// level when none is left), and SetzeFokus moves it on a click.
    /// </summary>
    private int _fokus;
    /// <summary>
    /// Stored in Bereinigt form, so HatAenderungen compares it like with like against the cleaned
    /// current Wunsch; Verwirf restores it.
    /// </summary>
    private Aussehenwunsch _gespeichert = new("", "", "", "", "", "");
    /// <summary>
    /// Clock time of the last save as HH:mm, used by Speicherinfo; an empty value shows no time.
    /// </summary>
    private string _gespeichertUm = "";

    /// <summary>Die angebotenen Rahmen, der erste ist immer frei.</summary>
    public ObservableCollection<Xpoption> Rahmenoptionen { get; } = [];
    /// <summary>Die angebotenen Namensfarben, die erste ist immer frei.</summary>
    public ObservableCollection<Xpoption> Farboptionen { get; } = [];
    /// <summary>Die angebotenen Akzentfarben, die erste ist immer frei.</summary>
    public ObservableCollection<Xpoption> Akzentoptionen { get; } = [];
    public ObservableCollection<Xpoption> Symboloptionen { get; } = [];
    public ObservableCollection<Xpoption> Stiloptionen { get; } = [];
    public ObservableCollection<Xpkachel> Kacheln { get; } = [];
    public ObservableCollection<Xpquelle> Quellen { get; } = [];
    /// <summary>
    /// One cell per level from 1 up to Xpregeln.HoechstesLevelUeberhaupt, rebuilt by BaueLeiter.
    /// </summary>
    public ObservableCollection<Xpzelle> Zellen { get; } = [];
    /// <summary>
    /// Unlike Zellen, only levels that appear in the catalogue get a row here.
    /// </summary>
    public ObservableCollection<Xpstufe> Stufen { get; } = [];
    public ObservableCollection<Xpzeile> Eintraege { get; } = [];

    /// <summary>
    /// Guards both loading and saving: while true, LadeAsync returns at once and Aenderbar and
    /// KannSpeichern are false.
    /// </summary>
    [ObservableProperty] private bool _laedt;
    /// <summary>
    /// The free picker's value; it reaches GewaehlteNamensfarbe only through
    /// OnFreieNamensfarbeChanged, which needs editing allowed, the free colour unlocked and a value
    /// passing FarbeGueltig.
    /// </summary>
    [ObservableProperty] private string _freieNamensfarbe;
    [ObservableProperty] private string _freieAkzentfarbe;
    [ObservableProperty] private string _meldung = "";
    [ObservableProperty] private string _fehler = "";
    [ObservableProperty] private string _gewaehlterRahmen = "";
    [ObservableProperty] private string _gewaehlteNamensfarbe = "";
    [ObservableProperty] private string _gewaehlteAkzentfarbe = "";
    [ObservableProperty] private string _gewaehltesSymbol = "";
    [ObservableProperty] private string _gewaehlterStil = "";
    [ObservableProperty] private string _slogan = "";

    public SpeditionsxpViewModel(ApiClient api, SessionState sitzung)
    {
        _api = api;
        _sitzung = sitzung;
        // Both pickers start at the same grey and move only when SetzeAuswahl receives a valid
        // colour.
        _freieNamensfarbe = "#C8C8C8";
        _freieAkzentfarbe = "#C8C8C8";
    }

    /// <summary>Der Rahmen der Karte, wie er gerade angezeigt wird.</summary>
    public string Rahmenanzeige => !Verfuegbar ? "" : (GewaehlterRahmen.Length > 0 ? GewaehlterRahmen : "keiner");

    /// <summary>
    /// Because Uebernimm stores only available states, this is true exactly when _stand is set.
    /// </summary>
    public bool Verfuegbar => _stand is { Verfuegbar: true };
    public bool IstBus => _stand?.IstBus ?? false;
    /// <summary>Inhaber und Mitglieder mit dem Recht „Einstellungen bearbeiten“.</summary>
    public bool DarfAendern => Verfuegbar && _stand!.DarfAendern;
    /// <summary>
    /// Both this and DarfAendern are false while nothing is loaded, so neither the edit controls
    /// nor the view-only hint apply then.
    /// </summary>
    public bool NurAnsehen => Verfuegbar && !DarfAendern;
    /// <summary>Ändern ist an und nichts wird gerade geladen.</summary>
    private bool Aenderbar => DarfAendern && !Laedt;
    /// <summary>
    /// The owner check reads the session user, not the loaded state; a missing user counts as not
    /// owner.
    /// </summary>
    public string Rollenchip => (_sitzung.User?.IsOwner ?? false)
        ? Uebersetzung.Text("Inhaber")
        : (DarfAendern ? Uebersetzung.Text("Recht: Einstellungen bearbeiten") : Uebersetzung.Text("Mitglied, nur ansehen"));

    public string Ansehenhinweis =>
        Uebersetzung.Text("Ändern dürfen nur der Inhaber und Mitglieder mit dem Recht „Einstellungen bearbeiten“. Du siehst hier die gespeicherte Auswahl.");

    // ── Der Kopf ─────────────────────────────────────────────

    private long Xp => _stand?.Xp ?? 0;
    /// <summary>
    /// Read separately from Level: unlocks, reached markers and Naechste go by it, while the bar
    /// and the current cell use Level.
    /// </summary>
    private int HoechstesLevel => _stand?.HoechstesLevel ?? 1;
    public int Level => _stand?.Level ?? 1;
    public string LevelText => $"{Level}";
    /// <summary>Fortschritt im aktuellen Level, von 0 bis 1.</summary>
    public double Anteil =>
        _stand is not { Level: < Xpregeln.HoechstesLevelUeberhaupt } stand ? 1 :
        stand.SchwelleNaechstes - stand.SchwelleLevel is var spanne and > 0
            ? Math.Clamp((double)(stand.Xp - stand.SchwelleLevel) / spanne, 0, 1)
            : 0;
    public string BalkenLinks => Uebersetzung.Text("Level {0}", Level);
    /// <summary>
    /// XP gained inside the current level against the level's width; thresholds 1000 and 1500 with
    /// 1200 XP give "200 von 500 XP", and Anteil divides the same numbers to 0.4. A value below the
    /// threshold shows as 0.
    /// </summary>
    public string BalkenMitte => _stand is { } stand
        ? Uebersetzung.Text(
            "{0:N0} von {1:N0} XP",
            Math.Max(0, stand.Xp - stand.SchwelleLevel),
            stand.SchwelleNaechstes - stand.SchwelleLevel)
        : "";
    /// <summary>
    /// At the top level there is no further level to name.
    /// </summary>
    public string BalkenRechts => Level < Xpregeln.HoechstesLevelUeberhaupt ? Uebersetzung.Text("Level {0}", Level + 1) : Uebersetzung.Text("Höchstes Level");
    public string XpGesamtText => Uebersetzung.Text("{0:N0} XP", Xp);

    /// <summary>Die nächste Stufe und was sie bringt.</summary>
    private Xpbelohnung[] Naechste =>
        _stand is null
            ? []
            : MibeNix.Contracts.Companies.Xpregeln.Katalog
                .Where(b => b.Level > HoechstesLevel)
                .GroupBy(b => b.Level)
                .OrderBy(g => g.Key)
                .Take(1)
                .SelectMany(g => g)
                .ToArray();

    /// <summary>
    /// Naechste collects every catalogue reward of the lowest level above HoechstesLevel and is
    /// recomputed on each access; with highest level 7 and rewards at 5, 10, 10 and 15, both
    /// level-10 rewards are returned.
    /// </summary>
    public bool HatNaechste => Naechste.Length > 0;
    /// <summary>
    /// True only with a loaded state and no catalogue level left above the highest level reached.
    /// </summary>
    public bool AllesFreigeschaltet => Verfuegbar && !HatNaechste;
    public string NaechsteText => Naechste.Length > 0
        ? Uebersetzung.Text("Level {0}: {1}", Naechste[0].Level, Belohnungsnamen(Naechste))
        : "";
    /// <summary>
    /// Remaining XP to the threshold of the next reward level, which can lie several levels ahead,
    /// not just to the next level; never below zero.
    /// </summary>
    public string NaechsteRest => Naechste.Length > 0
        ? Uebersetzung.Text("noch {0:N0} XP", Math.Max(0, MibeNix.Contracts.Companies.Xpregeln.Schwelle(Naechste[0].Level) - Xp))
        : "";
    public string AllesText => Uebersetzung.Text("Level 100 ist erreicht, jede Belohnung steht zur Verfügung.");

    // ── Das Aussehen ─────────────────────────────────────────

    /// <summary>Die gewählte Akzentfarbe.</summary>
    public string AkzentFarbe => GewaehlteAkzentfarbe;

    /// <summary>True, wenn die Auswahl von der gespeicherten abweicht.</summary>
    public bool HatAenderungen => Verfuegbar
        && MibeNix.Contracts.Companies.Xpregeln.Bereinigt(Wunsch()) != MibeNix.Contracts.Companies.Xpregeln.Bereinigt(_gespeichert);

    /// <summary>
    /// Checked in order: missing rights first, then unsaved changes, then a stored save time,
    /// otherwise plain "Alles gespeichert".
    /// </summary>
    public string Speicherinfo =>
        !DarfAendern ? Uebersetzung.Text("Nur ansehen: Speichern dürfen der Inhaber und Mitglieder mit dem Recht Einstellungen bearbeiten.")
        : HatAenderungen ? Uebersetzung.Text("Ungespeicherte Änderungen. Der Ausweis zeigt eine Vorschau.")
        : _gespeichertUm.Length > 0 ? Uebersetzung.Text("Gespeichert um {0} Uhr.", _gespeichertUm)
        : Uebersetzung.Text("Alles gespeichert.");

    /// <summary>Der Slogan ist noch nicht freigeschaltet.</summary>
    public bool SloganGesperrt => Verfuegbar && !Frei(MibeNix.Contracts.Companies.Xpregeln.Schluessel("slogan", "frei"));
    /// <summary>
    /// HatSlogan ignores surrounding whitespace, while SloganZaehler counts the raw length
    /// including spaces.
    /// </summary>
    public bool HatSlogan => Slogan.Trim().Length > 0;
    public bool SloganFrei => !SloganGesperrt;
    /// <summary>
    /// Needs edit rights, no load or save running and the slogan key unlocked.
    /// </summary>
    public bool SloganBearbeitbar => Aenderbar && !SloganGesperrt;
    public string SloganAb => Uebersetzung.Text("ab Level {0}", LevelVon(MibeNix.Contracts.Companies.Xpregeln.Schluessel("slogan", "frei")));
    public int SloganLaenge => Xpregeln.SloganHoechstens;
    public string SloganZaehler => Uebersetzung.Text("{0} von {1}", Slogan.Length, Xpregeln.SloganHoechstens);

    /// <summary>
    /// Locked when the free-colour key is missing from the unlocked list; false while nothing is
    /// loaded, so no lock notice shows then.
    /// </summary>
    public bool NamensfarbeFreiGesperrt => Verfuegbar && !Frei(MibeNix.Contracts.Companies.Xpregeln.Schluessel("namensfarbe", "frei"));
    public bool NamensfarbeFreiBedienbar => Aenderbar && !NamensfarbeFreiGesperrt;
    public string NamensfarbeFreiAb => Uebersetzung.Text("ab Level {0}", LevelVon(MibeNix.Contracts.Companies.Xpregeln.Schluessel("namensfarbe", "frei")));
    /// <summary>Die eingestellte Namensfarbe ist keine der angebotenen, der Regler ist im Spiel.</summary>
    public bool NamensfarbeFreiGewaehlt => GewaehlteNamensfarbe.Length > 0
        && Farboptionen.All(o => !string.Equals(o.Farbe, GewaehlteNamensfarbe, StringComparison.OrdinalIgnoreCase));

    public bool AkzentfarbeGesperrt => Verfuegbar && !Frei(MibeNix.Contracts.Companies.Xpregeln.Schluessel("akzentfarbe", "frei"));
    public bool AkzentfarbeBedienbar => Aenderbar && !AkzentfarbeGesperrt;
    public string AkzentfarbeAb => Uebersetzung.Text("ab Level {0}", LevelVon(MibeNix.Contracts.Companies.Xpregeln.Schluessel("akzentfarbe", "frei")));
    /// <summary>
    /// A non-empty accent matching none of the offered colours (ignoring case) counts as set by the
    /// free picker; before the lists are built any non-empty value matches this.
    /// </summary>
    public bool AkzentfarbeFreiGewaehlt => GewaehlteAkzentfarbe.Length > 0
        && Akzentoptionen.All(o => !string.Equals(o.Farbe, GewaehlteAkzentfarbe, StringComparison.OrdinalIgnoreCase));

    // ── Die Leiter ───────────────────────────────────────────

    public string FokusKopf => Uebersetzung.Text("Level {0} ab {1:N0} XP", _fokus, MibeNix.Contracts.Companies.Xpregeln.Schwelle(_fokus));
    public string FokusInhalt
    {
        get
        {
            // Rewards whose level equals the focus exactly; none means the level only raises the
            // threshold.
            var belohnungen = MibeNix.Contracts.Companies.Xpregeln.Katalog.Where(b => b.Level == _fokus).ToArray();
            return belohnungen.Length == 0
                ? Uebersetzung.Text("keine neue Belohnung, weiter sammeln.")
                : Uebersetzung.Text("schaltet frei: {0}.", Belohnungsnamen(belohnungen));
        }
    }
    /// <summary>
    /// Uses the same rule as the erreicht flag in BaueLeiter, so the detail and the ladder agree.
    /// </summary>
    public bool FokusErreicht => _fokus <= HoechstesLevel;
    public bool FokusOffen => !FokusErreicht;
    public string FokusRest => Uebersetzung.Text("noch {0:N0} XP", Math.Max(0, MibeNix.Contracts.Companies.Xpregeln.Schwelle(_fokus) - Xp));
    /// <summary>
    /// Number of unlocked keys the server sent, set against the total catalogue size.
    /// </summary>
    public string Freigeschaltetchip => Uebersetzung.Text("{0} von {1} freigeschaltet", _stand?.Freigeschaltet.Length ?? 0, MibeNix.Contracts.Companies.Xpregeln.Katalog.Count);
    /// <summary>
    /// Counts all delivered entries, while the source table sums only those from the last
    /// Quellentage days.
    /// </summary>
    public string QuellenUnter => Uebersetzung.Text("Aus den letzten {0} Einträgen nach Quelle.", _stand?.Letzte.Length ?? 0);
    public bool HatEintraege => Eintraege.Count > 0;
    public bool KeineEintraege => Eintraege.Count == 0;
    public bool Unverfuegbar => !Verfuegbar;
    /// <summary>
    /// Options with an empty name are the default "Keines" and are left out of count and minimum;
    /// DefaultIfEmpty(1) keeps Min from throwing when no symbols exist.
    /// </summary>
    public string SymbolHinweis => Uebersetzung.Text("{0} Symbole, das erste ab Level {1}",
        Symboloptionen.Count(o => o.Name.Length > 0),
        Symboloptionen.Where(o => o.Name.Length > 0).Select(o => o.Level).DefaultIfEmpty(1).Min());
    public string SloganHinweis => Uebersetzung.Text("bis {0} Zeichen", Xpregeln.SloganHoechstens);

    // ── Laden und Speichern ──────────────────────────────────

    public async Task LadeAsync()
    {
        // Returns while a load or save runs, so overlapping calls do not rebuild the lists twice.
        if (Laedt) return;
        Laedt = true;
        try
        {
            // HatAenderungen is evaluated before Uebernimm replaces the state, so it compares the
            // user's edits with the previously saved choice.
            var stand = await _api.SpeditionsxpAsync();
            // Ungespeicherte Änderungen bleiben stehen.
            Uebernimm(stand, auswahlUebernehmen: !_hatGeladen || !HatAenderungen);
        }
        catch (ApiException)
        {
            // Only a failing first load clears the view; later failures keep the last state on
            // screen. Exceptions other than ApiException are not caught here.
            if (!_hatGeladen) Uebernimm(null, auswahlUebernehmen: true);
        }
        finally
        {
            Laedt = false;
            // Laedt has flipped back, so command states and the editable flags must be
            // re-announced.
            MeldeSpeichern();
        }
    }

    /// <summary>
    /// The command only re-queries KannSpeichern when MeldeSpeichern raises
    /// NotifyCanExecuteChanged, so every change to its inputs must reach that method.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannSpeichern))]
    private async Task SpeichereAsync()
    {
        // Checked again here, so a call that bypasses CanExecute does nothing.
        if (!KannSpeichern()) return;
        Fehler = "";
        Laedt = true;
        // Announces Laedt as true, which disables both commands and the free pickers and slogan
        // during the request.
        MeldeSpeichern();
        try
        {
            // Stored before the request so Speicherinfo shows it once Uebernimm has run; the error
            // path empties it again.
            _gespeichertUm = $"{DateTime.Now:HH:mm}";
            var neu = await _api.SpeditionsaussehenSpeichernAsync(Wunsch());
            // The server's answer becomes both the saved state and the selection, so
            // HatAenderungen turns false afterwards.
            Uebernimm(neu, auswahlUebernehmen: true);
            Melde(Uebersetzung.Text("Aussehen gespeichert. Alle Mitglieder sehen es jetzt."));
        }
        catch (ApiException ex)
        {
            _gespeichertUm = "";
            // The selection stays as it is, so the user can try again.
            Fehler = ex.Message;
        }
        finally
        {
            Laedt = false;
            MeldeSpeichern();
        }
    }

    [RelayCommand(CanExecute = nameof(KannSpeichern))]
    private void Verwirf()
    {
        if (!KannSpeichern()) return;
        Fehler = "";
        // SetzeAuswahl ends in a single AuswahlGeaendert, which refreshes marks, flags and
        // commands.
        SetzeAuswahl(_gespeichert);
        Melde(Uebersetzung.Text("Änderungen verworfen."));
    }

    /// <summary>
    /// Also the CanExecute source for both commands; it needs rights, a real difference and no
    /// running request.
    /// </summary>
    private bool KannSpeichern() => DarfAendern && HatAenderungen && !Laedt;
    /// <summary>
    /// Snapshot of the six current choices, compared with _gespeichert and sent on save.
    /// </summary>
    private Aussehenwunsch Wunsch() => new(GewaehlterRahmen, GewaehlteNamensfarbe, GewaehlteAkzentfarbe, GewaehltesSymbol, Slogan, GewaehlterStil);

    private void Uebernimm(Xpstand? stand, bool auswahlUebernehmen)
    {
        // An unavailable state is treated the same as no state.
        _stand = stand is { Verfuegbar: true } ? stand : null;
        _hatGeladen = true;
        // BaueOptionen only adds, so these lists are cleared in every case to avoid duplicates
        // across loads.
        Rahmenoptionen.Clear();
        Farboptionen.Clear();
        Akzentoptionen.Clear();
        Symboloptionen.Clear();
        Stiloptionen.Clear();
        if (_stand is null)
        {
            Kacheln.Clear();
            Quellen.Clear();
            Zellen.Clear();
            Stufen.Clear();
            Eintraege.Clear();
            // An empty property name tells bindings that every property changed, covering all
            // computed values at once.
            OnPropertyChanged(string.Empty);
            return;
        }
        // Must follow the assignment of _stand, since Naechste reads it.
        _fokus = Naechste.Length > 0 ? Naechste[0].Level : Xpregeln.HoechstesLevelUeberhaupt;
        // Options must exist before SetzeAuswahl, whose AuswahlGeaendert marks them.
        BaueOptionen();
        if (auswahlUebernehmen)
        {
            _gespeichert = MibeNix.Contracts.Companies.Xpregeln.Bereinigt(_stand.Auswahl);
            SetzeAuswahl(_gespeichert);
        }
        // Runs again for the case where the selection was kept, so new locks and marks still
        // apply.
        MarkiereOptionen();
        BaueKacheln();
        BaueQuellen();
        // Uses the focus set above for the highlighted cell and row.
        BaueLeiter();
        Eintraege.Clear();
        foreach (var eintrag in _stand.Letzte)
            Eintraege.Add(new Xpzeile(eintrag));
        OnPropertyChanged(string.Empty);
    }

    /// <summary>Übernimmt eine Auswahl und meldet die Änderung danach nur einmal.</summary>
    private void SetzeAuswahl(Aussehenwunsch wunsch)
    {
        _stellt = true;
        try
        {
            GewaehlterRahmen = wunsch.Rahmen;
            GewaehlteNamensfarbe = wunsch.Namensfarbe;
            GewaehlteAkzentfarbe = wunsch.Akzentfarbe;
            GewaehltesSymbol = wunsch.Symbol;
            GewaehlterStil = wunsch.Stil;
            Slogan = wunsch.Slogan;
            // The free pickers follow only valid colours; a default or invalid value leaves them
            // where they were.
            if (MibeNix.Contracts.Companies.Xpregeln.FarbeGueltig(wunsch.Namensfarbe)) FreieNamensfarbe = wunsch.Namensfarbe;
            if (MibeNix.Contracts.Companies.Xpregeln.FarbeGueltig(wunsch.Akzentfarbe)) FreieAkzentfarbe = wunsch.Akzentfarbe;
        }
        finally { _stellt = false; }
        // Called after the flag is cleared, so the single refresh is not skipped.
        AuswahlGeaendert();
    }

    private void AuswahlGeaendert()
    {
        // Skips during bulk assignment and while nothing is loaded, when the option lists are
        // empty.
        if (_stellt || _stand is null) return;
        MarkiereOptionen();
        OnPropertyChanged(nameof(HatAenderungen));
        OnPropertyChanged(nameof(Speicherinfo));
        OnPropertyChanged(nameof(SloganZaehler));
        OnPropertyChanged(nameof(HatSlogan));
        OnPropertyChanged(nameof(NamensfarbeFreiGewaehlt));
        OnPropertyChanged(nameof(AkzentfarbeFreiGewaehlt));
        OnPropertyChanged(nameof(AkzentFarbe));
        OnPropertyChanged(nameof(Rahmenanzeige));
        MeldeSpeichern();
    }

    private void MeldeSpeichern()
    {
        // Both commands share KannSpeichern, so both are re-queried together.
        SpeichereCommand.NotifyCanExecuteChanged();
        VerwirfCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(SloganBearbeitbar));
        OnPropertyChanged(nameof(NamensfarbeFreiBedienbar));
        OnPropertyChanged(nameof(AkzentfarbeBedienbar));
    }

    /// <summary>
    /// Without a state nothing counts as unlocked.
    /// </summary>
    private bool Frei(string schluessel) => _stand is not null && _stand.Freigeschaltet.Contains(schluessel);
    /// <summary>
    /// A key missing from the catalogue reports level 1.
    /// </summary>
    private int LevelVon(string schluessel) => MibeNix.Contracts.Companies.Xpregeln.Finde(schluessel)?.Level ?? 1;

    private static string Belohnungsnamen(IReadOnlyCollection<Xpbelohnung> gruppe) => string.Join(", ", Namensliste(gruppe));

    /// <summary>
    /// Die Namensfarben einer Stufe werden zu einer Zahl zusammengefasst,
    /// es sind viele.
    /// </summary>
    private static List<string> Namensliste(IReadOnlyCollection<Xpbelohnung> gruppe)
    {
        // Name-colour rewards with a value are summarised: a level with one frame and 12 such
        // colours yields the frame's name plus "12 Namensfarben".
        var farben = gruppe.Where(b => b.Art == "namensfarbe" && b.Wert.Length > 0).ToArray();
        // Except also drops duplicates among the remaining rewards.
        var namen = gruppe.Except(farben).Select(b => b.Name).ToList();
        if (farben.Length > 0) namen.Add(Uebersetzung.Text("{0} Namensfarben", farben.Length));
        return namen;
    }

    // ── Die Optionen ─────────────────────────────────────────

    /// <summary>Rahmen, Farben, Symbole und Stil: die App liefert die Auswahl.</summary>
    private void BaueOptionen()
    {
        // Each list starts with a default option that has an empty name and level 1; Markiere
        // never locks it, and choosing it sets an empty value.
        Rahmenoptionen.Add(Standardoption("rahmen", Uebersetzung.Text("Kein Rahmen")));
        Farboptionen.Add(Standardoption("namensfarbe", Uebersetzung.Text("Standard")));
        Akzentoptionen.Add(Standardoption("akzentfarbe", Uebersetzung.Text("Standard")));
        Symboloptionen.Add(Standardoption("symbol", Uebersetzung.Text("Keines")));
        Stiloptionen.Add(Standardoption("ausweis", Uebersetzung.Text("Glatt")));
        // Jede Namensfarbe gibt es auch als Akzentfarbe, ab dem Level der freien Akzentfarbe.
        int akzentAb = LevelVon(MibeNix.Contracts.Companies.Xpregeln.Schluessel("akzentfarbe", "frei"));
        foreach (var belohnung in MibeNix.Contracts.Companies.Xpregeln.Katalog)
        {
            // Removes the first Art.Length + 1 characters of the key, that is, the type prefix and
            // one separator.
            string name = belohnung.Schluessel[(belohnung.Art.Length + 1)..];
            switch (belohnung.Art)
            {
                case "rahmen":
                    Rahmenoptionen.Add(Option(belohnung.Art, name, belohnung.Name, belohnung.Level, ""));
                    break;
                // Name colours without a value are not offered; kinds other than the four cases
                // add no option.
                case "namensfarbe" when belohnung.Wert.Length > 0:
                    Farboptionen.Add(Option(belohnung.Art, name, belohnung.Name, belohnung.Level, belohnung.Wert));
                    Akzentoptionen.Add(Option("akzentfarbe", name, belohnung.Name, akzentAb, belohnung.Wert));
                    break;
                case "symbol":
                    Symboloptionen.Add(Option(belohnung.Art, name, belohnung.Name, belohnung.Level, ""));
                    break;
                case "ausweis":
                    Stiloptionen.Add(Option(belohnung.Art, name, Stilname(name), belohnung.Level, ""));
                    break;
            }
        }
    }

    /// <summary>Die Anzeigenamen der Ausweisstile, der Standardstil heißt Glatt.</summary>
    private static string Stilname(string name) => name switch
    {
        "streifen" => Uebersetzung.Text("Streifen"),
        "wellen" => Uebersetzung.Text("Wellen"),
        "karo" => Uebersetzung.Text("Karo"),
        "strahlen" => Uebersetzung.Text("Strahlen"),
        "carbon" => Uebersetzung.Text("Carbon"),
        _ => name,
    };

    private Xpoption Standardoption(string art, string anzeige) => Option(art, "", anzeige, 1, "");
    /// <summary>
    /// Each option calls back into Waehle, so every click passes the permission and lock checks.
    /// </summary>
    private Xpoption Option(string art, string name, string anzeige, int level, string farbe) => new(art, name, anzeige, level, farbe, Waehle);

    private void Waehle(Xpoption option)
    {
        Fehler = "";
        if (!DarfAendern)
        {
            Fehler = Uebersetzung.Text("Nur der Inhaber und Mitglieder mit dem Recht Einstellungen bearbeiten dürfen das Aussehen ändern.");
            return;
        }
        // The lock flag comes from the last MarkiereOptionen run.
        if (option.Gesperrt)
        {
            Fehler = Uebersetzung.Text("Noch gesperrt: ab Level {0}", option.Level);
            return;
        }
        // Frames, symbols and styles store the option name, colours store Farbe; each setter
        // reaches AuswahlGeaendert through the partial handlers.
        switch (option.Art)
        {
            case "rahmen": GewaehlterRahmen = option.Name; break;
            case "namensfarbe": GewaehlteNamensfarbe = option.Farbe; break;
            case "akzentfarbe": GewaehlteAkzentfarbe = option.Farbe; break;
            case "symbol": GewaehltesSymbol = option.Name; break;
            case "ausweis": GewaehlterStil = option.Name; break;
        }
    }

    /// <summary>Markiert die eingestellte Auswahl und sperrt, was noch nicht freigeschaltet ist.</summary>
    private void MarkiereOptionen()
    {
        // Names are compared exactly, colours ignoring case, since colour strings can differ only
        // in letter case.
        foreach (var option in Rahmenoptionen) Markiere(option, option.Name == GewaehlterRahmen);
        foreach (var option in Farboptionen) Markiere(option, string.Equals(option.Farbe, GewaehlteNamensfarbe, StringComparison.OrdinalIgnoreCase));
        foreach (var option in Akzentoptionen) Markiere(option, string.Equals(option.Farbe, GewaehlteAkzentfarbe, StringComparison.OrdinalIgnoreCase));
        foreach (var option in Symboloptionen) Markiere(option, option.Name == GewaehltesSymbol);
        foreach (var option in Stiloptionen) Markiere(option, option.Name == GewaehlterStil);
    }

    private void Markiere(Xpoption option, bool gewaehlt)
    {
        option.Gewaehlt = gewaehlt;
        // Options with an empty name are never locked; the rest stay locked until their key is in
        // the unlocked list.
        option.Gesperrt = option.Name.Length > 0 && !Frei(Sperrschluessel(option));
    }

    /// <summary>Der Schlüssel, dessen Freischaltung eine Option entsperrt.</summary>
    private static string Sperrschluessel(Xpoption option) =>
        option.Art == "akzentfarbe"
            ? MibeNix.Contracts.Companies.Xpregeln.Schluessel("akzentfarbe", "frei")
            : MibeNix.Contracts.Companies.Xpregeln.Schluessel(option.Art, option.Name);

    // ── Der Rest ─────────────────────────────────────────────

    private void BaueKacheln()
    {
        Kacheln.Clear();
        // Entry times are converted to local time before comparing with a cutoff of Quellentage
        // days before now.
        long zuletzt = _stand!.Letzte.Where(e => Lokalzeit(e.Zeitpunkt) >= DateTime.Now.AddDays(-Quellentage)).Sum(e => e.Xp);
        Kacheln.Add(new Xpkachel(Uebersetzung.Text("Level"), Uebersetzung.Text("{0} von {1}", Level, Xpregeln.HoechstesLevelUeberhaupt)));
        Kacheln.Add(new Xpkachel(Uebersetzung.Text("XP gesamt"), $"{Xp:N0}"));
        Kacheln.Add(new Xpkachel(Uebersetzung.Text("XP der letzten Einträge"), $"{zuletzt:N0}"));
        // At the top level this tile names no next level.
        Kacheln.Add(Level >= Xpregeln.HoechstesLevelUeberhaupt
            ? new Xpkachel(Uebersetzung.Text("Bis zum nächsten Level"), Uebersetzung.Text("Höchstes Level"))
            : new Xpkachel(Uebersetzung.Text("Bis Level {0}", Level + 1), Uebersetzung.Text("{0:N0} XP", _stand.XpBisNaechstes)));
        Kacheln.Add(new Xpkachel(Uebersetzung.Text("Freigeschaltet"), Uebersetzung.Text("{0} von {1}", _stand.Freigeschaltet.Length, MibeNix.Contracts.Companies.Xpregeln.Katalog.Count)));
    }

    /// <summary>Ein UTC-Zeitpunkt wird in der Ortszeit gezeigt, der des Rechners zählt.</summary>
    private static DateTime Lokalzeit(DateTime zeit) => zeit.Kind == DateTimeKind.Local ? zeit : DateTime.SpecifyKind(zeit, DateTimeKind.Utc).ToLocalTime();

    /// <summary>Die XP der letzten Einträge nach Quelle, mit ihrem Anteil.</summary>
    private void BaueQuellen()
    {
        Quellen.Clear();
        // The cutoff is computed once, so every entry is tested against the same moment.
        var seit = DateTime.Now.AddDays(-Quellentage);
        var nachQuelle = _stand!.Letzte.Where(e => Lokalzeit(e.Zeitpunkt) >= seit).GroupBy(e => e.Quelle).ToDictionary(g => g.Key, g => g.Sum(e => e.Xp));
        // Only positive sums form the total: sources at +300, +100 and −50 give 400, so the shares
        // are 0.75, 0.25 and 0 after clamping.
        long gesamt = nachQuelle.Values.Where(s => s > 0).Sum();
        // Rows follow this fixed order; sources outside it get no row, though their positive XP
        // still counts in the total.
        foreach (int quelle in Quellenfolge)
        {
            long xp = nachQuelle.GetValueOrDefault(quelle);
            Quellen.Add(new Xpquelle(
                MibeNix.Contracts.Companies.Xpregeln.Quellenname(quelle),
                gesamt > 0 ? (double)Math.Max(0, xp) / gesamt : 0,
                xp > 0 ? Uebersetzung.Text("+{0:N0} XP", xp) : Uebersetzung.Text("{0:N0} XP", xp)));
        }
    }

    /// <summary>Das Gerüst der Levelkarte, auf der man einen Eintrag anklickt.</summary>
    private void BaueLeiter()
    {
        Zellen.Clear();
        Stufen.Clear();
        // Distinct reward levels in ascending order, used for cell flags and as the row list.
        int[] freigegeben = MibeNix.Contracts.Companies.Xpregeln.Katalog.Select(b => b.Level).Distinct().OrderBy(l => l).ToArray();
        // Zero when nothing remains, which matches no cell because cells start at 1.
        int naechste = Naechste.Length > 0 ? Naechste[0].Level : 0;
        for (int i = 1; i <= Xpregeln.HoechstesLevelUeberhaupt; i++)
            Zellen.Add(new Xpzelle(i, MibeNix.Contracts.Companies.Xpregeln.Schwelle(i), i <= HoechstesLevel, i == Level, freigegeben.Contains(i), i == naechste, i == _fokus, SetzeFokus));
        foreach (int level in freigegeben)
        {
            bool erreicht = level <= HoechstesLevel;
            bool naechste2 = level == naechste;
            Stufen.Add(new Xpstufe(
                level,
                Namensliste(MibeNix.Contracts.Companies.Xpregeln.Katalog.Where(b => b.Level == level).ToArray()),
                erreicht ? Uebersetzung.Text("Erreicht") : (naechste2
                    ? Uebersetzung.Text("Nächste, noch {0:N0} XP", Math.Max(0, MibeNix.Contracts.Companies.Xpregeln.Schwelle(level) - Xp))
                    : Uebersetzung.Text("ab {0:N0} XP", MibeNix.Contracts.Companies.Xpregeln.Schwelle(level))),
                erreicht, naechste2, level == _fokus, SetzeFokus));
        }
    }

    private void SetzeFokus(int level)
    {
        // The cells and rows store their focus flag, so the ladder is rebuilt to move the
        // highlight.
        _fokus = level;
        BaueLeiter();
        OnPropertyChanged(nameof(FokusKopf));
        OnPropertyChanged(nameof(FokusInhalt));
        OnPropertyChanged(nameof(FokusErreicht));
        OnPropertyChanged(nameof(FokusOffen));
        OnPropertyChanged(nameof(FokusRest));
    }

    /// <summary>Reihenfolge der Quellen in der Tabelle.</summary>
    private static readonly int[] Quellenfolge = [1, 2, 3, 4, 5, 6];

    /// <summary>
    /// Starts the clearing without awaiting it, so the caller continues at once.
    /// </summary>
    private void Melde(string text) { Meldung = text; _ = LeereMeldungAsync(text); }

    private async Task LeereMeldungAsync(string text)
    {
        await Task.Delay(TimeSpan.FromSeconds(4));
        // Clears only when the same text is still shown, so a newer message stays.
        if (Meldung == text) Meldung = "";
    }

    /// <summary>
    /// Each choice setter reports through AuswahlGeaendert, which handles the bulk-assignment
    /// guard.
    /// </summary>
    partial void OnGewaehlterRahmenChanged(string value) => AuswahlGeaendert();
    partial void OnGewaehlteNamensfarbeChanged(string value) => AuswahlGeaendert();
    partial void OnGewaehlteAkzentfarbeChanged(string value) => AuswahlGeaendert();
    partial void OnGewaehltesSymbolChanged(string value) => AuswahlGeaendert();
    partial void OnGewaehlterStilChanged(string value) => AuswahlGeaendert();
    partial void OnSloganChanged(string value) => AuswahlGeaendert();
    partial void OnFreieNamensfarbeChanged(string value)
    {
        if (_stellt) return;
        // Ignores changes while a request runs, without rights or while the free colour is locked.
        if (!Aenderbar || NamensfarbeFreiGesperrt) return;
        // The picker value is normalised through NormaleFarbe before it becomes the chosen colour.
        if (MibeNix.Contracts.Companies.Xpregeln.FarbeGueltig(value)) GewaehlteNamensfarbe = MibeNix.Contracts.Companies.Xpregeln.NormaleFarbe(value);
    }
    partial void OnFreieAkzentfarbeChanged(string value)
    {
        if (_stellt) return;
        if (!Aenderbar || AkzentfarbeGesperrt) return;
        if (MibeNix.Contracts.Companies.Xpregeln.FarbeGueltig(value)) GewaehlteAkzentfarbe = MibeNix.Contracts.Companies.Xpregeln.NormaleFarbe(value);
    }
}
