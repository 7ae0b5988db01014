/*
 * Declares the state of the profile view model: the active section, sub-part and settings area,
 * the auth code display, the driver rating, the mailbox and open ticket, the application status,
 * and the shop and decoration tiles. Fields marked [ObservableProperty] become generated bindable
 * properties. Their NotifyPropertyChangedFor lists make one change also refresh the computed
 * properties that read the field. The plain bool, int and reference fields raise no change
 * notification of their own.
 */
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
    /// Typed as nullable, so code that posts work through this context has to allow for it being
    /// null.
    /// </summary>
    private readonly SynchronizationContext? _oberflaechenfaden;
    private bool _laedt;

    /// <summary>
    /// The generator turns each marked field into a capitalised property without the underscore.
    /// Setting it to a different value raises PropertyChanged for that property and for each name
    /// listed beside it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AuthcodeVerdeckt), nameof(Authcodehinweis))]
    private bool _authcodeOffen;

    [ObservableProperty]
    private string? _authcode;

    [ObservableProperty]
    private string _authcodefehler = "";

    private int _aufdeckung;

    /// <summary>
    /// Any new computed property that reads Bereich must be added to this list, or bound views keep
    /// showing its old value after a section switch.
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
    /// The listed properties are re-read on every change, including a change to null, so each of
    /// them has to cope with a missing rating.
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

    [ObservableProperty]
    private string _ordnerwahl = Postfachregeln.Alle;

    [ObservableProperty]
    private string _postfachsuche = "";

    /// <summary>
    /// A set, so adding the same id again keeps a single entry.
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

    private int _lautstaerkeprobe;
    private bool _hoertAufTaste;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAntragshinweis), nameof(ZeigeNamensfeld), nameof(AntragLaeuft))]
    private Antragsstand? _antragsstand;

    private int _firmenlauf;

    /// <summary>
    /// ToList builds the tiles once per instance, so later changes to Shopregeln.Artikel do not
    /// reach this list; the decoration tiles below are built the same way.
    /// </summary>
    private readonly IReadOnlyList<Shopkachel> _shopkacheln = Shopregeln.Artikel.Select(artikel => new Shopkachel(artikel)).ToList();

    private readonly IReadOnlyList<Schmuckkachel> _schmuckkacheln = Schmuckregeln.Angebot.Select(stueck => new Schmuckkachel(stueck)).ToList();
}
