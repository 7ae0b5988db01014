using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Statistik;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Fahrt;

/// <summary>Das Tacho-Dashboard: die fahrenden Kameraden, die Mitteilungen der Telemetrie, und was die Firma zuletzt so getrieben hat.</summary>
public sealed partial class DashboardViewModel : ObservableObject
{
    private readonly IDashboardquelle _quelle;
    private readonly ILivekarte? _livekarte;

    public DashboardViewModel(FahrtViewModel fahrt, IDashboardquelle quelle, ILivekarte? livekarte = null)
    {
        Fahrt = fahrt;
        _quelle = quelle;
        _livekarte = livekarte;
        if (_livekarte is not null)
        {
            // The handler is attached once here and never detached, so the map outlives no view
            // model it doesn't also hold.
            _livekarte.FreiGeaendert += () =>
            {
                OnPropertyChanged(nameof(LivekarteFrei));
                OnPropertyChanged(nameof(ZeigeKartenwerkzeuge));
                OnPropertyChanged(nameof(Livekartensperre));
                // Unlocking loads trailers for the current game right away with the true flag.
                // When still locked, nothing is loaded.
                if (LivekarteFrei)
                    _livekarte.LadeAnhaengerAsync(Livekartenspiel, true);
            };
        }
        // The initial call fills both lists before any change event arrives.
        Fahrt.FahrerGeaendert += GleicheFahrer;
        Firmenfahrer.CollectionChanged += (_, _) => OnPropertyChanged(nameof(KeineFirmenfahrer));
        GleicheFahrer();
    }

    public ObservableCollection<FahrerStand> Livekartenfahrer { get; } = [];

    /// <summary>Jeder für sich geführt, damit eine bewegte Karte auf der Karte blättern kann.</summary>
    public ObservableCollection<Fahrerkarte> Firmenfahrer { get; } = [];

    public ObservableCollection<Fahrtzeile> LetzteTouren { get; } = [];

    public FahrtViewModel Fahrt { get; }

    /// <summary>Die Livekarte ist freigeschaltet.</summary>
    public bool LivekarteFrei => _livekarte?.Frei ?? false;

    /// <summary>Immer und unter allen Bedingungen, Upgrade hin oder her.</summary>
    public bool LivekarteOffen => true;

    /// <summary>Der Wahl-Knopf <i>Livekarte</i> des Dashboards.</summary>
    public bool IstLivekarte
    {
        // This is one stored flag seen from two sides, so the map and cards modes can never be on
        // together.
        get => !IstFahrerkarten;
        set => IstFahrerkarten = !value;
    }

    /// <summary>Erst frei, dann auf dem Plan: erst dann gibt es zu wählen.</summary>
    public bool ZeigeKartenwerkzeuge => LivekarteFrei && IstLivekarte;

    public string? Livekartensperre => LivekarteFrei
        ? null
        : Livekartenregeln.Sperrtext;

    /// <summary>Knopf: Livekartenfenster auf.</summary>
    [RelayCommand]
    private void OeffneLivekartenfenster()
    {
        _livekarte?.OeffneFenster();
    }

    /// <summary>Keiner, der gerade fährt — da bleibt das Pult ein Gähngerüst.</summary>
    public bool KeineFirmenfahrer => Firmenfahrer.Count == 0;

    /// <summary>Wer nicht für die gewählte Firma fährt, nimmt im Reiter nicht den Platz.</summary>
    private bool Zeigt(FahrerStand fahrer) => !_quelle.InBeidenFirmen
        || Dashboardregeln.ZeigeFahrer(fahrer.FirmaId, fahrer.Busfahrzeug, Firma, _quelle.SpeditionId, _quelle.BusunternehmenId);

    private void GleicheFahrer()
    {
        // Only drivers that pass the company filter reach the cards. With a single company, every
        // driver passes.
        GleicheKarten(Fahrt.Fahrer.Where(Zeigt).ToList());

        // Die Kartenfahrer sind eine andere Liste: ohne eigenes Wort blieben sie beim ersten Auftauchen stehen.
        if (GleicheLivekarte(Fahrt.Kartenfahrer.Where(Zeigt).ToList()))
        {
            OnPropertyChanged(nameof(Livekartenspiel));
            OnPropertyChanged(nameof(IstEts2));
            OnPropertyChanged(nameof(IstAts));
            if (LivekarteFrei)
                _livekarte?.LadeAnhaengerAsync(Livekartenspiel, false);
        }
    }

