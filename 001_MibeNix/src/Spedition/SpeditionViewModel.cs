/*
 * Drives the settings page of the user's company, either a freight company or a bus company,
 * together with its sub-pages for staff, applications, partnership, API access, job agency,
 * experience, transfer, locations and maintenance. When the user can switch between two companies,
 * InitializeAsync turns the instance into a frame. The frame builds one child instance per
 * company, each with its own ApiClient, SessionState and fleet service. The frame answers every
 * permission question by asking its children, and it pushes the selected area down to them. The
 * settings form is filled by UebernimmSpedition, which also takes a snapshot of the request, and
 * HatAenderungen compares the live form against that snapshot. Verlasse must run when the page is
 * left, because it undoes the event subscriptions made by the constructor and by
 * BaueGemeinsameSeiten.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Niederlassungen;
using MibeNix.Services;
using MibeNix.ViewModels;

namespace MibeNix.Spedition;

public sealed partial class SpeditionViewModel : ObservableObject, ISeitenabschied, ISpeditionsseite
{
    /// <summary>
    /// Shared by every sub-view-model built here. In a company part it is the company-specific
    /// client returned by _api.Fuer.
    /// </summary>
    private readonly ApiClient _api;
    /// <summary>
    /// Each permission property reads this session. The constructor subscribes to its Changed event
    /// so that the permissions are re-raised after a later login.
    /// </summary>
    private readonly SessionState _sitzung;
    private readonly Meldungsdienst _meldungen;
    /// <summary>
    /// Kept so that BaueGemeinsameSeiten can hand it to the rebuilt maintenance and storage pages,
    /// and so that BaueTeilAsync can pass it on to both company parts.
    /// </summary>
    private readonly INiederlassungsmeldung _fuhrparkmeldung;
    /// <summary>
    /// Kept only to forward to the company parts. The constructor hands it straight to
    /// ApiZugangViewModel.
    /// </summary>
    private readonly IZwischenablage _ablage;
    /// <summary>
    /// Optional. Its ZaehlerGeaendert event triggers a reload of applications in AufZaehler, and
    /// the same instance goes to the job agency and to both company parts.
    /// </summary>
    private readonly Fahrtdienst? _fahrtdienst;

    // Die Vorlagen fuer Standorte und Fuhrpark; der Rahmen baut daraus die gemeinsamen Seiten neu
    private readonly IStandortseite _standortvorlage;
    /// <summary>
    /// The fleet service and fleet rights of this instance's own company. ZugangAls wraps them when
    /// the shared pages are built for both companies.
    /// </summary>
    private readonly INiederlassungsdienst _fuhrpark;
    private readonly INiederlassungsrechte _fuhrparkrechte;

    /// <summary>
    /// Null on a standalone page or a frame. It is set only through the object initializer in
    /// BaueTeilAsync, so a non-null value means "this instance is a company part".
    /// </summary>
    private SpeditionViewModel? _haupt;                 // der Rahmen, zu dem diese Seite als Firmenteil gehoert
    /// <summary>
    /// Only meaningful for a company part. It selects the company in ZeigeTeil,
    /// UebernimmSitzungAsync and OeffneXpfenster.
    /// </summary>
    private Firmenart _firma = Firmenart.Spedition;     // die Firma, die dieser Firmenteil vertritt
    /// <summary>
    /// Set by ZeigeBeideFirmen. InitializeAsync converts the page into a frame only when this is
    /// present, the page has no frame, and the user can switch companies.
    /// </summary>
    private Func<ITakt>? _neueUhr;                      // eine frische Stoppuhr, auch fuer die zweite Firma
    /// <summary>
    /// Only ever set to true, in LadeBeideFirmenAsync. Once true, every Darf property stops reading
    /// the session and asks the parts instead.
    /// </summary>
    private bool _beideFirmen;                          // diese Seite ist der Rahmen fuer beide Firmen

    /// <summary>
    /// Mirrors every subscription the constructor made, and the Standorte subscription
    /// BaueGemeinsameSeiten made. Without it the Fahrtdienst and session events would keep calling
    /// this instance after the page is gone. Because a frame forwards Verlasse to its parts,
    /// leaving the frame also detaches both parts from their own events.
    /// </summary>
    public void Verlasse()
    {
        if (_fahrtdienst is not null)
            _fahrtdienst.ZaehlerGeaendert -= AufZaehler;
        _sitzung.Changed -= MeldeRechte;
        Personal.Verlasse();
        Bewerbungen.Verlasse();
        Partnerschaft.Verlasse();
        ApiZugang.Verlasse();
        Jobagentur.Verlasse();
        Standorte.Verlasse();
        // The page subscribes only when the locations page raises PropertyChanged, so it
        // unsubscribes under the same test.
        if (Standorte is INotifyPropertyChanged alt)
            alt.PropertyChanged -= AufStandorte;
        Wartung.Verlasse();
        foreach (var teil in Teile)
            teil.Verlasse();
    }

    /// <summary>
    /// Every sub-view-model receives the same api and session, so a company part gets sub-pages
    /// that talk only to its own company. werkstattuhr feeds maintenance and lageruhr feeds
    /// storage, so the two timers stay separate.
    /// </summary>
    public SpeditionViewModel(
        ApiClient api,
        SessionState sitzung,
        Meldungsdienst meldungen,
        IStandortseite standorte,
        INiederlassungsdienst fuhrpark,
        INiederlassungsrechte fuhrparkrechte,
        INiederlassungsmeldung fuhrparkmeldung,
        IZwischenablage ablage,
        ITakt werkstattuhr,
        ITakt lageruhr,
        Fahrtdienst? fahrtdienst = null)
    {
        _api = api;
        _sitzung = sitzung;
        _meldungen = meldungen;
        _fuhrparkmeldung = fuhrparkmeldung;
        _ablage = ablage;
        _fahrtdienst = fahrtdienst;
        _standortvorlage = standorte;
        _fuhrpark = fuhrpark;
        _fuhrparkrechte = fuhrparkrechte;

        Personal = new PersonalViewModel(api, sitzung, meldungen);
        Bewerbungen = new BewerbungenViewModel(api, sitzung);
        Partnerschaft = new PartnerschaftViewModel(api, sitzung);
        ApiZugang = new ApiZugangViewModel(api, sitzung, ablage);
        Jobagentur = new JobagenturViewModel(api, sitzung, meldungen, fahrtdienst);
        Xp = new SpeditionsxpViewModel(api, sitzung);
        // Built after _api and _sitzung are assigned, because the lambdas inside BaueUebertragung
        // read these fields rather than the parameters.
        Uebertragung = BaueUebertragung(api, sitzung, meldungen);
        Standorte = standorte;
        // The sheet page starts as the same object as Standorte. BaueGemeinsameSeiten later
        // replaces both together.
        Blattseite = standorte;
        if (Standorte is INotifyPropertyChanged neu)
            neu.PropertyChanged += AufStandorte;
        // Maintenance and its storage page share the same fleet service, rights and notifier, but
        // each gets its own timer.
        Wartung = new WartungViewModel(fuhrpark, fuhrparkrechte, fuhrparkmeldung,
            new LagerViewModel(api, fuhrpark, fuhrparkrechte, fuhrparkmeldung, lageruhr), api, werkstattuhr);
        if (_fahrtdienst is not null)
            _fahrtdienst.ZaehlerGeaendert += AufZaehler;
        _sitzung.Changed += MeldeRechte;   // wer sich erst nach dem Bau anmeldet (das Handy), bekommt seine Rechte gemeldet
    }

    /// <summary>Der Faden der Ansicht, damit ein Ruf vom Dienst die Listen nicht auf einem anderen Faden anfasst.</summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;

    /// <summary>
    /// Die Zähler haben sich geändert, etwa weil eine Bewerbung eingegangen ist: die offene Seite holt ihre
    /// Bewerbungen neu. Als Rahmen tun das die beiden Firmenteile selbst.
    /// </summary>
    private void AufZaehler()
    {
        // The frame does nothing here because each part has subscribed to the same Fahrtdienst
        // itself. A page without the PostSehen right has no application list to refresh.
        if (_beideFirmen || !DarfBewerbungen) return;
        // When the constructing thread had no synchronization context, the reload runs directly on
        // whatever thread raised the event.
        if (_oberflaeche is null) { _ = Bewerbungen.InitializeAsync(); return; }
        // Post queues the reload onto the UI context, so the list is only touched on that thread.
        // The returned task is discarded.
        _oberflaeche.Post(_ => _ = Bewerbungen.InitializeAsync(), null);
    }

    /// <summary>
    /// The Darf and Aenderbar properties are computed from the session, so they have no backing
    /// field to raise changes for. Every one of them is announced here by hand after a session
    /// change or a rebuild.
    /// </summary>
    private void MeldeRechte()
    {
        OnPropertyChanged(nameof(DarfAllgemein));
        OnPropertyChanged(nameof(DarfPersonal));
        OnPropertyChanged(nameof(DarfBewerbungen));
        OnPropertyChanged(nameof(DarfPartnerschaft));
        OnPropertyChanged(nameof(DarfApiZugang));
        OnPropertyChanged(nameof(DarfJobagentur));
        OnPropertyChanged(nameof(DarfEinstellungenAendern)); // das Webhook-Feld folgt dem Recht
        OnPropertyChanged(nameof(ZeigeAntragshinweis));      // den Hinweis zum Antrag sieht nur, wer aendern darf
        OnPropertyChanged(nameof(TempoEts2Aenderbar));
        OnPropertyChanged(nameof(TempoAtsAenderbar));
        OnPropertyChanged(nameof(SchadensberichtAenderbar));
        OnPropertyChanged(nameof(DarfAufloesen));
        OnPropertyChanged(nameof(AufloesungBereit));
        // The transfer view model derives its own visibility from the session, so it is told
        // before ZeigeGefahrenbereich is raised, since that property reads Uebertragung.Sichtbar.
        Uebertragung.MeldeSitzung();
        OnPropertyChanged(nameof(ZeigeGefahrenbereich));
        // An open dissolve panel is closed as soon as ownership is lost, so a former owner cannot
        // keep a confirmation form on screen.
        if (!DarfAufloesen)
        {
            AufloesungOffen = false;
        }
        // The area jump comes before MeldeBereiche. If the jump changes Bereich, OnBereichChanged
        // already raises the area properties, and the call below raises them again for the case
        // where Bereich stayed the same.
        SpringeAufErlaubtenBereich();
        MeldeBereiche();
    }

    public PersonalViewModel Personal { get; }
    public BewerbungenViewModel Bewerbungen { get; }
    public PartnerschaftViewModel Partnerschaft { get; }
    public ApiZugangViewModel ApiZugang { get; }
    public JobagenturViewModel Jobagentur { get; }
    public SpeditionsxpViewModel Xp { get; }
    public UebertragungViewModel Uebertragung { get; }

    /// <summary>
    /// The first lambda reloads the whole page after the transfer: it resumes the server session,
    /// adopts it and re-initializes. The predicate decides whether a jump target is allowed. Dispo
    /// needs any one of DispoSehen, StreckeSehen or DispoSteuern, Werkstatt reuses DarfWartung, and
    /// every other target needs ZahlungenSehen.
    /// </summary>
    private UebertragungViewModel BaueUebertragung(
        ApiClient api, SessionState sitzung, Meldungsdienst meldungen) =>
        new(new Apiuebertragung(api), sitzung, meldungen,
            async () =>
            {
                var nutzer = await _api.ResumeSessionAsync();
                await UebernimmSitzungAsync(nutzer);
                await InitializeAsync();
            },
            Uebertragungsregeln.Freigegeben,
            "",
            sprung => sprung switch
            {
                Hindernissprung.Dispo => _sitzung.Darf(Recht.DispoSehen)
                    || _sitzung.Darf(Recht.StreckeSehen)
                    || _sitzung.Darf(Recht.DispoSteuern),
                Hindernissprung.Werkstatt => DarfWartung,
                _ => _sitzung.Darf(Recht.ZahlungenSehen)   // Payments und Kasse tragen das Recht
            },
            sprung =>
            {
                // A maintenance jump stays on this page and only switches the area. Every other
                // target asks the session to open the Dispo page or the orders page.
                if (sprung == Hindernissprung.Werkstatt) { IstWartung = true; return; }
                _sitzung.WuenscheSeite(
                    sprung == Hindernissprung.Dispo ? ViewModels.Bereich.Dispo : ViewModels.Bereich.Auftraege);
            });

    // Die Standortseite; als Rahmen wird sie beim Bau der gemeinsamen Seiten ausgetauscht
    public IStandortseite Standorte { get; private set; }
    /// <summary>
    /// Falls back to Standorte while Blattseite is still unset, which is only the case before the
    /// constructor assigns it.
    /// </summary>
    public bool BlattOffen => (Blattseite ?? Standorte).BlattOffen;

    private void AufStandorte(object? sender, PropertyChangedEventArgs e)
    {
        // Only BlattOffen is relayed. Other changes on the locations page do not concern this
        // page's bindings.
        if (e.PropertyName == nameof(Standorte.BlattOffen))
            OnPropertyChanged(nameof(BlattOffen));
    }

    // Niederlassungen, ihr Fuhrpark und die Werkstaetten
    public WartungViewModel Wartung { get; private set; }

    /// <summary>
    /// Wraps this instance's own fleet service, rights and api as access for the given company
    /// type. A frame asks each part for its access so that each company keeps its own api.
    /// </summary>
    private Firmenzugang ZugangAls(Firmenart art) =>
        new(art, _fuhrpark, _fuhrparkrechte, _api);

    // Die gemeinsamen Seiten sehen die Niederlassungen und den Fuhrpark beider Firmen
    private void BaueGemeinsameSeiten(Func<ITakt> neueUhr)
    {
        // Each part supplies access for its own company. The frame's own access is the fallback
        // when a part is missing. The old locations and maintenance pages are left and
        // unsubscribed before they are replaced, so their events no longer reach this page.
        var verbund = new Firmenverbund(new Firmenzugang[]
        {
            Speditionsteil?.ZugangAls(Firmenart.Spedition) ?? ZugangAls(Firmenart.Spedition),
            Busteil?.ZugangAls(Firmenart.Busunternehmen) ?? ZugangAls(Firmenart.Busunternehmen)
        });
        Standorte.Verlasse();
        if (Standorte is INotifyPropertyChanged alt)
            alt.PropertyChanged -= AufStandorte;
        Wartung.Verlasse();

        // The template builds a new locations page over the combined company group. Blattseite is
        // switched with it so that BlattOffen follows the new page.
        Standorte = _standortvorlage.Fuer(verbund);
        Blattseite = Standorte;
        if (Standorte is INotifyPropertyChanged neu)
            neu.PropertyChanged += AufStandorte;
        // Maintenance and storage over the group each draw a fresh timer from neueUhr, so they do
        // not share the timers of the discarded pages.
        Wartung = new WartungViewModel(verbund, _fuhrparkmeldung,
            new LagerViewModel(verbund, _fuhrparkmeldung, neueUhr()), neueUhr());
        // The properties have private setters, so the bindings only notice the exchanged pages
        // through these notifications.
        OnPropertyChanged(nameof(Standorte));
        OnPropertyChanged(nameof(Wartung));
        OnPropertyChanged(nameof(BlattOffen));
    }

    // Der Nachschub geht an die eigene Seite und an beide Firmenteile
    public void BewerbungNachschub(int bewerbung)
    {
        // A part has no parts of its own, since only a frame fills Speditionsteil and Busteil. The
        // forwarding therefore stops after one level.
        Bewerbungen.AufNachschub(bewerbung);
        foreach (var teil in Teile)
            teil.BewerbungNachschub(bewerbung);
    }

    public void PartnerNachschub(int partnerschaft)
    {
        Partnerschaft.AufNachschub(partnerschaft);
        foreach (var teil in Teile)
            teil.PartnerNachschub(partnerschaft);
    }

    public void GeteiltNachschub()
    {
        // Same fan-out as the other push updates: the own page first, then each part.
        Partnerschaft.AufGeteilt();
        foreach (var teil in Teile)
            teil.GeteiltNachschub();
    }

    public void XpNachschub()
    {
        // Reloads the experience data of this page. Each part then reloads its own.
        Xp.LadeAsync();
        foreach (var teil in Teile)
            teil.XpNachschub();
    }

    [RelayCommand]
    private void OeffneXpfenster()
    {
        // A part forwards the request to the frame's session, so the window is opened by the
        // object that knows both companies. A standalone page or a frame uses its own session.
        var seite = _haupt ?? this;                 // der Rahmen darf es, die kennt die Firmen
        // Without a frame the user's current company type is used, and 0 when no user is logged
        // in. A part passes the company it represents.
        seite._sitzung.WuenscheSpeditionsxp(_haupt is null ? _sitzung.User?.Firmenart ?? 0 : _firma);
    }

    public void AufLogo(int firma, string logo)
    {
        // Beide Seiten der Gruppe fuehren das Bild und malen es in den Ausweis
        foreach (var teil in Teile)
            teil.AufLogo(firma, logo);

        // Wem das Bild gehoert, am gezeigten Datensatz
        if (Daten is { } meine && meine.Id == firma)
        {
            // An empty logo string becomes null, so Logo and HatLogo treat a removed logo as
            // missing. For example, AufLogo(7, "") while the displayed row has Id 7 clears
            // LogoUrl, HatLogo turns false and the tag seal shows again.
            Daten = meine with { LogoUrl = logo.Length > 0 ? logo : null };
            // Logostand takes precedence in Logo, so it must be updated too, or the old picture
            // would keep winning.
            if (Logostand is { } alt)
                Logostand = alt with { LogoUrl = logo.Length > 0 ? logo : null };
            // Runs unawaited. It refreshes the logo state, which can also report a pending upload
            // for this company.
            _ = LiesLogoAsync();                    // der Stand kann noch Eingereichtes melden
        }
        // The partnership page is told about every logo change, whether or not it is this page's
        // company.
        Partnerschaft.AufLogo(firma);
    }

    /// <summary>
    /// Radio-button pattern used by all the Ist properties: the setter reacts only to true, so
    /// unchecking the previous button never resets Bereich.
    /// </summary>
    public bool IstAllgemein { get => Bereich == Speditionsbereich.Allgemein; set { if (value) Bereich = Speditionsbereich.Allgemein; } }
    public bool IstPersonal { get => Bereich == Speditionsbereich.Personal; set { if (value) Bereich = Speditionsbereich.Personal; } }
    public bool IstBewerbungen { get => Bereich == Speditionsbereich.Bewerbungen; set { if (value) Bereich = Speditionsbereich.Bewerbungen; } }
    public bool IstPartnerschaft { get => Bereich == Speditionsbereich.Partnerschaft; set { if (value) Bereich = Speditionsbereich.Partnerschaft; } }

    // Als Firmengruppe fragt das Blatt die Teile: erlaubt ist, was eine der beiden Firmen darf.
    public bool DarfAllgemein => !_beideFirmen
        ? _sitzung.Darf(Recht.UnternehmenSehen) || _sitzung.Darf(Recht.UnternehmenssummenSehen)
        : InTeilen(teil => teil.DarfAllgemein);
    /// <summary>
    /// On a frame, each InTeilen call asks the parts. Before the parts exist, Teile is empty and
    /// the answer is false.
    /// </summary>
    public bool DarfPersonal => !_beideFirmen
        ? _sitzung.Darf(Recht.JobsSehen) : InTeilen(teil => teil.DarfPersonal);

    public bool DarfBewerbungen => !_beideFirmen
        ? _sitzung.Darf(Recht.PostSehen) : InTeilen(teil => teil.DarfBewerbungen);
    public bool DarfPartnerschaft => !_beideFirmen
        ? _sitzung.Darf(Recht.PartnerschaftVerwalten) : InTeilen(teil => teil.DarfPartnerschaft);

    public bool DarfNiederlassungen => !_beideFirmen
        ? _sitzung.Darf(Recht.StreckePruefen) : InTeilen(teil => teil.DarfNiederlassungen);
    public bool IstNiederlassungen { get => Bereich == Speditionsbereich.Niederlassungen; set { if (value) Bereich = Speditionsbereich.Niederlassungen; } }
    public bool ZeigeNiederlassungen => IstNiederlassungen && DarfNiederlassungen;
    /// <summary>
    /// Needs StreckePruefen plus at least one of four other rights. For example, DispoSehen alone
    /// gives false, while DispoSehen together with StreckePruefen gives true.
    /// </summary>
    public bool DarfWartung => !_beideFirmen
        ? (_sitzung.Darf(Recht.ZahlungenVerbuchen) || _sitzung.Darf(Recht.DispoSehen)
            || _sitzung.Darf(Recht.StreckeSehen) || _sitzung.Darf(Recht.FuhrparkSehen))
          && _sitzung.Darf(Recht.StreckePruefen)
        : InTeilen(teil => teil.DarfWartung);
    public bool IstWartung { get => Bereich == Speditionsbereich.Wartung; set { if (value) Bereich = Speditionsbereich.Wartung; } }
    /// <summary>
    /// An area is shown only when it is both selected and permitted. This keeps a stale Bereich
    /// from displaying content that was revoked.
    /// </summary>
    public bool ZeigeWartung => IstWartung && DarfWartung;

    // Die Firmen-API ist nur dem Inhaber erlaubt
    public bool DarfApiZugang => !_beideFirmen
        ? (_sitzung.User?.IsOwner ?? false)
        : InTeilen(teil => teil.DarfApiZugang);
    public bool IstApiZugang { get => Bereich == Speditionsbereich.ApiZugang; set { if (value) Bereich = Speditionsbereich.ApiZugang; } }
    public bool ZeigeApiZugang => IstApiZugang && DarfApiZugang;

    // Ein Busunternehmen bekommt keine Jobagentur
    public bool DarfJobagentur => !_beideFirmen
        ? _sitzung.Darf(Recht.JobsPosten) && _sitzung.User?.ImBusunternehmen != true
        : InTeilen(teil => teil.DarfJobagentur);

    /// <summary>
    /// False when no user is logged in. All the text properties below then use the freight company
    /// wording.
    /// </summary>
    public bool ImBusunternehmen => _sitzung.User?.ImBusunternehmen ?? false;
    /// <summary>
    /// The ATS settings are hidden for bus companies.
    /// </summary>
    public bool ZeigeAts => !ImBusunternehmen;

    // Die Firmenart, der der Nutzer noch nicht angehoert, wenn er schon einer Firma angehoert
    private Firmenart? FehlendeFirma
    {
        get
        {
            // Returns null when there is no user, when the user has no company at all, or when
            // both company ids are set. Spedition is checked first. So a user with CompanyId set
            // but neither SpeditionId nor BusunternehmenId gets Spedition offered first.
            if (_sitzung.User is { } nutzer && nutzer.CompanyId.HasValue)
            {
                if (!nutzer.SpeditionId.HasValue) return Firmenart.Spedition;
                if (!nutzer.BusunternehmenId.HasValue) return Firmenart.Busunternehmen;
            }
            return null;
        }
    }

    public bool ZeigeZweiteFirma => FehlendeFirma is not null;
    /// <summary>
    /// Any value other than Spedition, including null, selects the bus company text. The visibility
    /// comes from ZeigeZweiteFirma.
    /// </summary>
    public string ZweiteFirmaText => FehlendeFirma == Firmenart.Spedition
        ? Uebersetzung.Text("Spedition gründen oder beitreten")
        : Uebersetzung.Text("Busunternehmen gründen oder beitreten");

    [RelayCommand]
    private void OeffneZweiteFirma()
    {
        // Does nothing when no company type is missing.
        if (FehlendeFirma is { } art)
            _sitzung.WuenscheZweiteFirma(art);
    }

    /// <summary>
    /// This property and the following text properties pick between the bus and freight wording
    /// through ImBusunternehmen, and each passes its text through Uebersetzung.
    /// </summary>
    public string FirmenwortGross => ImBusunternehmen
        ? Uebersetzung.Text("BUSUNTERNEHMEN")
        : Uebersetzung.Text("SPEDITION");
    public string Ausweistitel => ImBusunternehmen
        ? Uebersetzung.Text("UNTERNEHMENSAUSWEIS")
        : Uebersetzung.Text("SPEDITIONSAUSWEIS");
    public string Namenknopf => ImBusunternehmen
        ? Uebersetzung.Text("Namen ändern  ▾")
        : Uebersetzung.Text("Speditionsnamen ändern  ▾");
    public string Namenfrage => ImBusunternehmen
        ? Uebersetzung.Text("Wie soll das Busunternehmen heißen? Geändert wird erst, wenn wir zugestimmt haben. Ein Name, den es schon gibt, geht nicht.")
        : Uebersetzung.Text("Wie soll die Spedition heißen? Geändert wird erst, wenn wir zugestimmt haben. Ein Name, den es schon gibt, geht nicht.");
    public string Taglabel => ImBusunternehmen
        ? Uebersetzung.Text("Tag des Busunternehmens")
        : Uebersetzung.Text("Speditionstag");
    public string Geltungstext => ImBusunternehmen
        ? Uebersetzung.Text("Gilt für alle Fahrer dieses Busunternehmens")
        : Uebersetzung.Text("Gilt für alle Fahrer dieser Spedition");
    public string Fahrzeugregel => ImBusunternehmen
        ? Uebersetzung.Text("Busse je Fahrer")
        : Uebersetzung.Text("LKW je Fahrer");
    public string FirmaZahlt => ImBusunternehmen
        ? Uebersetzung.Text("Busunternehmen zahlt")
        : Uebersetzung.Text("Spedition zahlt");
    public string FirmaZahltAlles => ImBusunternehmen
        ? Uebersetzung.Text("Busunternehmen zahlt alles")
        : Uebersetzung.Text("Spedition zahlt alles");
    public string Uebergabehinweis => ImBusunternehmen
        ? Uebersetzung.Text("Das Busunternehmen bleibt mit allem bestehen. Kasse, Fahrzeuge, Niederlassungen und Verlauf wandern mit. Du bleibst Mitglied und bekommst die bisherige Rolle der Nachfolge. Der Wechsel zählt erst, wenn die andere Seite annimmt.")
        : Uebersetzung.Text("Die Spedition bleibt mit allem bestehen. Kasse, Fahrzeuge, Niederlassungen und Verlauf wandern mit. Du bleibst Mitglied und bekommst die bisherige Rolle der Nachfolge. Der Wechsel zählt erst, wenn die andere Seite annimmt.");
    public string Aufloesetext => ImBusunternehmen
        ? Uebersetzung.Text("Das Busunternehmen wird mit allen Aufträgen, Fahrzeugen, Niederlassungen und Buchungen endgültig gelöscht. Alle Mitglieder verlieren ihr Busunternehmen. Das lässt sich nicht rückgängig machen.")
        : Uebersetzung.Text("Die Spedition wird mit allen Aufträgen, Fahrzeugen, Niederlassungen und Buchungen endgültig gelöscht. Alle Mitglieder verlieren ihre Spedition. Das lässt sich nicht rückgängig machen.");
    public string Aufloeseknopf => ImBusunternehmen
        ? Uebersetzung.Text("Busunternehmen auflösen")
        : Uebersetzung.Text("Spedition auflösen");
    public string Aufloesefrage => ImBusunternehmen
        ? Uebersetzung.Text("Tippe zur Bestätigung den vollen Namen des Busunternehmens ein.")
        : Uebersetzung.Text("Tippe zur Bestätigung den vollen Namen der Spedition ein.");

    public bool IstJobagentur { get => Bereich == Speditionsbereich.Jobagentur; set { if (value) Bereich = Speditionsbereich.Jobagentur; } }
    public bool ZeigeJobagentur => IstJobagentur && DarfJobagentur;
    /// <summary>
    /// Each Zeige property pairs a selection with its permission, in the same way as
    /// ZeigeNiederlassungen above.
    /// </summary>
    public bool ZeigeAllgemein => IstAllgemein && DarfAllgemein;
    public bool ZeigePersonal => IstPersonal && DarfPersonal;
    public bool ZeigeBewerbungen => IstBewerbungen && DarfBewerbungen;
    public bool ZeigePartnerschaft => IstPartnerschaft && DarfPartnerschaft;

    /// <summary>
    /// True only when every listed permission is missing. On a frame with parts, ZeigeEigenes uses
    /// it to show the frame's own content in place of a company part.
    /// </summary>
    public bool NichtsZuVerwalten =>
        !DarfAllgemein && !DarfPersonal && !DarfBewerbungen && !DarfPartnerschaft
        && !DarfNiederlassungen && !DarfApiZugang && !DarfJobagentur;

    /// <summary>
    /// Raises every area-derived property that has no backing field. Ends with the tab state,
    /// because a permission change can leave only one company with a visible area.
    /// </summary>
    private void MeldeBereiche()
    {
        OnPropertyChanged(nameof(ZeigeAllgemein));
        OnPropertyChanged(nameof(ZeigePersonal));
        OnPropertyChanged(nameof(ZeigeBewerbungen));
        OnPropertyChanged(nameof(ZeigePartnerschaft));
        OnPropertyChanged(nameof(NichtsZuVerwalten));
        OnPropertyChanged(nameof(ZeigeNiederlassungen));
        OnPropertyChanged(nameof(IstNiederlassungen));
        OnPropertyChanged(nameof(DarfNiederlassungen));
        OnPropertyChanged(nameof(ZeigeWartung));
        OnPropertyChanged(nameof(IstWartung));
        OnPropertyChanged(nameof(DarfWartung));
        OnPropertyChanged(nameof(ZeigeApiZugang));
        OnPropertyChanged(nameof(IstApiZugang));
        OnPropertyChanged(nameof(ZeigeJobagentur));
        OnPropertyChanged(nameof(IstJobagentur));
        OnPropertyChanged(nameof(DarfJobagentur));
        OnPropertyChanged(nameof(ZeigeSpeicherleiste));
        OnPropertyChanged(nameof(ZeigtBereich));
        OnPropertyChanged(nameof(ZeigeEigenes));
        OnPropertyChanged(nameof(ZeigeKopf));
        MeldeFirmenreiter();                  // eine neue Rechtslage kann einen Reiter verschwinden lassen
    }

    // Bleibt auf dem gewaehlten Bereich, wenn er erlaubt ist, sonst auf dem ersten erlaubten.
    // Ein Firmenteil folgt dem Bereich seines Rahmens.
    private void SpringeAufErlaubtenBereich()
    {
        // A part never picks its own area. The frame sets Bereich on each part in
        // OnBereichChanged.
        if (_haupt is not null) return;
        // The first eight checks keep the current area if it is still permitted.
        if (DarfAllgemein && Bereich == Speditionsbereich.Allgemein) return;
        if (DarfPersonal && Bereich == Speditionsbereich.Personal) return;
        if (DarfBewerbungen && Bereich == Speditionsbereich.Bewerbungen) return;
        if (DarfPartnerschaft && Bereich == Speditionsbereich.Partnerschaft) return;
        if (DarfNiederlassungen && Bereich == Speditionsbereich.Niederlassungen) return;
        if (DarfWartung && Bereich == Speditionsbereich.Wartung) return;
        if (DarfApiZugang && Bereich == Speditionsbereich.ApiZugang) return;
        if (DarfJobagentur && Bereich == Speditionsbereich.Jobagentur) return;
        // Fallback order: general, staff, applications, partnership, locations, maintenance, API,
        // job agency. For example, Bereich is Jobagentur, JobsPosten is lost, and only JobsSehen
        // remains: the page moves to Personal. If nothing is permitted, Bereich stays unchanged
        // and NichtsZuVerwalten becomes true.
        if (DarfAllgemein) Bereich = Speditionsbereich.Allgemein;
        else if (DarfPersonal) Bereich = Speditionsbereich.Personal;
        else if (DarfBewerbungen) Bereich = Speditionsbereich.Bewerbungen;
        else if (DarfPartnerschaft) Bereich = Speditionsbereich.Partnerschaft;
        else if (DarfNiederlassungen) Bereich = Speditionsbereich.Niederlassungen;
        else if (DarfWartung) Bereich = Speditionsbereich.Wartung;
        else if (DarfApiZugang) Bereich = Speditionsbereich.ApiZugang;
        else if (DarfJobagentur) Bereich = Speditionsbereich.Jobagentur;
    }

    // Das Logo im Ausweis: der Logostand geht vor dem geladenen Datensatz
    public string? Logo => Logostand?.LogoUrl ?? Daten?.LogoUrl;
    /// <summary>
    /// A whitespace-only URL counts as no logo.
    /// </summary>
    public bool HatLogo => !string.IsNullOrWhiteSpace(Logo);
    public bool ZeigeTagsiegel => !HatLogo;
    /// <summary>
    /// The tag is printed in front of the name only while a logo is shown. For example, tag "ABC"
    /// gives "[ABC] ". Without a logo the tag seal is displayed instead, and this returns "".
    /// </summary>
    public string Tagklammer => HatLogo && Daten?.Tag is { Length: > 0 } t ? $"[{t}] " : "";
    /// <summary>
    /// A non-null Wartend entry on the logo state means an upload is waiting for approval.
    /// </summary>
    public bool LogoWartet => Logostand?.Wartend is not null;
    public bool ZeigeLogofehler => Logofehler.Length > 0;

    private async Task LiesLogoAsync()
    {
        // Only users who may change settings query the logo state. On an ApiException the previous
        // Logostand stays in place.
        if (!DarfEinstellungenAendern) return;
        try { Logostand = await _api.LogostandAsync(); } catch (ApiException) { }
    }

    // Ein zu grosses Bild wird schon vor dem Hochladen abgewiesen
    [RelayCommand]
    private async Task LadeLogoHochAsync(string? pfad)
    {
        // A null or blank path returns before Logofehler is cleared, so an earlier error message
        // stays visible.
        if (string.IsNullOrWhiteSpace(pfad)) return;
        Logofehler = "";
        try
        {
            // The limit is 1024 × 1024 = 1,048,576 bytes, so a file of 1,048,577 bytes is refused
            // without contacting the server. If the file does not exist, FileInfo.Length throws
            // FileNotFoundException, which is an IOException and is handled by the last catch.
            if (new FileInfo(pfad).Length > 1024 * 1024L)
            {
                Logofehler = Uebersetzung.Text("Das Bild ist größer als 1 MB.");
                return;
            }
            // The returned state replaces Logostand. It is expected to hold the submission as
            // pending until it is approved.
            Logostand = await _api.LogoHochladenAsync(pfad);
            Melde(Uebersetzung.Text("Das Logo ist eingereicht. Sichtbar wird es, sobald wir es freigegeben haben."));
        }
        catch (ApiException fehler)
        {
            // Known server codes get localized texts. Any other code falls back to the exception's
            // own message.
            Logofehler = fehler.Code switch
            {
                "bild_zu_gross" => Uebersetzung.Text("Das Bild ist größer als 1 MB."),
                "bild_falscher_typ" => Uebersetzung.Text("Nur PNG oder JPG, höchstens 4096 Pixel breit und hoch."),
                "bild_ordner" => Uebersetzung.Text("Das Logo ließ sich gerade nicht speichern. Versuch es gleich noch einmal."),
                _ => fehler.Message
            };
        }
        catch (Exception fehler) when (fehler is IOException or UnauthorizedAccessException)
        {
            Logofehler = Uebersetzung.Text("Die Datei ließ sich nicht lesen.");
        }
    }

    [RelayCommand]
    private async Task EntferneLogoAsync()
    {
        // Removal errors go to the general Fehler field, while upload errors go to Logofehler.
        Fehler = "";
        try
        {
            Logostand = await _api.LogoEntfernenAsync();
            Melde(Uebersetzung.Text("Das Logo ist entfernt. Im Ausweis steht wieder der Tag."));
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    // Den Namen aendert nicht die Seite selbst: sie reicht einen Antrag ein
    public bool ZeigeNamensantrag => NamensantragOffen && !AntragLaeuft;
    /// <summary>
    /// Prefilled with the current company name by UebernimmSpedition, so the request form starts
    /// from the existing name.
    /// </summary>
    [ObservableProperty] private string _wunschname = "";

    /// <summary>
    /// With no request state loaded yet, no request counts as running, so the form may open.
    /// </summary>
    public bool AntragLaeuft => Antragsstand?.LaeuftEiner ?? false;
    public string Antragshinweis => Antragsstand?.Hinweis ?? "";
    /// <summary>
    /// Only users who may change settings see the hint, and MeldeRechte re-raises it when that
    /// right changes.
    /// </summary>
    public bool ZeigeAntragshinweis => Antragshinweis.Length > 0 && DarfEinstellungenAendern;

    [RelayCommand]
    private void KlappNamensantragAuf() => NamensantragOffen = !NamensantragOffen;

    private async Task LiesAntragAsync()
    {
        try
        {
            Antragsstand = await _api.EigeneAntraegeAsync();
            // The generated notifications of Antragsstand do not include Antragshinweis, so it is
            // raised here by hand.
            OnPropertyChanged(nameof(Antragshinweis));
        }
        catch (ApiException) { }
    }

    [RelayCommand]
    private async Task BeantrageNamenAsync()
    {
        Fehler = "";
        // The name is checked locally before any request is sent, and it is sent trimmed.
        if (!Antragsregeln.SpeditionsnameTaugt(Wunschname))
        {
            Fehler = Uebersetzung.Text("Der Name muss zwischen drei und sechzig Zeichen lang sein.");
            return;
        }
        try
        {
            await _api.BeantrageSpeditionsnameAsync(new Antragswunsch(Wunschname.Trim()));
            // After a successful submission the form is closed and the request state is re-read.
            // AntragLaeuft can then keep the form hidden while the request is pending.
            NamensantragOffen = false;
            Melde(Uebersetzung.Text("Antrag ist eingereicht. Geändert wird er erst, wenn wir zugestimmt haben."));
            await LiesAntragAsync();
        }
        catch (ApiException fehler)
        {
            // The server codes map to localized messages, and an unknown code shows the raw
            // message. name_taugt_nicht repeats the text of the local length check.
            Fehler = fehler.Code switch
            {
                "name_vergeben" => Uebersetzung.Text("Diesen Namen gibt es schon. Bitte einen anderen wählen."),
                "antrag_laeuft" => Uebersetzung.Text("Für diese Spedition läuft schon ein Antrag."),
                "gleicher_name" => Uebersetzung.Text("So heißt die Spedition schon."),
                "wort_verboten" => Uebersetzung.Text("In dem Namen steckt ein Wort, das wir nicht durchlassen. Such bitte einen anderen aus."),
                "name_taugt_nicht" => Uebersetzung.Text("Der Name muss zwischen drei und sechzig Zeichen lang sein."),
                _ => fehler.Message
            };
        }
    }

    public IReadOnlyList<int> Lohntage => Lohntagregeln.Tage;
    /// <summary>
    /// The position in this list is the value stored in Darlehensaustritt.
    /// </summary>
    public IReadOnlyList<string> Darlehensaustritte { get; } =
        [.. Darlehensregeln.Arten.Select(art => art.Name)]; // der Wert ist die Stelle im Angebot

    /// <summary>
    /// The fixed text is followed by the rule-specific hint for the current exit choice, after
    /// Darlehensregeln.Pruefe has normalized that choice.
    /// </summary>
    public string Darlehenshinweis =>
        Uebersetzung.Text("Fahrer können ihren eigenen LKW mit Geld aus eurer Kasse kaufen und zahlen es in 36 Raten ohne Zinsen vom Gehalt zurück.")
        + " " + Darlehensregeln.Austrittshinweis(Darlehensregeln.Pruefe(Darlehensaustritt));
    public string Lohntaghinweis => Uebersetzung.Text(
        "Ab Dezember zahlt die Spedition das Gehalt einmal im Monat an diesem Tag, vorher alle 5 Tage.");
    /// <summary>
    /// Radio-button inverse of KmNurSaison. Choosing the total option sets KmNurSaison to false.
    /// </summary>
    public bool KmGesamt { get => !KmNurSaison; set { if (value) KmNurSaison = false; } }
    public string KmHinweis => KmNurSaison
        ? Uebersetzung.Text("Im Discord-Post zählen nur die Kilometer der laufenden Saison. Alle drei Monate fängt jeder bei null an.")
        : Uebersetzung.Text("Im Discord-Post zählen alle Kilometer, die jemand je gefahren ist.");

    // Die Webhooks werden nur maskiert angezeigt und erst auf Knopfdruck bearbeitbar
    public bool HatAuftragsWebhook => !string.IsNullOrWhiteSpace(DiscordWebhook);
    /// <summary>
    /// Every webhook property is computed from the two webhook strings. Their change notifications
    /// are listed on the backing fields further down.
    /// </summary>
    public bool HatBewerbungsWebhook => !string.IsNullOrWhiteSpace(DiscordBewerbungsWebhook);
    public bool AuftragsWebhookZu => !AuftragsWebhookOffen;
    public bool BewerbungsWebhookZu => !BewerbungsWebhookOffen;
    public string AuftragsWebhookMaske => Webhookmaske(DiscordWebhook);
    public string BewerbungsWebhookMaske => Webhookmaske(DiscordBewerbungsWebhook);
    public string AuftragsWebhookStand => HatAuftragsWebhook
        ? Uebersetzung.Text("eingetragen") : Uebersetzung.Text("leer");
    public string BewerbungsWebhookStand => HatBewerbungsWebhook
        ? Uebersetzung.Text("eingetragen") : Uebersetzung.Text("leer");
    public string AuftragsWebhookAnzeige => HatAuftragsWebhook
        ? AuftragsWebhookMaske : Uebersetzung.Text("Noch kein Webhook");
    public string BewerbungsWebhookAnzeige => HatBewerbungsWebhook
        ? BewerbungsWebhookMaske : Uebersetzung.Text("Noch kein Webhook");
    public string AuftragsWebhookKnopf => HatAuftragsWebhook
        ? Uebersetzung.Text("Ändern") : Uebersetzung.Text("Eintragen");
    public string BewerbungsWebhookKnopf => HatBewerbungsWebhook
        ? Uebersetzung.Text("Ändern") : Uebersetzung.Text("Eintragen");

    // Nur der Anfang der Kennung: wer mitliest, soll den Webhook nicht nachbauen koennen
    private static string Webhookmaske(string adresse)
    {
        // The address is trimmed and split on '/', and empty segments are dropped. The segment
        // after "webhooks" is taken, and only its first four characters are shown. For example,
        // segments "x", "webhooks", "123456789", "tok" give "1234…". Without a "webhooks" segment,
        // when it is the last segment, or when the next segment has four characters or fewer, only
        // bullets are returned. The segment after the id never appears in the output.
        var teile = adresse.Trim().Split('/', StringSplitOptions.RemoveEmptyEntries);
        var i = Array.IndexOf(teile, "webhooks");
        var anfang = i >= 0 && i + 1 < teile.Length ? teile[i + 1] : "";
        return anfang.Length <= 4 ? "••••••••" : $"discord.com/api/webhooks/{anfang[..4]}…/••••••••";
    }

    /// <summary>
    /// Opens the edit field only. The stored value is unchanged until the form is saved.
    /// </summary>
    [RelayCommand] private void OeffneAuftragsWebhook() => AuftragsWebhookOffen = true;
    [RelayCommand] private void OeffneBewerbungsWebhook() => BewerbungsWebhookOffen = true;
    public string BewerbungsHinweis => NimmtBewerbungen
        ? Uebersetzung.Text("Bewerbungen offen")
        : Uebersetzung.Text("Bewerbungen geschlossen");
    public string TempoEts2Hinweis => Tempohinweis(TempoEts2An, HoechstTempoEts2);
    public string TempoAtsHinweis => Tempohinweis(TempoAtsAn, HoechstTempoAts);

    /// <summary>
    /// The displayed threshold is the limit plus Speditionsregeln.TempoToleranzKmh. A limit of 200
    /// therefore shows 200 plus that tolerance.
    /// </summary>
    private static string Tempohinweis(bool an, int limit) => an
        ? Uebersetzung.Text("Über {0} km/h zählt die Tour nicht.", limit + Speditionsregeln.TempoToleranzKmh)
        : Uebersetzung.Text("Aus, jedes Tempo zählt.");
    public string SchadensberichtHinweis => SchadensberichtAn
        ? Uebersetzung.Text("Ab {0} % Schaden muss der Fahrer einen Bericht schreiben.", SchadensberichtAb)
        : Uebersetzung.Text("Aus, kein Bericht nötig.");

    /// <summary>
    /// The product is divided by 60 to give minutes, so the value is treated as seconds per
    /// kilometre. For example, 0.6 × 500 / 60 = 5, shown as "5", and 0.5 × 500 / 60 ≈ 4.17, shown
    /// as "4.2" by the 0.# format.
    /// </summary>
    public string AbkuehlungHinweis => Uebersetzung.Text(
        "Nach einer Tour mit 500 km sind das {0:0.#} Minuten.",
        AbkuehlungProKm * 500m / 60m);
    public string MautHinweis => MautZahltFahrer
        ? Uebersetzung.Text("Zahlt der Fahrer vom Lohn. Geht bei der nächsten Lohnzahlung ab.")
        : Uebersetzung.Text("Trägt die Spedition als Kosten der Fahrt.");

    /// <summary>
    /// Indexes the three rule texts. Any BussgeldRegel outside 0 to 2 gives an empty hint instead
    /// of throwing.
    /// </summary>
    public string BussgeldHinweis => BussgeldRegel >= 0 && BussgeldRegel < Bussgeldregeln.Length
        ? Bussgeldregeln[BussgeldRegel] + "." : "";

    // Optionsfelder fuer die Wahl, wer Maut und Bussgelder traegt
    public bool MautZahltSpedition { get => !MautZahltFahrer; set { if (value) MautZahltFahrer = false; } }
    /// <summary>
    /// The three Bussgeld radio buttons map to rule indices 0, 1 and 2, which are the positions in
    /// Bussgeldregeln.
    /// </summary>
    public bool BussgeldSpedition { get => BussgeldRegel == 0; set { if (value) BussgeldRegel = 0; } }
    public bool BussgeldFahrer { get => BussgeldRegel == 1; set { if (value) BussgeldRegel = 1; } }
    public bool BussgeldUnfallUndTempo { get => BussgeldRegel == 2; set { if (value) BussgeldRegel = 2; } }
    /// <summary>
    /// One picture per allowed truck, capped at 10 and floored at 0. For example, MaxLkwProFahrer
    /// 14 yields 0 to 9. The values themselves are used only as items.
    /// </summary>
    public int[] LkwBilder => Enumerable.Range(0, Math.Clamp(MaxLkwProFahrer, 0, 10)).ToArray();

    /// <summary>
    /// The stepper keeps the value between 1 and 20, so 20 + 1 stays 20 and 1 − 1 stays 1.
    /// </summary>
    [RelayCommand] private void MehrLkw() => MaxLkwProFahrer = Math.Clamp(MaxLkwProFahrer + 1, 1, 20);
    [RelayCommand] private void WenigerLkw() => MaxLkwProFahrer = Math.Clamp(MaxLkwProFahrer - 1, 1, 20);
    [RelayCommand] private void MehrTempoEts2() => HoechstTempoEts2 = Tempostufe(HoechstTempoEts2, 5);
    [RelayCommand] private void WenigerTempoEts2() => HoechstTempoEts2 = Tempostufe(HoechstTempoEts2, -5);
    [RelayCommand] private void MehrTempoAts() => HoechstTempoAts = Tempostufe(HoechstTempoAts, 5);
    [RelayCommand] private void WenigerTempoAts() => HoechstTempoAts = Tempostufe(HoechstTempoAts, -5);
    /// <summary>
    /// Speed limits move in steps of 5 inside 30 to 250. For example, 250 + 5 stays 250 and 30 − 5
    /// stays 30.
    /// </summary>
    private static int Tempostufe(int wert, int schritt) => Math.Clamp(wert + schritt, 30, 250);

    /// <summary>
    /// False before the first load, when _geladen is still null, and for users without the settings
    /// right. Otherwise it compares the snapshot with a freshly built request using the request
    /// type's != operator.
    /// </summary>
    public bool HatAenderungen => DarfEinstellungenAendern && _geladen is { } g && g != Anfrage();
    public bool ZeigeSpeicherleiste => ZeigeAllgemein && HatAenderungen;
    /// <summary>
    /// Initialized to null! and assigned in the constructor, so BlattOffen reads a real page after
    /// construction.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BlattOffen))] private IStandortseite _blattseite = null!;

    // Die Bereiche gelten fuer die ganze Firmengruppe: als Rahmen gibt er sie an die Firmenteile weiter
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstAllgemein), nameof(IstPersonal), nameof(IstBewerbungen), nameof(IstPartnerschaft), nameof(IstNiederlassungen), nameof(IstWartung), nameof(IstApiZugang), nameof(IstJobagentur))]
    private Speditionsbereich _bereich;

    /// <summary>
    /// On a frame, the area is copied to each part, which runs this method again on the part. That
    /// is where the job agency and Xp loading happens for each company. The frame itself only loads
    /// the shared maintenance page, and then returns.
    /// </summary>
    partial void OnBereichChanged(Speditionsbereich value)
    {
        MeldeBereiche();
        // Returning to the general area refreshes the experience data. A frame skips this because
        // its parts do it themselves.
        if (value == Speditionsbereich.Allgemein && !_beideFirmen && _sitzung.User is not null)
            _ = Xp.LadeAsync();
        if (_beideFirmen)
        {
            foreach (var teil in Teile)
                teil.Bereich = value;
            MeldeFirmenreiter();
            // Die Wartung der Firmengruppe muss geladen sein, wenn das Blatt hineinspringt
            if (value == Speditionsbereich.Wartung && DarfWartung)
                _ = Wartung.InitializeAsync();
            return;
        }
        // A part never loads maintenance, because the frame owns the shared maintenance page.
        if (value == Speditionsbereich.Wartung && DarfWartung && _haupt is null)
            _ = Wartung.InitializeAsync();

        // Die Jobagentur liest beim Oeffnen einmal
        if (value == Speditionsbereich.Jobagentur && DarfJobagentur)
            _ = Jobagentur.LadeCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Keeps the partnership page's own logo equal to the combined Logo, whichever of the two
    /// sources changed.
    /// </summary>
    partial void OnDatenChanged(SpeditionRow? value) => Partnerschaft.EigenesLogo = Logo;

    partial void OnLogostandChanged(Logostand? value) => Partnerschaft.EigenesLogo = Logo;

    // Beim Ausschalten faellt das Limit auf den Standardwert zurueck, nicht aber beim Laden
    partial void OnTempoEts2AnChanged(bool value)
    {
        // UebernimmSpedition sets the limit itself, so the reset is skipped during a load.
        // Switching the limit off restores 200 for ETS2. Switching it on keeps the current value.
        if (_laedtSpedition || value) return;
        HoechstTempoEts2 = 200;
    }

    partial void OnTempoAtsAnChanged(bool value)
    {
        if (_laedtSpedition || value) return;
        // 125 is the same ATS default used by the field initializer and by the load fallback.
        HoechstTempoAts = 125;
    }

    public int Mitgliederzahl => Daten?.Mitglieder ?? 0;
    /// <summary>
    /// Empty when no row has been loaded.
    /// </summary>
    public string Gegruendet => Daten?.Gegruendet.ToString("dd.MM.yyyy") ?? "";
    /// <summary>
    /// Editing the settings is tied to the UnternehmenssummenSehen right. Webhooks, limits, the
    /// logo and the request hint all follow this property.
    /// </summary>
    public bool DarfEinstellungenAendern => _sitzung.Darf(Recht.UnternehmenssummenSehen);
    // Aufloesen darf nur der Inhaber
    public bool DarfAufloesen => _sitzung.User?.IsOwner ?? false;
    /// <summary>
    /// Also shown to non-owners whenever the transfer view model reports itself visible.
    /// </summary>
    public bool ZeigeGefahrenbereich => DarfAufloesen || Uebertragung.Sichtbar;

    // Den Inhaberwechsel darf nur der Inhaber einleiten
    public bool IstInhaber => _sitzung.User?.IsOwner ?? false;

    // Wer die Fuehrung uebernehmen darf.
    public ObservableCollection<MitgliedRow> Nachfolger { get; } = [];

    /// <summary>
    /// The owner either picks a successor, when there is no offer, or waits for the pending one.
    /// ZeigeUebergabeAngebot is true only for the user the offer is addressed to, and it compares
    /// against 0 when no user is logged in.
    /// </summary>
    public bool ZeigeUebergabeWahl => IstInhaber && Uebergabe is null;
    public bool ZeigeUebergabeWarten => IstInhaber && Uebergabe is not null;
    public bool ZeigeUebergabeAngebot => Uebergabe is { } angebot && angebot.AnUserId == (_sitzung.User?.Id ?? 0);
    public bool KannUebergeben => IstInhaber && GewaehlterNachfolger is not null && !Laedt;
    /// <summary>
    /// The recipient sees who is offering. Everyone else sees who the offer went to.
    /// </summary>
    public string Uebergabetext => Uebergabe is not { } u ? ""
        : ZeigeUebergabeAngebot
            ? Uebersetzung.Text("{0} möchte dir die Geschäftsführung übergeben. Nimmst du an, gehören dir danach Kasse, Fahrzeuge und Niederlassungen.", u.Von)
            : Uebersetzung.Text("Angeboten an {0}. Die Übergabe zählt erst, wenn er oder sie annimmt.", u.An);

    /// Das offene Angebot zum Inhaberwechsel, falls es eins gibt.
    private async Task HoleUebergabeAsync()
    {
        // Any ApiException is treated as "no open offer", so the page falls back to the selection
        // state.
        try { Uebergabe = await _api.InhaberwechselAsync(); }
        catch (ApiException) { Uebergabe = null; }
        MeldeUebergabe();
    }

    private void MeldeUebergabe()
    {
        OnPropertyChanged(nameof(IstInhaber));
        OnPropertyChanged(nameof(ZeigeUebergabeWahl));
        OnPropertyChanged(nameof(ZeigeUebergabeWarten));
        OnPropertyChanged(nameof(ZeigeUebergabeAngebot));
        OnPropertyChanged(nameof(KannUebergeben));
        OnPropertyChanged(nameof(Uebergabetext));
    }

    // Die Liste der Nachfolger holt nur der Inhaber; er selbst steht nicht darauf
    private async Task HoleNachfolgerAsync()
    {
        // Non-owners return before Clear, so they never touch the list.
        if (!IstInhaber) return;
        try
        {
            var ich = _sitzung.User?.Id ?? 0;
            // The list is emptied before the request. If the call fails, it stays empty and the
            // error is shown.
            Nachfolger.Clear();
            foreach (var teil in await _api.MitgliederAsync())
                if (teil.UserId != ich) Nachfolger.Add(teil);
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
    }

    [RelayCommand]
    private async Task BieteUebergabeAnAsync()
    {
        // KannUebergeben already includes !Laedt, so a second click while a request runs does
        // nothing.
        if (!KannUebergeben || GewaehlterNachfolger is not { } ziel) return;
        Fehler = "";
        Laedt = true;
        try
        {
            Uebergabe = await _api.InhaberwechselAnbietenAsync(ziel.UserId);
            GewaehlterNachfolger = null;
            // The selection is cleared after a successful offer. MeldeUebergabe in finally
            // refreshes the visibility flags whether the call worked or not.
            _meldungen.Erfolg(Uebersetzung.Text("{0} wurde gefragt.", ziel.Name));
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
        finally { Laedt = false; MeldeUebergabe(); }
    }

    // Mit der Annahme tauscht der Host die Rechte; die neue Sitzung wird uebernommen
    [RelayCommand]
    private async Task NimmUebergabeAnAsync()
    {
        // Only runs with a pending offer, and not while another call is loading.
        if (Uebergabe is null || Laedt) return;
        Fehler = "";
        Laedt = true;
        try
        {
            var nutzer = await _api.InhaberwechselAnnehmenAsync();
            // The server returns a new session with owner rights. It must be adopted before
            // HoleNachfolgerAsync, because that method returns early unless IstInhaber is true.
            await UebernimmSitzungAsync(nutzer);
            await HoleNachfolgerAsync();
            Uebergabe = null;
            _meldungen.Erfolg(Uebersetzung.Text("Du führst die Spedition jetzt."));
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
        finally { Laedt = false; MeldeUebergabe(); }
    }

    [RelayCommand]
    private async Task SageUebergabeAbAsync()
    {
        if (Uebergabe is null || Laedt) return;
        Fehler = "";
        Laedt = true;
        // The offer is cleared only after the server confirms the refusal.
        try { await _api.InhaberwechselAbsagenAsync(); Uebergabe = null; }
        catch (ApiException fehler) { Fehler = fehler.Message; }
        finally { Laedt = false; MeldeUebergabe(); }
    }

    // Aufloesen ist endgueltig, darum muss der Name zur Bestaetigung stimmen
    public bool AufloesungBereit => DarfAufloesen && Daten is { } d
        && Speditionsnamen.StimmtUeberein(d.Name, AufloesungName);

    [RelayCommand]
    private void ZeigeAufloesung()
    {
        // Toggling always empties the typed name, so reopening the panel never keeps an old
        // confirmation.
        if (!DarfAufloesen) return;
        AufloesungName = "";
        AufloesungOffen = !AufloesungOffen;
    }

    [RelayCommand]
    private async Task LoeseAufAsync()
    {
        // AufloesungBereit already requires ownership and a matching name, and Laedt blocks a
        // repeated request.
        if (!AufloesungBereit || Laedt) return;
        Fehler = "";
        Laedt = true;
        try
        {
            // Sends the trimmed confirmation name. The server answers with the user's session
            // after dissolution, and that session is adopted next.
            var nutzer = await _api.SpeditionAufloesenAsync(AufloesungName.Trim());
            await UebernimmSitzungAsync(nutzer);          // das Recht ist mit der Aufloesung weg
            // The panel is closed only on success. After a failure the typed name stays for
            // another try.
            AufloesungOffen = false;
            AufloesungName = "";
        }
        catch (ApiException fehler) { Fehler = fehler.Message; }
        finally { Laedt = false; }
    }

    /// <summary>
    /// Shows the company name from the session, not from the loaded row.
    /// </summary>
    public string Spedition => _sitzung.User?.CompanyName ?? "";

    // UI

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Kontonummer), nameof(Mitgliederzahl), nameof(Gegruendet), nameof(AufloesungBereit), nameof(Logo), nameof(HatLogo), nameof(ZeigeTagsiegel), nameof(Tagklammer))]
    private SpeditionRow? _daten;
    /// <summary>
    /// Every logo-derived property reads this as well as Daten, so all of them are listed here.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Logo), nameof(HatLogo), nameof(ZeigeTagsiegel), nameof(Tagklammer), nameof(LogoWartet))]
    private Logostand? _logostand;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeLogofehler))] private string _logofehler = "";
    [ObservableProperty] private string _speditionsname = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeNamensantrag))] private bool _namensantragOffen;
    /// <summary>
    /// LiesAntragAsync raises Antragshinweis by hand, because it is missing from this list.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeAntragshinweis), nameof(ZeigeNamensantrag), nameof(AntragLaeuft))]
    private Antragsstand? _antragsstand;
    [ObservableProperty] private string _kurzname = "";
    [ObservableProperty] private string _beschreibung = "";
    /// <summary>
    /// Each webhook string drives five derived display properties, and each of them is raised from
    /// here.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatAuftragsWebhook), nameof(AuftragsWebhookMaske), nameof(AuftragsWebhookStand), nameof(AuftragsWebhookAnzeige), nameof(AuftragsWebhookKnopf))]
    private string _discordWebhook = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatBewerbungsWebhook), nameof(BewerbungsWebhookMaske), nameof(BewerbungsWebhookStand), nameof(BewerbungsWebhookAnzeige), nameof(BewerbungsWebhookKnopf))]
    private string _discordBewerbungsWebhook = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AuftragsWebhookZu))] private bool _auftragsWebhookOffen;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BewerbungsWebhookZu))] private bool _bewerbungsWebhookOffen;
    [ObservableProperty] private decimal _spesenProTag;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(LkwBilder))] private int _maxLkwProFahrer = 1;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TempoEts2Hinweis))] private int _hoechstTempoEts2 = 200;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TempoAtsHinweis))] private int _hoechstTempoAts = 125;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SchadensberichtHinweis))] private int _schadensberichtAb = 100;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AbkuehlungHinweis))] private decimal _abkuehlungProKm;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BewerbungsHinweis))] private bool _nimmtBewerbungen = true;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(MautZahltSpedition), nameof(MautHinweis))] private bool _mautZahltFahrer;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(BussgeldSpedition), nameof(BussgeldFahrer), nameof(BussgeldUnfallUndTempo), nameof(BussgeldHinweis))]
    private int _bussgeldRegel;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KmGesamt), nameof(KmHinweis))] private bool _kmNurSaison;
    [ObservableProperty] private int _lohntag = 1;
    [ObservableProperty] private bool _lkwDarlehen;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Darlehenshinweis))] private int _darlehensaustritt;
    /// <summary>
    /// Three entries in the order of the Bussgeld radio buttons. BussgeldHinweis indexes this array
    /// with BussgeldRegel.
    /// </summary>
    public string[] Bussgeldregeln { get; } =
    [
        Fahrtkostenregeln.Regeltext(Bussgeldregel.VonDerSpedition),
        Fahrtkostenregeln.Regeltext(Bussgeldregel.VomFahrer),
        Fahrtkostenregeln.Regeltext(Bussgeldregel.UnfallUndTempo)
    ];

    // Die Limits stehen getrennt von ihrem Schalter
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TempoEts2Aenderbar), nameof(TempoEts2Hinweis))]
    private bool _tempoEts2An = true;
    /// <summary>
    /// Each switch notifies its Aenderbar property, which also depends on the settings right.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(TempoAtsAenderbar), nameof(TempoAtsHinweis))]
    private bool _tempoAtsAn = true;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SchadensberichtAenderbar), nameof(SchadensberichtHinweis))]
    private bool _schadensberichtAn = true;
    public bool TempoEts2Aenderbar => DarfEinstellungenAendern && TempoEts2An;
    public bool TempoAtsAenderbar => DarfEinstellungenAendern && TempoAtsAn;
    public bool SchadensberichtAenderbar => DarfEinstellungenAendern && SchadensberichtAn;
    /// <summary>
    /// The account number comes from the loaded row, and it is empty before the first load.
    /// </summary>
    public string Kontonummer => Daten?.Iban ?? "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannUebergeben))] private MitgliedRow? _gewaehlterNachfolger;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ZeigeUebergabeAngebot), nameof(ZeigeUebergabeWahl), nameof(ZeigeUebergabeWarten), nameof(Uebergabetext))]
    private Inhaberwechsel? _uebergabe;
    [ObservableProperty] private bool _aufloesungOffen;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(AufloesungBereit))] private string _aufloesungName = "";
    /// <summary>
    /// Loading blocks the handover button through KannUebergeben.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(KannUebergeben))] private bool _laedt;
    [ObservableProperty] private string _meldung = "";
    [ObservableProperty] private string _fehler = "";

    /// <summary>
    /// True only while UebernimmSpedition runs. It stops the limit-off handlers from overwriting
    /// loaded values, and it stops a save from starting mid-load.
    /// </summary>
    private bool _laedtSpedition;
    /// <summary>
    /// The request built right after the last load or save. HatAenderungen compares against it.
    /// </summary>
    private SpeditionAendernRequest? _geladen;

    /// <summary>
    /// The company tab the frame is showing. It starts as the user's current company type.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IstSpeditionsreiter), nameof(IstBusreiter))]
    private Firmenart _firmenreiter;

    /// <summary>
    /// Set only by LadeBeideFirmenAsync on a frame. A standalone page and a part keep these null.
    /// </summary>
    public SpeditionViewModel? Speditionsteil { get; private set; }
    public SpeditionViewModel? Busteil { get; private set; }

    public bool IstRahmen => _beideFirmen;
    /// <summary>
    /// Only a standalone page shows its own header. A frame or a part shows none.
    /// </summary>
    public bool HatKopf => _haupt is null && !_beideFirmen;
    public bool IstSpeditionsreiter { get => Firmenreiter == Firmenart.Spedition; set { if (value) Firmenreiter = Firmenart.Spedition; } }
    public bool IstBusreiter { get => Firmenreiter == Firmenart.Busunternehmen; set { if (value) Firmenreiter = Firmenart.Busunternehmen; } }

    // Niederlassungen und Wartung gelten fuer die ganze Firmengruppe, dort gibt es keinen Firmenreiter
    private bool GemeinsameSeite => Bereich is Speditionsbereich.Niederlassungen or Speditionsbereich.Wartung;

    private bool SpeditionsteilHatSeite => Speditionsteil?.ZeigtBereich ?? false;
    private bool BusteilHatSeite => Busteil?.ZeigtBereich ?? false;
    /// <summary>
    /// A tab row appears only on a frame, outside the shared areas, and when both parts currently
    /// show a permitted area.
    /// </summary>
    public bool HatFirmenreiter => _beideFirmen && !GemeinsameSeite && SpeditionsteilHatSeite && BusteilHatSeite;

    /// Ob der Firmenteil dieser Firma gerade gezeigt wird: allein, wenn nur er eine Seite hat,
    /// sonst nach dem Firmenreiter.
    private bool ZeigeTeil(Firmenart firma)
    {
        // A part with an area is shown alone when the other part has none. When both have one, the
        // tab decides. For example, only the bus part has a permitted area: it is shown even while
        // the freight tab is selected.
        if (!_beideFirmen || GemeinsameSeite) return false;
        var hat = firma == Firmenart.Busunternehmen ? BusteilHatSeite : SpeditionsteilHatSeite;
        var anderer = firma == Firmenart.Busunternehmen ? SpeditionsteilHatSeite : BusteilHatSeite;
        return hat && (!anderer || Firmenreiter == firma);
    }

    /// Die gerade sichtbare Firmenseite.
    public SpeditionViewModel? AktivesTeil
    {
        get
        {
            // On the shared areas, or without a frame, no company part is active.
            if (!_beideFirmen || GemeinsameSeite) return null;
            // The freight part is checked first. ZeigeTeil lets at most one part through when both
            // have an area, so the order only matters when neither or one does.
            return ZeigeTeil(Firmenart.Spedition) ? Speditionsteil
                : ZeigeTeil(Firmenart.Busunternehmen) ? Busteil
                : null;
        }
    }

    /// <summary>
    /// A part asks its frame whether it is currently visible. A standalone page returns false.
    /// </summary>
    public bool ZeigeAlsFirmenteil => _haupt?.ZeigeTeil(_firma) ?? false;

    private void MeldeFirmenreiter()
    {
        OnPropertyChanged(nameof(HatFirmenreiter));
        OnPropertyChanged(nameof(AktivesTeil));
        // Visibility of a part depends on the frame's state, so the frame raises the change on
        // each part directly.
        foreach (var teil in Teile)
            teil.OnPropertyChanged(nameof(ZeigeAlsFirmenteil));
    }

    partial void OnFirmenreiterChanged(Firmenart value) => MeldeFirmenreiter();

    /// <summary>
    /// The header sits above the content, except in the general area.
    /// </summary>
    public bool ZeigeKopf => HatKopf && !ZeigeAllgemein;

    public bool HatReiter => _haupt is null;

    public bool HatBlatt => _haupt is null;

    /// <summary>
    /// &amp;&amp; binds tighter than ||. The frame shows its own content outside a company split,
    /// on the shared areas, or when nothing is permitted and parts exist.
    /// </summary>
    public bool ZeigeEigenes =>
        !_beideFirmen || GemeinsameSeite || NichtsZuVerwalten && Teile.Any();
    // Ob gerade ein erlaubter Bereich gezeigt wird
    public bool ZeigtBereich => ZeigeAllgemein || ZeigePersonal || ZeigeBewerbungen
        || ZeigePartnerschaft || ZeigeNiederlassungen || ZeigeWartung || ZeigeApiZugang
        || ZeigeJobagentur;

    /// Erlaubt der Seite, beide Firmen zu fuehren, sobald der Nutzer umschalten kann.
    public void ZeigeBeideFirmen(Func<ITakt> neueUhr) => _neueUhr = neueUhr;

    /// Die Seite darf etwas, wenn eine der beiden Firmen es darf.
    private bool InTeilen(Func<SpeditionViewModel, bool> frage) => Teile.Any(frage);

    private IEnumerable<SpeditionViewModel> Teile
    {
        // Yields only the parts that exist. A part or a standalone page therefore has an empty
        // sequence, and InTeilen returns false for it.
        get { if (Speditionsteil is not null) yield return Speditionsteil;
              if (Busteil is not null) yield return Busteil; }
    }

    /// Macht die Seite zum Rahmen und baut die beiden Firmenteile dazu.
    private async Task LadeBeideFirmenAsync(Func<ITakt> neueUhr)
    {
        // The flag is raised before any await, so every permission property switches to asking the
        // parts right away. The frame-dependent layout properties are announced with it.
        if (!_beideFirmen)
        {
            _beideFirmen = true;
            OnPropertyChanged(nameof(IstRahmen));
            OnPropertyChanged(nameof(HatKopf));
            OnPropertyChanged(nameof(ZeigeKopf));
            OnPropertyChanged(nameof(ZeigeEigenes));
        }
        // Parts are built once. Later calls keep the existing parts and only re-initialize them.
        if (Speditionsteil is null || Busteil is null)
        {
            // Both parts are built concurrently. Each resumes its own session on its
            // company-specific api.
            var beide = await Task.WhenAll(
                BaueTeilAsync(Firmenart.Spedition, neueUhr),
                BaueTeilAsync(Firmenart.Busunternehmen, neueUhr));
            Speditionsteil = beide[0];
            Busteil = beide[1];
            // The tab starts at the user's current company, and at the freight company when no
            // user is logged in.
            Firmenreiter = _sitzung.User?.Firmenart ?? Firmenart.Spedition; // das Blatt beginnt, wo der Nutzer ist
            // The shared pages need both parts, so they are built only after the parts are
            // assigned.
            BaueGemeinsameSeiten(neueUhr);
            OnPropertyChanged(nameof(Speditionsteil));
            OnPropertyChanged(nameof(Busteil));
            // Re-raises every permission, because the Darf answers now come from the parts instead
            // of from an empty list.
            MeldeRechte();
        }
        // A part whose session has no user, because the user does not belong to that company, is
        // not initialized.
        await Task.WhenAll(Teile.Where(teil => teil._sitzung.User is not null).Select(teil => teil.InitializeAsync()));
        // Shared locations and maintenance load only after the parts, because their permissions
        // come from the parts.
        if (DarfNiederlassungen)
            await Standorte.InitializeAsync();
        if (DarfWartung)
            await Wartung.InitializeAsync();
    }

    /// Baut einen Firmenteil mit eigener Sitzung fuer die angegebene Firma.
    private async Task<SpeditionViewModel?> BaueTeilAsync(Firmenart firma, Func<ITakt> neueUhr)
    {
        // The part gets a company-specific client and a fresh session, filled with the user only
        // when the user belongs to that company. It also gets its own fleet service and rights,
        // and the template builds a locations page over them. The initializer sets _haupt before
        // Bereich, so the part's OnBereichChanged already sees itself as a part and skips
        // maintenance.
        var api = _api.Fuer(firma);
        var sitzung = new SessionState();
        sitzung.Set(await NutzerInAsync(api, firma));
        var fuhrpark = new Niederlassungsdienst(api);               // Lager und Fahrzeuge je Firma bei sich
        var fuhrparkrechte = new Niederlassungsrechte(sitzung);
        // The part's constructor subscribes to the same Fahrtdienst and to its own session, so
        // Verlasse on the frame has to reach the part as well. It receives two fresh timers of its
        // own.
        return new SpeditionViewModel(api, sitzung, _meldungen,
            _standortvorlage.Fuer(fuhrpark, fuhrparkrechte), fuhrpark, fuhrparkrechte,
            _fuhrparkmeldung, _ablage, neueUhr(), neueUhr(), _fahrtdienst)
        { _haupt = this, _firma = firma, Bereich = Bereich };
    }

    /// Der angemeldete Nutzer einer Firma, oder nichts, wenn er nicht bei ihr steckt.
    internal static async Task<SessionUser?> NutzerInAsync(ApiClient api, Firmenart firma)
    {
        try
        {
            var nutzer = await api.ResumeSessionAsync();
            // A user counts as belonging to the company only when the active CompanyId equals that
            // company's id. For example, with SpeditionId 5, BusunternehmenId 9 and CompanyId 5,
            // the freight part gets the user and the bus part gets null.
            var gehoert = firma == Firmenart.Busunternehmen ? nutzer.BusunternehmenId : nutzer.SpeditionId;
            // An ApiException during the resume is treated as "not a member". The part then has no
            // user and is skipped at initialization.
            return nutzer.CompanyId == gehoert ? nutzer : null;
        }
        catch (ApiException) { return null; }
    }

    /// Uebernimmt eine neue Sitzung; als Firmenteil auch fuer den Rahmen.
    private async Task UebernimmSitzungAsync(SessionUser nutzer)
    {
        // A standalone page or a frame adopts the given session directly.
        if (_haupt is null) { _sitzung.Set(nutzer); MeldeRechte(); return; }
        // A part ignores the session it was handed. It re-resolves the user for its own company
        // and refreshes the frame's session through the frame's own api.
        _sitzung.Set(await NutzerInAsync(_api, _firma));
        _haupt._sitzung.Set(await _haupt._api.ResumeSessionAsync());
        // Die neuen Rechte gelten für den Teil und für die Bereiche des Rahmens, die über die Teile fragen.
        MeldeRechte();
        // The frame's Darf properties ask the parts, so the frame is re-raised after the part's
        // rights have changed.
        _haupt.MeldeRechte();
    }

    public async Task InitializeAsync()
    {
        // Kann der Nutzer zwischen zwei Firmen umschalten, wird die Seite zum Rahmen
        if (_neueUhr is not null && _haupt is null)
        {
            // Only the top-level page decides this, and only when ZeigeBeideFirmen has provided a
            // timer factory.
            var nutzer = _sitzung.User;
            if (nutzer is not null && nutzer.KannUmschalten)
            {
                await LadeBeideFirmenAsync(_neueUhr);
                // A frame skips the single-company load below, because each part loads its own
                // company.
                return;
            }
        }

        // The error is reset before the area jump, so an earlier failure does not linger while
        // loading.
        Laedt = true;
        Fehler = "";
        // Schon vor dem Laden der Speditionsdaten auf einer erlaubten Seite landen
        SpringeAufErlaubtenBereich();
        try
        {
            var zeile = await _api.SpeditionAsync();
            // The form is filled before the sub-loads start, so the rights and Daten that they
            // read are current.
            UebernimmSpedition(zeile);
            Uebertragung.MeldeSitzung();       // erst jetzt kommen Eigentuemer und Rechte herein
            // These five calls always run. The others are added only when the matching right is
            // held, and the list grows past its initial capacity when needed.
            var aufgaben = new List<Task>(5)
            {
                LiesLogoAsync(), Xp.LadeAsync(), HoleUebergabeAsync(), HoleNachfolgerAsync(), Uebertragung.LadeAsync()
            };

            if (DarfPersonal) aufgaben.Add(Personal.InitializeAsync());
            if (DarfBewerbungen) aufgaben.Add(Bewerbungen.InitializeAsync());
            // A part skips locations and maintenance, because the frame owns those shared pages.
            if (_haupt is null && DarfNiederlassungen) aufgaben.Add(Standorte.InitializeAsync());
            if (_haupt is null && DarfWartung) aufgaben.Add(Wartung.InitializeAsync());
            // All the calls run concurrently. An ApiException from any of them ends up in Fehler,
            // and Laedt is cleared in every case.
            await Task.WhenAll(aufgaben);
        }
        catch (ApiException fehler)
        {
            Fehler = fehler.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    /// Die Spedition ins Formular uebernehmen und den Stand merken, an dem
    /// der Speicher prueft, ob es etwas zu aendern gibt
    private void UebernimmSpedition(SpeditionRow zeile)
    {
        // While this flag is set, the limit-off handlers leave the loaded values untouched. The
        // finally block clears it even if a step throws.
        _laedtSpedition = true;
        try
        {
            Daten = zeile;
            Speditionsname = zeile.Name;
            Wunschname = zeile.Name;
            // Runs unawaited. The name request state loads while the form is being filled.
            _ = LiesAntragAsync();
            Kurzname = zeile.Tag ?? "";
            Beschreibung = zeile.Beschreibung ?? "";
            DiscordWebhook = zeile.DiscordWebhook ?? "";
            DiscordBewerbungsWebhook = zeile.DiscordBewerbungsWebhook ?? "";
            AuftragsWebhookOffen = false;
            BewerbungsWebhookOffen = false;
            SpesenProTag = zeile.SpesenProTag;
            MaxLkwProFahrer = zeile.MaxLkwProFahrer;
            AbkuehlungProKm = zeile.AbkuehlungProKm;
            NimmtBewerbungen = zeile.NimmtBewerbungen;
            MautZahltFahrer = zeile.MautZahltFahrer;
            BussgeldRegel = zeile.BussgeldRegel;
            // KmZeitraum 1 means season kilometres only, and any other value means all kilometres.
            // Anfrage writes back 1 or 0.
            KmNurSaison = zeile.KmZeitraum == 1;
            // Lohntag and Darlehensaustritt are normalized through their rule classes before they
            // reach the form.
            Lohntag = Lohntagregeln.Pruefe(zeile.Lohntag);
            LkwDarlehen = zeile.LkwDarlehen;
            Darlehensaustritt = (int)Darlehensregeln.Pruefe(zeile.Darlehensaustritt);
            // Each switch is decided by Speditionsregeln.IstAn on the stored value. When a limit
            // is off, the field shows the default: 200 for ETS2, 125 for ATS and 100 for the
            // damage report. Anfrage sends such a disabled limit as −1.
            TempoEts2An = Speditionsregeln.IstAn(zeile.HoechstTempoEts2);
            HoechstTempoEts2 = TempoEts2An ? zeile.HoechstTempoEts2 : 200;
            TempoAtsAn = Speditionsregeln.IstAn(zeile.HoechstTempoAts);
            HoechstTempoAts = TempoAtsAn ? zeile.HoechstTempoAts : 125;
            SchadensberichtAn = Speditionsregeln.IstAn(zeile.SchadensberichtAb);
            SchadensberichtAb = SchadensberichtAn ? zeile.SchadensberichtAb : 100;
        }
        finally
        {
            _laedtSpedition = false;
        }

        // The snapshot is taken after every field is set, so the comparison starts from exactly
        // the loaded form and the save bar hides.
        _geladen = Anfrage();
        OnPropertyChanged(nameof(HatAenderungen));
        OnPropertyChanged(nameof(ZeigeSpeicherleiste));
    }

    [RelayCommand]
    private async Task SpeichereSpeditionAsync()
    {
        // A save is ignored during a form load and for users without the settings right.
        if (_laedtSpedition || !DarfEinstellungenAendern) return;
        Fehler = "";
        Laedt = true;
        try
        {
            // Anfrage carries the rental price and cancellation fee straight from the loaded row,
            // and 0 for both when no row is present, so the form never edits them.
            var zeile = await _api.SpeditionAendernAsync(Anfrage());
            UebernimmSpedition(zeile);        // der vom Server gepruefte Stand wird neuer Vergleichsstand
            Melde(Uebersetzung.Text("Gespeichert."));
        }
        catch (ApiException fehler)
        {
            Fehler = fehler.Message;
        }
        finally
        {
            Laedt = false;
        }
    }

    private void Melde(string text)
    {
        Meldung = text;
        // The message is cleared after four seconds, but only if it is still the same text. For
        // example, a second message shown within those four seconds is not wiped by the first
        // timer.
        _ = LeereMeldungAsync(text);
    }

    private async Task LeereMeldungAsync(string text)
    {
        await Task.Delay(TimeSpan.FromSeconds(4));
        // Comparing the text keeps an older timer from clearing a newer message.
        if (Meldung == text) Meldung = "";
    }

    // Die Eigenschaften, die im Raster stehen und deren Aenderung die Leiste einblendet
    private static readonly HashSet<string> Einstellungsfelder = new()
    {
        nameof(Kurzname), nameof(Beschreibung), nameof(DiscordWebhook), nameof(DiscordBewerbungsWebhook), nameof(SpesenProTag), nameof(MaxLkwProFahrer),
        nameof(HoechstTempoEts2), nameof(HoechstTempoAts), nameof(SchadensberichtAb),
        nameof(AbkuehlungProKm), nameof(NimmtBewerbungen), nameof(MautZahltFahrer),
        nameof(BussgeldRegel), nameof(TempoEts2An), nameof(TempoAtsAn),
        nameof(SchadensberichtAn), nameof(KmNurSaison), nameof(Lohntag),
        nameof(LkwDarlehen), nameof(Darlehensaustritt)
    };

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Only form fields trigger the save bar. Speditionsname is absent, because the name
        // changes only through a name request.
        if (e.PropertyName is not null && Einstellungsfelder.Contains(e.PropertyName))
        {
            // HatAenderungen and ZeigeSpeicherleiste are not in the set, so raising them here does
            // not recurse.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HatAenderungen)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(ZeigeSpeicherleiste)));
        }
    }

    [RelayCommand]
    private void Verwerfe()
    {
        // Restores the form from the last loaded row without calling the server, and resets the
        // snapshot with it. Without a loaded row it does nothing.
        if (Daten is { } zeile) UebernimmSpedition(zeile);
    }

    // Baut aus dem Formular die Aenderungsanfrage; ein ausgeschaltetes Limit wird als -1 gesendet
    private SpeditionAendernRequest Anfrage() => new(
        Speditionsname, Kurzname, Beschreibung, DiscordWebhook, SpesenProTag, MaxLkwProFahrer,
        TempoEts2An ? HoechstTempoEts2 : -1,
        TempoAtsAn ? HoechstTempoAts : -1,
        SchadensberichtAn ? SchadensberichtAb : -1,
        AbkuehlungProKm, Daten?.Mietpreis ?? 0, Daten?.Stornogebuehr ?? 0,
        NimmtBewerbungen, DiscordBewerbungsWebhook, MautZahltFahrer, BussgeldRegel,
        KmZeitraum: KmNurSaison ? 1 : 0,
        Lohntag: Lohntag,
        LkwDarlehen: LkwDarlehen,
        Darlehensaustritt: Darlehensaustritt);
}
