using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;

namespace MibeNix.Auftraege;

/// Die Entscheidung beider Spiele: Aufträge, auf dem vollen Blatt.
/// Jede Karte eine Auftragszeile, der Schein ausklappt was die Zeile verschweigt,
/// Zettel, Protokoll und Belege.
public sealed partial class AuftraegeViewModel : ObservableObject, ISeitenabschied
{
    private static readonly TimeSpan Stueckpause = TimeSpan.FromMilliseconds(15);
    public void Verlasse()
    {
        _mitternacht.Stoppe();
        // Only the parent subscribes to this event, so only it unsubscribes.
        _fahrtdienst.FahrerGeaendert -= AufFahrerGeaendert;
    }

    private readonly IAuftragsliste _liste;

    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly Fahrtdienst _fahrtdienst;
    private readonly IAuftragsoberflaeche _oberflaeche;
    private readonly ITakt _mitternacht;
    private Firmenart? _firma;

    private MibeNix.Contracts.Companies.Firmenart AktiveFirma => _sitzung.User?.Firmenart ?? MibeNix.Contracts.Companies.Firmenart.Spedition;
    private ApiClient Api => _firma is { } firma ? _api.Fuer(firma) : _api;
    private AuftraegeViewModel Blatt => _haupt ?? this;

    /// Der zweite Schalter, Busunternehmen. Nur die Spedition baut ihn.
    public AuftraegeViewModel? Bus { get; private set; }
    public bool ZeigeBusschalter => Bus is { } bus && bus.Darf(MibeNix.Contracts.Companies.Recht.Go);

    /// Was das Blatt gerade zeigt.
    public AuftraegeViewModel Anzeige => BusGewaehlt && Bus is { } bus ? bus : this;