    /// <summary>Die neue Liste eintragen, die gebliebenen Einträge von Hand führen: eine bewegte Karte verliert nicht die aufgeklappte Zeile.</summary>
    private void GleicheKarten(IReadOnlyList<FahrerStand> liste)
    {
        // Missing drivers are removed and existing cards are updated rather than the list being
        // rebuilt. A card keeps its Offen state across refreshes.
        foreach (var alt in Firmenfahrer
                     .Where(alt => liste.All(neu => neu.UserId != alt.UserId))
                     .ToList())
            Firmenfahrer.Remove(alt);

        foreach (var stand in liste)
        {
            var fahrer = Firmenfahrer.FirstOrDefault(f => f.UserId == stand.UserId);
            if (fahrer is null)
                Firmenfahrer.Add(new Fahrerkarte(stand));
            else
                fahrer.Uebernimm(stand);
        }
    }

    /// <summary>Wahr, sobald sich etwas geändert hat.</summary>
    private bool GleicheLivekarte(IReadOnlyList<FahrerStand> liste)
    {
        var geaendert = false;
        // The stale entries are copied to a list first, because removing while enumerating the
        // collection would throw. The remove result feeds the change flag, so only an actual
        // removal counts.
        foreach (var alt in Livekartenfahrer
                     .Where(alt => liste.All(neu => neu.UserId != alt.UserId))
                     .ToList())
            geaendert |= Livekartenfahrer.Remove(alt);
        foreach (var stand in liste)
        {
            var fahrer = Livekartenfahrer.FirstOrDefault(f => f.UserId == stand.UserId);
            if (fahrer is null)
                Livekartenfahrer.Add(stand);
            else if (!Fahrerabgleich.Gleicht(fahrer, stand))
                Livekartenfahrer[Livekartenfahrer.IndexOf(fahrer)] = stand;
            else
                continue;

            geaendert = true;
        }

        return geaendert;
    }

    // null heißt: folg dem Spiel der Kartenfahrer.
    private SpielArt? _gewaehltesSpiel;

    /// <summary>Das Spiel der Karte: der zuletzt gewählte Knopf, sonst das Spiel der Kartenfahrer.</summary>
    public SpielArt Livekartenspiel
        => _gewaehltesSpiel ?? Livekartenregeln.Spiel(Livekartenfahrer, SpielArt.EuroTruckSim2);

    public bool IstEts2
    {
        get => Livekartenspiel == SpielArt.EuroTruckSim2;
        // Setting false is ignored. The two flags act as radio buttons and only the chosen one
        // writes.
        set { if (value) Waehle(SpielArt.EuroTruckSim2); }
    }

    public bool IstAts
    {
        get => Livekartenspiel == SpielArt.AmericanTruckSim;
        set { if (value) Waehle(SpielArt.AmericanTruckSim); }
    }

    private void Waehle(SpielArt spiel)
    {
        // Choosing the already chosen game does nothing. Setting the same flag twice neither
        // notifies nor reloads.
        if (_gewaehltesSpiel == spiel)
            return;

        _gewaehltesSpiel = spiel;
        OnPropertyChanged(nameof(Livekartenspiel));
        OnPropertyChanged(nameof(IstEts2));
        OnPropertyChanged(nameof(IstAts));
        if (LivekarteFrei)
            _livekarte?.LadeAnhaengerAsync(spiel, true);
    }

    public bool LivekarteMerkt => true;

    /// <summary>Wünscht den Shop der Livekarte.</summary>
    [RelayCommand]
    private void ZeigeShop() => _livekarte?.WuenscheShop();

    public ObservableCollection<Kartenanhaenger>? Livekartenanhaenger
        => _livekarte?.Anhaenger;

    /// <summary>Die eigenen Zahlen aus dem Spielerblatt, umgelegt auf die Spedition.</summary>
    public Firmenzahlen Spedition { get; } = new();

    /// <summary>Firmenreiter und gewählte Firma: nur für die, die in beiden Firmen sind.</summary>
    public bool HatFirmenreiter => Bus is not null;

