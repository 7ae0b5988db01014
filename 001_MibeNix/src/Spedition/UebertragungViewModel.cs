/*
 * Manages the transfer of a company to another company through a request: the sheet collects a
 * target and a selection but changes nothing itself. OeffneAsync loads the offer and builds the
 * selectable areas. The user then moves through the steps Ziel, Auswahl and Pruefen, and
 * SendeAsync sends a request built from Auswahl. LadeAsync fetches the waiting requests and
 * Uebernimm splits them into the own outgoing one and an incoming one. For an incoming request, a
 * free place must be picked for each vehicle in Platzwahlen before StimmeZuAsync can accept. Laedt
 * is a shared busy flag that the server commands check. Values read from the session raise no
 * change notification by themselves, so MeldeSitzung has to be called.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>
///     Die Übertragung einer Spedition (bzw. eines Busunternehmens) auf eine andere. Hier wird eine Übertragungsanfrage verwaltet. Nichts wird
///     sofort geändert: Senden legt eine Anfrage an, und erst mit der Zustimmung der anderen Seite wird sie angewandt.
/// </summary>
public sealed partial class UebertragungViewModel : ObservableObject
{
    /// <summary>
    /// Indexed by month number minus one in Monat, and passed through Uebersetzung.Text only when a
    /// title is built.
    /// </summary>
    private static readonly string[] Monatsnamen =
    [
        "Januar", "Februar", "März", "April", "Mai", "Juni",
        "Juli", "August", "September", "Oktober", "November", "Dezember"
    ];

    private readonly IUebertragungsquelle _quelle;
    private readonly SessionState _sitzung;
    private readonly Meldungsdienst _meldungen;

    /// <summary>
    /// Optional navigation callback; without it, no hindrance row can offer a jump (see
    /// BaueHindernisse).
    /// </summary>
    private readonly Action<Hindernissprung>? _springe;

    /// <summary>
    /// Together with ZeigeProbe, decides whether Sichtbar can be true at all.
    /// </summary>
    private readonly bool _freigegeben;

    /// <summary>
    /// Optional permission check per jump target; when it is null, BaueHindernisse treats every
    /// jump as not allowed.
    /// </summary>
    private readonly Func<Hindernissprung, bool>? _darfSprung;

    /// <summary>
    /// Awaited after a successful acceptance, but only outside probe mode.
    /// </summary>
    private readonly Func<Task> _nachZusage;

    /// <summary>
    /// Only stores its arguments and loads nothing; pending requests appear only after LadeAsync is
    /// called.
    /// </summary>
    public UebertragungViewModel(IUebertragungsquelle quelle, SessionState sitzung, Meldungsdienst meldungen, Func<Task> nachZusage,
        bool freigegeben, string probezusatz = "", Func<Hindernissprung, bool>? darfSprung = null, Action<Hindernissprung>? springe = null)
    {
        _quelle = quelle;
        _sitzung = sitzung;
        _meldungen = meldungen;
        _nachZusage = nachZusage;
        _freigegeben = freigegeben;
        Probezusatz = probezusatz;
        _darfSprung = darfSprung;
        _springe = springe;
    }

    public ObservableCollection<Uebertragungsziel> Ziele { get; } = [];

    public ObservableCollection<Uebertragungsbereich> Bereiche { get; } = [];

    public ObservableCollection<Uebertragungsplatzwahl> Platzwahlen { get; } = [];

    /// <summary>
    /// The first waiting request sent by the own company; while it is set, the open button is
    /// hidden and withdrawing is offered.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeKnopf))] [NotifyPropertyChangedFor(nameof(KannOeffnen))] [NotifyPropertyChangedFor(nameof(ZeigeAusgehend))] [NotifyPropertyChangedFor(nameof(Ausgehendtext))] [NotifyPropertyChangedFor(nameof(Ausgehendablauf))]
    private Uebertragungsanfrage? _ausgehend;

    /// <summary>
    /// The first waiting request addressed to the own company; setting it refreshes every text and
    /// acceptance flag that depends on it.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeEingehend))] [NotifyPropertyChangedFor(nameof(Eingehendtitel))] [NotifyPropertyChangedFor(nameof(Eingehendtext))] [NotifyPropertyChangedFor(nameof(Eingehendablauf))] [NotifyPropertyChangedFor(nameof(HatEingehendHinweis))] [NotifyPropertyChangedFor(nameof(HatEingehendSperren))] [NotifyPropertyChangedFor(nameof(HatPlaetze))] [NotifyPropertyChangedFor(nameof(KannZustimmen))] [NotifyPropertyChangedFor(nameof(PlatzFehler))] [NotifyPropertyChangedFor(nameof(ZeigePlatzFehler))] [NotifyPropertyChangedFor(nameof(Zustimmungsfrage))]
    private Uebertragungsanfrage? _eingehend;

    /// <summary>
    /// Second stage of the two-step acceptance: StimmeZuAsync does nothing unless this is true, and
    /// it is reset whenever places are rebuilt or an acceptance attempt ends.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KannZustimmen))]
    private bool _zusageRueckfrage;

    /// <summary>
    /// Busy flag set around each server call; it feeds KannWeiter, KannSenden, KannZustimmen and
    /// KannOeffnen, and withdrawing and rejecting check it directly.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KannWeiter))] [NotifyPropertyChangedFor(nameof(KannSenden))] [NotifyPropertyChangedFor(nameof(KannZustimmen))] [NotifyPropertyChangedFor(nameof(KannOeffnen))]
    private bool _laedt;

    /// <summary>
    /// Cleared by Schliesse, by Springe, after a successful send, and by MeldeSitzung once the
    /// sheet is no longer visible.
    /// </summary>
    [ObservableProperty] private bool _blattOffen;

    /// <summary>
    /// Separates "not searched yet" from "searched, nothing found", so that KeineTreffer stays
    /// false before the first search.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KeineTreffer))]
    private bool _sucheErledigt;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KannWeiter))] [NotifyPropertyChangedFor(nameof(KannSenden))] [NotifyPropertyChangedFor(nameof(Zielname))]
    private Uebertragungsziel? _gewaehltesZiel;

    /// <summary>
    /// Null until OeffneAsync succeeds; most derived values return empty or zero while it is null,
    /// and OnAngebotChanged rebuilds Hindernisse from it.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Auswahlfehler))] [NotifyPropertyChangedFor(nameof(Sperren))] [NotifyPropertyChangedFor(nameof(HatSperren))] [NotifyPropertyChangedFor(nameof(NameStimmt))] [NotifyPropertyChangedFor(nameof(KannWeiter))] [NotifyPropertyChangedFor(nameof(KannSenden))]
    private Uebertragungsangebot? _angebot;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeFehler))]
    private string _fehler = "";

    /// <summary>
    /// Steps run in the order Ziel, Auswahl, Pruefen; each change also runs MeldeAuswahl through
    /// OnSchrittChanged.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IstSchrittZiel))] [NotifyPropertyChangedFor(nameof(IstSchrittAuswahl))] [NotifyPropertyChangedFor(nameof(IstSchrittPruefen))] [NotifyPropertyChangedFor(nameof(KannWeiter))] [NotifyPropertyChangedFor(nameof(KannZurueck))] [NotifyPropertyChangedFor(nameof(ZeigeWeiter))] [NotifyPropertyChangedFor(nameof(KannSenden))]
    private Uebertragungsschritt _schritt = Uebertragungsschritt.Ziel;

    [ObservableProperty] private string _suche = "";

    /// <summary>
    /// Compared with the offer name by Speditionsnamen.StimmtUeberein, and trimmed before it is
    /// sent.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(NameStimmt))] [NotifyPropertyChangedFor(nameof(KannSenden))]
    private string _bestaetigungName = "";

    /// <summary>
    /// Rows built from the offer's hindrances; they are rebuilt whenever Angebot changes and on
    /// MeldeSitzung.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HatHindernisse))] [NotifyPropertyChangedFor(nameof(SperrenOhneDetail))]
    private Uebertragungshinderniszeile[] _hindernisse = [];

    /// <summary>
    /// False when no user is signed in; this picks the bus company wording over the freight company
    /// wording.
    /// </summary>
    private bool ImBusunternehmen => _sitzung.User?.ImBusunternehmen ?? false;

    /// <summary>
    /// Falls back to 0 without a user; Uebernimm uses this id to tell outgoing requests from
    /// incoming ones.
    /// </summary>
    private int EigeneId => _sitzung.User?.CompanyId ?? 0;

    /// <summary>Ob das Blatt angezeigt wird.</summary>
    public bool Sichtbar
    {
        get
        {
            // Visible for owners or holders of the transfer right, and only if the feature is
            // released or a probe text is set.
            bool erlaubt = (_sitzung.User?.IsOwner ?? false) || _sitzung.Darf(Recht.UebertragungAmEnde);
            return erlaubt && (_freigegeben || ZeigeProbe);
        }
    }

    /// <summary>
    ///     Meldet geänderte Werte aus <see cref="SessionState" /> für Knopf, Anfragen und Texte.
    /// </summary>
    public void MeldeSitzung()
    {
        // These properties read _sitzung directly, so the caller must invoke this after session
        // changes. Hindernisse is rebuilt because the jump permission is evaluated only when the
        // rows are built, and an open sheet is closed once it may no longer be shown.
        OnPropertyChanged(nameof(Sichtbar));
        OnPropertyChanged(nameof(ZeigeKnopf));
        OnPropertyChanged(nameof(KannOeffnen));
        OnPropertyChanged(nameof(ZeigeAusgehend));
        OnPropertyChanged(nameof(ZeigeEingehend));
        OnPropertyChanged(nameof(Knopftext));
        OnPropertyChanged(nameof(Zielfrage));
        OnPropertyChanged(nameof(Namenfrage));
        OnPropertyChanged(nameof(Reihenfolgehinweis));
        Hindernisse = BaueHindernisse(Angebot);
        if (!Sichtbar)
        {
            BlattOffen = false;
        }
    }

    public string Knopftext => ImBusunternehmen ? Uebersetzung.Text("In anderes Busunternehmen übertragen") : Uebersetzung.Text("In andere Spedition übertragen");

    public string Zielfrage => ImBusunternehmen
        ? Uebersetzung.Text("Suche das Busunternehmen, an das übertragen werden soll. Es geht nur an ein anderes Busunternehmen.")
        : Uebersetzung.Text("Suche die Spedition, an die übertragen werden soll. Es geht nur an eine andere Spedition.");

    public string Namenfrage => ImBusunternehmen ? Uebersetzung.Text("Tippe zur Bestätigung den vollen Namen des Busunternehmens ein.") : Uebersetzung.Text("Tippe zur Bestätigung den vollen Namen der Spedition ein.");

    public string Reihenfolgehinweis => ImBusunternehmen ? Uebersetzung.Text("Das Busunternehmen wird danach aufgelöst. Alles, was nicht mitgeht, wird endgültig gelöscht. Die andere Seite muss zustimmen.") : Uebersetzung.Text("Die Spedition wird danach aufgelöst. Alles, was nicht mitgeht, wird endgültig gelöscht. Die andere Seite muss zustimmen.");

    public bool ZeigeKnopf => Sichtbar && Ausgehend == null;

    public bool ZeigeAusgehend => Sichtbar && Ausgehend != null;

    /// <summary>
    /// Filled only while an outgoing request exists, with the target's name in the placeholder.
    /// </summary>
    public string Ausgehendtext => Ausgehend == null ? "" : Uebersetzung.Text("Angefragt an {0}. Die Anfrage wartet auf die Zustimmung der anderen Seite.", Ausgehend.NachName);

    /// <summary>
    /// The custom pattern puts day, month and year in that order with literal dots, whatever the
    /// culture's date order.
    /// </summary>
    public string Ausgehendablauf => Ausgehend == null ? "" : Uebersetzung.Text("Läuft ab am {0}", Ausgehend.Verfaellt.ToString("dd.MM.yyyy"));

    public bool ZeigeEingehend => Sichtbar && Eingehend != null;

    public string Eingehendtitel => Eingehend == null ? "" : Uebertragungsregeln.Anfragetitel(Eingehend.VonName);

    public string Eingehendtext => Eingehend == null ? "" : Uebertragungsregeln.Anfragetext(Eingehend.VonName, Eingehend.Starter);

    public string Eingehendablauf => Eingehend == null ? "" : Uebersetzung.Text("Läuft ab am {0}", Eingehend.Verfaellt.ToString("dd.MM.yyyy"));

    public bool HatEingehendHinweis => !string.IsNullOrEmpty(Eingehend?.Hinweis);

    /// <summary>
    /// True only for a non-empty block list; KannZustimmen goes further and needs an array that is
    /// present and empty.
    /// </summary>
    public bool HatEingehendSperren => Eingehend?.Sperren is { Length: > 0 };

    public bool HatPlaetze => Platzwahlen.Count > 0;

    public string Zustimmungsfrage => Eingehend == null
        ? ""
        : Uebersetzung.Text("Wirklich zustimmen? {0} wird an deine Firma übertragen und danach aufgelöst. Das lässt sich nicht rückgängig machen.", Eingehend.VonName);

    public bool KannZustimmen
    {
        get
        {
            // Sperren must be an empty array, not null, and nothing may be loading or wrong with
            // the place choice; a null block list therefore also stops acceptance.
            return Eingehend?.Sperren is { Length: 0 } && !Laedt && PlatzFehler.Length == 0;
        }
    }

    /// <summary>
    /// Opening needs the button to be shown, so a waiting outgoing request or an invisible sheet
    /// blocks it.
    /// </summary>
    public bool KannOeffnen => ZeigeKnopf && !Laedt;

    public bool ZeigeFehler => Fehler.Length > 0;

    public bool IstSchrittZiel => Schritt == Uebertragungsschritt.Ziel;

    public bool IstSchrittAuswahl => Schritt == Uebertragungsschritt.Auswahl;

    public bool IstSchrittPruefen => Schritt == Uebertragungsschritt.Pruefen;

    /// <summary>Der Weiterknopf, auf der Prüfseite nicht (gesendet wird mit dem eigenen Knopf).</summary>
    public bool ZeigeWeiter => Schritt != Uebertragungsschritt.Pruefen;

    public bool KannZurueck => Schritt != Uebertragungsschritt.Ziel;

    /// <summary>
    /// On Pruefen this is always false, because sending goes through KannSenden and its own button.
    /// </summary>
    public bool KannWeiter => !Laedt && Schritt switch
    {
        Uebertragungsschritt.Ziel => GewaehltesZiel != null,
        Uebertragungsschritt.Auswahl => Auswahlfehler == null,
        _ => false
    };

    public bool KeineTreffer => SucheErledigt && Ziele.Count == 0;

    /// <summary>
    /// With Tag "ABC" and Name "Foo" this gives "[ABC] Foo"; an empty tag leaves just the name.
    /// </summary>
    public string Zielname => GewaehltesZiel is { } ziel ? (string.IsNullOrEmpty(ziel.Tag) ? ziel.Name : "[" + ziel.Tag + "] " + ziel.Name) : "";

    /// <summary>
    /// Always false while no offer is loaded, whatever was typed.
    /// </summary>
    public bool NameStimmt => Angebot != null && Speditionsnamen.StimmtUeberein(Angebot.Name, BestaetigungName);

    /// <summary>
    /// Raises no notification through attributes; OeffneAsync raises it together with HatSchulden
    /// and KeineSchulden after setting Angebot.
    /// </summary>
    public string[] Schuldenzeilen => Angebot is { } angebot ? Uebertragungsregeln.SchuldenZeilen(angebot) : [];

    public bool HatSchulden => Schuldenzeilen.Length != 0;

    public bool KeineSchulden => Schuldenzeilen.Length == 0;

    /// <summary>Was mit der aktuellen Auswahl mitgeht.</summary>
    public string[] GehtMit => Vorschau?.GehtMit ?? [];

    /// <summary>
    /// Empty while no offer is loaded, like GehtMit.
    /// </summary>
    public string[] WirdGeloescht => Vorschau?.WirdGeloescht ?? [];

    /// <summary>Die Vorschau zur aktuellen Auswahl, <c>null</c> solange das Angebot noch lädt.</summary>
    private Uebertragungsvorschau? Vorschau => Angebot is { } angebot ? Uebertragungsregeln.Vorschau(angebot, Auswahl) : null;

    /// <summary>
    ///     Der erste Betragsfehler eines Postens, sonst das Ergebnis der Prüfung der Auswahl gegen das Angebot.
    /// </summary>
    public string? Auswahlfehler => Angebot is { } angebot
        ? Bereiche.SelectMany(b => b.Posten).Select(p => p.BetragFehler).FirstOrDefault(f => f != null) ?? Uebertragungsregeln.PruefeAuswahl(Auswahl, angebot)
        : null;

    /// <summary>
    /// Appends the current selection error to the offer's own blocks, so that a bad selection stops
    /// sending like a block from the offer does; offer blocks ["A"] and error "B" give ["A", "B"].
    /// </summary>
    public string[] Sperren
    {
        get
        {
            if (Angebot is not { } angebot)
            {
                return [];
            }

            string? fehler = Auswahlfehler;
            return fehler != null ? [.. angebot.Sperren, fehler] : angebot.Sperren;
        }
    }

    public bool HatSperren => Sperren.Length != 0;

    public bool HatHindernisse => Hindernisse.Length != 0;

    public string Loeschwarnung => Uebersetzung.Text("Laufende Fahrten werden abgebrochen, offene Aufträge und Bestellungen gelöscht. Das lässt sich nicht rückgängig machen.");

    /// <summary>
    /// Keeps only block sentences that no hindrance row shows with exactly the same text, so that
    /// no sentence is shown twice.
    /// </summary>
    public string[] SperrenOhneDetail => Sperren.Where(satz => Hindernisse.All(h => h.Text != satz)).ToArray();

    /// <summary>
    /// A row may jump only if its kind maps to a jump target, _springe exists and _darfSprung
    /// returns true; every row gets Springe as its callback.
    /// </summary>
    private Uebertragungshinderniszeile[] BaueHindernisse(Uebertragungsangebot? angebot)
    {
        if (angebot == null)
        {
            return [];
        }

        return angebot.Hindernisse.Select(hindernis =>
        {
            Hindernissprung? sprung = Uebertragungshinderniszeile.SprungFuer(hindernis.Art);
            bool darf = sprung is { } ziel && _springe != null && _darfSprung?.Invoke(ziel) == true;
            return new Uebertragungshinderniszeile(hindernis, sprung, darf, Springe);
        }).ToArray();
    }

    /// <summary>
    /// Closes the sheet first, so that the navigation is not covered by it.
    /// </summary>
    private void Springe(Hindernissprung sprung)
    {
        BlattOffen = false;
        _springe?.Invoke(sprung);
    }

    /// <summary>
    /// Number of chosen vehicles that travel without their location, as counted by
    /// Uebertragungsregeln.OhneStandort against the current Auswahl; 0 without an offer.
    /// </summary>
    public int OhneStandort => Angebot == null ? 0 : Uebertragungsregeln.OhneStandort(Angebot, Auswahl).Length;

    public bool HatOhneStandort => OhneStandort > 0;

    /// <summary>
    /// Exactly 1 uses the singular text; any other count uses the plural format, but the text is
    /// meant to be shown only when HatOhneStandort is true.
    /// </summary>
    public string OhneStandorttext => OhneStandort switch
    {
        1 => Uebersetzung.Text("Ein Fahrzeug kommt ohne seinen Standort mit. Die andere Seite wählt dafür einen freien Platz."),
        var anzahl => Uebersetzung.Text("{0} Fahrzeuge kommen ohne ihren Standort mit. Die andere Seite wählt dafür freie Plätze.", anzahl)
    };

    /// <summary>
    /// Fixed width of the sheet.
    /// </summary>
    public double Blattbreite => 860;

    public string Probezusatz { get; }

    /// <summary>
    /// A non-empty probe text marks probe mode: the sheet may show without release, and _nachZusage
    /// is skipped after an acceptance.
    /// </summary>
    public bool ZeigeProbe => Probezusatz.Length > 0;

    /// <summary>
    /// Needs the last step, a loaded offer, a target, no blocks (offer blocks and selection error
    /// together), a matching typed name, and no load running.
    /// </summary>
    public bool KannSenden => Schritt == Uebertragungsschritt.Pruefen && Angebot != null && GewaehltesZiel != null && Sperren.Length == 0 && NameStimmt && !Laedt;

    /// <summary>Die Auswahl am Blatt, an die Folgeprüfungen und an den Server.</summary>
    public Uebertragungsauswahl Auswahl
    {
        // Rebuilt on every read from the current areas. For each money item, a full choice sends
        // Ganz true and 0 cents. An unchecked item with 1500 entered sends Ganz false and 1500. A
        // game with no money item sends false and 0. Month keys come from Schluessel, and toggle
        // areas become true when any of their items is chosen.
        get
        {
            //Ist ein Geldposten nicht ganz gewählt, geht sein eingetragener Teilbetrag mit.
            var cents = Geld("ETS2");
            var atsCents = Geld("ATS");
            return new Uebertragungsauswahl
            {
                Ets2Ganz = cents?.Gewaehlt == true,
                Ets2Cents = cents is { Gewaehlt: false, Cents: var etsBetrag } ? etsBetrag.GetValueOrDefault() : 0,
                AtsGanz = atsCents?.Gewaehlt == true,
                AtsCents = atsCents is { Gewaehlt: false, Cents: var atsBetrag } ? atsBetrag.GetValueOrDefault() : 0,
                Niederlassungen = Ids(Uebertragungsart.Niederlassungen),
                Lkw = Ids(Uebertragungsart.Lkw),
                Anhaenger = Ids(Uebertragungsart.Anhaenger),
                Mitglieder = Ids(Uebertragungsart.Mitglieder),
                Rollen = Ids(Uebertragungsart.Rollen),
                Fahrtmonate = Gewaehlte(Uebertragungsart.Fahrten).Select(p => p.Schluessel!).ToArray(),
                Verlauf = Schalter(Uebertragungsart.Verlauf),
                Versicherungen = Schalter(Uebertragungsart.Versicherungen),
                Werbung = Schalter(Uebertragungsart.Werbung),
                Partnerschaften = Ids(Uebertragungsart.Partnerschaften),
                Webhooks = Schalter(Uebertragungsart.Webhooks),
                ApiZugang = Schalter(Uebertragungsart.ApiZugang),
                Ziele = Schalter(Uebertragungsart.Ziele),
                Dlcs = Schalter(Uebertragungsart.Dlcs)
            };
        }
    }

    /// <summary>Der Geldposten des Spiels auf dem Blatt, unabhängig davon, ob er noch gewählt ist.</summary>
    private Uebertragungswahl? Geld(string spiel) => Bereiche.FirstOrDefault(b => b.Art == Uebertragungsart.Geld)?.Posten.FirstOrDefault(p => p.Spiel == spiel);

    /// <summary>
    /// Merges the chosen items of every area of the given kind; Fuege adds at most one area per
    /// kind.
    /// </summary>
    private IEnumerable<Uebertragungswahl> Gewaehlte(Uebertragungsart art) => Bereiche.Where(b => b.Art == art).SelectMany(b => b.Posten).Where(p => p.Gewaehlt);

    /// <summary>
    /// Toggle items all carry id 0, so toggle kinds go through Schalter and not through this
    /// method.
    /// </summary>
    private int[] Ids(Uebertragungsart art) => Gewaehlte(art).Select(p => p.Id).ToArray();

    /// <summary>
    /// True when at least one item of that kind is chosen; a kind missing from the sheet gives
    /// false.
    /// </summary>
    private bool Schalter(Uebertragungsart art) => Gewaehlte(art).Any();

    /// <summary>
    /// None of these values is backed by a field, so they are raised by hand on any area change,
    /// each step change and each open.
    /// </summary>
    private void MeldeAuswahl()
    {
        OnPropertyChanged(nameof(Auswahlfehler));
        OnPropertyChanged(nameof(Sperren));
        OnPropertyChanged(nameof(HatSperren));
        OnPropertyChanged(nameof(SperrenOhneDetail));
        OnPropertyChanged(nameof(GehtMit));
        OnPropertyChanged(nameof(WirdGeloescht));
        OnPropertyChanged(nameof(OhneStandort));
        OnPropertyChanged(nameof(HatOhneStandort));
        OnPropertyChanged(nameof(OhneStandorttext));
        OnPropertyChanged(nameof(KannWeiter));
        OnPropertyChanged(nameof(KannSenden));
    }

    private void BereicheGeaendert(object? absender, EventArgs e) => MeldeAuswahl();

    /// <summary>
    ///     Baut die Bereiche aus dem Angebot, nur mit dem, was es tatsächlich gibt.
    /// </summary>
    private void BaueBereiche(Uebertragungsangebot angebot)
    {
        // Old areas are unsubscribed before the list is cleared, so that discarded areas can no
        // longer trigger MeldeAuswahl.
        foreach (var alt in Bereiche)
        {
            alt.Geaendert -= BereicheGeaendert;
            alt.Abmelden();
        }

        Bereiche.Clear();

        var geld = new List<Uebertragungswahl>();
        // A money item is added only for a positive effective amount; if neither game has one, the
        // Geld area is left out by Fuege.
        var (ets2, ats) = (Uebertragungsregeln.Effektiv(angebot.KasseEts2Cents, angebot.SteuerKasseEts2Cents), Uebertragungsregeln.Effektiv(angebot.KasseAtsCents, angebot.SteuerKasseAtsCents));
        if (ets2 > 0) geld.Add(Uebertragungswahl.FuerGeld("ETS2", ets2));
        if (ats > 0) geld.Add(Uebertragungswahl.FuerGeld("ATS", ats));
        Fuege(Uebertragungsart.Geld, Uebersetzung.Text("Geld"), geld);
        Fuege(Uebertragungsart.Niederlassungen, Uebersetzung.Text("Niederlassungen"), Posten(angebot.Niederlassungen));
        // An offer with Art 1 labels its vehicles as buses; any other value labels them as trucks.
        Fuege(Uebertragungsart.Lkw, angebot.Art == 1 ? Uebersetzung.Text("Busse") : Uebersetzung.Text("Lkw"), Posten(angebot.Lkw));
        Fuege(Uebertragungsart.Anhaenger, Uebersetzung.Text("Anhänger"), Posten(angebot.Anhaenger));
        Fuege(Uebertragungsart.Mitglieder, Uebersetzung.Text("Mitglieder"), Posten(angebot.Mitglieder));
        Fuege(Uebertragungsart.Rollen, Uebersetzung.Text("Rollen"), Posten(angebot.Rollen));
        Fuege(Uebertragungsart.Fahrten, Uebersetzung.Text("Fahrten je Monat"), angebot.Fahrtmonate.Select(Monat).ToList());
        // The account history area is always added and preselected, as a single item with id 0.
        Fuege(Uebertragungsart.Verlauf, Uebersetzung.Text("Kontoverlauf"), [new Uebertragungswahl(0, Uebersetzung.Text("Kontoverlauf"), Uebersetzung.Text("Als Archiv, ohne Einfluss auf das Guthaben"), null, true)], true);
        FuegeSchalter(angebot.HatVersicherungen, Uebertragungsart.Versicherungen, Uebersetzung.Text("Versicherungen"), "", true);
        FuegeSchalter(angebot.HatWerbung, Uebertragungsart.Werbung, Uebersetzung.Text("Werbung"), "", true);
        Fuege(Uebertragungsart.Partnerschaften, Uebersetzung.Text("Partnerschaften"), Posten(angebot.Partnerschaften));
        // Webhooks and API access are the only toggles not preselected here; all others pass true.
        FuegeSchalter(angebot.HatWebhooks, Uebertragungsart.Webhooks, Uebersetzung.Text("Webhooks"), Uebersetzung.Text("Nur dort, wo die andere Seite keinen hat"), false);
        FuegeSchalter(angebot.HatApiZugang, Uebertragungsart.ApiZugang, Uebersetzung.Text("API-Zugang"), Uebersetzung.Text("Nur, wenn die andere Seite keinen hat"), false);
        FuegeSchalter(angebot.HatZiele, Uebertragungsart.Ziele, Uebersetzung.Text("Ziele"), "", true);
        FuegeSchalter(angebot.HatDlcs, Uebertragungsart.Dlcs, Uebersetzung.Text("DLCs"), "", true);
    }

    /// <summary>Ein Schalter, gleich vorausgewählt (<c>gewaehlt</c>) oder nicht.</summary>
    private void FuegeSchalter(bool vorhanden, Uebertragungsart art, string titel, string zusatz, bool gewaehlt = true)
    {
        // Missing features get no area at all, not an unchecked one.
        if (!vorhanden)
        {
            return;
        }

        Fuege(art, titel, [new Uebertragungswahl(0, titel, zusatz, null, gewaehlt)], true);
    }

    /// <summary>
    /// Empty lists are skipped so that only existing kinds appear, and each added area reports its
    /// changes to MeldeAuswahl.
    /// </summary>
    private void Fuege(Uebertragungsart art, string titel, List<Uebertragungswahl> posten, bool einzeln = false)
    {
        if (posten.Count == 0)
        {
            return;
        }

        Uebertragungsbereich bereich = new(art, titel, posten, einzeln);
        bereich.Geaendert += BereicheGeaendert;
        Bereiche.Add(bereich);
    }

    /// <summary>
    /// Every item starts as chosen, and its Gesperrt value is passed through unchanged.
    /// </summary>
    private static List<Uebertragungswahl> Posten(Uebertragungsposten[] posten) => posten.Select(p => new Uebertragungswahl(p.Id, p.Titel, p.Zusatz, p.Gesperrt, true)).ToList();

    /// <summary>Ein Fahrtmonat mit seiner Stückzahl und im Pflichtmonat dem Hinweis, dass das Fahrzeuggeld der Fahrer mitgeht.</summary>
    private static Uebertragungswahl Monat(Uebertragungsmonat monat)
    {
        // A key with two dash-separated parts, whose second part is a number from 1 to 12, becomes
        // the translated month name followed by the first part; a month 13 or a key without a dash
        // is shown as it is.
        var teile = monat.Monat.Split('-');
        var titel = teile.Length == 2 && int.TryParse(teile[1], out var zahl) && zahl is >= 1 and <= 12
            ? $"{Uebersetzung.Text(Monatsnamen[zahl - 1])} {teile[0]}"
            : monat.Monat;
        var zusatz = monat.Fahrten == 1 ? Uebersetzung.Text("1 Fahrt") : Uebersetzung.Text("{0} Fahrten", monat.Fahrten);
        if (monat.Pflicht)
        {
            zusatz += ", " + Uebersetzung.Text("geht immer mit, Fahrzeuggeld der Fahrer");
        }

        // The raw key goes into Schluessel, which Auswahl sends as Fahrtmonate, and the mandatory
        // flag is passed along with the item.
        return new Uebertragungswahl(0, titel, zusatz, null, true, monat.Monat, monat.Pflicht);
    }

    /// <summary>
    ///     Lädt die wartenden Anfragen, sofern das Blatt sichtbar ist.
    /// </summary>
    public async Task LadeAsync()
    {
        // Returns at once while the sheet is hidden, so hidden users keep their current request
        // state.
        if (!Sichtbar)
        {
            return;
        }

        try
        {
            // Only an ApiException is swallowed; any other exception reaches the caller.
            Uebernimm(await _quelle.AnfragenAsync());
        }
        catch (ApiException)
        {
            //Kommen die Anfragen nicht, bleibt der bisherige Stand.
        }
    }

    /// <summary>
    ///     Übernimmt die wartenden Anfragen; die Plätze werden nur für eine neue oder geänderte eingehende Anfrage neu gebaut.
    /// </summary>
    private void Uebernimm(Uebertragungsanfrage[] alle)
    {
        // Only waiting requests count, and in each direction the first match wins.
        int eigene = EigeneId;
        Ausgehend = alle.FirstOrDefault(a => a.Zustand == Uebertragungszustand.Wartet && a.VonId == eigene);
        var eingehend = alle.FirstOrDefault(a => a.Zustand == Uebertragungszustand.Wartet && a.NachId == eigene);
        if (eingehend == null)
        {
            Eingehend = null;
            BaueNeuePlaetze(null);
            return;
        }

        // The same Id and Pruefwert mean the request is unchanged, so the user's place choices
        // survive a reload; any change starts the choice anew.
        bool schonAngezeigt = Eingehend is { } bisher && bisher.Id == eingehend.Id && bisher.Pruefwert == eingehend.Pruefwert;
        Eingehend = eingehend;
        if (!schonAngezeigt)
        {
            BaueNeuePlaetze(eingehend);
        }
    }

    /// <summary>
    ///     Baut die Wahl der Plätze für eine neue Anfrage.
    /// </summary>
    private void BaueNeuePlaetze(Uebertragungsanfrage? anfrage)
    {
        // Unsubscribes the old rows before clearing them, and resets the pending confirmation
        // because it referred to the old choice.
        foreach (var alt in Platzwahlen)
        {
            alt.PropertyChanged -= PlatzGeaendert;
        }

        Platzwahlen.Clear();
        ZusageRueckfrage = false;
        if (anfrage != null)
        {
            foreach (var posten in anfrage.BrauchenPlatz)
            {
                bool anhaenger = posten.Anhaenger;
                // Offers only locations with free places of the matching kind and, unless the
                // item's game is empty, of the same game. For an ATS trailer, a location with 2
                // free trailer places in ATS becomes "City (ATS), 2 frei"; locations with 0 free
                // places or in another game are left out.
                var optionen = anfrage.Zielstandorte.Select(s => (standort: s, freie: anhaenger ? s.FreieAnhaengerplaetze : s.FreieLkwplaetze)).Where(s => s.freie > 0 && (posten.Spiel.Length == 0 || s.standort.Spiel == posten.Spiel)).Select(s => new Uebertragungsplatzoption(s.standort.Id, s.standort.Stadt, Uebersetzung.Text("{0} ({1}), {2} frei", Stadtanzeige.Name(s.standort.Stadt), s.standort.Spiel, s.freie), s.freie)).ToList();
                Uebertragungsplatzwahl zeile = new(posten, anhaenger, optionen);
                zeile.PropertyChanged += PlatzGeaendert;
                Platzwahlen.Add(zeile);
            }
        }

        // Runs even when no request is present, so that acceptance flags and place errors clear as
        // well.
        MeldeEingehend();
    }

    private void PlatzGeaendert(object? absender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a changed choice affects the checks, so other property changes of a row are
        // ignored.
        if (e.PropertyName == nameof(Uebertragungsplatzwahl.Gewaehlt))
        {
            MeldeEingehend();
        }
    }

    private void MeldeEingehend()
    {
        OnPropertyChanged(nameof(HatPlaetze));
        OnPropertyChanged(nameof(PlatzFehler));
        OnPropertyChanged(nameof(ZeigePlatzFehler));
        OnPropertyChanged(nameof(KannZustimmen));
    }

    /// <summary>
    ///     Weshalb die gewählten Plätze für die Zustimmung nicht reichen, oder leer.
    /// </summary>
    public string PlatzFehler
    {
        // Checks in order: no rows gives no error, then a row with no options, then
        // Uebertragungsregeln.PruefePlaetze on an offer built only from the rows, then
        // overbooking. Two truck rows picking a location with Frei 1 form one group of 2, and 2 >
        // 1 reports no place left. Trucks and trailers are grouped separately because their free
        // counts differ.
        get
        {
            if (Platzwahlen.Count == 0)
            {
                return "";
            }

            if (Platzwahlen.Any(p => p.Optionen.Count == 0))
            {
                return Uebersetzung.Text("Für mindestens ein Fahrzeug gibt es am Ziel keinen freien Platz.");
            }

            if (Uebertragungsregeln.PruefePlaetze(PlatzAngebot(), PlatzAuswahl(), Plaetze()) != null)
            {
                return Uebersetzung.Text("Für jedes Fahrzeug, dessen Standort nicht mitgeht, muss ein freier Platz gewählt werden.");
            }

            bool ueberbelegt = Platzwahlen
                .Where(p => p.Gewaehlt != null)
                .GroupBy(p => (p.Gewaehlt!.NiederlassungId, p.Anhaenger))
                .Any(g => g.Count() > g.First().Gewaehlt!.Frei);
            return ueberbelegt ? Uebersetzung.Text("Am gewählten Standort ist kein Platz mehr frei.") : "";
        }
    }

    public bool ZeigePlatzFehler => PlatzFehler.Length > 0;

    /// <summary>Die Posten, die einen Platz brauchen, in der Form eines Angebots.</summary>
    private Uebertragungsangebot PlatzAngebot() => new()
    {
        Lkw = Platzwahlen.Where(p => !p.Anhaenger).Select(p => p.Posten with { Bezug = 0 }).ToArray(),
        Anhaenger = Platzwahlen.Where(p => p.Anhaenger).Select(p => p.Posten with { Bezug = 0 }).ToArray()
    };

    /// <summary>Die Posten, die einen Platz brauchen, als gewählt.</summary>
    private Uebertragungsauswahl PlatzAuswahl() => new()
    {
        Lkw = Platzwahlen.Where(p => !p.Anhaenger).Select(p => p.Posten.Id).ToArray(),
        Anhaenger = Platzwahlen.Where(p => p.Anhaenger).Select(p => p.Posten.Id).ToArray()
    };

    /// <summary>
    /// Only rows with a choice are included; PlatzFehler uses this list, and StimmeZuAsync sends
    /// it.
    /// </summary>
    private Uebertragungsplatz[] Plaetze() => Platzwahlen.Where(p => p.Gewaehlt != null).Select(p => new Uebertragungsplatz(p.Posten.Id, p.Anhaenger, p.Gewaehlt!.NiederlassungId)).ToArray();

    /// <summary>
    /// The step decides KannWeiter and KannSenden, so every selection-dependent value is raised
    /// again.
    /// </summary>
    partial void OnSchrittChanged(Uebertragungsschritt value) => MeldeAuswahl();

    /// <summary>
    /// Rebuilt on every offer change, including when Angebot is set back to null.
    /// </summary>
    partial void OnAngebotChanged(Uebertragungsangebot? value) => Hindernisse = BaueHindernisse(value);

    /// <summary>
    ///     Lädt das Angebot und öffnet das Blatt.
    /// </summary>
    [RelayCommand]
    private async Task OeffneAsync()
    {
        // The areas are built before Angebot is set, so the notifications raised by setting it
        // already read the new areas. Search, target, name and step are reset on every open. On an
        // ApiException the sheet stays closed and Fehler shows the message.
        if (!KannOeffnen)
        {
            return;
        }

        Fehler = "";
        Laedt = true;
        try
        {
            Uebertragungsangebot angebot = await _quelle.AngebotAsync();
            BaueBereiche(angebot);
            Angebot = angebot;
            Suche = "";
            SucheErledigt = false;
            Ziele.Clear();
            GewaehltesZiel = null;
            BestaetigungName = "";
            Schritt = Uebertragungsschritt.Ziel;
            BlattOffen = true;
            MeldeAuswahl();
            OnPropertyChanged(nameof(Schuldenzeilen));
            OnPropertyChanged(nameof(HatSchulden));
            OnPropertyChanged(nameof(KeineSchulden));
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    /// <summary>
    /// Only hides the sheet; the entered state stays until the next open resets it.
    /// </summary>
    [RelayCommand]
    private void Schliesse() => BlattOffen = false;

    [RelayCommand]
    private async Task SucheAsync()
    {
        // A blank search is ignored. Old results and the chosen target are replaced only after a
        // successful call; after a failure the previous list stays.
        string text = Suche.Trim();
        if (text.Length == 0 || Laedt)
        {
            return;
        }

        Fehler = "";
        Laedt = true;
        try
        {
            Uebertragungsziel[] gefunden = await _quelle.ZieleAsync(text);
            Ziele.Clear();
            GewaehltesZiel = null;
            foreach (var ziel in gefunden)
            {
                Ziele.Add(ziel);
            }

            SucheErledigt = true;
            OnPropertyChanged(nameof(KeineTreffer));
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    [RelayCommand]
    private void Weiter()
    {
        if (!KannWeiter)
        {
            return;
        }

        Fehler = "";
        // Moves forward one step: Ziel goes to Auswahl, and Auswahl goes to Pruefen.
        Schritt = Schritt == Uebertragungsschritt.Ziel ? Uebertragungsschritt.Auswahl : Uebertragungsschritt.Pruefen;
    }

    [RelayCommand]
    private void Zurueck()
    {
        if (!KannZurueck)
        {
            return;
        }

        Fehler = "";
        // Moves back one step: Pruefen goes to Auswahl, and Auswahl goes to Ziel.
        Schritt = Schritt == Uebertragungsschritt.Pruefen ? Uebertragungsschritt.Auswahl : Uebertragungsschritt.Ziel;
    }

    [RelayCommand]
    private async Task SendeAsync()
    {
        // The server's answer becomes Ausgehend at once, so the sheet can close. LadeAsync then
        // runs after success and after failure alike, to match the server's state.
        if (!KannSenden || GewaehltesZiel is not { } ziel)
        {
            return;
        }

        Fehler = "";
        Laedt = true;
        try
        {
            Ausgehend = await _quelle.AnfrageSendenAsync(new Uebertragungswunsch(ziel.Id, BestaetigungName.Trim(), Auswahl));
            BlattOffen = false;
            _meldungen.Erfolg(Uebersetzung.Text("Die Anfrage an {0} wurde gesendet.", Zielname));
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
        }

        await LadeAsync();
    }

    [RelayCommand]
    private async Task ZiehZurueckAsync()
    {
        // Sets Ausgehend to null right after the server call, so the open button returns without
        // waiting for the reload.
        if (Ausgehend is not { } anfrage || Laedt)
        {
            return;
        }

        Fehler = "";
        Laedt = true;
        try
        {
            await _quelle.ZurueckziehenAsync(anfrage.Id);
            Ausgehend = null;
            _meldungen.Erfolg(Uebersetzung.Text("Die Anfrage wurde zurückgezogen."));
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
        }

        await LadeAsync();
    }

    [RelayCommand]
    private void FrageZustimmung()
    {
        // First stage of the two-step acceptance; it only arms ZusageRueckfrage.
        if (!KannZustimmen)
        {
            return;
        }

        ZusageRueckfrage = true;
    }

    [RelayCommand]
    private void BrichRueckfrageAb()
    {
        ZusageRueckfrage = false;
    }

    [RelayCommand]
    private async Task StimmeZuAsync()
    {
        // Checks KannZustimmen again because the place choice may have changed since the question
        // was asked. The request's Pruefwert is sent together with the chosen places. The finally
        // block clears the confirmation after both success and failure.
        if (!ZusageRueckfrage || !KannZustimmen || Eingehend is not { } anfrage)
        {
            return;
        }

        Fehler = "";
        Laedt = true;
        try
        {
            await _quelle.ZusagenAsync(anfrage.Id, new Uebertragungszusage(anfrage.Pruefwert, Plaetze()));
            Eingehend = null;
            BaueNeuePlaetze(null);
            _meldungen.Erfolg(Uebersetzung.Text("{0} wurde an deine Firma übertragen.", anfrage.VonName));

            if (!ZeigeProbe)
            {
                // An ApiException thrown here is caught below and shown in Fehler, even though the
                // acceptance itself has already succeeded.
                await _nachZusage();
            }
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
            ZusageRueckfrage = false;
        }

        await LadeAsync();
    }

    [RelayCommand]
    private async Task LehneAbAsync()
    {
        // Clears the incoming request and its place rows only after the server confirms the
        // rejection.
        if (Eingehend is not { } anfrage || Laedt)
        {
            return;
        }

        Fehler = "";
        Laedt = true;
        try
        {
            await _quelle.AblehnenAsync(anfrage.Id);
            Eingehend = null;
            BaueNeuePlaetze(null);
            _meldungen.Erfolg(Uebersetzung.Text("Die Anfrage wurde abgelehnt."));
        }
        catch (ApiException e)
        {
            Fehler = e.Message;
        }
        finally
        {
            Laedt = false;
        }

        await LadeAsync();
    }
}
