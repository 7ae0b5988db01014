using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Services;
using MibeNix.ViewModels;

namespace MibeNix.Profil;

public sealed partial class ProfilViewModel : ObservableObject, ISeitenabschied, IProfilseite
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly IProfileinstellungen _einstellungen;
    private readonly IProfilanschluss _anschluss;
    private readonly IProfiloberflaeche _oberflaeche;
    private readonly Fahrtdienst _fahrtdienst;
    /// <summary>
    /// This may be null when no synchronization context was present.
    /// </summary>
    private readonly SynchronizationContext? _oberflaechenfaden;
    private bool _laedt;

    /// <summary>
    /// Opening or closing the code display also flips the hidden state and the hint text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AuthcodeVerdeckt), nameof(Authcodehinweis))]
    private bool _authcodeOffen;

    [ObservableProperty]
    private string? _authcode;

    [ObservableProperty]
    private string? _authcodefehler;

    private int _aufdeckung;

    /// <summary>
    /// The area and the sub-part notify separate sets of Ist properties. Switching the area does
    /// not refresh the sub-part flags, which rely only on _teil.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(IstKonto), nameof(IstEinstellungen), nameof(IstTicket),
        nameof(IstPostfach), nameof(IstOpenBeta), nameof(IstShop),
        nameof(ZeigeKopf))]
    private Profilbereich _bereich = Profilbereich.Uebersicht;

    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(IstUebersicht), nameof(IstFahrstilteil),
        nameof(IstPapiere), nameof(IstKontoteil))]
    private Profilteil _teil = Profilteil.Profil;

    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(IstAllgemein), nameof(IstSpielverbindung), nameof(IstAnsagen),
        nameof(IstHintergrundbild), nameof(IstIngameOverlay), nameof(IstAntiAfk),
        nameof(Einstellungsname), nameof(Einstellungstext))]
    private Einstellungsbereich _teilbereich = Einstellungsbereich.Allgemein;

    [ObservableProperty]
    private bool _einstellungOffen;

    /// <summary>
    /// A new rating refreshes the ring, the points and the level text in one go. The missing-rating
    /// flag below notifies only the rating text, since that is its only dependent.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(Bewertungstext), nameof(Bewertungszeilen), nameof(ZeigeBewertungszeilen),
        nameof(ZeigeBewertungshinweis), nameof(Ringstrich), nameof(Punktetext), nameof(Stufentext))]
    private Fahrerbewertung? _fahrerbewertung;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Bewertungstext))]
    private bool _bewertungFehlt;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeNachricht), nameof(FuehrtInsTicket))]
    private Postfachzeile? _nachricht;

    /// <summary>
    /// The folder starts on the inbox until another choice is made.
    /// </summary>
    [ObservableProperty]
    private string _ordnerwahl = "posteingang";

    [ObservableProperty]
    private string _postfachsuche = "";

    /// <summary>
    /// Each id appears at most once here, because a set ignores adding it a second time.
    /// </summary>
    private readonly HashSet<int> _ebenGelesen = [];
    private int? _vorgemerkt;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeTicket), nameof(DarfNachschieben), nameof(IstZu))]
    private Ticket? _offenesTicket;

    [ObservableProperty]
    private string _nachschubtext = "";

    // Die Rückfrage „Soll dieses Ticket geschlossen werden?" in der Ansicht
    // selbst. Erst auf „Schließen" wird geschlossen.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SchliessenOffen))]
    private bool _schliessenGefragt;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Betreffvorschau), nameof(Tickettextzahl))]
    private string _tickettext = "";

    private int _lautstaerkeprobe;
    private bool _hoertAufTaste;

    [ObservableProperty]
    private string _anzeigename = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeNamensfeld))]
    private bool _namenAendern;

    [ObservableProperty]
    private string _wunschname = "";

    /// <summary>
    /// The request state also controls whether the name field is shown. The flag for changing the
    /// name notifies ZeigeNamensfeld too, so either change re-evaluates it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAntragshinweis), nameof(ZeigeNamensfeld), nameof(AntragLaeuft))]
    private Antragsstand? _antragsstand;

    [ObservableProperty]
    private string _steamId = "";

    [ObservableProperty]
    private string? _avatarUrl;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HatSpedition), nameof(KannVerlassen))]
    private string? _spedition;

    [ObservableProperty]
    private string? _rolle;

    /// <summary>
    /// Leave permission depends on ownership, the company name and the loading flag together. Each
    /// of those three fields names KannVerlassen, so the button updates whichever of them changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannVerlassen), nameof(AustrittBereit))]
    private bool _istInhaber;

    /// <summary>
    /// Readiness to leave is notified from the open flag, the reason, the running flag, ownership
    /// and loading. Any new input to AustrittBereit needs the same attribute, or the button state
    /// lags.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
    private bool _austrittOffen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
    private string? _austrittsgrund;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AustrittBereit))]
    private bool _austrittLaeuft;

    [ObservableProperty]
    private string? _firmenname;

    [ObservableProperty]
    private string? _firmenrolle;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannVerlassen), nameof(AustrittBereit))]
    private bool _firmaLaedt;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstSpeditionsreiter), nameof(IstBusreiter))]
    private Firmenart _firma = Firmenart.Keine;

    private int _firmenlauf;

    /// <summary>
    /// The bus company flag drives several wording properties. Each is notified so the leave dialog
    /// and hints switch text together rather than mixing both company kinds.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(Verlassentext), nameof(Austrittsfrage), nameof(Inhaberhinweis),
        nameof(Austrittshinweis), nameof(Firmenfeld))]
    private bool _imBusunternehmen;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeZweiteFirma), nameof(ZweiteFirmaText))]
    private Firmenart? _fehlendeFirma;

    [ObservableProperty]
    private Sprache _sprache;

    [ObservableProperty]
    private bool _sprachausgabe;

    [ObservableProperty]
    private string? _meldung;

    [ObservableProperty]
    private string? _fehler;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeTelemetriebericht))]
    private string? _telemetriebericht;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TelemetrieBereit))]
    private bool _telemetrieLaeuft;

    /// <summary>
    /// Every property computed from the beta tester state is listed here, because the toolkit
    /// raises change events only for the names given. A new derived beta property must be added to
    /// this list, or the view keeps showing its old value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(IstBetaTester), nameof(IstBetaPausiert),
        nameof(ZeigtDiscordKnopf), nameof(ZeigtDiscordWechsel),
        nameof(ZeigtBetaBewerbung),
        nameof(ZeigtVoraussetzungen), nameof(AuftraegeErfuellt),
        nameof(KontoTageErfuellt), nameof(DiscordErfuellt),
        nameof(Auftraegetext), nameof(KontoTagetext), nameof(Discordtext),
        nameof(ZeigtBetaVoraus), nameof(ZeigtBetaFormular), nameof(ZeigtBetaStandtafel),
        nameof(ZeigtDiscordZeile), nameof(Passfeldname), nameof(Passwert))]
    private Betatesterstand? _betatesterstand;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Motivationszahl))]
    private string _betaMotivation = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SterneAuswahlBild), nameof(Sternetext))]
    private int _sterneAuswahl;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Kommentarzahl))]
    private string _sterneKommentar = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DarfFahrtoverlaySehen))]
    private Overlaystand? _overlaystand;

    private readonly IReadOnlyList<Shopkachel> _shopkacheln;

    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(Eigenschmuck), nameof(Eigenkrone), nameof(Guthabentext), nameof(Schmucksammlung),
        nameof(Schmuckzahl), nameof(Schmuckleertext))]
    private Privatshopstand? _privatshop;

    private readonly IReadOnlyList<Schmuckkachel> _schmuckkacheln;

    /// <summary>
    /// The filter and the private shop state both notify the collection and its empty text. A
    /// change to either one must recompute what is shown.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(FiltertAlles), nameof(FiltertMeins), nameof(FiltertOffen),
        nameof(Schmucksammlung), nameof(Schmuckleertext))]
    private Schmuckfilter _schmuckfilter = Schmuckfilter.Alles;

    /// <summary>
    /// The shop list is notified from the phone state as well, so a change in pairing status also
    /// refreshes the shop tiles. Removing Shopliste here would leave those tiles stale.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(
        nameof(Handystatustext), nameof(Handygeraettext),
        nameof(ZeigeHandyKaufen), nameof(ZeigeHandyAbmelden),
        nameof(HandyFreigegeben), nameof(HandyKommtBald),
        nameof(Shopliste), nameof(Handykurz))]
    private Handystand? _handystand;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeKopplung), nameof(Kopplungsknopftext))]
    private string? _kopplungsinhalt;

    [ObservableProperty]
    private string? _kopplungscode;

    [ObservableProperty]
    private string? _kopplungstext;

    [ObservableProperty]
    private string? _overlaySchluesselEingabe;
}