    /// <summary>Die gewählte Firma.</summary>
    public Firmenzahlen Gewaehlt
        => IstBusreiter ? Bus ?? Spedition : Spedition;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatFirmenreiter), nameof(Gewaehlt))]
    private Firmenzahlen? _bus;

    public bool IstSpeditionsreiter
    {
        get => Firma == Firmenart.Spedition;
        set { if (value) Firma = Firmenart.Spedition; }
    }

    public bool IstBusreiter
    {
        get => Firma == Firmenart.Busunternehmen;
        set { if (value) Firma = Firmenart.Busunternehmen; }
    }

    // Die Startfirma wird nur einmal übernommen.
    private bool _startfirmaGesetzt;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstSpeditionsreiter), nameof(IstBusreiter), nameof(Gewaehlt))]
    private Firmenart _firma;

    /// <summary>
    /// A company switch changes the filtered drivers, so the game derived from them may change as
    /// well.
    /// </summary>
    partial void OnFirmaChanged(Firmenart value)
    {
        GleicheFahrer(); ZeigeTouren();
        OnPropertyChanged(nameof(Livekartenspiel)); OnPropertyChanged(nameof(IstEts2)); OnPropertyChanged(nameof(IstAts));
    }

    [ObservableProperty]
    private bool _keineTouren = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstLivekarte), nameof(ZeigeKartenwerkzeuge))]
    private bool _istFahrerkarten = true;

    private IReadOnlyList<Fahrtzeile> _letzte = [];

    /// <summary>Beim Anmelden: Spielerblatt, Fahrer und Gehalt je Firma.</summary>
    public async Task InitializeAsync()
    {
        if (_livekarte is not null)
        {
            if (LivekarteFrei)
                _livekarte.LadeAnhaengerAsync(Livekartenspiel, true);
            _livekarte.PruefeAsync();
        }

        Spielerblatt? blatt = await _quelle.EigenesBlattAsync();
        // Bus is kept if it already exists, so its figures survive a second call. It is null only
        // when the source is not in both companies.
        Bus = _quelle.InBeidenFirmen ? Bus ?? new() : null;

        // Beim ersten Mal gilt die aktive Firma der Quelle.
        if (Bus is not null && !_startfirmaGesetzt)
        {
            _startfirmaGesetzt = true;
            // Setting Firma runs OnFirmaChanged, which refilters the drivers and trips before the
            // calls below repeat that.
            Firma = _quelle.AktiveFirma;
        }

        GleicheFahrer();
        // A missing sheet counts as no trips, so the salaries still load and KeineTouren becomes
        // true.
        Uebernimm(blatt?.Letzte ?? [], DateTime.Now);

        var bus = Bus;
        // With one company the plain salary call applies. With two, each company asks for its own.
        if (bus is null)
        {
            Spedition.Gehalt = await _quelle.GehaltAsync();
        }
        else
        {
            Spedition.Gehalt = await _quelle.GehaltAsync(Firmenart.Spedition);
            bus.Gehalt = await _quelle.GehaltAsync(Firmenart.Busunternehmen);
        }
    }

    /// <summary>Die letzten Fahrten, auf Spedition und Busunternehmen verteilt.</summary>
    public void Uebernimm(IReadOnlyList<Fahrtzeile> letzte, DateTime jetzt)
    {
        // With a single company the freight side takes every trip unfiltered. Nur(false) and
        // Nur(true) then split the rest.
        Spedition.Uebernimm(Bus is null ? letzte : Dashboardregeln.Nur(letzte, false), jetzt);
        Bus?.Uebernimm(Dashboardregeln.Nur(letzte, true), jetzt);
        // The full list is kept so a tab switch can refilter without a reload.
        _letzte = letzte;
        ZeigeTouren();
    }

    private void ZeigeTouren()
    {
        LetzteTouren.Clear();
        // The shown list follows the chosen tab only when there are two companies.
        IReadOnlyList<Fahrtzeile> gezeigt = Bus is null ? _letzte : Dashboardregeln.Nur(_letzte, IstBusreiter).ToList();
        foreach (var fahrt in Dashboardregeln.Letzte(gezeigt))
            LetzteTouren.Add(fahrt);
        // The flag is set after filling so it matches the final count.
        KeineTouren = LetzteTouren.Count == 0;
    }
}

/// <summary>
/// Die Vergleich-Regel der Fahrerabschnitte: die Anhängerteile zählen nach Inhalt, alles andere nach dem Vergleich des Standes.
/// </summary>
public static class Fahrerabgleich
{
    /// <summary>
    /// Trailer parts compare by content, since record equality on an array compares only the
    /// reference. The record is copied with the new array so the remaining members compare by
    /// value.
    /// </summary>
    public static bool Gleicht(this FahrerStand alt, FahrerStand neu)
        => alt.Anhaengerteile.AsSpan().SequenceEqual(neu.Anhaengerteile)
           && alt with { Anhaengerteile = neu.Anhaengerteile } == neu;
}

/// <summary>Einer der fahrenden Kameraden — gerade so vieles, wie man beim Betrachten bewegt.</summary>
public sealed partial class Fahrerkarte(FahrerStand stand) : ObservableObject
{
    [ObservableProperty]
    private FahrerStand _stand = stand;

    [ObservableProperty]
    private bool _offen;

    public int UserId => Stand.UserId;

    public void Uebernimm(FahrerStand stand)
    {
        if (!Fahrerabgleich.Gleicht(Stand, stand))
            Stand = stand;
    }
}
