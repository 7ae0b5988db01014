/*
 * Page state for Niederlassungen and their vehicles across every Firmenart held in a
 * Firmenverbund, built on CommunityToolkit.Mvvm source-generated properties and commands. The
 * constructor subscribes to change events of the verbund and of the IGefahrenerLkw, and Verlasse
 * removes both handlers, so every instance needs a matching Verlasse call before it is dropped.
 * Buying goes through Kaufzugang, which falls back from the chosen kind to whichever access may
 * create. Per-kind caches such as the purchase cities are looked up by that access's Art, so
 * changing the purchase kind changes which cached data applies.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Spedition;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Diese Seite baut die Niederlassungen auf und verwaltet ihre Fahrzeuge. Das betrifft jede verbundene Firmenart.
/// </summary>
public sealed partial class NiederlassungenViewModel : ObservableObject, ISeitenabschied, IStandortseite
{
    /// <summary>Sämtliche verbundenen Firmen, je Firmenart ein Zugang.</summary>
    private readonly Firmenverbund _verbund;
    private readonly INiederlassungsmeldung _meldungen;
    private readonly IGefahrenerLkw _lkw;

    private Firmenart? _haendlerart;

    /// <summary>
    /// Wraps one service and one rights object in a single-access verbund via Firmenverbund.Einzeln
    /// and then runs the main constructor, so both paths end with the same event subscriptions.
    /// </summary>
    public NiederlassungenViewModel(INiederlassungsdienst dienst, INiederlassungsrechte rechte, INiederlassungsmeldung meldungen, IGefahrenerLkw lkw)
        : this(Firmenverbund.Einzeln(dienst, rechte, null), meldungen, lkw)
    {
    }

    /// <summary>
    /// The two subscriptions made here keep this instance reachable from the verbund and the lkw
    /// source until Verlasse runs.
    /// </summary>
    public NiederlassungenViewModel(Firmenverbund verbund, INiederlassungsmeldung meldungen, IGefahrenerLkw lkw)
    {
        _verbund = verbund;
        _meldungen = meldungen;
        _lkw = lkw;
        _verbund.Geaendert += AufRechte;
        _lkw.Geaendert += AufGefahrenenLkw;
    }

    /// <summary>
    /// Builds a fresh page that shares this page's meldungen and lkw source; the new instance
    /// subscribes to the shared lkw event on its own.
    /// </summary>
    public IStandortseite Fuer(INiederlassungsdienst dienst, INiederlassungsrechte rechte) => new NiederlassungenViewModel(dienst, rechte, _meldungen, _lkw);

    public IStandortseite Fuer(Firmenverbund verbund) => new NiederlassungenViewModel(verbund, _meldungen, _lkw);

    /// <summary>
    /// Must mirror the subscriptions made in the constructor; a handler left attached would keep
    /// firing on a page that is gone.
    /// </summary>
    public void Verlasse()
    {
        _verbund.Geaendert -= AufRechte;
        _lkw.Geaendert -= AufGefahrenenLkw;
    }

    public bool Gemischt => _verbund.Gemischt;

    /// <summary>
    /// Der Zugang für Standortdinge: die Spedition, wenn eine verbunden ist, sonst der erste.
    /// </summary>
    private Firmenzugang Standortzugang => _verbund.Von(Firmenart.Spedition) ?? _verbund.Erster;

    /// <summary>
    /// Der Zugang, über den gekauft wird: die gewählte Firmenart, wenn sie anlegen darf, sonst der Standortzugang, wenn er anlegen darf,
    /// sonst der erste, der anlegen darf.
    /// </summary>
    private Firmenzugang Kaufzugang =>
        (GewaehlteKaufart is { } art && Zugang(art) is { Rechte.DarfAnlegen: true } gewaehlt ? gewaehlt : null)
        ?? (Standortzugang.Rechte.DarfAnlegen ? Standortzugang : null)
        ?? _verbund.Zugaenge.FirstOrDefault(zugang => zugang.Rechte.DarfAnlegen)
        ?? Standortzugang;

    /// <summary>Die Firmenarten, für die angelegt werden darf.</summary>
    public IReadOnlyList<Firmenart> Kaufarten =>
        [.. _verbund.Zugaenge.Where(zugang => zugang.Rechte.DarfAnlegen).Select(zugang => zugang.Art)];

    /// <summary>
    /// Both conditions are needed: a single-kind verbund or only one kind with DarfAnlegen leaves
    /// nothing to choose. Kaufarten is rebuilt on each read, so the count reflects current rights.
    /// </summary>
    public bool ZeigeKaufartwahl => Gemischt && Kaufarten.Count > 1;

    /// <summary>Für welche Firma man gerade kauft.</summary>
    [ObservableProperty]
    private Firmenart? _gewaehlteKaufart;

    /// <summary>Ob für die Spedition gekauft wird.</summary>
    public bool KaufartIstSpedition
    {
        // Reads the resolved Kaufzugang, not GewaehlteKaufart, so choosing Bus while Bus lacks
        // DarfAnlegen makes this true again if the fallback lands on the Spedition.
        get => Kaufzugang.Art == Firmenart.Spedition;
        set
        {
            // Only a true value changes the choice, so a radio button turning itself off cannot
            // clear the selected kind.
            if (value)
            {
                GewaehlteKaufart = Firmenart.Spedition;
            }
        }
    }

    public bool KaufartIstBus
    {
        // Same rule as KaufartIstSpedition: true only when the resolved purchase access is the Bus
        // one, whatever was chosen.
        get => Kaufzugang.Art == Firmenart.Bus;
        set
        {
            if (value)
            {
                GewaehlteKaufart = Firmenart.Bus;
            }
        }
    }

    /// <summary>
    /// Null when no Spedition is part of the verbund, unlike Standortzugang, which then falls back
    /// to the first access.
    /// </summary>
    private Firmenzugang? Lkwzugang => _verbund.Von(Firmenart.Spedition);

    /// <summary>
    /// True when at least one access's rights satisfy the question, as answered by the verbund.
    /// </summary>
    private bool Irgendwo(Func<INiederlassungsrechte, bool> frage) => _verbund.Irgendeine(frage);

    /// <summary>
    /// Can return null for a kind the verbund does not hold, which the Kaufzugang chain treats as
    /// "not allowed".
    /// </summary>
    private Firmenzugang? Zugang(Firmenart art) => _verbund.Fuer(art);

    /// <summary>Die Kontostände je Firmenart.</summary>
    private readonly Dictionary<Firmenart, decimal> _konten = [];

    /// <summary>Die Fahrer je Firmenart.</summary>
    private readonly Dictionary<Firmenart, Fahrerwahl[]> _fahrerliste = [];

    /// <summary>Die Kaufstädte je Firmenart.</summary>
    private readonly Dictionary<Firmenart, Kaufstadt[]> _kaufstaedte = [];

    /// <summary>
    /// Keyed by the current purchase kind; a kind with no loaded cities yields an empty array
    /// instead of null, so callers can enumerate without checks.
    /// </summary>
    private Kaufstadt[] _alleStaedte => _kaufstaedte.GetValueOrDefault(Kaufzugang.Art) ?? [];

    public ObservableCollection<Niederlassungskarte> Meine { get; } = [];
    public ObservableCollection<Kauffahrzeug> Fahrzeuge { get; } = [];
    public ObservableCollection<Fahrerwahl> Fahrer { get; } = [];
    public ObservableCollection<Niederlassungszeile> Ziele { get; } = [];

    /// <summary>Die Marken für die Auswahl über der Liste.</summary>
    public ObservableCollection<string> Marken { get; } = [];

    /// <summary>
    /// Unfiltered vehicle lists kept apart from Fahrzeuge, which receives whatever the current
    /// selection leaves.
    /// </summary>
    private Kauffahrzeug[] _alleLkw = [];
    private Kauffahrzeug[] _alleAnhaenger = [];

    /// <summary>
    /// Sentinel for GewaehlteMarke; when it is selected no brand filter applies.
    /// </summary>
    public const string AlleMarken = "Alle";

    /// <summary>Welche Marke gefiltert wird; "Alle" bedeutet keine.</summary>
    [ObservableProperty]
    private string _gewaehlteMarke = AlleMarken;

    /// <summary>Das Kennzeichen, wie es auf dem Fahrzeug stehen soll.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FuhrparkHinweis), nameof(KannFahrzeugKaufen), nameof(KannMieten), nameof(Schildvorschau), nameof(KennzeichenLeer))]
    private string _kennzeichen = "";

    private string _zuletztGesehen = "";

    /// <summary>
    /// Each edit re-queries AufnehmenCommand's CanExecute, so the command's enabled state follows
    /// the entered brand.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AufnehmenCommand))]
    private string _modMarke = "";

    /// <summary>
    /// Same as ModMarke: the model text takes part in AufnehmenCommand's CanExecute.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AufnehmenCommand))]
    private string _modModell = "";

    /// <summary>
    /// Holds which side sheet is shown; every change refreshes BlattOffen, the sheet-kind flags and
    /// Blattbreite together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BlattOffen), nameof(IstBlattFahrzeug), nameof(IstBlattHaendler), nameof(IstBlattKauf), nameof(Blattbreite))]
    private string _blatt = "";

    [ObservableProperty]
    private string _bearbeiteEigenname = "";

    [ObservableProperty]
    private string _bearbeiteKennzeichen = "";

    [ObservableProperty]
    private string _umzughinweis = "";

    public ObservableCollection<Kaufstadt> Staedte { get; } = [];

    [ObservableProperty]
    private string _suche = "";

    public ObservableCollection<string> Laender { get; } = [];
    public ObservableCollection<Landwahl> Landkarten { get; } = [];
    public ObservableCollection<Kauffirma> Firmen { get; } = [];

    /// <summary>
    /// Wizard step starting at 1; the listed flags cover steps 1 to 4, and WeiterCommand's
    /// CanExecute is re-queried on each step change.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstSchritt1), nameof(IstSchritt2), nameof(IstSchritt3), nameof(IstSchritt4), nameof(Schritt1Fertig), nameof(Schritt2Fertig), nameof(Schritt3Fertig), nameof(KannZurueck), nameof(ZeigeWeiter), nameof(Schritt1Stand), nameof(Schritt2Stand), nameof(Schritt3Stand), nameof(Schritt4Stand))]
    [NotifyCanExecuteChangedFor(nameof(WeiterCommand))]
    private int _kaufschritt = 1;

    [ObservableProperty]
    private string _fehler = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Haendlertitel))]
    private bool _kaufeAnhaenger;

    /// <summary>
    /// Picking a vehicle refreshes price, balance-after and rent texts plus the buy/rent flags in
    /// one notification set.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FuhrparkHinweis), nameof(KannFahrzeugKaufen), nameof(KannMieten), nameof(Fahrzeugbeschriftung), nameof(Mietbeschriftung), nameof(Miethinweis), nameof(ZeigeKonfigurator), nameof(Kaufpreistext), nameof(Kontodanach), nameof(IstMietbar), nameof(ZeigeKaufFahrer), nameof(ZeigeKaufFuerMich))]
    private Kauffahrzeug? _gewaehltesFahrzeug;

    /// <summary>
    /// The destination drives the country, plate pattern and preview, and re-queries
    /// SchlageKennzeichenVorCommand's CanExecute.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(FuhrparkHinweis), nameof(KannFahrzeugKaufen), nameof(KannMieten), nameof(Zielland), nameof(Kennzeichenmuster), nameof(Kennzeichenhinweis), nameof(HatZiel), nameof(Schildvorschau))]
    [NotifyCanExecuteChangedFor(nameof(SchlageKennzeichenVorCommand))]
    private Niederlassungszeile? _gewaehltesZiel;

    [ObservableProperty]
    private Fahrerwahl? _kaufFahrer;

    [ObservableProperty]
    private bool _zeigeHandeingabe;

    /// <summary>
    /// The vehicle whose detail view is open; null makes HatOffenes false, and the permission flags
    /// are re-read on every change.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatOffenes), nameof(OffenerOrt), nameof(Eigentumstext), nameof(DarfOffenesBearbeiten), nameof(DarfOffenesZuweisen), nameof(DarfOffenesVerkaufen), nameof(DarfOffenesAbloesen), nameof(ZeigeOffenWerkstatt), nameof(ZeigeAufDenHof), nameof(Abloesefrage), nameof(Abloesebeschriftung))]
    private Fahrzeugzeile? _offenesFahrzeug;

    [ObservableProperty]
    private bool _fragtVerkauf;

    [ObservableProperty]
    private bool _fragtAbloese;

    [ObservableProperty]
    private bool _bearbeitet;

    [ObservableProperty]
    private Fahrerwahl? _bearbeiteFahrer;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BearbeiteLand))]
    private Niederlassungszeile? _bearbeiteStandort;

    /// <summary>
    /// Kept as a number; changing it refreshes currency, price hint and buy label together.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstAts), nameof(Waehrung), nameof(Preishinweis), nameof(Kaufbeschriftung))]
    private int _spiel;

    [ObservableProperty]
    private Landwahl? _gewaehlteLandwahl;

    [ObservableProperty]
    private string? _gewaehltesLand;

    [ObservableProperty]
    private bool _nurBezahlbare;

    [ObservableProperty]
    private Kaufstadt? _gewaehlteStadt;

    /// <summary>
    /// The chosen company alone updates KannKaufen and the purchase hint texts.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannKaufen), nameof(KaufHinweis), nameof(KaufFirmentext))]
    private Kauffirma? _gewaehlteFirma;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(KeineFirmen))]
    private bool _laedtFirmen;

    /// <summary>
    /// While loading, both take-up commands re-query CanExecute and the buy/rent flags and the
    /// empty-list notice are refreshed.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannKaufen), nameof(KannFahrzeugKaufen), nameof(KannMieten), nameof(KeineNiederlassungen))]
    [NotifyCanExecuteChangedFor(nameof(AufnehmenCommand), nameof(NimmGefahrenenAufCommand))]
    private bool _laedt;

    /// <summary>
    /// Selected branch card; HatGewaehlte follows it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatGewaehlte))]
    private Niederlassungskarte? _gewaehlte;
}
