using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Auftraege;

// Die Karte in der Liste. Abrechnen und Löschen nur mit dem passenden Recht, getrennt nach
// eigener und fremder Fahrt.
public sealed partial class Auftragskarte(
    AuftraegeViewModel eltern,
    JobRow zeile,
    string fahrer,
    int ichSelbst) : ObservableObject
{
    private readonly AuftraegeViewModel _eltern = eltern;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DarfAbrechnen), nameof(DarfLoeschen), nameof(ZeigeKnoepfe),
        nameof(Zettel), nameof(Pausiert), nameof(DarfBelegen), nameof(ZeigeBelege))]
    private JobRow _zeile = zeile;
    [ObservableProperty] private bool _offen;
    [ObservableProperty] private bool _karteAktiv;

    // Was der Fahrer bei der Ablieferung abgehakt hat.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeProtokoll), nameof(ZeigeProtokollUebersprungen),
        nameof(ProtokollZeilen), nameof(ProtokollBemerkung), nameof(ZeigeProtokollBemerkung),
        nameof(ProtokollFussText), nameof(Zettel))]
    private Ablieferprotokoll? _protokoll;

    public bool Pausiert => Zeile.Pausiert;

    // Ab wann die Fahrt läuft.
    public System.DateTime Begonnen => Zeile.StartedAt;

    public int Nummer => Zeile.Id;

    // Nach dem Abrechnen gilt die Zeile sofort als abgerechnet.
    public void MerkeAbgerechnet() => Zeile = Zeile with { IsSettled = true };

    public string Fahrer { get; } = fahrer;
    /// <summary>
    /// Fixed at construction from the first row; a later Zeile with another UserId does not change
    /// it.
    /// </summary>
    public bool IstMeiner { get; } = zeile.UserId == ichSelbst;

    // Was die Karte leisten darf - eigene und fremde Fahrten getrennt.
    public bool DarfAnfassen => IstMeiner ? _eltern.DarfEigene : _eltern.DarfFremde;

    public bool DarfAbrechnen => DarfAnfassen && Zeile.Abrechenbar;
    public bool DarfLoeschen => DarfAnfassen && Zeile.Loeschbar;
    public bool ZeigeKnoepfe => DarfAbrechnen || DarfLoeschen;

    // Nach geänderten Rechten die davon abhängigen Anzeigen neu melden.
    public void MeldeRechte()
    {
        OnPropertyChanged(nameof(DarfAnfassen));
        OnPropertyChanged(nameof(DarfAbrechnen));
        OnPropertyChanged(nameof(DarfLoeschen));
        OnPropertyChanged(nameof(ZeigeKnoepfe));
    }

    // ----- Belege: die Lichtbilder, die zur Fahrt hochgeladen wurden -----

    public ObservableCollection<Belegbild> Belege { get; } = [];

    [ObservableProperty] private string _belegfehler = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigtKarte), nameof(ZeigtZettel), nameof(Zettel),
        nameof(IstZettelreiter), nameof(IstKartenreiter))]
    private bool _zeigeZettel = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstUebersichtreiter), nameof(IstZettelreiter),
        nameof(IstKartenreiter))]
    private bool _uebersicht = true;

    /// <summary>
    /// The status is passed as its integer value.
    /// </summary>
    public bool DarfBelegen => DarfAnfassen && Fahrtbildregeln.DarfAnhaengen(
        (int)Zeile.Status, Zeile.IsSettled);
    public bool ZeigeBelege => Belege.Count > 0 || DarfBelegen;
    public bool KeineBelege => Belege.Count == 0;

    [RelayCommand]
    private Task HaengeBelegAn() => _eltern.HaengeBelegAnAsync(this);

    public Task LoescheBelegAsync(Belegbild beleg) => _eltern.LoescheBelegAsync(this, beleg);

    // Nach geänderter Belegliste die davon abhängigen Anzeigen neu melden.
    public void MeldeBelege()
    {
        OnPropertyChanged(nameof(ZeigeBelege));
        OnPropertyChanged(nameof(KeineBelege));
        OnPropertyChanged(nameof(DarfBelegen));
    }

    public bool HatProtokollGeladen { get; set; }

    public bool ZeigeProtokoll => Zeile.Status == JobStatus.Parked
        && Protokoll is { Uebersprungen: false };
    public bool ZeigeProtokollUebersprungen => Zeile.Status == JobStatus.Parked
        && Protokoll is { Uebersprungen: true };
    public System.Collections.Generic.IEnumerable<string> ProtokollZeilen => Protokoll is { } p
        ? Ablieferpunkte.Alle.Where(e => p.Punkte.HasFlag(e.Punkt)).Select(e => e.Wortlaut)
        : [];
    public string ProtokollBemerkung => Protokoll?.Bemerkung ?? "";
    public bool ZeigeProtokollBemerkung => ProtokollBemerkung.Length > 0;
    public string ProtokollFussText
    {
        get
        {
            if (Protokoll is not { } p) return "";
            // BestaetigtAm is taken as UTC whatever its Kind, then shown in local time, so an
            // Unspecified value is not shifted twice.
            var am = System.DateTime.SpecifyKind(p.BestaetigtAm, System.DateTimeKind.Utc).ToLocalTime();
            return Uebersetzung.Text("Bestätigt von {0} am {1:dd.MM.yyyy} um {2:HH:mm} Uhr",
                p.BestaetigtVon, am, am);
        }
    }

    // Der Übersicht-Reiter ist der Standard je Karte.
    public bool IstUebersichtreiter
    {
        get => Uebersicht;
        // Setting false is ignored; a tab is left only by selecting another, which keeps exactly
        // one tab selected.
        set { if (value) Uebersicht = true; }
    }
    public bool IstZettelreiter
    {
        // With the overview off, ZeigeZettel decides between the slip tab and the map tab.
        get => !Uebersicht && ZeigeZettel;
        set
        {
            if (!value) return;
            // ZeigeZettel is set before Uebersicht, so listeners already see the right tab when
            // the overview goes off.
            ZeigeZettel = true;
            Uebersicht = false;
        }
    }
    public bool IstKartenreiter
    {
        get => !Uebersicht && !ZeigeZettel;
        set
        {
            if (!value) return;
            ZeigeZettel = false;
            Uebersicht = false;
        }
    }

    public string VonKuerzel => Kuerzel(Zeile.SourceCity);
    public string NachKuerzel => Kuerzel(Zeile.DestinationCity);

    // Städtekürzel: die ersten drei Buchstaben ohne Akzente aus dem Anzeigenamen, sonst aus
    // dem deutschen Namen.
    private static string Kuerzel(string stadt)
    {
        // Letters are taken after FormD decomposition, so accents split off and are dropped; e.g.
        // "Orléans" gives ORL. Non-ASCII letters such as ß also vanish.
        var a = Buchstaben(Contracts.Karte.Stadtanzeige.Name(stadt));
        // Falls back to the German name only when the display name has no ASCII letters; if both
        // are empty the code is an empty string.
        if (a.Length == 0) a = Buchstaben(Contracts.Karte.Stadtnamen.Deutschname(stadt) ?? "");
        // Names of three letters or fewer are kept whole, so the code may be shorter than three.
        return (a.Length > 3 ? a[..3] : a).ToUpperInvariant();
    }
    private static string Buchstaben(string stadt)
        => new([.. stadt.Normalize(System.Text.NormalizationForm.FormD)
            .Where(System.Char.IsAsciiLetter)]);

    // Das Band zeigen, solange der Auftrag fährt und ein Stand da ist.
    public bool ZeigeLiveBand => Zeile.Faehrt && Live is not null;

    public bool ZeigtKarte
    {
        get => !ZeigeZettel;
        set { if (value) ZeigeZettel = false; }
    }
    public bool ZeigtZettel
    {
        get => ZeigeZettel;
        set { if (value) ZeigeZettel = true; }
    }

    /// <summary>
    /// The slip is built only while it is shown; when the map is shown this is null.
    /// </summary>
    public object? Zettel => ZeigeZettel ? _eltern.Zettel(Zeile, Protokoll) : null;

    [RelayCommand]
    private Task Abrechnen() => _eltern.AbrechnenAsync(this);

    [RelayCommand]
    private Task Loeschen() => _eltern.LoeschenAsync(this);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeLiveBand))]
    private FahrerStand? _live;

    // Beim Öffnen die Belege holen, bei geparkten Fahrten auch das Ablieferprotokoll.
    // KarteAktiv folgt dem Öffnen, außer während alle Karten auf einmal aufgeklappt werden.
    partial void OnOffenChanged(bool value)
    {
        // The load is started and not awaited; its result reaches the card through the parent view
        // model.
        if (value) _ = _eltern.HoleBelegeAsync(this);
        // Only parked jobs load the delivery checklist, matching ZeigeProtokoll, which is only
        // true for parked jobs anyway.
        if (value && Zeile.Status == JobStatus.Parked) _ = _eltern.HoleProtokollAsync(this);
        if (!value)
        {
            // Closing always clears KarteAktiv, even during a mass expand.
            KarteAktiv = false;
            return;
        }
        // While every card is being expanded at once, KarteAktiv stays as it was, so a mass expand
        // does not mark each card active.
        if (!_eltern.KlapptGeradeAlle) KarteAktiv = true;
    }
}