    /// Vom Speditionsschalter aus. "Bus" ist kein Spiel.
    public bool IstBus
    {
        get => BusGewaehlt;
        // Only a true value is accepted. Turning the bus off goes through IstEts2 or IstAts, and
        // only when the switch is visible.
        set { if (value && ZeigeBusschalter) { BusGewaehlt = true; } }
    }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IstEts2))] [NotifyPropertyChangedFor(nameof(IstAts))] [NotifyPropertyChangedFor(nameof(IstBus))] [NotifyPropertyChangedFor(nameof(Anzeige))]
    private bool _busGewaehlt;

    private void MeldeBusschalter()
    {
        OnPropertyChanged(nameof(ZeigeBusschalter));
        // If the rights no longer allow the bus, a selected bus view falls back to the freight
        // list.
        if (!ZeigeBusschalter) { BusGewaehlt = false; }
    }

    /// <summary>
    /// A selection from the other list must not stay open, and the running column has to follow the
    /// list now shown.
    /// </summary>
    partial void OnBusGewaehltChanged(bool value) { Schliesse(); BaueUnterwegs(); }

    /// Der Bus fährt keine Aufträge. Touren.
    private bool IstBusliste => _firma == Firmenart.Busunternehmen;
    public string Fahrtentitel => IstBusliste ? Uebersetzung.Text("Bustouren") : Uebersetzung.Text("Fahrten");
    public string Nettotitel => IstBusliste ? Uebersetzung.Text("NETTO BUSUNTERNEHMENSKONTO") : Uebersetzung.Text("NETTO SPEDITIONSKONTO");
    public string Mehrtext => IstBusliste ? Uebersetzung.Text("Ältere Bustouren laden") : Uebersetzung.Text("Ältere Aufträge laden");
    public string Leertext => IstBusliste ? Uebersetzung.Text("In diesem Zeitraum gibt es keine Bustouren.") : Uebersetzung.Text("In diesem Zeitraum gibt es keine Aufträge.");

    /// Was unterwegs ist, oben auf dem Blatt.
    public ObservableCollection<Auftragskarte> Unterwegs { get; } = [];
    public bool HatUnterwegs => Unterwegs.Count > 0;

    /// Ohne gewählte Karte steht "Wähle einen Auftrag" im Blatt.
    public bool BlattOffen => Gewaehlt is not null;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(BlattOffen))]
    private Auftragskarte? _gewaehlt;

    [RelayCommand]
    private void Oeffne(Auftragskarte? karte)
    {
        if (karte is null) return;
        Auftragskarte? alt = Gewaehlt;
        // Only a different card is closed. Clicking the selected card again keeps it open.
        if (alt is not null && !ReferenceEquals(alt, karte)) alt.Offen = false;
        karte.Uebersicht = true;       // Blatt und Karte gehen mit, in eine Bewegung
        Gewaehlt = karte;
        // Deliberately not awaited, so the command returns at once.
        KlappeNachAufAsync(karte);
    }

    /// Nach dem Fall, nicht mit ihm: so fällt die Karte, bevor sie aufgeht.
    private async Task KlappeNachAufAsync(Auftragskarte karte)
    {
        await Task.Delay(TimeSpan.FromMilliseconds(450));
        if (ReferenceEquals(Gewaehlt, karte)) karte.Offen = true;
    }

    [RelayCommand]
    private void Schliesse()
    {
        // The card closes before the selection clears, so the sheet empties after the card has
        // folded in.
        if (Gewaehlt is { } karte) karte.Offen = false;        // die Vertäfelung schließt zuerst
        Gewaehlt = null;                                        // erst die Bühne ist leer
    }

    /// <summary>
    /// The inactive game's count comes from the server as the other game's open jobs.
    /// </summary>
    public string OffenEts2Text => Offentext(Spiel == SpielArt.Ets2 ? Offene : OffeneImAnderenSpiel);
    public string OffenAtsText => Offentext(Spiel == SpielArt.Ats ? Offene : OffeneImAnderenSpiel);
    public string OffenBusText => Offentext(Bus?.Offene ?? 0);

    private static string Offentext(int anzahl) => anzahl > 0 ? Uebersetzung.Text("· {0} offen", anzahl) : "";

    /// Jede Karte, die fährt, in die Fahrtspalte. Pausierte zuerst, dann nach Beginn,
    /// die neueste oben.
    private void BaueUnterwegs()
    {
        // The bus sheet never fills its own running column. It always rebuilds the parent's
        // column, which reads from whichever list Anzeige shows.
        if (_haupt is { } haupt) { haupt.BaueUnterwegs(); return; }            // das Elternblatt baut die Spalte
        Unterwegs.Clear();
        // Paused trips come before unpaused ones, and within each group the latest start is listed
        // first.
        foreach (Auftragskarte eintrag in Anzeige.Alle.Where(karte => karte.Zeile.Faehrt)
                     .OrderByDescending(karte => karte.Pausiert)
                     .ThenByDescending(karte => karte.Begonnen)) Unterwegs.Add(eintrag);
        OnPropertyChanged(nameof(HatUnterwegs));
    }

    /// Was das Blatt zeigt, gefiltert.
    public System.Collections.IEnumerable Auftraege => _liste.Eintraege;

    public ObservableCollection<Auftragskarte> Alle { get; } = [];

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Zeitraumtext))] private DateTime _von = Auftragszeitraum.StandardVon(DateTime.Now);
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Zeitraumtext))] private DateTime _bis = Auftragszeitraum.StandardBis(DateTime.Now);

    partial void OnVonChanged(DateTime value) => AufZeitraum();
    partial void OnBisChanged(DateTime value) => AufZeitraum();

    /// Folgt der Zeitraum dem heutigen Tag, rückt er um Mitternacht mit.
    private bool _folgtDemTag = true;

    /// Was im Suchfeld steht. Gefiltert wird ohne Rückfrage beim Server.
    [ObservableProperty] private string _suchtext = "";

    partial void OnSuchtextChanged(string value)
    {
        _liste.Refresh();
        Bus?._liste.Refresh();
        // Leere Liste und Zähler folgen dem, was die Suche übrig lässt.
        MeldeListe();
        Bus?.MeldeListe();
    }

    [ObservableProperty] private string _fehlerText = "";

    public AuftraegeViewModel(ApiClient api, SessionState sitzung, Fahrtdienst fahrtdienst, IAuftragsoberflaeche oberflaeche, ITakt mitternacht)
    {
        _api = api; _sitzung = sitzung; _fahrtdienst = fahrtdienst; _oberflaeche = oberflaeche; _mitternacht = mitternacht;
        _liste = oberflaeche.Liste(Alle, PasstFilter);
        _fahrtdienst.FahrerGeaendert += AufFahrerGeaendert;
        StelleMitternachtsuhr();
    }

    /// Der Bus als zweiter Schalter derselben Maschine, eine Firma, derselbe Server.
    private AuftraegeViewModel(AuftraegeViewModel haupt, Firmenart firma)
    {
        _api = haupt._api; _sitzung = haupt._sitzung; _fahrtdienst = haupt._fahrtdienst; _oberflaeche = haupt._oberflaeche; _mitternacht = haupt._mitternacht;
        _haupt = haupt; _firma = firma;
        _liste = _oberflaeche.Liste(Alle, PasstFilter);
    }
    private readonly AuftraegeViewModel? _haupt;

    private void MeldeRechte()
    {
        OnPropertyChanged(nameof(DarfEigene));
        OnPropertyChanged(nameof(DarfFremde));
        foreach (Auftragskarte karte in Alle) karte.MeldeRechte();
        // The bus sheet is told too, then the parent refreshes the switch, since rights may hide
        // it.
        Bus?.MeldeRechte();                                                     // der Bus hat die eigenen Rechte der Firma
        (_haupt ?? this).MeldeBusschalter();
    }

    /// Nur für das Blatt, das fährt — der Bus läuft auf den eigenen Rechten der Busfirma.
    private bool Darf(MibeNix.Contracts.Companies.Recht recht) => _firma is { } firma && firma != AktiveFirma
        ? _rechte is { } rechte && Rechtekatalog.Erlaubt(rechte, recht)                         // gezeigtem Blatt sein Recht, nicht das der Fahrkarte
        : _sitzung.Darf(recht);                                                                  // unsere Karte: per Firmenkarte, mit Besitzerregel
    private long? _rechte;

    /// Was der Bus an Rechten trägt, auf seiner Karte.
    private async Task HoleRechteAsync()
    {
        _rechte = null;
        // The session's own company needs no second lookup. The rights stay null, and Darf then
        // goes through the session.
        if (_firma is not { } firma || firma == AktiveFirma) return;
        try
        {
            MibeNix.Contracts.Auth.SessionUser karte = await Api.ResumeSessionAsync();
            // Rights are kept only if the resumed session is really in the company this sheet
            // serves. An owner gets the whole catalogue.
            if (karte.CompanyId == (firma == Firmenart.Busunternehmen ? karte.BusunternehmenId : karte.SpeditionId))
                _rechte = karte.IsOwner ? MibeNix.Contracts.Companies.Rechtekatalog.Alle : karte.Permissions;
        }
        catch (ApiException) { _rechte = null; }
        MeldeRechte();
    }

    /// <summary>
    /// Builds the bus sheet only once, only on the parent, and only for users who can switch.
    /// Setting _firma to Spedition is what turns on the per-company rights check for the freight
    /// list as well.
    /// </summary>
    private async Task BaueBusspalteAsync()
    {
        if (Bus is not null || _haupt is not null) return;
        if (_sitzung.User is not { } user || !user.KannUmschalten) return;
        _firma = Firmenart.Spedition;
        Bus = new AuftraegeViewModel(this, Firmenart.Busunternehmen);
        OnPropertyChanged(nameof(Bus));
        OnPropertyChanged(nameof(ZeigeSpielwahl));
        // Beide Fragen zusammen
        await Task.WhenAll(HoleRechteAsync(), Bus.HoleRechteAsync());
    }

    /// Der Testknopf für den Auftragszettel, ausgeschaltet.
    public bool ZeigtTestwerkzeuge => false;

    [RelayCommand]
    private void ZeigeAuftragszettelProbe()
    {
        JobRow zeile = new(
            999999,
            "Stahlrohre", "Berlin", "Hamburg", "Stahlwerk Nord", "Hafenspedition",
            380, 210, 2450m,
            JobStatus.FreightMarket,
            DateTime.Now.AddHours(-1),
            null,
            18500,
            0, 0,
            "Mercedes-Benz",
            "New Actros",
            false,
            _sitzung.User?.DisplayName ?? Uebersetzung.Text("Fahrer"),
            0,
            SpielArt.Ets2);
        _oberflaeche.ZeigeZettelprobe(zeile);
    }

    /// Alle aufklappen oder zuklappen. Das Wort der nächsten Tat.
    public string KlapptextAlle => AlleOffen ? Uebersetzung.Text("Alle zuklappen") : Uebersetzung.Text("Alle aufklappen");

    /// Wird gerade gesammelt geklappt oder gelegt, nicht von Hand.
    public bool KlapptGeradeAlle { get; private set; }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KlapptextAlle))] private bool _alleOffen;

    [RelayCommand]
    private void KlappeAlle()
    {
        AlleOffen = !AlleOffen;
        KlapptGeradeAlle = true;
        try { foreach (Auftragskarte karte in Alle) karte.Offen = AlleOffen; }
        finally { KlapptGeradeAlle = false; }
    }

    public bool DarfEigene => Darf(MibeNix.Contracts.Companies.Recht.JobsOwn);
    public bool DarfFremde => Darf(MibeNix.Contracts.Companies.Recht.JobsAll);

    public async Task HoleBelegeAsync(Auftragskarte karte)
    {
        // Fetched only once. A job with no receipts is asked again on each call, because its list
        // stays empty.
        if (karte.Belege.Count > 0) return;                                     // einmal, nicht bei jedem Klappen
        try
        {
            foreach (Fahrtbild bild in await Api.FahrtbilderAsync(karte.Zeile.Id))
                karte.Belege.Add(new Belegbild(karte, bild));
            karte.MeldeBelege();
            await ZeigeBelegeAsync(karte);
        }
        catch (ApiException) { }
    }

    /// Das Protokoll liegt genauso am Auftrag.
    public async Task HoleProtokollAsync(Auftragskarte karte)
    {
        if (karte.HatProtokollGeladen) return;
        // Set before the call, so a failed read is not retried.
        karte.HatProtokollGeladen = true;
        try { karte.Protokoll = await Api.AuftragProtokollLesenAsync(karte.Zeile.Id); }
        catch (ApiException) { }
    }

    /// Holt die Bilder der Belege, die noch keinen Pfad haben.
    private async Task ZeigeBelegeAsync(Auftragskarte karte)
    {
        // Only receipts without a loaded image are fetched. Those with a null result stay empty
        // and are tried again next time.
        foreach (Belegbild beleg in karte.Belege.Where(b => b.Pfad.Length == 0))
        {
            string? pfad = await Api.FahrtbildHolenAsync(beleg.Id);
            if (pfad is not null) beleg.Pfad = pfad;
        }
    }

    /// Hängt ein Papier an.
    public async Task HaengeBelegAnAsync(Auftragskarte karte)
    {
        if (!karte.DarfBelegen) return;                                         // der Knopf ist sonst auch nicht da
        string? wahl = await _oberflaeche.WaehleBelegAsync();                    // nichts gewählt, nichts passiert
        if (wahl is null) return;
        karte.Belegfehler = "";                                                 // die alte Meldung ist von gestern
        try
        {
            Fahrtbild[] bilder = await Api.FahrtbildAnhaengenAsync(karte.Zeile.Id, wahl, "");
            // The server answers with the job's full receipt list, so it replaces the old one
            // instead of adding to it.
            karte.Belege.Clear();                                               // die Antwort ist die ganze Reihe
            foreach (Fahrtbild bild in bilder) karte.Belege.Add(new Belegbild(karte, bild));
            karte.MeldeBelege();
            await ZeigeBelegeAsync(karte);
        }
        catch (ApiException e) { karte.Belegfehler = Belegtext.Fehler(e.Message); }
    }

    /// Eigene Fehlerzeile, der Zettel darunter bleibt sauber.
    public async Task LoescheBelegAsync(Auftragskarte karte, Belegbild beleg)
    {
        karte.Belegfehler = "";
        try
        {
            await Api.FahrtbildLoeschenAsync(beleg.Id);
            karte.Belege.Remove(beleg);
            karte.MeldeBelege();
        }
        catch (ApiException e) { karte.Belegfehler = Belegtext.Fehler(e.Message); }
    }

    /// Rechnet einen Auftrag ab. Der Server prüft das ohnehin.
    public async Task AbrechnenAsync(Auftragskarte karte)
    {
        if (!karte.DarfAbrechnen) return;
        await FuehreAus(() => Api.AuftragAbrechnenAsync(karte.Zeile.Id), () =>
        {
            karte.MerkeAbgerechnet();
            // The counters are adjusted locally instead of reloading, and both are clamped at
            // zero.
            if (Offene > 0) Offene--;
            // In the open-only view a settled job no longer fits the filter, so it leaves the list
            // and the total.
            if (NurOffene)                                   // ins Archiv gerutscht, nicht mehr offen
            {
                Alle.Remove(karte);
                Gesamt = Math.Max(0, Gesamt - 1);
                // The selection lives on the parent sheet even when the bus list settles a job.
                if (ReferenceEquals(Blatt.Gewaehlt, karte)) Blatt.Gewaehlt = null;   // "Wähle einen Auftrag", nicht der riesige Leere-Liste-Satz
            }
            MeldeListe();
        });
    }

    /// Löscht einen Auftrag. Der Server prüft das ohnehin.
    public async Task LoeschenAsync(Auftragskarte karte)
    {
        if (!karte.DarfLoeschen) return;
        await FuehreAus(() => Api.AuftragLoeschenAsync(karte.Zeile.Id), () =>
        {
            Alle.Remove(karte);
            if (ReferenceEquals(Blatt.Gewaehlt, karte)) Blatt.Gewaehlt = null;
            Gesamt = Math.Max(0, Gesamt - 1);
            if (Offene > 0) Offene--;
            MeldeListe();
        });
    }

    /// <summary>
    /// Runs one server action at a time, since a call while Laeuft is set is dropped. The follow-up
    /// runs only after success. Any error goes into FehlerText instead of escaping.
    /// </summary>
    private async Task FuehreAus(Func<Task> arbeit, Action danach)
    {
        if (Laeuft) return;
        Laeuft = true; FehlerText = "";
        try { await arbeit(); danach(); }
        catch (ApiException e) { FehlerText = e.Message; }
        catch (Exception e) { FehlerText = Uebersetzung.Text("Unerwarteter Fehler: {0}", e.Message); }
        finally { Laeuft = false; }
    }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IstAts))] [NotifyPropertyChangedFor(nameof(IstLeer))]
    private SpielArt _spiel;

    partial void OnSpielChanged(SpielArt value)
    {
        OnPropertyChanged(nameof(IstEts2));
        OnPropertyChanged(nameof(OffenEts2Text));
        OnPropertyChanged(nameof(OffenAtsText));
        Schliesse();
        if (Laeuft) _nachladen = true; else LadeAsync();
    }

    /// ETS 2 ist das Vorgabespiel. Die Wahl schaltet vom Bus zurück.
    public bool IstEts2
    {
        get => !BusGewaehlt && Spiel == SpielArt.Ets2;
        set { if (value) { BusGewaehlt = false; Spiel = SpielArt.Ets2; } }
    }

    /// ATS, nur wenn die Spielwahl gezeigt wird.
    public bool IstAts
    {
        get => !BusGewaehlt && Spiel == SpielArt.Ats;
        set { if (value && ZeigeSpielwahl) { BusGewaehlt = false; Spiel = SpielArt.Ats; } }
    }

    /// Die Spielwahl, für die Spedition und für jeden, der nicht im Busunternehmen ist.
    public bool ZeigeSpielwahl => _firma == MibeNix.Contracts.Companies.Firmenart.Spedition
                                   || _sitzung.User?.ImBusunternehmen != true;

    public async Task InitializeAsync()
    {
        // The bus sheet must exist first, or HoleAsync finds no Bus and the bus list stays empty.
        await BaueBusspalteAsync();                // muss stehen, bevor geladen wird
        await LadeAsync();
    }

    public object Zettel(JobRow zeile, Ablieferprotokoll? protokoll) => _oberflaeche.Zettel(zeile, protokoll);

    public string Zeitraumtext
    {
        get { int tage = Auftragszeitraum.Tage(Von, Bis); return tage == 1 ? Uebersetzung.Text("1 Tag") : Uebersetzung.Text("{0} Tage", tage); }
    }

    private bool _stelltZeitraum;

    private void AufZeitraum()
    {
        // Set while a command changes both dates, so there is one load in the end instead of one
        // per date.
        if (_stelltZeitraum) return;         // der Knopf hat es erledigt
        LadeAsync();
    }

    [RelayCommand]
    private void ZeitraumZuruecksetzen() => SetzeZeitraum(Auftragszeitraum.StandardVon(DateTime.Now), Auftragszeitraum.StandardBis(DateTime.Now));

    [RelayCommand]
    private void WaehleHeute() => SetzeZeitraum(DateTime.Now.Date, DateTime.Now.Date);

    [RelayCommand]
    private void WaehleMonat() => SetzeZeitraum(DateTime.Now.Date.AddDays(-29), DateTime.Now.Date);

    private void SetzeZeitraum(DateTime von, DateTime bis)
    {
        // Compares dates only. An unchanged range neither reloads nor triggers the two
        // property-change loads.
        if (Von.Date == von.Date && Bis.Date == bis.Date) return;
        _stelltZeitraum = true;
        try { Von = von.Date; Bis = bis.Date; }
        finally { _stelltZeitraum = false; }
        LadeAsync();
    }

    /// Die Seite bleibt tagelang offen. Um Mitternacht neu rechnen,
    /// sonst hängt der Zeitraum am gestrigen Tag.
    private void StelleMitternachtsuhr() => _mitternacht.Starte(Auftragszeitraum.BisMitternacht(DateTime.Now), AufTageswechsel);

    private void AufTageswechsel()
    {
        // A one-shot timer. It is stopped and then rearmed for the next midnight, whether or not
        // the range moved.
        _mitternacht.Stoppe();
        if (_folgtDemTag) SetzeZeitraum(Auftragszeitraum.StandardVon(DateTime.Now), Auftragszeitraum.StandardBis(DateTime.Now));
        StelleMitternachtsuhr();
    }

    /// Welche Aufträge das Blatt zeigt.
    public bool IstAlle
    {
        get => Statusansicht == Statusansicht.Alle;
        set { if (value) Statusansicht = Statusansicht.Alle; }
    }

    public bool IstNurOffeneAnsicht
    {
        get => Statusansicht == Statusansicht.NurOffene;
        set { if (value) Statusansicht = Statusansicht.NurOffene; }
    }

    /// Nur die fahrenden Aufträge, gefiltert auf dem Blatt.
    public bool IstInFahrtAnsicht
    {
        get => Statusansicht == Statusansicht.InFahrt;
        set { if (value) Statusansicht = Statusansicht.InFahrt; }
    }

    private bool NurOffene => Blatt.Statusansicht == Statusansicht.NurOffene;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IstAlle))] [NotifyPropertyChangedFor(nameof(IstNurOffeneAnsicht))] [NotifyPropertyChangedFor(nameof(IstInFahrtAnsicht))]
    private Statusansicht _statusansicht;

    partial void OnStatusansichtChanged(Statusansicht value)
    {
        _liste.Refresh();               // die Busspalte zeigt dieselbe Wahl
        Bus?._liste.Refresh();
        // Switching status reloads from the server, because NurOffene is sent with the query.
        // During ZeigeOffeneAsync the single load comes at the end.
        if (!_stelltZeitraum) LadeAsync();
    }

    /// Zeigt die offenen Aufträge der letzten Tage.
    public async Task ZeigeOffeneAsync(int tage)
    {
        // Also the path of entry, so the bus sheet must exist before the range is set and loaded.
        await BaueBusspalteAsync();
        _stelltZeitraum = true;
        try
        {
            // With tage = 7 the range runs from six days ago through today, so today counts as one
            // of the seven days.
            Von = DateTime.Now.Date.AddDays(-(tage - 1));
            Bis = DateTime.Now.Date;
            Statusansicht = Statusansicht.NurOffene;
        }
        finally { _stelltZeitraum = false; }
        await LadeAsync();
    }

    /// Fahrstand und Suche verlangen keine neue Serverfrage. Suche greift dort an, wo die
    /// Karte Text trägt.
    private bool PasstFilter(Auftragskarte karte)
    {
        // All filter values are read from the parent sheet, so the bus list follows the same
        // search and status.
        if (Blatt.Statusansicht == Statusansicht.InFahrt && !karte.Zeile.Faehrt) return false;

        // Blank or whitespace-only search text shows every card that passed the status check.
        string wort = Blatt.Suchtext.Trim();
        if (wort.Length == 0) return true;

        return karte.Zeile.DriverName.Contains(wort, StringComparison.OrdinalIgnoreCase)
            || Stadtanzeige.Trifft(karte.Zeile.SourceCity, wort)
            || Stadtanzeige.Trifft(karte.Zeile.DestinationCity, wort)
            || karte.Zeile.Id.ToString().Contains(wort, StringComparison.OrdinalIgnoreCase);
    }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(MehrDa))] [NotifyPropertyChangedFor(nameof(Zaehlertext))] private int _gesamt;                            // vom Server
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Zaehlertext))] [NotifyPropertyChangedFor(nameof(GibtOffene))] private int _offene;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeAnderesSpiel))] [NotifyPropertyChangedFor(nameof(AnderesSpielText))] private int _offeneImAnderenSpiel;

    /// Die Kästen der geladenen Seite, nicht des ganzen Zeitraums.
    public string BruttoSummeText => Uebersetzung.Text("{0:N0} €", Alle.Sum(karte => karte.Zeile.GrossIncome));

    /// Netto nur über die Aufträge, die nicht mehr fahren.
    public string NettoSummeText => Uebersetzung.Text("{0:N0} €", Alle.Where(karte => !karte.Zeile.Faehrt).Sum(karte => karte.Zeile.Nettoerloes));

    /// <summary>
    /// True while fewer cards are loaded than the server's total for the range.
    /// </summary>
    public bool MehrDa => Alle.Count < Gesamt;
    public bool GibtOffene => Offene > 0;

    /// Gezählt wird, was das Blatt nach Stand und Suche zeigt.
    public string Zaehlertext => Offene > 0 ? Uebersetzung.Text("{0} von {1} · {2} offen", Gezeigt, Gesamt, Offene) : Uebersetzung.Text("{0} von {1}", Gezeigt, Gesamt);
    private int Gezeigt => _liste.Eintraege.Cast<object>().Count();
    /// "Bus" ist kein drittes Spiel, ein Hinweis auf ATS wäre am Busbuch falsch.
    public bool ZeigeAnderesSpiel => OffeneImAnderenSpiel > 0 && !IstBusliste;
    public string AnderesSpielText => Spiel == SpielArt.Ets2
        ? (OffeneImAnderenSpiel == 1 ? Uebersetzung.Text("Ein Auftrag im {0} wartet noch auf die Abrechnung.", "American Truck Simulator") : Uebersetzung.Text("{0} Aufträge im {1} warten noch auf die Abrechnung.", OffeneImAnderenSpiel, "American Truck Simulator"))
        : (OffeneImAnderenSpiel == 1 ? Uebersetzung.Text("Ein Auftrag im {0} wartet noch auf die Abrechnung.", "Euro Truck Simulator 2") : Uebersetzung.Text("{0} Aufträge im {1} warten noch auf die Abrechnung.", OffeneImAnderenSpiel, "Euro Truck Simulator 2"));

    [RelayCommand]
    private async Task MehrLadenAsync()
    {
        // Refuses while another load or action is running, so pages are never requested twice.
        if (Laeuft || !MehrDa) return;
        Laeuft = true; FehlerText = "";
        try { await HoleAsync(anhaengen: true); }
        catch (ApiException e) { FehlerText = e.Message; }
        catch (Exception e) { FehlerText = Uebersetzung.Text("Unerwarteter Fehler: {0}", e.Message); }
        finally { Laeuft = false; }
    }

    /// Erst nach dem ersten Laden, sonst blitzt "keine Aufträge" beim Öffnen kurz auf.
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IstLeer))] private bool _istBereit;

    [ObservableProperty] private bool _laeuft;

    /// Ein Spielwechsel während eines Ladens, nachzuholen, sobald es fertig ist.
    private bool _nachladen;

    partial void OnLaeuftChanged(bool value)
    {
        if (value || !_nachladen) return;
        _nachladen = false;
        LadeAsync();
    }

    /// Keine Aufträge im Zeitraum, der Fahrer sieht die Sache, nicht den Ladevorgang.
    public bool IstLeer => IstBereit && _liste.IsEmpty;

    [RelayCommand]
    private async Task LadeAsync() { if (Laeuft) return; Laeuft = true; FehlerText = ""; try { await HoleAsync(); } catch (ApiException e) { FehlerText = e.Message; } catch (Exception e) { FehlerText = Uebersetzung.Text("Unerwarteter Fehler: {0}", e.Message); } finally { Laeuft = false; } }

    /// Zwölf Karten auf einmal, dann eine kurze Pause.
    private const int Stueck = 12;

    /// <summary>
    /// KlapptGeradeAlle is raised while a card is restored and added. Setting Offen here then
    /// counts as a bulk change, not a click by hand.
    /// </summary>
    private void Lege(JobRow auftrag, int ich, IReadOnlyDictionary<int, bool> vorher)
    {
        Auftragskarte karte = new(this, auftrag, auftrag.DriverName, ich);
        KlapptGeradeAlle = true;
        try
        {
            if (vorher.TryGetValue(auftrag.Id, out bool aktiv)) { karte.Offen = true; karte.KarteAktiv = aktiv; }
            Alle.Add(karte);
        }
        finally { KlapptGeradeAlle = false; }
    }

    /// <summary>
    /// Reloads or appends one page for the current game and range. The range always comes from the
    /// parent sheet, so the bus list loads the same days. Cards that were open before keep their
    /// open and active state by job id. A selected card that was in this list is swapped for its
    /// fresh copy, matched by id. A full reload of the parent then reloads the bus list too.
    /// </summary>
    private async Task HoleAsync(bool anhaengen = false)
    {
        (DateTime von, DateTime bis) = Auftragszeitraum.Ordne(Blatt.Von, Blatt.Bis);
        // Recomputed on each load, so a range picked by hand stops the midnight shift until the
        // default range is chosen again.
        _folgtDemTag = Auftragszeitraum.FolgtDemTag(von, bis, DateTime.Now);
        // The offset is the number of cards already shown, or zero on a full reload. With 24 cards
        // loaded, the next page starts at 24.
        Auftragsseite seite = await Api.AuftraegeAsync(Spiel, von, bis, NurOffene, anhaengen ? Alle.Count : 0);
        int ich = _sitzung.User?.Id ?? 0;
        // Must be taken before Alle is cleared. Otherwise every card would come back closed after
        // a reload.
        Dictionary<int, bool> vorher = Alle.Where(karte => karte.Offen)
            .ToDictionary(karte => karte.Zeile.Id, karte => karte.KarteAktiv);
        Auftragskarte? vorherGewaehlt = Blatt.Gewaehlt;
        // Only this sheet's own list decides whether to reselect. The bus list must not replace a
        // selection that belongs to the freight list.
        bool blattHier = vorherGewaehlt is not null && Alle.Contains(vorherGewaehlt);
        if (!anhaengen) Alle.Clear();
        int gelegt = 0;
        foreach (JobRow auftrag in seite.Zeilen)
        {
            // Pauses after every twelfth card, so 30 rows are laid as 12, pause, 12, pause, 6.
            // This keeps the UI responsive during a long page.
            if (gelegt > 0 && gelegt % Stueck == 0) await Task.Delay(Stueckpause);
            Lege(auftrag, ich, vorher);
            gelegt++;
        }
        Gesamt = seite.Gesamt;
        Offene = seite.Offene;
        OffeneImAnderenSpiel = seite.OffeneImAnderenSpiel;
        if (blattHier && Blatt.Gewaehlt is { } gewaehlt)
            Blatt.Gewaehlt = Alle.FirstOrDefault(karte => karte.Zeile.Id == gewaehlt.Zeile.Id);
        OnPropertyChanged(nameof(AnderesSpielText));
        IstBereit = true;
        MeldeListe();
        // Live state is reapplied to the fresh cards. Otherwise they would show no running trip
        // until the next driver change.
        AufFahrerGeaendert(_fahrtdienst.Bekannt);
        if (!anhaengen && Bus is { } bus) await bus.LadeAsync();                               // der Bus lädt mit
    }

    private void MeldeListe()
    {
        BaueUnterwegs();
        OnPropertyChanged(nameof(OffenEts2Text));
        OnPropertyChanged(nameof(OffenAtsText));
        (_haupt ?? this).OnPropertyChanged(nameof(OffenBusText));                      // die Busspalte liegt beim Elternblatt
        OnPropertyChanged(nameof(IstLeer));
        OnPropertyChanged(nameof(MehrDa));
        OnPropertyChanged(nameof(Zaehlertext));
        OnPropertyChanged(nameof(BruttoSummeText));
        OnPropertyChanged(nameof(NettoSummeText));
    }

    private void AufFahrerGeaendert(IReadOnlyList<Fahrerzeile> fahrer)
    {
        // Lines without a job are skipped. ToDictionary throws if two drivers report the same job
        // id.
        Dictionary<int, FahrerStand> standAmAuftrag = fahrer
            .Where(zeile => zeile.AuftragId > 0)
            .ToDictionary(zeile => zeile.AuftragId, zeile => zeile.AlsStand());
        foreach (Auftragskarte karte in Alle)
            karte.Live = standAmAuftrag.TryGetValue(karte.Zeile.Id, out FahrerStand stand) ? stand : null;
        // Passed to the bus sheet, which does not subscribe to the event itself.
        Bus?.AufFahrerGeaendert(fahrer);
    }
}
