using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;

namespace MibeNix.Dispo;

public sealed partial class DispoViewModel : ObservableObject, ISeitenabschied
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly Fahrtdienst _dienst;
    /// <summary>
    /// Captured on the thread that creates the view model. Without a context, for example in a
    /// test, steps run directly on the calling thread.
    /// </summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;
    private int _marktlauf;
    private bool _marktLaedt;
    private CancellationTokenSource? _suchwarten;
    private readonly bool _zweiFirmen;
    private long? _frachtrechte;
    private Marktseite _marktseite = Marktseite.Leer;
    private Kartendlc[] _alleDlcs = [];
    private Dispobereich _frachtbereich = Dispobereich.Planung;
    private readonly Anhaengerkarte _anhaengerkarte;
    private IReadOnlyList<Fahrerzeile> _alleFahrer = [];
    private IReadOnlySet<int> _disponiert = new HashSet<int>();

    /// <summary>Anhänger der Spedition mit der Information, wo sie stehen.</summary>
    public ObservableCollection<Kartenanhaenger> Livekartenanhaenger => _anhaengerkarte.Abgestellt;

    /// <summary>Fahrer der Spedition, die gerade disponiert sind, mit ihrer Telemetrie.</summary>
    public ObservableCollection<FahrerStand> Livekartenfahrer { get; } = [];

    /// <summary>Schaltet die Karten der Livekarte um.</summary>
    public Kartenschalter Kartenschalter { get; }

    /// <summary>Räumt beim Verlassen der Ansicht das Mitlesen ab.</summary>
    public void Verlasse()
    {
        // Unsubscribes from the long-lived service. Without this, the service would keep this view
        // model alive and reload it after the page was left.
        _dienst.DispoGeaendert -= AufAenderung;
        _dienst.FahrerGeaendert -= AufFahrer;
        _dienst.AnhaengerGeaendert -= AufAnhaenger;
        if (IstKarte) _ = _dienst.KarteZuAsync();
        // Stops a pending search delay, so no market run starts after leaving.
        _suchwarten?.Cancel();
    }

    /// <summary>Die Mitlesen-Ereignisse kommen auf irgendeinem Thread. Die Ansicht wird auf der Oberfläche gebaut.</summary>
    private void AufOberflaeche(Action schritt)
    {
        if (_oberflaeche is null)
        {
            schritt();
            return;
        }

        // Post queues the step on the UI thread and returns at once. The step runs later, not
        // before this method returns.
        _oberflaeche.Post(_ => schritt(), null);
    }

    /// <summary>Der Fahrtdienst meldet die aktuellen Fahrer.</summary>
    private void AufFahrer(IReadOnlyList<Fahrerzeile> fahrer) => AufOberflaeche(() => UebernimmFahrer(fahrer));

    /// <summary>Ein Anhänger wird angekoppelt, abgemeldet oder anders zugewiesen.</summary>
    private void AufAnhaenger() => AufOberflaeche(() =>
    {
        if (IstKarte)
        {
            // Trailer events ask for all trailers again. A driver update below only asks with
            // alleHolen false.
            _ = _anhaengerkarte.LadeAsync(Livekartenspiel, sofort: true);
        }
    });

    /// <summary>Nimmt die Fahrer an, ohne die Ansicht zu laden.</summary>
    private void UebernimmFahrer(IReadOnlyList<Fahrerzeile> fahrer)
    {
        _alleFahrer = fahrer;
        ZeigeDisponierteFahrer();

        if (IstKarte)
        {
            _ = _anhaengerkarte.LadeAsync(Livekartenspiel, sofort: false);
        }
    }

    /// <summary>Zeigt von allen Fahrern nur die, die gerade disponiert sind.</summary>
    private void ZeigeDisponierteFahrer()
    {
        Livekartenfahrer.Clear();
        // Only drivers whose user id is in the dispatched set from the last dispo load are shown.
        // An empty set leaves the map without drivers.
        foreach (var zeile in _alleFahrer.Where(zeile => _disponiert.Contains(zeile.UserId)))
        {
            Livekartenfahrer.Add(zeile.AlsStand());
        }
    }

    /// <summary>Bereich der Karte liegt an.</summary>
    public bool LivekarteOffen => IstKarte;

    /// <summary>Das Spiel der Livekarte.</summary>
    public SpielArt Livekartenspiel => Spiel == 1 ? SpielArt.Ats : SpielArt.Ets2;

    /// <summary>Die Spielwahl zeigt sich bei Angeboten und Karte, nicht im reinen Busunternehmen.</summary>
    public bool ZeigeSpielwahl => (IstAngebote || IstKarte) && !NurBuslinien;

    public DispoViewModel(ApiClient api, SessionState sitzung, Fahrtdienst dienst, IKartenquelle karten, ILinienleger? linienleger = null)
    {
        _api = api;
        _sitzung = sitzung;
        // Read once at construction. A later change of the session user does not switch the view
        // model to single or double account mode.
        _zweiFirmen = sitzung.User?.KannUmschalten == true;
        _dienst = dienst;
        _dienst.DispoGeaendert += AufAenderung;
        _dienst.FahrerGeaendert += AufFahrer;
        _dienst.AnhaengerGeaendert += AufAnhaenger;
        _anhaengerkarte = new Anhaengerkarte(Api);
        Kartenschalter = new Kartenschalter(karten);
        // In a double account the bus lines talk to the bus company, while Api below always talks
        // to the freight company.
        Buslinien = new Buslinienbereich(_zweiFirmen ? api.Fuer(Firmenart.Bus) : api, linienleger);
        foreach (Marktgruppe gruppe in Marktgruppen)
        {
            // A group asking for more loads again without VonVorn, so the pages already shown
            // stay.
            gruppe.MehrVerlangt += () => { _ = LadeMarktAsync(); };
        }
    }

    /// <summary>Bereich der Buslinien.</summary>
    public Buslinienbereich Buslinien { get; }

    /// <summary>Die Auftragsplanung gehört beim Doppelkonto zur Spedition.</summary>
    public bool ZeigeFracht => !NurBuslinien && !IstBuslinien;

    /// <summary>Beim Doppelkonto spricht die Dispo immer mit der Spedition.</summary>
    private ApiClient Api => _zweiFirmen ? _api.Fuer(Firmenart.Fracht) : _api;

    /// <summary>Die Firma, mit der der Fahrer gerade angemeldet ist.</summary>
    private Firmenart AktiveFirma => _sitzung.User?.Firmenart ?? Firmenart.Fracht;

    /// <summary>Im Doppelkonto zählen außerhalb der Spedition deren Frachtrechte, sonst die eigenen.</summary>
    private bool Darf(Recht recht) => _zweiFirmen && AktiveFirma != Firmenart.Fracht
                                          ? _frachtrechte is { } rechte && Rechtekatalog.Erlaubt(rechte, recht)
                                          : _sitzung.Darf(recht);

    /// <summary>Ein Frachtrecht der Spedition liegt vor.</summary>
    private bool DarfFracht => Darf(Recht.DetailplanungAendern) || Darf(Recht.AuftragslisteAendern) || Darf(Recht.AuftragholeInFremden);


    /// <summary>Ohne Frachtrecht bleiben nur die Buslinien.</summary>
    public bool NurBuslinien => _zweiFirmen ? !DarfFracht : ImBusunternehmen;

    /// <summary>Im Doppelkonto mit Frachtrecht gibt es Reiter für beide Firmen.</summary>
    public bool HatFirmenreiter => _zweiFirmen && DarfFracht;

    /// <summary>Einer der Frachtbereiche liegt an. Zurück geht es in den, der zuletzt offen war.</summary>
    public bool IstFracht
    {
        get => !IstBuslinien;
        set
        {
            // Leaves the area unchanged when it is already a freight area. Setting false never
            // changes anything.
            if (value && IstBuslinien)
            {
                Bereich = _frachtbereich;
            }
        }
    }

    /// <summary>Liest im Doppelkonto die Rechte bei der Spedition. Sonst bleiben die Buslinien.</summary>
    private async Task HoleFrachtrechteAsync()
    {
        // Reset before the await, so the screen hides freight during the read and after a failure.
        _frachtrechte = null;
        if (!_zweiFirmen || AktiveFirma == Firmenart.Fracht)
        {
            return; // ohne Doppelkonto oder in der Spedition gelten die eigenen Rechte.
        }

        try
        {
            SessionUser ich = await Api.ResumeSessionAsync();
            // Rights only count if the session answers as the freight company itself. Any other
            // answer leaves _frachtrechte at null.
            if (ich.CompanyId == ich.SpeditionId)
            {
                // An owner gets the full catalogue, whatever his stored permissions say.
                _frachtrechte = ich.IsOwner ? Rechtekatalog.Alle : ich.Permissions;
            }
        }
        catch (ApiException)
        {
            _frachtrechte = null; // sicher ist, die Auftraege zu verbergen.
        }

        // These properties depend on _frachtrechte, which the generated notifications do not
        // cover, so they are raised by hand.
        OnPropertyChanged(nameof(HatFirmenreiter));
        OnPropertyChanged(nameof(NurBuslinien));
        OnPropertyChanged(nameof(ZeigeFracht));
        OnPropertyChanged(nameof(ZeigeMarkt));
        OnPropertyChanged(nameof(ZeigeSpielwahl));
    }

    /// <summary>Der Bereich der Dispo, der gerade anliegt.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstAngebote), nameof(IstPlanung), nameof(IstKarte), nameof(LivekarteOffen), nameof(ZeigeSpielwahl), nameof(IstBuslinien), nameof(IstFracht), nameof(ZeigeFracht))]
    private Dispobereich _bereich = Dispobereich.Planung;

    /// <summary>Bereich der Karte liegt an.</summary>
    public bool IstKarte
    {
        get => Bereich == Dispobereich.Karte;
        set
        {
            if (value)
            {
                Bereich = Dispobereich.Karte;
            }
        }
    }

    /// <summary>Die Dispo hat sich geändert.</summary>
    private void AufAenderung() => AufOberflaeche(() => _ = LadeAsync());

    /// <summary>Bereich der Buslinien liegt an.</summary>
    public bool IstBuslinien
    {
        get => Bereich == Dispobereich.Buslinien;
        set
        {
            if (value)
            {
                Bereich = Dispobereich.Buslinien;
            }
        }
    }

    /// <summary>Bereich der Auftragsangebote liegt an.</summary>
    public bool IstAngebote
    {
        get => Bereich == Dispobereich.Angebote;
        set
        {
            if (value)
            {
                Bereich = Dispobereich.Angebote;
            }
        }
    }

    /// <summary>Bereich der Auftragsplanung liegt an.</summary>
    public bool IstPlanung
    {
        get => Bereich == Dispobereich.Planung;
        set
        {
            if (value)
            {
                Bereich = Dispobereich.Planung;
            }
        }
    }

    /// <summary>Die DLC-Wahl zeigt sich dem Disponenten, wenn es zum Spiel DLCs gibt.</summary>
    public bool ZeigeDlcwahl => DarfPlanen && Dlcwahl.Count > 0;

    /// <summary>Die Liste der DLCs ist aufgeklappt.</summary>
    [ObservableProperty]
    private bool _dlclisteOffen;

    /// <summary>Die Knöpfe der DLCs zum gewählten Spiel.</summary>
    public ObservableCollection<Kartenerweiterungswahl> Dlcwahl { get; } = [];

    /// <summary>„DLC 5 von 31“.</summary>
    public string Dlctext => Uebersetzung.Text("DLC {0} von {1}", Dlcwahl.Count(wahl => wahl.An), Dlcwahl.Count);

    /// <summary>Macht die Wahl von der Liste, die der Server zum Spiel hat.</summary>
    private void ZeigeDlcs()
    {
        // Only the DLCs of the current game are used. When the game changes, the key sequence
        // differs and the list is rebuilt.
        List<Kartendlc> dieDlcs = _alleDlcs.Where(dlc => dlc.Spiel == Spiel).ToList();

        // Liegt die gleiche Folge an, schaut die schon gebaute Wahl nur wieder genauer nach. Das neu Bauen
        // schluge sonst fehl, solange die Änderung noch auf dem Server liegt.
        if (Dlcwahl.Select(wahl => wahl.Schluessel).SequenceEqual(dieDlcs.Select(dlc => dlc.Schluessel)))
        {
            // While a switch is still pending, the server list can still show the old state. So
            // the toggles keep what the driver clicked, and only the counters are refreshed.
            if (_dlcOffen == 0)
            {
                foreach ((Kartenerweiterungswahl wahl, Kartendlc dlc) in Dlcwahl.Zip(dieDlcs))
                {
                    wahl.Setze(dlc.An);
                }
            }
        }
        else
        {
            Dlcwahl.Clear();
            foreach (Kartendlc dlc in dieDlcs)
            {
                Dlcwahl.Add(new Kartenerweiterungswahl(dlc.Schluessel, dlc.Name, dlc.An, SchalteDlc));
            }
        }

        OnPropertyChanged(nameof(ZeigeDlcwahl));
        OnPropertyChanged(nameof(Dlctext));
    }

    private void SchalteDlc(string schluessel, bool an)
    {
        OnPropertyChanged(nameof(Dlctext));
        _ = SchalteDlcAsync(Spiel, schluessel, an);
    }

    /// <summary>Schaltet ein DLC dieser Spedition an oder ab, eines nach dem anderen.</summary>
    private readonly SemaphoreSlim _dlcReihe = new(1, 1);
    private int _dlcOffen;

    private async Task SchalteDlcAsync(int spiel, string schluessel, bool an)
    {
        // Counts the switch requests that are still waiting or running. The count goes up before
        // the wait, so a refresh that arrives meanwhile sees it as non-zero.
        _dlcOffen++;
        // Requests run one after another, in the order the driver clicked. An earlier "on" can
        // never overtake a later "off" for the same DLC.
        await _dlcReihe.WaitAsync();
        try
        {
            await FuehreAusAsync(
                () => Api.DispodlcSchaltenAsync(new Kartendlcwunsch(spiel, schluessel, an)),
                an ? Uebersetzung.Text("Aufträge in diesem DLC werden wieder angeboten.")
                   : Uebersetzung.Text("Aufträge in diesem DLC werden nicht mehr angeboten."),
                Recht.DetailplanungAendern);
        }
        finally
        {
            _dlcReihe.Release();
            // The count goes down in finally, so a failed request also releases its place.
            // Otherwise the list would never be refreshed again.
            _dlcOffen--;
        }

        // The list is rebuilt only after the last pending switch. A state in between would flip
        // the toggles the driver has just clicked back.
        if (_dlcOffen == 0)
        {
            ZeigeDlcs();
        }
    }

    /// <summary>Der Hinweisbalken am Angebotsmarkt zeigt sich nur, solange ein Firmenfilter aktiv ist.</summary>
    public bool ZeigeFirmenfilter => MarktVonFirma != "Alle";

    /// <summary>„Nur ab“ und die gefilterte Firma.</summary>
    public string Firmenfiltertext => Uebersetzung.Text("Nur ab {0}", MarktVonFirma);

    [RelayCommand]
    private void FirmenfilterWeg() => MarktVonFirma = "Alle";

    /// <summary>Firmengruppe liegt an. „Alle“ lässt den Filter offen.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeFirmenfilter), nameof(Firmenfiltertext))]
    private string _marktVonFirma = "Alle";

    /// <summary>Stadt, aus der die Frachten kommen. „Alle“ lässt den Filter offen.</summary>
    [ObservableProperty]
    private string _marktVon = "Alle";

    /// <summary>Stadt, in die die Frachten gehen.</summary>
    [ObservableProperty]
    private string _marktNach = "Alle";

    /// <summary>Fracht, auf die der Fahrer sucht. „Alle“ lässt den Filter offen.</summary>
    [ObservableProperty]
    private string _marktFracht = "Alle";

    /// <summary>Transportart des Anhängers, auf den der Fahrer sucht. „Alle“ lässt den Filter offen.</summary>
    [ObservableProperty]
    private string _marktAnhaenger = "Alle";

    /// <summary>Die Knöpfe für die Transportarten der Frachten. Der erste steht für alle.</summary>
    public ObservableCollection<Marktknopf> Marktknoepfe { get; } = [];

    /// <summary>Städte, für die es heute Frachten gibt.</summary>
    public ObservableCollection<string> MarktVonStaedte { get; } = [];

    /// <summary>Zielstädte der Frachten.</summary>
    public ObservableCollection<string> MarktNachStaedte { get; } = [];

    /// <summary>Frachten mit heutigen Angeboten.</summary>
    public ObservableCollection<string> MarktFrachten { get; } = [];

    /// <summary>Anhängerarten, die der Filter anbietet.</summary>
    public string[] Anhaengerarten { get; } = Marktsieb.Anhaengerarten;

    /// <summary>Spalte, nach der die Angebotsliste sortiert ist.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(VonKopf), nameof(NachKopf), nameof(GewichtKopf), nameof(FrachtKopf), nameof(WertKopf), nameof(AblaufKopf), nameof(EntfernungKopf))]
    private Marktspalte _marktspalte = Marktspalte.Wert;

    /// <summary>Richtung der Angebotsliste.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(VonKopf), nameof(NachKopf), nameof(GewichtKopf), nameof(FrachtKopf), nameof(WertKopf), nameof(AblaufKopf), nameof(EntfernungKopf))]
    private bool _marktAbsteigend = true;

    /// <summary>Teilmenge der Tonnen im Angebotsmarkt. Leer nimmt die ganze Fracht.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Teilpreistext), nameof(TeilmengeTaugt))]
    private string _wunschtonnen = "";

    /// <summary>Wonach gerade gesucht wird, erst mit einer kleinen Pause gefiltert.</summary>
    [ObservableProperty]
    private string _marktSuche = "";

    /// <summary>Gewählte Sortierung aus der Liste der Sortierungen.</summary>
    [ObservableProperty]
    private Marktsortierung _marktsortierung = Marktsieb.Sortierungen[1];

    /// <summary>Nur Aufträge, die auf einen Anhänger der Spedition passen.</summary>
    [ObservableProperty]
    private bool _nurPassende;

    /// <summary>Die Gruppen des Angebotsmarkts, jede mit eigenen Seiten.</summary>
    public ObservableCollection<Marktgruppe> Marktgruppen { get; } =
    [
        new(Uebersetzung.Vormerken("Läuft heute ab"), Uebersetzung.Vormerken("nimm sie bald, sonst sind sie weg")),
        new(Uebersetzung.Vormerken("Großaufträge"), Uebersetzung.Vormerken("mehrere Fahrten, Teilmengen möglich")),
        new(Uebersetzung.Vormerken("Weitere Frachten"), "")
    ];

    /// <summary>Sortierungen, die der Filter anbietet.</summary>
    public IReadOnlyList<Marktsortierung> Marktsortierungen => Marktsieb.Sortierungen;

    /// <summary>Pause, die der Angebotsmarkt auf eine Eingabe wartet, bevor er liest. 300 Millisekunden fasst die Buchstaben eines schnellen Tippens zusammen.</summary>
    public static readonly TimeSpan Suchpause = TimeSpan.FromMilliseconds(300);
    private Dispoanhaenger[] _meineAnhaenger = [];

    /// <summary>Auftragsangebote, nach dem gewählten Filter.</summary>
    public ObservableCollection<Frachtangebot> Markt { get; } = [];

    /// <summary>Fahraufträge der Spedition in der Auftragsplanung.</summary>
    public ObservableCollection<Planungszeile> Planung { get; } = [];

    /// <summary>Anhänger der Spedition mit der Planung für jeden.</summary>
    public ObservableCollection<Trailerzeile> Trailer { get; } = [];

    /// <summary>Die Auftragsliste ist aufgeklappt.</summary>
    [ObservableProperty]
    private bool _auftraegeOffen;

    /// <summary>Der Fahrer darf die Aufträge der Spedition planen.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Planungstitel), nameof(Planungshinweis), nameof(ZeigeMarkt))]
    private bool _darfPlanen;

    /// <summary>Die Dispo wird gerade geladen.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KeinMarkt), nameof(KeinePlanung), nameof(KeineTrailer))]
    private bool _laedt;

    /// <summary>Der Fahrer ist gerade im Busunternehmen angemeldet.</summary>
    public bool ImBusunternehmen => _sitzung.User?.ImBusunternehmen == true;

    /// <summary>Meldung an den Fahrer.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeMeldung))]
    private string _meldung = "";

    /// <summary>Solange die Karte anliegt, hört die Verbindung im Kartenraum die Lagen der Fahrer mit.</summary>
    partial void OnBereichChanged(Dispobereich oldValue, Dispobereich newValue)
    {
        if (oldValue == Dispobereich.Karte) _ = _dienst.KarteZuAsync();
        if (newValue == Dispobereich.Karte) _ = _dienst.KarteOffenAsync();
    }

    /// <summary>Merkt sich den Frachtbereich, siebt beim Markt neu und lädt die Karte.</summary>
    partial void OnBereichChanged(Dispobereich value)
    {
        // Remembers the last freight area, so IstFracht = true returns there from the bus lines.
        if (value != Dispobereich.Buslinien)
        {
            _frachtbereich = value;
        }

        // Entering the offers area reloads the market. LadeMarktAsync skips its request while
        // another area is showing, so the market may be out of date here.
        if (value == Dispobereich.Angebote)
        {
            SiebeMarkt();
        }

        if (value != Dispobereich.Karte)
        {
            return;
        }

        // Takes the drivers the service already knows, so the map shows them before the next
        // driver event arrives.
        UebernimmFahrer(_dienst.Bekannt);
        _ = _anhaengerkarte.LadeAsync(Livekartenspiel, sofort: true);
        _ = Kartenschalter.ZeigeAsync(Livekartenspiel);
    }

    /// <summary>Ein neuer Stadtfilter siebt den Markt neu.</summary>
    partial void OnMarktVonChanged(string value)
    {
        OnPropertyChanged(nameof(ZeigeStadtfilter));
        OnPropertyChanged(nameof(Stadtfiltertext));
        SiebeMarkt();
    }

    /// <summary>Siebt den Markt beim Firmenfilter neu.</summary>
    partial void OnMarktVonFirmaChanged(string value) => SiebeMarkt();

    /// <summary>Siebt den Markt beim Zielfilter neu.</summary>
    partial void OnMarktNachChanged(string value) => SiebeMarkt();

    /// <summary>Siebt den Markt beim Frachtfilter neu.</summary>
    partial void OnMarktFrachtChanged(string value) => SiebeMarkt();

    /// <summary>Siebt den Markt bei der Anhängerart neu.</summary>
    partial void OnMarktAnhaengerChanged(string value) => SiebeMarkt();

    /// <summary>Siebt den Markt bei Spaltenklick oder Knopfdruck neu.</summary>
    partial void OnMarktspalteChanged(Marktspalte value) => SiebeMarkt();

    /// <summary>Siebt den Markt bei Spaltenklick oder Knopfdruck neu.</summary>
    partial void OnMarktAbsteigendChanged(bool value) => SiebeMarkt();

    /// <summary>Liest nach einer Tipppause neu.</summary>
    partial void OnMarktSucheChanged(string value) => _ = SucheNachPauseAsync();

    /// <summary>Siebt den Markt neu, wenn nur passende Aufträge gefragt sind.</summary>
    partial void OnNurPassendeChanged(bool value) => SiebeMarkt();

    /// <summary>Übernimmt Spalte und Richtung der gewählten Sortierung.</summary>
    partial void OnMarktsortierungChanged(Marktsortierung value)
    {
        // A null selection, for example while a list is being rebuilt, keeps column and direction.
        if (value is null)
        {
            return;
        }

        // Both setters call SiebeMarkt. The second call starts another run, and the run counter
        // lets only one request go out.
        Marktspalte = value.Spalte;
        MarktAbsteigend = value.Absteigend;
    }

    /// <summary>Das gewählte Spiel, 0 für ETS2, 1 für ATS.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstEts2), nameof(IstAts), nameof(Livekartenspiel))]
    private int _spiel;

    /// <summary>Siebt beim Spielwechsel neu und lädt die Karte.</summary>
    partial void OnSpielChanged(int value)
    {
        SiebeMarkt();
        ZeigeDlcs();
        if (IstKarte)
        {
            _ = _anhaengerkarte.LadeAsync(Livekartenspiel, sofort: true);
            _ = Kartenschalter.ZeigeAsync(Livekartenspiel);
        }
    }

    /// <summary>Solange die Filterlisten gefüllt werden, siebt der Markt nicht.</summary>
    private bool _siebt;

    /// <summary>Setzt die Wunschtonnen auf die ganze Fracht und öffnet die passende Karte.</summary>
    partial void OnGewaehltesAngebotChanged(Frachtangebot? value)
    {
        // Picking an offer prefills its whole tonnage, for example 24.5 shows as "24,5" in German.
        // Clearing the selection empties the field.
        Wunschtonnen = value is null ? "" : value.Tonnen.ToString("0.#", CultureInfo.CurrentCulture);

        // Die Anzeigen prüfen die ID gegen das Markt. Eine neue Antwort mit gleicher Fracht soll auch gelten.
        foreach (Marktkarte karte in Marktgruppen.SelectMany(gruppe => gruppe.Karten))
        {
            karte.Offen = value is not null && karte.Angebot.Id == value.Id;
        }
    }

    /// <summary>Die Anhängerzeile, deren Wahl in der Seitenleiste offen ist.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatSeitenleiste))]
    private Trailerzeile? _seitenleiste;

    [RelayCommand]
    private void WaehleAnhaengerart(Marktknopf? knopf)
    {
        if (knopf is not null)
        {
            MarktAnhaenger = knopf.Wert;
        }
    }

    /// <summary>Das Angebot, dessen Karte offen ist.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AngebotNehmenCommand))]
    private Frachtangebot? _gewaehltesAngebot;

    [RelayCommand]
    private void OeffneKarte(Marktkarte? karte)
    {
        if (karte is not null && GewaehltesAngebot?.Id != karte.Angebot.Id)
        {
            GewaehltesAngebot = karte.Angebot;
        }
    }

    [RelayCommand]
    private void SchliesseKarte() => GewaehltesAngebot = null;

    /// <summary>Teilmenge als Zahl. "20" reicht, "20 t" auch, wie auch immer der Fahrer tippt.</summary>
    private decimal? Teilmenge
    {
        get
        {
            // Only " t" with a leading space is removed, so "20 t" and "20" both read as 20. "20t"
            // does not parse and counts as no number.
            string bereinigt = Wunschtonnen.Replace(" t", "", StringComparison.Ordinal).Trim();
            // The current culture decides the decimal sign. In German "20,46" becomes 20.46 and
            // rounds to 20.5. Rounding to one decimal matches the tonnes the offer shows.
            return decimal.TryParse(bereinigt, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal wert)
                       ? Math.Round(wert, 1)
                       : null;
        }
    }

    /// <summary>Wird am Klick und am Tippen neu getrieben, der Fahrer sieht den Preis seiner Menge vor der Bestätigung.</summary>
    public bool TeilmengeTaugt => GewaehltesAngebot is { } angebot
                                  && Teilmenge is { } wert
                                  && Frachtmarktregeln.TeilmengeTaugt(angebot.Tonnen, wert);

    /// <summary>„Du bekommst 4.166 Euro“. Leer ohne Angebot, sonst der Hinweis zur Menge.</summary>
    public string Teilpreistext
    {
        get
        {
            if (GewaehltesAngebot is not { } angebot)
            {
                return "";
            }

            if (Teilmenge is not { } wert)
            {
                return Uebersetzung.Text("Bitte die Tonnen als Zahl eingeben, zum Beispiel 20.");
            }

            if (!Frachtmarktregeln.TeilmengeTaugt(angebot.Tonnen, wert))
            {
                // Shows the 5 t minimum for both the part and the rest, for example 8 t of a 12 t
                // offer is refused because only 4 t would stay.
                return Uebersetzung.Text("Teil und Rest brauchen je mindestens {0:0} t.",
                    5m);
            }

            long preis = Frachtmarktregeln.Teilpreis(angebot.PreisCents, angebot.Tonnen, wert);
            // Taking the whole tonnage shows no rest. Otherwise the rest is the offer minus the
            // part, for example 24 - 20 = 4 t.
            return wert == angebot.Tonnen
                ? Uebersetzung.Text("Du bekommst {0:N0} {1}.", preis / 100m, angebot.Zeichen)
                : Uebersetzung.Text("Du bekommst {0:N0} {1}, {2:0.#} t bleiben im Markt.", preis / 100m, angebot.Zeichen, angebot.Tonnen - wert);
        }
    }

    /// <summary>Wartet die Suchpause, bevor der Markt gelesen wird. Ein weiterer Buchstabe in der Zeit bricht an.</summary>
    private async Task SucheNachPauseAsync()
    {
        // Each keystroke cancels the previous wait. Only the last of quick keystrokes, 300 ms
        // after it, starts a market run.
        _suchwarten?.Cancel();
        var warten = new CancellationTokenSource();
        // The field points at the newest source. An older wait that was cancelled returns before
        // reaching SiebeMarkt.
        _suchwarten = warten;
        try
        {
            await Task.Delay(Suchpause, warten.Token);
        }
        catch (OperationCanceledException)
        {
            return; // es kommt ein neuerer Buchstabe.
        }

        SiebeMarkt();
    }

    /// <summary>Der Hinweisbalken zeigt sich, solange ein Stadtfilter aktiv ist.</summary>
    public bool ZeigeStadtfilter => MarktVon != "Alle";

    /// <summary>„Nur ab Hamburg“.</summary>
    public string Stadtfiltertext => Uebersetzung.Text("Nur ab {0}", Stadtanzeige.Name(MarktVon));

    [RelayCommand]
    private void StadtfilterWeg()
    {
        // The firm filter is cleared too, because a firm filter only makes sense together with its
        // city.
        MarktVonFirma = "Alle";
        MarktVon = "Alle";
    }

    /// <summary>Spaltenkopf mit Pfeil, wo die Liste gerade sortiert ist.</summary>
    public string VonKopf => Kopf(Marktspalte.Von, Uebersetzung.Text("Von"));

    /// <summary>Spaltenkopf mit Pfeil, wo die Liste gerade sortiert ist.</summary>
    public string NachKopf => Kopf(Marktspalte.Nach, Uebersetzung.Text("Nach"));

    /// <summary>Spaltenkopf mit Pfeil, wo die Liste gerade sortiert ist.</summary>
    public string GewichtKopf => Kopf(Marktspalte.Gewicht, Uebersetzung.Text("Gewicht"));

    /// <summary>Spaltenkopf mit Pfeil, wo die Liste gerade sortiert ist.</summary>
    public string FrachtKopf => Kopf(Marktspalte.Fracht, Uebersetzung.Text("Fracht"));

    /// <summary>Spaltenkopf mit Pfeil, wo die Liste gerade sortiert ist.</summary>
    public string WertKopf => Kopf(Marktspalte.Wert, Uebersetzung.Text("Wert"));

    /// <summary>Spaltenkopf mit Pfeil, wo die Liste gerade sortiert ist.</summary>
    public string AblaufKopf => Kopf(Marktspalte.Ladedatum, Uebersetzung.Text("Ablaufdatum"));

    /// <summary>Spaltenkopf mit Pfeil, wo die Liste gerade sortiert ist.</summary>
    public string EntfernungKopf => Kopf(Marktspalte.Entfernung, Uebersetzung.Text("Entfernung"));

    /// <summary>Sortiert neu. Ein anderer Kopf folgt der Vorgabe der Spalte, am selben Kopf kehrt der Aufruf die Richtung um.</summary>
    [RelayCommand]
    private void Sortiere(Marktspalte spalte)
    {
        // Clicking the current column only flips the direction. A new column starts with the
        // default direction of that column.
        if (spalte == Marktspalte)
        {
            MarktAbsteigend = !MarktAbsteigend;
        }
        else
        {
            Marktspalte = spalte;
            MarktAbsteigend = Marktsieb.StandardAbsteigend(spalte);
        }
    }

    private string Kopf(Marktspalte spalte, string name) =>
        spalte != Marktspalte ? name : name + (MarktAbsteigend ? " ▼" : " ▲");

    /// <summary>„322 von 3.079 Frachten“.</summary>
    public string Marktzaehler
    {
        get
        {
            int gesamt = _marktseite.Gesamt;
            // Shows "x of y" only when filters cut the hits below the total.
            return _marktseite.Treffer != gesamt
                ? Uebersetzung.Text("{0} von {1} Frachten", _marktseite.Treffer, gesamt)
                : Uebersetzung.Text("{0} Frachten", gesamt);
        }
    }

    /// <summary>Eine Fracht holt nur, wer das Recht dazu hat, und nur wenn gerade nichts anderes läuft.</summary>
    public bool KannAngebotNehmen => GewaehltesAngebot is not null && !Arbeitet && Darf(Recht.AuftragholeInFremden);

    /// <summary>Die Anhängerliste ist leer und lädt nicht.</summary>
    public bool KeineTrailer => Trailer.Count == 0 && !Laedt;

    /// <summary>Den Markt sieht, wer plant oder Frachten holen darf.</summary>
    public bool ZeigeMarkt => DarfPlanen || Darf(Recht.AuftragslisteAendern) || Darf(Recht.AuftragholeInFremden);

    /// <summary>Die Auftragsplanung liegt dem Spediteur, der sie sieht und ändert, sonst dem Fahrer mit seiner Tour.</summary>
    public string Planungstitel => DarfPlanen ? Uebersetzung.Text("Aufträge der Spedition") : Uebersetzung.Text("Deine Aufträge");

    [RelayCommand]
    private void KlappAuftraege() => AuftraegeOffen = !AuftraegeOffen;

    /// <summary>Erklärt, warum die Auftragsplanung leer ist, statt die Speditionssicht anzugeben.</summary>
    public string Planungshinweis => DarfPlanen
        ? Uebersetzung.Text("Noch nichts geplant. Frachten holst du unter Auftragsangebote in die Planung.")
        : Uebersetzung.Text("Dir ist gerade kein Auftrag zugeteilt. Die Disposition teilt Aufträge und Anhänger zu.");

    /// <summary>Hinweis zum Löschen geholter Frachten.</summary>
    public string Markthinweis => Uebersetzung.Text(
        "Eine geholte Fracht kannst du kostenlos wieder löschen, solange noch keine Fahrt dafür gefahren ist. Danach kostet das Löschen {0} Prozent vom Preis.",
        20);

    [RelayCommand]
    private Task LadeNeuAsync()
    {
        Meldung = "";
        return LadeAsync();
    }

    /// <summary>Lädt die Dispo der Spedition, beim Doppelkonto oder im Busunternehmen auch die Buslinien.</summary>
    private async Task LadeAsync()
    {
        Laedt = true;
        try
        {
            Dispoansicht ansicht = await Api.DispoAsync();
            Uebernimm(ansicht);
            // After the freight view is taken over, the variable is replaced by the bus company's
            // view. The bus lines then get the bus drivers and the bus planning right.
            if (_zweiFirmen)
            {
                ansicht = await _api.Fuer(Firmenart.Bus).DispoAsync();
            }

            // A plain bus company has no second view. Its lines get the drivers and right from the
            // single view loaded above.
            if (_zweiFirmen || ImBusunternehmen)
            {
                // User id 0 stands in when there is no session user.
                await Buslinien.LadeAsync(ansicht.Fahrer, ansicht.DarfPlanen, _sitzung.User?.Id ?? 0);
            }
        }
        catch (ApiException)
        {
            Fehler(Uebersetzung.Text("Die Fahraufträge konnten gerade nicht geladen werden."));
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>Auftragsangebote suchen.</summary>
    private void SiebeMarkt()
    {
        // Returns without loading while ZeigeMarktseite fills the filter lists.
        if (_siebt)
        {
            return; // die Filterlisten werden gerade gefüllt
        }

        // Eine geänderte Suche beginnt jede Gruppe von vorn.
        foreach (Marktgruppe gruppe in Marktgruppen)
        {
            gruppe.VonVorn();
        }

        _ = LadeMarktAsync();
    }

    /// <summary>Die Anfrage an den Markt mit allen Filtern und den Seiten je Gruppe.</summary>
    private Marktanfrage Marktwunsch() => new(
        Spiel,
        MarktSuche,
        Wert(MarktVon),
        Wert(MarktVonFirma),
        Wert(MarktNach),
        Wert(MarktFracht),
        Marktsieb.Ladung(MarktAnhaenger),
        NurPassende ? _meineAnhaenger.Where(anhaenger => anhaenger.Spiel == Spiel).Select(anhaenger => anhaenger.Ladung).Distinct().ToArray() : null,
        Marktspalte,
        MarktAbsteigend,
        Marktgruppen[0].Seiten,
        Marktgruppen[1].Seiten,
        Marktgruppen[2].Seiten);

    /// <summary>„Alle“ lässt einen Filter offen und geht nicht mit.</summary>
    internal static string? Wert(string? wert) => wert is null || wert == "Alle" ? null : wert;

    /// <summary>Holt die Angebote mit den Seiten je Gruppe. Nur die neueste Anfrage wird gezeigt.</summary>
    private async Task LadeMarktAsync()
    {
        // Each call claims a new run number. Task.Yield lets other changes made in the same moment
        // claim later numbers first, so only the last of them gets past the check below and only
        // one request goes out. A run also stops when the offers area is not showing or the market
        // is hidden.
        int lauf = ++_marktlauf;
        await Task.Yield(); // Mehrere Änderungen im gleichen Augenblick brauchen nur einen Lauf.
        if (lauf != _marktlauf || !IstAngebote || !ZeigeMarkt)
        {
            return;
        }

        // This flag is kept apart from Laedt, so KeinMarkt stays false for both a dispo load and a
        // market load.
        _marktLaedt = true;
        OnPropertyChanged(nameof(KeinMarkt));
        try
        {
            Marktseite seite = await Api.FrachtangeboteAsync(Marktwunsch());

            // The answer may arrive after a newer run has started. Only the newest run may fill
            // the lists, so an older, slower answer never overwrites a newer one.
            if (lauf != _marktlauf)
            {
                return; // eine neuere Anfrage ist schon unterwegs
            }

            ZeigeMarktseite(seite);
        }
        catch (ApiException)
        {
            // An error from an outdated run is not shown. Only the run that is still current
            // reports a failure.
            if (lauf == _marktlauf)
            {
                Fehler(Uebersetzung.Text("Die Fahraufträge konnten gerade nicht geladen werden."));
            }
        }
        finally
        {
            // Only the current run clears the loading flag. An older run finishing first would
            // otherwise mark the market as not loading while the newer request is still out.
            if (lauf == _marktlauf)
            {
                _marktLaedt = false;
                OnPropertyChanged(nameof(KeinMarkt));
            }
        }
    }

    /// <summary>Macht Filterlisten, Liste und Gruppen aus der geladenen Seite.</summary>
    private void ZeigeMarktseite(Marktseite seite)
    {
        _marktseite = seite;
        // Filling the filter lists sets MarktVon, MarktNach and MarktFracht. Their change handlers
        // call SiebeMarkt, which would start a new market run from inside the answer. The flag
        // makes SiebeMarkt return early until all three lists are filled.
        _siebt = true; // Die Filter sind gesetzt, die Zuordnung nicht.
        MarktVon = Fuelle(MarktVonStaedte, seite.VonStaedte, MarktVon);
        MarktNach = Fuelle(MarktNachStaedte, seite.NachStaedte, MarktNach);
        MarktFracht = Fuelle(MarktFrachten, seite.Frachten, MarktFracht);
        _siebt = false;

        // Markt.Clear drops the selection, so the id is kept here first. The line further down
        // selects the offer with the same id in the new answer, or null if that offer is gone.
        int? gewaehlt = GewaehltesAngebot?.Id;
        Markt.Clear();
        // The flat list joins all three groups and sorts them itself, so the order matches the
        // chosen column across groups.
        foreach (Frachtangebot angebot in Marktsieb.Sortiere([.. seite.Heute, .. seite.Gross, .. seite.Weitere], Marktspalte, MarktAbsteigend))
        {
            Markt.Add(angebot);
        }
        ZeigeMarktknoepfe(seite.Arten);
        ZeigeMarktgruppen(seite, _meineAnhaenger.Where(anhaenger => anhaenger.Spiel == Spiel).ToArray());
        // Setting GewaehltesAngebot here also resets Wunschtonnen to the full tonnage of the offer
        // that was picked again.
        GewaehltesAngebot = Markt.FirstOrDefault(angebot => angebot.Id == gewaehlt);

        // Die Anzeigen prüfen die ID gegen das Markt. Eine neue Antwort mit gleicher Fracht soll auch gelten.
        foreach (Marktkarte karte in Marktgruppen.SelectMany(gruppe => gruppe.Karten))
        {
            karte.Offen = GewaehltesAngebot is not null && karte.Angebot.Id == GewaehltesAngebot.Id;
        }
        OnPropertyChanged(nameof(Marktzaehler));
        OnPropertyChanged(nameof(ZeigeMehrAngebote));
        OnPropertyChanged(nameof(MehrAngebotetext));
    }

    /// <summary>Die Knöpfe, mit denen sich der Markt auf eine Transportart einengt. Der erste steht für alle.</summary>
    private void ZeigeMarktknoepfe(IReadOnlyCollection<Marktzahl> arten)
    {
        Marktknoepfe.Clear();
        // The "Alle" button shows the sum of all type counts, and it is active when no type is
        // chosen.
        Marktknoepfe.Add(new Marktknopf(Uebersetzung.Text("Alle"), "Alle", arten.Sum(art => art.Anzahl), MarktAnhaenger == "Alle"));
        foreach (Marktzahl art in arten)
        {
            string wert = Ladungsarten.Name(art.Ladung);
            // The button value is the display name. WaehleAnhaengerart puts that name into
            // MarktAnhaenger, and Marktwunsch turns it back into a load type.
            Marktknoepfe.Add(new Marktknopf(wert, wert, art.Anzahl, MarktAnhaenger == wert));
        }
    }

    /// <summary>Verteilt die Seite auf die drei Gruppen, jede mit der Zahl ihrer Treffer.</summary>
    private void ZeigeMarktgruppen(Marktseite seite, Dispoanhaenger[] meine)
    {
        DateTime jetzt = DateTime.UtcNow;
        // A card lists the own trailers of the same load type, by plate or by name if the plate is
        // empty, with the city where each one stands.
        Marktkarte AlsKarte(Frachtangebot angebot) => new(angebot, Marktsieb.Ablauf(angebot.GueltigBis, jetzt), Marktsieb.Resttext(angebot.GueltigBis, jetzt),
            string.Join(", ", meine.Where(anhaenger => anhaenger.Ladung == angebot.Ladung).Select(anhaenger => Uebersetzung.Text("{0} in {1}", anhaenger.Kennzeichen.Length > 0 ? anhaenger.Kennzeichen : anhaenger.Name, Stadtanzeige.Name(anhaenger.Stadt)))));
        Marktgruppen[0].Uebernimm([.. seite.Heute.Select(AlsKarte)], seite.HeuteAnzahl);
        Marktgruppen[1].Uebernimm([.. seite.Gross.Select(AlsKarte)], seite.GrossAnzahl);
        Marktgruppen[2].Uebernimm([.. seite.Weitere.Select(AlsKarte)], seite.WeitereAnzahl);
    }

    /// <summary>Füllt eine Filterliste mit „Alle“ und den Werten. Ein gewählter Wert bleibt, auch wenn er fehlt.</summary>
    private static string Fuelle(ObservableCollection<string> liste, IEnumerable<string> werte, string? gewaehlt)
    {
        liste.Clear();
        liste.Add("Alle");
        // Duplicates are removed and the values are sorted by the current culture, after a fixed
        // "Alle" at the top.
        foreach (string eintrag in werte.Distinct().OrderBy(wert => wert, StringComparer.CurrentCulture))
        {
            liste.Add(eintrag);
        }

        if (gewaehlt is null || gewaehlt == "Alle")
        {
            return "Alle";
        }

        // A chosen value that is missing from the new page is added at the end. The combo box then
        // still shows it and the filter stays set.
        if (!liste.Contains(gewaehlt))
        {
            liste.Add(gewaehlt);
        }

        return gewaehlt;
    }

    /// <summary>Der Markt ist leer und lädt nicht.</summary>
    public bool KeinMarkt => Markt.Count == 0 && !Laedt && !_marktLaedt;

    /// <summary>Holt bei jeder Gruppe, die mehr hat, die nächste Seite.</summary>
    [RelayCommand]
    private Task MehrAngeboteAsync()
    {
        // Snapshot first, because NaechsteSeite can change ZeigeMehr while the groups are being
        // walked.
        foreach (Marktgruppe gruppe in Marktgruppen.Where(gruppe => gruppe.ZeigeMehr).ToList())
        {
            gruppe.NaechsteSeite();
        }

        return LadeMarktAsync();
    }

    /// <summary>Zeigt sich, solange eine Gruppe noch mehr hat.</summary>
    public bool ZeigeMehrAngebote => Marktgruppen.Any(gruppe => gruppe.ZeigeMehr);

    /// <summary>„Weitere 60 zeigen“.</summary>
    public string MehrAngebotetext => Uebersetzung.Text("Weitere {0} zeigen", Marktgruppen.Sum(gruppe => gruppe.Fehlen));

    /// <summary>Die Planungsliste ist leer und lädt nicht.</summary>
    public bool KeinePlanung => Planung.Count == 0 && !Laedt;

    /// <summary>Es liegt eine Meldung an.</summary>
    public bool ZeigeMeldung => Meldung.Length > 0;

    /// <summary>ETS2 ist gewählt.</summary>
    public bool IstEts2
    {
        get => Spiel == 0;
        set
        {
            if (value)
            {
                Spiel = 0;
            }
        }
    }

    /// <summary>ATS ist gewählt. Im reinen Busunternehmen ist es nicht wählbar.</summary>
    public bool IstAts
    {
        get => Spiel == 1;
        set
        {
            // A bus-only account stays on ETS2. Setting ATS is ignored there.
            if (value && !NurBuslinien)
            {
                Spiel = 1;
            }
        }
    }

    /// <summary>Meldung ist ein fehlerhafter Bericht.</summary>
    [ObservableProperty]
    private bool _meldungIstFehler;

    /// <summary>Liest die Rechte und dann die Dispo.</summary>
    public async Task InitializeAsync()
    {
        // Rights come first, because loading the dispo decides on area and planning from
        // NurBuslinien and ZeigeMarkt.
        await HoleFrachtrechteAsync();
        await LadeAsync();
    }

    /// <summary>Zieht den Anhänger der Zeile vom Auftrag ab.</summary>
    [RelayCommand]
    private Task ZuteilungEntfernenAsync(Trailerzeile zeile)
        => zeile.Auftrag is { } auftrag
            ? FuehreAusAsync(() => Api.FahrauftragZuteilungEntfernenAsync(auftrag.Id, zeile.FahrerId),
                Uebersetzung.Text("{0} ist vom Auftrag abgezogen.", zeile.Kennzeichen))
            : Task.CompletedTask;

    /// <summary>Hängt das gewählte Ziel an die Kette des Anhängers, mit Leerfahrt zur Abholung, wo sie nötig ist.</summary>
    [RelayCommand]
    private Task ZielWaehlenAsync(Zielknopf ziel)
    {
        Etappenwunsch[] plan = ziel.Zeile.MitZiel(ziel);
        string erfolg = ziel.IstZwischentour
            ? Uebersetzung.Text("Zwischentour {0} angehängt, ohne Leerfahrt.", ziel.Auftrag.Frachttext)
            : ziel.IstAnschluss && ziel.AmStart
                ? Uebersetzung.Text("Fracht {0} angehängt.", ziel.Auftrag.Frachttext)
                : ziel.IstAnschluss
                    ? Uebersetzung.Text("Fracht {0} angehängt, die Leerfahrt zur Abholung liegt davor.", ziel.Auftrag.Frachttext)
                    : ziel.AmStart
                        ? Uebersetzung.Text("Volle Fahrt eingeplant.")
                        : Uebersetzung.Text("Volle Fahrt eingeplant, die Leerfahrt zur Abholung liegt davor.");

        // A destination in a job the trailer already carries only stores the extended plan for the
        // assigned driver. It is not assigned again.
        if (ziel.Eintrag is { } eintrag)
        {
            return SpeicherePlan(ziel.Auftrag, eintrag.Zuteilung.FahrerId, plan, erfolg);
        }

        // 0 means no driver can be found. Nothing is sent then, and the server is not asked to
        // assign without a driver.
        int fahrer = Fahrerfuer(ziel.Zeile, ziel.IstAnschluss);
        if (fahrer == 0)
        {
            Fehler(Uebersetzung.Text("Wähle zuerst einen Fahrer für die Fahrt."));
            return Task.CompletedTask;
        }

        // Assigning comes first, because the stages are saved for the pair of job and driver that
        // this assignment creates.
        return FuehreAusAsync(async () =>
        {
            await Api.FahrauftragZuteilenAsync(ziel.Auftrag.Id, fahrer, ziel.Zeile.AnhaengerId);
            return await Api.FahrauftragEtappenAsync(ziel.Auftrag.Id, fahrer, new Etappenplanwunsch(plan));
        }, erfolg);
    }

    /// <summary>Lädt die Fracht zur Fahrt des Gliedes dazu. Beides fährt in einer Fahrt.</summary>
    [RelayCommand]
    private Task ZuladenAsync(Zuladeknopf? knopf)
        => knopf?.Glied.Etappe is { } etappe
            ? FuehreAusAsync(() => Api.FrachtZuladenAsync(knopf.Auftrag.Id, etappe.Id),
                Uebersetzung.Text("{0}, {1:N1} t dazugeladen. Beides fährt in einer Fahrt.", knopf.Auftrag.Fracht, knopf.Tonnen))
            : Task.CompletedTask;

    /// <summary>Das rote × am Kettenglied: streicht genau diese Fahrt und alles, was danach ansteht, in einem Aufruf.</summary>
    [RelayCommand]
    private Task FahrtLoeschenAsync(Kettenglied? glied)
    {
        if (glied?.Eigen is { } leerfahrt)
        {
            return FuehreAusAsync(() => Api.LeerfahrtLoeschenAsync(leerfahrt.Id),
                Uebersetzung.Text("Leerfahrt gelöscht, alles dahinter auch."));
        }

        return glied?.Etappe is { } etappe && glied.Auftrag is { } auftrag && glied.Zuteilung is { } zuteilung
            ? SpeicherePlan(auftrag, zuteilung.FahrerId, Disporegeln.BisVor(zuteilung, etappe.Id),
                glied.IstSammelladung
                    ? Uebersetzung.Text("{0} aus der Sammelladung genommen, die anderen Frachten fahren weiter.", auftrag.Fracht)
                    : Uebersetzung.Text("Fahrt gelöscht, alles dahinter auch."))
            : Task.CompletedTask;
    }

    /// <summary>Der Fahrer, der an das Ende der Kette angehängt wird: der feste des Anhängers, sonst der gewählte oder der von der Zuteilung.</summary>
    private static int Fahrerfuer(Trailerzeile zeile, bool anschluss)
        => zeile.Anhaenger.FahrerId
           ?? (zeile.Zuteilung is null && !anschluss ? zeile.GewaehlterFahrer?.Id ?? zeile.FahrerId : zeile.FahrerId);

    /// <summary>Die Leerfahrt aus der Zielliste: zu einer Niederlassung oder zur Abholung eines Auftrags.</summary>
    [RelayCommand]
    private Task LeerfahrtWaehlenAsync(Leerzielknopf? knopf)
    {
        if (knopf is null)
        {
            return Task.CompletedTask;
        }

        // A button that cannot be chosen shows its reason in the message bar instead of sending
        // anything.
        if (!knopf.Waehlbar)
        {
            Fehler(knopf.Hinweis);
            return Task.CompletedTask;
        }

        Trailerzeile zeile = knopf.Zeile;
        (string ausStadt, string ausFirma) = zeile.Ende;

        // An empty run to a branch is a separate empty run. It is not part of a job.
        if (knopf.Ziel.IstNiederlassung)
        {
            int fahrer = Fahrerfuer(zeile, anschluss: false);
            if (fahrer == 0)
            {
                Fehler(Uebersetzung.Text("Wähle zuerst einen Fahrer für die Fahrt."));
                return Task.CompletedTask;
            }

            return FuehreAusAsync(() => Api.LeerfahrtAnlegenAsync(new Leerfahrtwunsch(zeile.AnhaengerId, fahrer, knopf.Stadt, knopf.Firma)),
                Uebersetzung.Text("Leerfahrt zur Niederlassung {0} eingeplant.", knopf.Ziel.Ort));
        }

        if (knopf.Ziel.Auftrag is not { } auftrag)
        {
            return Task.CompletedTask;
        }

        // An empty run carries 0 tonnes and leads from the end of the chain to the pickup of the
        // job.
        var leer = new Etappenwunsch(Etappenart.Leerfahrt, ausStadt, auftrag.VonStadt, 0, ausFirma, auftrag.VonFirma);
        string erfolg = Uebersetzung.Text("Leerfahrt zur Abholung von #{0} eingeplant.", auftrag.Id);

        // The job already runs on this trailer: its open stages are kept and the empty run goes
        // after them. The whole plan is saved and may hold 60 stages at most.
        if (zeile.Eintrag(auftrag) is { } vorhanden)
        {
            return SpeicherePlan(auftrag, vorhanden.Zuteilung.FahrerId, [.. Disporegeln.Offene(vorhanden.Zuteilung), leer], erfolg);
        }

        // Hat der Anhänger schon eine Zuteilung, schließt die Leerfahrt an deren Ende an.
        bool anschluss = zeile.Zuteilung is not null;
        int neuerFahrer = Fahrerfuer(zeile, anschluss);
        if (neuerFahrer == 0)
        {
            Fehler(Uebersetzung.Text("Wähle zuerst einen Fahrer für die Fahrt."));
            return Task.CompletedTask;
        }

        return FuehreAusAsync(async () =>
        {
            await Api.FahrauftragZuteilenAsync(auftrag.Id, neuerFahrer, zeile.AnhaengerId);
            return await Api.FahrauftragEtappenAsync(auftrag.Id, neuerFahrer, new Etappenplanwunsch([leer]));
        }, erfolg);
    }

    /// <summary>Frachten ab dem Ort, wo der Anhänger dann steht.</summary>
    [RelayCommand]
    private Task FrachtAbHierAsync(Trailerzeile zeile)
    {
        Meldung = "";
        return LadeFrachtAbHierAsync(zeile);
    }

    private async Task LadeFrachtAbHierAsync(Trailerzeile zeile)
    {
        try
        {
            // The answer says where the trailer will stand. An empty city name means that place is
            // unknown, which gets its own message.
            Frachtabhier auswahl = await Api.FrachtAbHierAsync(zeile.AnhaengerId);
            if (auswahl.Starts.Length == 0)
            {
                Fehler(auswahl.Stadt.Length == 0
                    ? Uebersetzung.Text("Wo der Anhänger dann steht, ist nicht bekannt.")
                    : Uebersetzung.Text("Ab {0} gibt es keine Fracht für diesen Anhänger mit gemessener Strecke. Plane eine Leerfahrt.", auswahl.Ort));
                return;
            }

            zeile.ZieleOffen = true;
            // Only one of the two choices may be open in the sidebar, so the return freight choice
            // is cleared.
            zeile.Rueckfrachtauswahl = null;
            zeile.Frachtabhier = auswahl;
            Seitenleiste = zeile;
        }
        catch (ApiException)
        {
            Fehler(Uebersetzung.Text("Die Frachten ab hier konnten gerade nicht geladen werden."));
        }
    }

    /// <summary>Legt eine eigene Fracht ab dem Ende der Kette an, mit gewähltem Start, Ladung und Ziel.</summary>
    [RelayCommand]
    private async Task EigenfrachtAnlegenAsync(Trailerzeile zeile)
    {
        // All five choices must be made. A missing one returns without a message.
        if (zeile.Frachtabhier is not { } auswahl
            || zeile.Eigenstart is not { } start
            || zeile.Eigenladung is not { } ladung
            || zeile.Eigenziel is not { } ziel
            || zeile.Eigenfirma is not { } firma)
        {
            return;
        }

        int fahrer = Fahrerfuer(zeile, anschluss: false);
        if (fahrer == 0)
        {
            Fehler(Uebersetzung.Text("Wähle zuerst einen Fahrer für die Fahrt."));
            return;
        }

        await FuehreAusAsync(() => Api.EigenfrachtAnlegenAsync(new Frachtabhierwunsch(auswahl.AnhaengerId, fahrer, start.Firma, ladung.Fracht, ziel.Stadt, firma)),
            Uebersetzung.Text("{0} nach {1} angehängt. Weiter geht es ab dort.", ladung.Fracht, Disporegeln.Ort(ziel.Stadt, firma)));
        // FuehreAusAsync reports failures only through the message, so this flag is the only sign that
        // the request failed.
        if (MeldungIstFehler)
        {
            return; // die Seitenleiste bleibt offen, der Balken sagt, warum es nicht ging.
        }

        // Ab dem neuen Ende der Kette gibt es neue Frachten.
        if (Trailer.FirstOrDefault(kandidat => kandidat.AnhaengerId == auswahl.AnhaengerId) is { } neu)
        {
            await LadeFrachtAbHierAsync(neu);
        }
    }

    /// <summary>Lädt die Auswahl für eine Rückfracht zur Hinfracht des Anhängers.</summary>
    [RelayCommand]
    private async Task RueckfrachtWaehlenAsync(Trailerzeile zeile)
    {
        if (zeile.Rueckfrachthin is not { } hin)
        {
            return;
        }

        Meldung = "";
        try
        {
            Rueckfrachtauswahl auswahl = await Api.RueckfrachtauswahlAsync(hin.Id, zeile.AnhaengerId);
            if (auswahl.Starts.Length == 0)
            {
                Fehler(Uebersetzung.Text("In {0} verschickt keine Firma eine Ladung, die auf diesen Anhänger passt und in {1} angenommen wird.", Stadtanzeige.Name(hin.NachStadt), Stadtanzeige.Name(hin.VonStadt)));
                return;
            }

            zeile.ZieleOffen = true;
            zeile.Frachtabhier = null;
            zeile.Rueckfrachtauswahl = auswahl;
            Seitenleiste = zeile;
        }
        catch (ApiException ausfall)
        {
            // These two codes come up when the return freight choice is opened, so they are turned
            // into text here as well.
            Fehler(ausfall.Code switch
            {
                "rueckfracht_da" => Uebersetzung.Text("Zu dieser Fracht gibt es schon eine Rückfracht."),
                "keine_rueckfracht" => Uebersetzung.Text("Für diese Fracht geht gerade keine Rückfracht."),
                _ => Uebersetzung.Text("Die Auswahl für die Rückfracht konnte gerade nicht geladen werden."),
            });
        }
    }

    /// <summary>Legt die gewählte Rückfracht an.</summary>
    [RelayCommand]
    private Task RueckfrachtAnlegenAsync(Trailerzeile zeile)
        => zeile.Rueckfrachtauswahl is { } auswahl
           && zeile.Rueckstart is { } start
           && zeile.Rueckladung is { } ladung
           && zeile.Rueckziel is { } ziel
            ? FuehreAusAsync(() => Api.RueckfrachtAnlegenAsync(auswahl.HinId, new Rueckfrachtwunsch(zeile.AnhaengerId, start.Firma, ladung.Fracht, ziel)),
                Uebersetzung.Text("Rückfracht {0} nach {1} angelegt. Sie steht oben in der Zielliste.", ladung.Fracht, Stadtanzeige.Name(auswahl.NachStadt)))
            : Task.CompletedTask;

    /// <summary>Die Seitenleiste steht über der ganzen Seite, solange die Wahl offen ist.</summary>
    public bool HatSeitenleiste => Seitenleiste is not null;

    [RelayCommand]
    private void SeitenleisteSchliessen()
    {
        if (Seitenleiste is { } zeile)
        {
            // Clearing both choices keeps Uebernimm from reopening the sidebar for this row.
            zeile.Frachtabhier = null;
            zeile.Rueckfrachtauswahl = null;
        }

        Seitenleiste = null;
    }

    /// <summary>Der am Glied gewählte Fahrer fährt diese Fahrt.</summary>
    [RelayCommand]
    private Task FahrerZuweisenAsync(Kettenglied? glied)
    {
        if (glied?.Etappe is { } etappe && glied.Auftrag is { } auftrag && glied.Zuteilung is { } zuteilung
            && glied.GewaehlterFahrer is { } fahrer)
        {
            return SpeicherePlan(auftrag, zuteilung.FahrerId, Disporegeln.MitFahrer(zuteilung, etappe.Id, fahrer.Id),
                Uebersetzung.Text("{0} fährt diese Fahrt.", fahrer.Name));
        }

        return Task.CompletedTask;
    }

    /// <summary>Setzt den festen Fahrer des Anhängers. Die Liste schließt sich nach der Wahl.</summary>
    [RelayCommand]
    private Task FestenFahrerSetzenAsync(Trailerzeile zeile)
    {
        if (zeile.FesterFahrer is not { } ausgewaehlt)
        {
            return Task.CompletedTask;
        }

        // 0 heißt kein fester Fahrer, und die Firma selbst ist kein Fahrer zum Fahren, auch wenn sie in der
        // Fahrerliste steht.
        int? neu = ausgewaehlt.Id > 0 ? ausgewaehlt.Id : null;

        // The list closes even when nothing changes.
        zeile.FestOffen = false;
        // Choosing the driver the trailer already has sends nothing.
        if (neu == zeile.Anhaenger.FahrerId)
        {
            return Task.CompletedTask;
        }

        return FuehreAusAsync(async () =>
        {
            await Api.FahrzeugZuweisenAsync(new Fahrzeugzuweisung(zeile.AnhaengerId, true, neu));
            // The assignment answer is not a dispo view, so the view is loaded again in the same
            // action for FuehreAusAsync to take over.
            return await Api.DispoAsync();
        },
        neu is null
            ? Uebersetzung.Text("Der Anhänger hat keinen festen Fahrer mehr. Du wählst jetzt bei jeder Fahrt, wer fährt.")
            : Uebersetzung.Text("{0} hat den Anhänger jetzt fest und bekommt seine Fahrten.", ausgewaehlt.Name),
        Recht.AnhaengerStammdatenAendern);
    }

    /// <summary>Schaltet von der Anhänger-Zeile aus auf die Aufträge ab dem Ort, wo der Anhänger dann steht, gefiltert auf seine Anhängerart.</summary>
    [RelayCommand]
    private void ZeigeAngeboteAbAnhaenger(Trailerzeile zeile)
    {
        (string stadt, string firma) = zeile.Ende;
        Spiel = zeile.Spiel;
        MarktAnhaenger = Ladungsarten.Name(zeile.Anhaenger.Ladung);
        // The firm is set before the city. Both setters call SiebeMarkt, and the run counter lets
        // only one request go out.
        MarktVonFirma = firma;
        MarktVon = stadt;
        Bereich = Dispobereich.Angebote;
        LadeAsync();
    }

    /// <summary>Schaltet vom Kettenglied aus auf die Aufträge ab dem Ort des Gliedes, mit Firma und Stadt als Filter.</summary>
    [RelayCommand]
    private void ZeigeAngeboteAb(Kettenglied? glied)
    {
        Spiel = glied!.Zeile.Spiel;
        MarktVonFirma = glied.Firma;
        MarktVon = glied.Stadt;
        Bereich = Dispobereich.Angebote;
        LadeAsync();
    }

    /// <summary>Speichert die Etappen eines Fahrers, höchstens 60.</summary>
    private Task SpeicherePlan(Fahrauftrag auftrag, int fahrerId, Etappenwunsch[] plan, string erfolg)
    {
        // A plan of more than 60 stages is refused here, before any request is sent.
        if (plan.Length > Disporegeln.EtappenHoechstens)
        {
            Fehler(Uebersetzung.Text("Mehr als {0} Fahrten gehen nicht.", Disporegeln.EtappenHoechstens));
            return Task.CompletedTask;
        }

        return FuehreAusAsync(() => Api.FahrauftragEtappenAsync(auftrag.Id, fahrerId, new Etappenplanwunsch(plan)), erfolg);
    }

    /// <summary>Verschiebt den Termin des Auftrags, der Preis sinkt dabei.</summary>
    [RelayCommand]
    private Task AufschiebenAsync(Planungszeile zeile)
        => FuehreAusAsync(() => Api.FahrauftragAufschiebenAsync(zeile.Id, zeile.AufschubTage),
        Uebersetzung.Text("Termin verschoben auf den {0:dd.MM.yyyy}. Der Preis ist um {1} gesunken.", zeile.NeuerTermin, zeile.Vertrag.Aufschubabzugtext),
        Recht.DetailplanungAendern);

    /// <summary>Löscht den Auftrag, mit Strafe, wenn schon eine Fahrt gefahren ist.</summary>
    [RelayCommand]
    private Task LoeschenAsync(Planungszeile zeile)
        => FuehreAusAsync(() => Api.FahrauftragAbbrechenAsync(zeile.Id),
            zeile.Vertrag.Loeschstrafe > 0
                ? Uebersetzung.Text("Fracht gelöscht. {0} Strafe wurden aus der Kasse abgebucht.", zeile.Vertrag.Loeschstrafetext)
                : Uebersetzung.Text("Fahrauftrag gelöscht."),
            Recht.AuftragslisteLoeschen);

    /// <summary>Holt das gewählte Angebot ganz oder in Teilen in die Planung der Spedition.</summary>
    [RelayCommand(CanExecute = nameof(KannAngebotNehmen))]
    private Task AngebotNehmenAsync()
    {
        if (GewaehltesAngebot is not { } angebot)
        {
            return Task.CompletedTask;
        }

        // The tonnes are read the same way as Teilmenge, so what the price text showed is what
        // gets taken.
        if (!decimal.TryParse(Wunschtonnen.Replace(" t", "", StringComparison.Ordinal).Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal teil))
        {
            Fehler(Uebersetzung.Text("Bitte die Tonnen als Zahl eingeben, zum Beispiel 40."));
            return Task.CompletedTask;
        }

        teil = Math.Round(teil, 1);
        if (!Frachtmarktregeln.TeilmengeTaugt(angebot.Tonnen, teil))
        {
            Fehler(Uebersetzung.Text("Möglich sind die ganzen {0:0.#} t oder ein Teil davon. Teil und Rest brauchen je mindestens {1:0} t.", angebot.Tonnen, 5m));
            return Task.CompletedTask;
        }

        // The whole tonnage is taken without a part amount, and any smaller amount is sent as a
        // part.
        return teil == angebot.Tonnen
            ? FuehreAusAsync(() => Api.AngebotUebernehmenAsync(angebot.Id), Uebersetzung.Text("Fracht geholt. Sie steht in der Auftragsplanung, dort teilst du Fahrer und Anhänger zu."),
                Recht.AuftragholeInFremden)
            : FuehreAusAsync(() => Api.AngebotUebernehmenAsync(angebot.Id, teil), Uebersetzung.Text("{0:0.#} t von {1:0.#} t geholt. Der Rest bleibt im Frachtmarkt. Die Fracht steht in der Auftragsplanung.", teil, angebot.Tonnen),
                Recht.AuftragholeInFremden);
    }

    /// <summary>Eine Aktion läuft gerade.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AngebotNehmenCommand))]
    private bool _arbeitet;

    /// <summary>Führt die Aktion aus und zeigt das Ergebnis.</summary>
    private async Task FuehreAusAsync(Func<Task<Dispoansicht>> aktion, string erfolg, Recht recht = Recht.DetailplanungAendern)
    {
        // The old message is cleared at the start, so a failure never shows next to an earlier
        // success.
        Meldung = "";
        // While this is true, taking an offer is blocked through KannAngebotNehmen.
        Arbeitet = true;
        try
        {
            Uebernimm(await aktion());
            MeldungIstFehler = false;
            Meldung = erfolg;
        }
        catch (ApiException ausfall)
        {
            // The server's error code chooses the text. Some codes pass on the server's own
            // message. For "forbidden", the right passed in by the caller is named.
            Fehler(ausfall.Code switch
            {
                "vergriffen" => Uebersetzung.Text("Diese Fracht ist gerade vergriffen oder abgelaufen."),
                "menge" => Uebersetzung.Text("Teil und Rest brauchen je mindestens {0:0} t.", 5m),
                "nicht_erlaubt" => Uebersetzung.Text("Das geht bei diesem Auftrag nicht mehr."),
                "faehrt_gerade" => Uebersetzung.Text("Diese Fracht wird gerade gefahren. Das geht erst nach der Ablieferung."),
                "schon_dabei" => Uebersetzung.Text("Dieser Fahrer ist bei dem Auftrag schon dabei."),
                "fahrer_unbekannt" => Uebersetzung.Text("Dieser Fahrer gehört nicht zur Spedition."),
                "fahrer_fest" => Uebersetzung.Text("Dieser Anhänger ist fest einem Fahrer zugewiesen. Nur er bekommt die Fahrten."),
                "anhaenger_unbekannt" => Uebersetzung.Text("Dieser Anhänger gehört nicht zur Spedition."),
                "anhaenger_passt_nicht" => Uebersetzung.Text("Dieser Anhänger passt nicht zur Ladung oder zum Spiel."),
                "anhaenger_zu_lang" => ausfall.Message,
                "ladung_vorbei" or "laeuft_schon" or "andere_strecke" or "anhaenger_voll" => Sammelladungsregeln.Fehlertext(ausfall.Code ?? ""),
                "nicht_zugeteilt" => Uebersetzung.Text("Dieser Fahrer ist dem Auftrag nicht mehr zugeteilt."),
                "zu_viele" => Uebersetzung.Text("Mehr als {0} Etappen gehen nicht.", Disporegeln.EtappenHoechstens),
                "etappe_ungueltig" => Uebersetzung.Text("Eine Etappe ist unvollständig oder überladen. Prüfe Start, Ziel und Tonnen."),
                "falsche_strecke" => Uebersetzung.Text("Eine volle Fahrt muss genau die Strecke des Auftrags fahren."),
                "falsches_leerziel" => Uebersetzung.Text("Eine Leerfahrt im Auftrag geht nur zur Abholung dieses Auftrags."),
                "falscher_start" => Uebersetzung.Text("Die Fahrt beginnt nicht dort, wo der Anhänger dann steht. Lade die Planung neu."),
                "in_der_werkstatt" or "zu_viele_lkw" or "fahrer_alte_app" => ausfall.Message,
                "forbidden" => Uebersetzung.Text("Dafür fehlt dir das Recht {0}.", Rechtewirkung.Klartext(recht)),
                "keine_niederlassung" => Uebersetzung.Text("Diese Niederlassung gehört nicht zur Spedition oder nicht zu diesem Spiel."),
                "keine_koordinaten" => Uebersetzung.Text("Für diese Niederlassung fehlen die Firmenpunkte, die Ankunft lässt sich nicht erkennen."),
                "schon_da" => Uebersetzung.Text("Der Anhänger steht dann schon dort."),
                "schon_gefahren" => Uebersetzung.Text("Diese Leerfahrt ist schon gefahren."),
                "zu_viele_leerfahrten" => Uebersetzung.Text("Mehr als {0} offene Leerfahrten je Anhänger gehen nicht.", Leerfahrtregeln.OffenHoechstens),
                "eigenfracht_ungueltig" => Uebersetzung.Text("Start, Ladung und Ziel passen nicht mehr zum Ende der Kette. Wähle sie noch einmal."),
                "keine_rueckfracht" => Uebersetzung.Text("Für diese Fracht geht gerade keine Rückfracht."),
                "rueckfracht_da" => Uebersetzung.Text("Zu dieser Fracht gibt es schon eine Rückfracht."),
                "rueckfracht_ungueltig" => Uebersetzung.Text("Start, Ladung und Ziel passen nicht zusammen. Wähle sie noch einmal."),
                "anhaenger_fest_fracht" => Uebersetzung.Text("Diese Rückfracht fahren nur die Anhänger ihrer Hinfracht."),
                _ => Uebersetzung.Text("Das hat gerade nicht geklappt. Bitte noch einmal versuchen."),
            });
        }
        finally
        {
            Arbeitet = false;
        }
    }

    private void Fehler(string text)
    {
        MeldungIstFehler = true;
        Meldung = text;
    }

    /// <summary>Übernimmt Planung, Anhänger, Markt und DLCs. Eine offene Seitenleiste bleibt, wenn es ihre Wahl noch gibt.</summary>
    private void Uebernimm(Dispoansicht ansicht)
    {
        int nutzer = _sitzung.User?.Id ?? 0;
        DateTime jetzt = DateTime.Now;

        // Die Anzeige der alten Anhängerzeilen geht auf die neuen über.
        Dictionary<int, Trailerzeile> vorhanden = Trailer.ToDictionary(zeile => zeile.AnhaengerId);

        DarfPlanen = ansicht.DarfPlanen;
        // Without the market, an offers or map area falls back to planning. The bus lines stay.
        if (!ZeigeMarkt && Bereich != Dispobereich.Buslinien)
        {
            Bereich = Dispobereich.Planung; // ohne Frachtrecht bleiben Buslinien und ein leerer Markt
        }
        // This check comes second, so a bus-only account always ends up on the bus lines, even
        // after the fallback above.
        if (NurBuslinien)
        {
            Bereich = Dispobereich.Buslinien; // das Busunternehmen hat keine Aufträge
        }

        // Planning shows all jobs to those who may plan or change the job list, and otherwise only
        // the user's own.
        List<Fahrauftrag> planung = [.. Disporegeln.Planung(ansicht.Auftraege, nutzer, ansicht.DarfPlanen || Darf(Recht.AuftragslisteAendern))];

        Planung.Clear();
        foreach (Fahrauftrag auftrag in planung)
        {
            Planung.Add(new Planungszeile(auftrag, ansicht.DarfPlanen, Darf(Recht.AuftragslisteLoeschen), jetzt));
        }

        Trailer.Clear();
        foreach (Trailerzeile zeile in Trailerzeilen(ansicht, planung, nutzer))
        {
            if (vorhanden.TryGetValue(zeile.AnhaengerId, out Trailerzeile? alt))
            {
                zeile.UebernimmAnzeige(alt);
            }

            Trailer.Add(zeile);
        }

        Trailerzeile? offen = Seitenleiste;
        // The sidebar stays open only if the row still exists and still shows one of its choices.
        // Otherwise it closes.
        Seitenleiste = offen is null ? null : Trailer.FirstOrDefault(zeile => zeile.AnhaengerId == offen.AnhaengerId
                                                                               && (zeile.ZeigeFrachtwahl || zeile.ZeigeRueckfrachtwahl));
        // The own trailers are set before SiebeMarkt, so "only fitting" and the trailer hints on
        // the cards use the new list.
        _meineAnhaenger = ansicht.Anhaenger;
        SiebeMarkt();
        // A missing DLC list counts as empty, which hides the DLC choice.
        _alleDlcs = ansicht.Dlcs ?? [];
        ZeigeDlcs(); // Nimmt die Änderungen an, die gerade angemeldet werden, an.
        _disponiert = Disporegeln.Disponierte(ansicht);
        ZeigeDisponierteFahrer();

        OnPropertyChanged(nameof(KeinePlanung));
        OnPropertyChanged(nameof(KeineTrailer));
    }

    /// <summary>Die Leerfahrten eines Anhängers.</summary>
    private static IReadOnlyList<Dispoleerfahrt> Leerfahrten(Dispoansicht ansicht, int anhaengerId)
        => (ansicht.Leerfahrten ?? []).Where(fahrt => fahrt.AnhaengerId == anhaengerId).ToList();

    /// <summary>Eine Zeile je Anhänger, mit seinen Aufträgen in der Reihenfolge der Zuteilung.</summary>
    /// <param name="auftraege">Die Aufträge der Planung.</param>
    private static IEnumerable<Trailerzeile> Trailerzeilen(Dispoansicht ansicht, IReadOnlyList<Fahrauftrag> auftraege, int nutzer)
    {
        var zeilen = new List<Trailerzeile>();
        var jeAnhaenger = new Dictionary<int, List<Trailerauftrag>>();
        foreach ((Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung) in from auftrag in auftraege
                 where auftrag.IstUebernommen
                 from zuteilung in auftrag.Zuteilungen
                 select (auftrag, zuteilung))
        {
            // Groups the assignments of taken-over jobs by trailer. A job with several trailers
            // shows up in each of them.
            if (!jeAnhaenger.TryGetValue(zuteilung.AnhaengerId, out List<Trailerauftrag>? liste))
            {
                liste = [];
                jeAnhaenger[zuteilung.AnhaengerId] = liste;
            }

            liste.Add(new Trailerauftrag(auftrag, zuteilung));
        }

        foreach ((int anhaengerId, List<Trailerauftrag> auftrage) in jeAnhaenger)
        {
            // Die Reihenfolge wie ein Plan die Fahrer nummeriert: die älteste Zuteilung fährt vorn.
            auftrage.Sort((a, b) => a.Zuteilung.ZuteilungId.CompareTo(b.Zuteilung.ZuteilungId));
            (Fahrauftrag auftrag, Fahrauftragszuteilung zuteilung) = auftrage[0];
            // A trailer that is missing from the trailer list is built from its first assignment,
            // so its row can still be shown.
            Dispoanhaenger anhaenger = ansicht.Anhaenger.FirstOrDefault(kandidat => kandidat.Id == anhaengerId)
                                       ?? new Dispoanhaenger(anhaengerId, auftrag.Spiel, zuteilung.Anhaenger,
                                           zuteilung.Kennzeichen, zuteilung.Kapazitaet, auftrag.Ladung,
                                           zuteilung.Standort, zuteilung.FesterFahrerId, "",
                                           Firma: zuteilung.Standortfirma ?? "", Land: zuteilung.Heimatland ?? "");
            zeilen.Add(new Trailerzeile(anhaenger, auftrage, ansicht.DarfPlanen, ansicht.Fahrer, auftraege,
                nutzer, Leerfahrten(ansicht, anhaengerId), ansicht.Niederlassungen ?? []));
        }

        // Anhänger ohne Auftrag bekommen eine leere Zeile.
        foreach (Dispoanhaenger anhaenger in ansicht.Anhaenger.Where(anhaenger => !jeAnhaenger.ContainsKey(anhaenger.Id)))
        {
            zeilen.Add(new Trailerzeile(anhaenger, [], ansicht.DarfPlanen, ansicht.Fahrer, auftraege, nutzer,
                Leerfahrten(ansicht, anhaenger.Id), ansicht.Niederlassungen ?? []));
        }

        // Jede Zeile zählt die Angebote ab dem Ende ihrer Kette.
        foreach (Trailerzeile zeile in zeilen)
        {
            (string stadt, string firma) = zeile.Ende;
            // Offers are counted from where the chain ends, for the game and load type of the
            // trailer.
            zeile.Angebotezahl = Frachtmarktregeln.AngeboteAb(ansicht.Angebotsstellen ?? [], zeile.Spiel, stadt, firma, zeile.Anhaenger.Ladung);
        }

        // Rows are sorted by game, then by plate, and the id settles equal plates, so the order
        // stays the same between loads.
        return zeilen.OrderBy(zeile => zeile.Spiel).ThenBy(zeile => zeile.Kennzeichen, StringComparer.CurrentCulture).ThenBy(zeile => zeile.AnhaengerId);
    }
}
