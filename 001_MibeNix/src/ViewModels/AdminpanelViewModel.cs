/*
 * Holds the state of the admin panel view model as fields, grouped by admin area (Abo, Bereich,
 * Ereignis, Benutzer, Ticket, Antrag, Ankuendigung, Spedition, Umfrage, Betatester, Fahrt,
 * Datenbank, Protokoll, Kasse, Xp). Most fields are backing fields for CommunityToolkit.Mvvm. Its
 * source generator turns each [ObservableProperty] field into a public property whose setter
 * raises PropertyChanged only when the new value differs. Each [NotifyPropertyChangedFor] entry
 * makes that setter also announce the named computed members, so bound views re-read them. Plain
 * fields beside them keep unfiltered lists, dialog targets and token sources. The readonly service
 * references cannot be reassigned after construction and are shared by every area.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using CommunityToolkit.Mvvm.ComponentModel;

using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels
{
    public sealed partial class AdminpanelViewModel : ObservableObject
    {
        /// <summary>
        /// Filter choices for the Abo list, as pairs of a selection key and a display label. In
        /// each of the nine pairs both strings are equal. The first key, "Alle", is also the
        /// default of _abofilter.
        /// </summary>
        private static readonly (string Auswahl, string Bezeichnung)[] Abofiltertexte =
        {
            ("Alle", "Alle"), ("Aktiv", "Aktiv"), ("Läuft ab", "Läuft ab"), ("Prüft", "Prüft"),
            ("Wartet", "Wartet"), ("Abgelaufen", "Abgelaufen"), ("Gekündigt", "Gekündigt"),
            ("Gekürzt", "Gekürzt"), ("Streit", "Streit")
        };

        /// <summary>
        /// Full, unfiltered list of Abo cards. It starts as an empty array rather than null, so it
        /// can be enumerated or counted before any data is assigned; enumerating it then yields
        /// nothing.
        /// </summary>
        private IReadOnlyList<Abokarte> _aboAlle = Array.Empty<Abokarte>();

        /// <summary>
        /// Plain int counters that stay 0 until set. The generated properties notify only when a
        /// new count differs from the stored one.
        /// </summary>
        [ObservableProperty] private int _aboAktivAnzahl;
        [ObservableProperty] private int _aboProbeAnzahl;
        [ObservableProperty] private int _aboWartetAnzahl;
        [ObservableProperty] private string _abofilter = "Alle";
        /// <summary>
        /// Starts as an empty string rather than null, so reading the search text needs no null
        /// check.
        /// </summary>
        [ObservableProperty] private string _abosuche = "";
        [ObservableProperty] private bool _abosLeer;

        /// <summary>
        /// Setting the open card also raises PropertyChanged for ZeigeAboSchublade, both when a
        /// card is assigned and when it is set back to null.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeAboSchublade))]
        private Abokarte? _aboOffeneKarte;

        [ObservableProperty] private bool _aboschritteLeer;

        /// <summary>
        /// Keys are compared with StringComparer.Ordinal, so lookups are exact, case-sensitive and
        /// independent of the current culture: "A" and "a" are separate entries.
        /// </summary>
        private readonly Dictionary<string, string> _aboGezeigteIps = new(StringComparer.Ordinal);

        /// <summary>
        /// One change here refreshes ZeigeAboVerlaengern, ZeigeAboZuruecksetzen and AboDialogtitel
        /// at once. Any further member that reads AboEingriff needs its own entry here, or its
        /// binding keeps the old value.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeAboVerlaengern))]
        [NotifyPropertyChangedFor(nameof(ZeigeAboZuruecksetzen))]
        [NotifyPropertyChangedFor(nameof(AboDialogtitel))]
        private string? _aboEingriff;

        /// <summary>
        /// Not observable: assigning it raises no change notification, so nothing bound updates
        /// from this field alone.
        /// </summary>
        private Abokarte? _aboEingriffKarte;

        /// <summary>
        /// Held as text with the default "360" so it can be bound to a text input. The string is
        /// not checked as a number here.
        /// </summary>
        [ObservableProperty] private string _aboTage = "360";
        [ObservableProperty] private string _aboGrund = "";
        [ObservableProperty] private string? _aboDialogfehler;

        private static readonly AdminNavGruppe[] Navireihenfolge;

        /// <summary>
        /// Static readonly array of twenty Adminbereich values. The field cannot be pointed at
        /// another array after type initialization, so an area is only listed here if it is written
        /// into this initializer.
        /// </summary>
        private static readonly Adminbereich[] Fertig =
            { Adminbereich.Dashboard, Adminbereich.Protokoll, Adminbereich.Updates, Adminbereich.Datenbank,
              Adminbereich.Lage, Adminbereich.Fehler, Adminbereich.Tickets, Adminbereich.Benutzer, Adminbereich.Produktschluessel,
              Adminbereich.Fahrten, Adminbereich.Antraege, Adminbereich.Speditionen, Adminbereich.BetaTester, Adminbereich.Funktionen,
              Adminbereich.Abos, Adminbereich.Auffaellig, Adminbereich.Betrieb, Adminbereich.Ankuendigungen, Adminbereich.Umfragen,
              Adminbereich.Systemrollen };

        /// <summary>
        /// The four service references are readonly, so every admin area works through the same
        /// ApiClient, SessionState, Fahrtdienst and IAdminoberflaeche instances for the life of the
        /// object.
        /// </summary>
        private readonly ApiClient _api;
        private readonly SessionState _sitzung;
        private readonly Fahrtdienst _fahrtdienst;
        private readonly IAdminoberflaeche _oberflaeche;
        /// <summary>
        /// Field initializers run during construction, so this captures the SynchronizationContext
        /// of the thread that creates the view model. If that thread has none, the field is null.
        /// </summary>
        private readonly SynchronizationContext? _faden = SynchronizationContext.Current;

        /// <summary>
        /// Two fixed durations: six seconds for Meldung and ten for Fehler. As static readonly
        /// values they are shared by all instances.
        /// </summary>
        private static readonly TimeSpan Meldungsdauer = TimeSpan.FromSeconds(6);
        private static readonly TimeSpan Fehlerdauer = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Setting Fehler also announces ZeigeFehler, including when Fehler is set back to null, so
        /// the visibility flag refreshes in the same step.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeFehler))]
        private string? _fehler;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeMeldung))]
        private string? _meldung;

        /// <summary>
        /// Nullable token source slots, one for Fehler and one for Meldung. Each is a separate
        /// object, so cancelling one does not cancel the other.
        /// </summary>
        private CancellationTokenSource? _fehleruhr;
        private CancellationTokenSource? _meldungsuhr;

        /// <summary>
        /// Changing the area announces the title, explanation, lock state, Sperrgrund and every
        /// listed Ist... flag in one go. A new area-dependent computed member must be added to this
        /// list. The generator only raises PropertyChanged for names given here, so an omitted name
        /// keeps showing its value from the previous area.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Titel), nameof(Bereichserklaerung), nameof(Gesperrt), nameof(Sperrgrund),
            nameof(IstDashboard), nameof(IstEreignisse), nameof(IstTickets), nameof(IstBenutzer), nameof(IstAntraege),
            nameof(IstSystemrollen), nameof(IstLage), nameof(IstAnkuendigungen), nameof(IstUmfragen),
            nameof(IstSpeditionen), nameof(IstBetaTester), nameof(IstFunktionen), nameof(IstAbos), nameof(IstFahrten),
            nameof(IstProduktschluessel), nameof(IstAuffaellig), nameof(IstBetrieb), nameof(IstUpdates),
            nameof(IstProtokoll), nameof(IstDatenbank), nameof(IstPlatzhalter))]
        private Adminbereich _bereich;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeLage))]
        private Lagebild? _lage;

        /// <summary>
        /// Search text for Rang. Its token source below is a separate object from _suchwarte and
        /// the other search sources, so cancelling one search leaves the others running.
        /// </summary>
        [ObservableProperty] private string? _rangsuche;
        private CancellationTokenSource? _rangsuchwarte;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeRangrueckfrage))]
        private Systemrangkarte? _rangrueckfrage;

        /// <summary>
        /// ApiLaeuft feeds Apizeile and ApiStoerung, and both are announced on every real change of
        /// the bool.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Apizeile))]
        [NotifyPropertyChangedFor(nameof(ApiStoerung))]
        private bool _apiLaeuft;

        /// <summary>
        /// Eingangsliste is the second input to Apizeile besides ApiLaeuft, so a change to either
        /// field refreshes that line. It also drives the InDerApp and Fahren members.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Apizeile), nameof(InDerApp), nameof(ZeigeInDerApp), nameof(Fahren),
            nameof(ZeigeFahren))]
        private Eingangsliste? _eingangsliste;

        /// <summary>
        /// The timestamp drives Standzeile, Wartend, Eingangskarten and EingangLeer. The generated
        /// setter compares with EqualityComparer&lt;DateTime&gt;.Default, so assigning the same
        /// DateTime again raises nothing; the four dependents refresh only when the stored value
        /// actually changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Standzeile), nameof(Wartend), nameof(Eingangskarten), nameof(EingangLeer))]
        private DateTime _eingangsstand;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Uebersichtsgruppen))]
        private Adminuebersicht? _uebersicht;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeEreignisse))]
        private Ereignislage? _ereignislage;

        /// <summary>
        /// Starts empty rather than null. HatEreignisfilter is announced on each change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HatEreignisfilter))]
        private string _ereignisfilter = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(EreignisschubladeOffen))]
        private Ereignisdetail? _ereignisdetail;

        [ObservableProperty] private string? _ereignisnotiz;
        [ObservableProperty] private string? _suche;

        private static readonly TimeSpan Suchpause;
        /// <summary>
        /// Per-instance token source for Suche, separate from the rank and Fahrten search sources.
        /// </summary>
        private CancellationTokenSource? _suchwarte;

        /// <summary>
        /// ZeigeTreffer is announced both from here and from Steckbrief changes, so it depends on
        /// both fields.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeTreffer))]
        private bool _trefferOffen;

        [ObservableProperty] private bool _rechteOffen;
        [ObservableProperty] private Rollenwahl? _gewaehlteRolle;
        [ObservableProperty] private string? _rollenwechselgrund;
        [ObservableProperty] private string? _nachrichtTitel;
        [ObservableProperty] private string? _nachrichtText;

        /// <summary>
        /// The widest trigger for the user detail: changing Steckbrief announces seven members,
        /// including DarfSperren, Sperrknopftext and DarfRollenwechsel. Permission-dependent
        /// buttons therefore re-evaluate whenever another profile is loaded or the field is
        /// cleared.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeSteckbrief), nameof(DarfSperren), nameof(Sperrknopftext),
            nameof(ZweitfensterAn), nameof(Zweitfenstertext), nameof(DarfRollenwechsel), nameof(ZeigeTreffer))]
        private Benutzersteckbrief? _steckbrief;

        [ObservableProperty] private Benutzerakte? _akte;
        [ObservableProperty] private IReadOnlyList<string>? _finanzzeilen;
        /// <summary>
        /// Unlike _finanzzeilen, which starts null, this starts as an empty collection ([]). Before
        /// anything is loaded, one list is missing and the other is merely empty.
        /// </summary>
        [ObservableProperty] private IReadOnlyList<string>? _finanzbuchungen = [];
        [ObservableProperty] private bool _buchungenOffen;

        /// <summary>
        /// Compile-time constant of 50. Unlike the observable fields, it cannot change at run time.
        /// </summary>
        private const int AdminBuchungen = 50;

        [ObservableProperty] private string? _sperrgrundtext;

        /// <summary>
        /// A single enum value selects the user dialog. All seven Zeige...Dialog flags are
        /// announced together, so switching dialogs refreshes both the one being closed and the one
        /// being opened in one change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeNachrichtDialog), nameof(ZeigeUmbenennenDialog), nameof(ZeigeSperrDialog),
            nameof(ZeigeEntsperrDialog), nameof(ZeigeFinanzDialog), nameof(ZeigeVerwarnDialog), nameof(ZeigeRollenDialog))]
        private Benutzerdialog _benutzerDialog;

        /// <summary>
        /// Eingriffziel feeds the titles of four dialogs: Nachricht, Sperr, Entsperr and Verwarn.
        /// The Umbenennen, Finanz and Rollen dialogs are not refreshed by it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(NachrichtDialogtitel), nameof(SperrDialogtitel), nameof(EntsperrDialogtitel),
            nameof(VerwarnDialogtitel))]
        private Eingriffziel? _eingriffziel;

        [ObservableProperty] private Sperrdauer? _sperrdauer;
        [ObservableProperty] private string? _neuerName;
        [ObservableProperty] private string? _namensgrund;
        [ObservableProperty] private string? _verwarntext;
        [ObservableProperty] private string? _teamnotiztext;

        /// <summary>
        /// Unfiltered ticket list, null until assigned. The four counters below are separate ints
        /// and do not follow changes to this list by themselves.
        /// </summary>
        private List<Ticket>? _alleTickets;

        [ObservableProperty] private Ticketfilter _ticketfilter;
        [ObservableProperty] private int _ticketsOffen;
        [ObservableProperty] private int _ticketsLange;
        [ObservableProperty] private int _ticketsBeiDir;
        [ObservableProperty] private int _ticketsGeloest;

        /// <summary>
        /// OffenesTicket drives both ZeigeTicket and DarfAntworten, so the reply permission is
        /// re-read whenever another ticket is opened or the ticket is closed.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeTicket), nameof(DarfAntworten))]
        private Ticket? _offenesTicket;

        [ObservableProperty] private string? _antworttext;

        /// <summary>
        /// Null until assigned. _verlaufFuer is a plain int that starts at 0 and raises no
        /// notification.
        /// </summary>
        private List<Namensantrag>? _alleAntraege;
        private int _verlaufFuer;

        [ObservableProperty] private string? _antragsgrund;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IstAntraegeOffen), nameof(IstAntraegeErledigt), nameof(AntraegeLeertext))]
        private Antragsreiter _antragsreiter;

        [ObservableProperty] private bool _antraegeLeer;

        /// <summary>
        /// HatGewaehltenAntrag and KeinAntragGewaehlt are announced together, so the two opposite
        /// flags never refresh out of step.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HatGewaehltenAntrag), nameof(KeinAntragGewaehlt))]
        private Namensantrag? _gewaehlterAntrag;

        [ObservableProperty] private bool _antragsverlaufLeer;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeAblehnung))]
        private Namensantrag? _abzulehnenderAntrag;

        /// <summary>
        /// Starts as an empty list rather than null, unlike _alleTickets and _alleAntraege.
        /// </summary>
        private List<Ankuendigung> _alleAnkuendigungen = new();

        /// <summary>
        /// Toggling the archive view announces IstAnkuendigungsarchiv, IstAktiveAnkuendigungen and
        /// Ankuendigungsleertext together.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IstAnkuendigungsarchiv))]
        [NotifyPropertyChangedFor(nameof(IstAktiveAnkuendigungen))]
        [NotifyPropertyChangedFor(nameof(Ankuendigungsleertext))]
        private bool _ankuendigungsarchivOffen;

        [ObservableProperty] private bool _ankuendigungenLeer;

        /// <summary>
        /// Setting or clearing the announcement being edited refreshes the form title, the button
        /// text and BearbeitetAnkuendigung in one change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Ankuendigungsformtitel))]
        [NotifyPropertyChangedFor(nameof(Ankuendigungsknopf))]
        [NotifyPropertyChangedFor(nameof(BearbeitetAnkuendigung))]
        private Ankuendigung? _ankuendigungInBearbeitung;

        /// <summary>
        /// Four step names. _ankuendigungsschritt starts at 1, and its flags run from
        /// IstAnkuendigungsschritt1 to IstAnkuendigungsschritt4. If a step value is used to index
        /// this array, it must first be reduced by one, because the array is indexed from 0.
        /// </summary>
        private static readonly string[] Ankuendigungsschrittnamen =
        {
            "Vorlage", "Text und Zeit", "Empfänger", "Prüfung und Senden"
        };

        /// <summary>
        /// Starts at 1, not 0. Each change announces all four step flags plus the back, forward and
        /// preview flags.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Ankuendigungsschritte), nameof(IstAnkuendigungsschritt1),
            nameof(IstAnkuendigungsschritt2), nameof(IstAnkuendigungsschritt3), nameof(IstAnkuendigungsschritt4),
            nameof(HatAnkuendigungZurueck), nameof(HatAnkuendigungWeiter), nameof(ZeigtAnkuendigungsvorschau))]
        private int _ankuendigungsschritt = 1;

        /// <summary>
        /// Constructed with (0, 0), so the field is non-null from construction.
        /// Ankuendigungsempfaengerkarten is announced whenever it is replaced.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Ankuendigungsempfaengerkarten))]
        private Ankuendigungsempfaenger _ankuendigungsempfaengerzahlen = new(0, 0);

        /// <summary>
        /// Defaults to "zurLesung". Both the recipient cards and IstAnkuendigungFuerSpedition are
        /// announced on change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Ankuendigungsempfaengerkarten))]
        [NotifyPropertyChangedFor(nameof(IstAnkuendigungFuerSpedition))]
        private string _ankuendigungsempfaengerart = "zurLesung";

        [ObservableProperty] private string _ankuendigungszusammenfassung = "";

        /// <summary>
        /// Starts as a fixed, non-empty sentence rather than empty. HatAnkuendigungspruefung and
        /// AnkuendigungOhnePruefung are announced on each change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HatAnkuendigungspruefung))]
        [NotifyPropertyChangedFor(nameof(AnkuendigungOhnePruefung))]
        private string _ankuendigungspruefung = "Beim Einordnen noch nichts geprüft.";

        /// <summary>
        /// Every change to the title text also announces Ankuendigungstitelzaehler, and the body
        /// text below does the same for Ankuendigungstextzaehler.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Ankuendigungstitelzaehler))]
        private string _neueAnkuendigungTitel = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Ankuendigungstextzaehler))]
        private string _neueAnkuendigungText = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Ankuendigungsarten))]
        private Ankuendigungsstufe _neueAnkuendigungStufe = Ankuendigungsstufe.Normal;

        /// <summary>
        /// Start and end are entered as four separate strings, all empty by default. They are not
        /// parsed here.
        /// </summary>
        [ObservableProperty] private string _neueAnkuendigungAbDatum = "";
        [ObservableProperty] private string _neueAnkuendigungAbUhrzeit = "";
        [ObservableProperty] private string _neueAnkuendigungBisDatum = "";
        [ObservableProperty] private string _neueAnkuendigungBisUhrzeit = "";

        [ObservableProperty] private string _speditionSuchtext = "";

        /// <summary>
        /// HatGewaehlteSpedition and KeineSpeditionGewaehlt are announced together on each change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HatGewaehlteSpedition))]
        [NotifyPropertyChangedFor(nameof(KeineSpeditionGewaehlt))]
        private CompanySummary? _gewaehlteSpedition;

        /// <summary>
        /// Separate token source for the company search, so cancelling it leaves the other searches
        /// untouched.
        /// </summary>
        private CancellationTokenSource? _speditionSucheAbbrechen;

        [ObservableProperty] private Umfragezeile? _gewaehlteUmfrage;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeUmfragedialog))]
        private bool _zeigeNeueUmfrage;

        [ObservableProperty] private string _neueUmfrageTitel = "";
        [ObservableProperty] private string _neueUmfrageEinleitung = "";

        /// <summary>
        /// Auswertung drives four members, including KannUmfrageSchliessen, so whether a poll can
        /// be closed is re-read whenever another evaluation is assigned.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeAuswertung), nameof(Umfragekacheln), nameof(HatUmfragekacheln),
            nameof(KannUmfrageSchliessen))]
        private Umfrageauswertung? _auswertung;

        /// <summary>
        /// ZeigeUmfragedialog is announced from three fields: ZeigeNeueUmfrage,
        /// ZuSchliessendeUmfrage and UmfrageantwortZiel. It therefore depends on all three.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeUmfrageschliessfrage), nameof(ZeigeUmfragedialog))]
        private Umfragezeile? _zuSchliessendeUmfrage;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeUmfrageantwort), nameof(ZeigeUmfragedialog))]
        private Umfragetext? _umfrageantwortZiel;

        [ObservableProperty] private string? _umfrageantwortTitel;
        [ObservableProperty] private string? _umfrageantwortText;

        /// <summary>
        /// Unfiltered beta tester rows, null until assigned.
        /// </summary>
        private IReadOnlyList<Betatesterzeile>? _betatesterAlle;

        [ObservableProperty] private string? _betatesterGrundKategorie;
        [ObservableProperty] private string? _betatesterGrundText;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeBetaSchublade), nameof(BetaAntworttitel))]
        private Betatesterkarte? _betaOffeneKarte;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BetaHatSterne), nameof(BetaOhneSterne), nameof(BetaSterneSchnitt))]
        private Betatesterprofil? _betatesterprofil;

        [ObservableProperty] private string? _betatesterNotizText;

        /// <summary>
        /// Starts as "" and drives five members of the reason dialog: ZeigeBetaGrund, title,
        /// sentence, button and reason list.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeBetaGrund), nameof(BetaGrundTitel), nameof(BetaGrundSatz),
            nameof(BetaGrundKnopf), nameof(BetaGrundliste))]
        private string _betaEingriff = "";

        /// <summary>
        /// Non-observable: setting it alone refreshes nothing bound.
        /// </summary>
        private Betatesterkarte? _betaEingriffKarte;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeBetaAntwort))]
        private Sternebewertungszeile? _betaAntwortStern;

        [ObservableProperty] private string? _betaAntworttext;
        [ObservableProperty] private string? _betaAntwortfehler;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BetaRegelzeile))]
        private Betatestereinstellungen? _betatesterEinstellungen;

        [ObservableProperty] private bool _betatesterEinstellungenOffen;
        /// <summary>
        /// Rule settings held as nullable strings so they can be bound to text inputs. They are not
        /// parsed as numbers here.
        /// </summary>
        [ObservableProperty] private string? _betatesterEinstMindestAuftraege;
        [ObservableProperty] private string? _betatesterEinstMindestKontoTage;
        [ObservableProperty] private string? _betatesterEinstSperreNachAblehnungTage;
        [ObservableProperty] private string? _betatesterEinstEntzugNachTagenOhneBewertung;
        [ObservableProperty] private string? _betatesterEinstWarnungAbTagen;
        [ObservableProperty] private string? _betaRegelfehler;

        /// <summary>
        /// Changing Handystufe announces Handystufenname.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Handystufenname))]
        private Handystufe _handystufe;

        [ObservableProperty] private string _handykontoEingabe = "";
        [ObservableProperty] private string _fahrtenSuchtext = "";

        private CancellationTokenSource? _fahrtensuchwarte;

        [ObservableProperty] private Datenbankueberblick? _datenbanklage;
        [ObservableProperty] private Tabellenzeile? _gewaehlteDatenbanktabelle;
        [ObservableProperty] private string _datenbanksuche = "";

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Datenblattstand))]
        private Datenblatt? _datenblatt;

        /// <summary>
        /// GewaehlteDatenzeile drives ZeigeDatenfelder and ZeigeDatenzeilen together, so both views
        /// refresh in one change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeDatenfelder), nameof(ZeigeDatenzeilen))]
        private Datenblattzeile? _gewaehlteDatenzeile;

        private CancellationTokenSource? _datenbankladen;

        /// <summary>
        /// Defaults are the first entries of Protokollregeln.Bereichswahl and Zeitraumwahl. These
        /// initializers run on every construction, so an empty list there would make construction
        /// throw an out-of-range exception.
        /// </summary>
        [ObservableProperty] private Protokollwahl<Protokollbereich> _gewaehlterProtokollbereich = Protokollregeln.Bereichswahl[0];
        [ObservableProperty] private Protokollwahl<Protokollzeitraum> _gewaehlterProtokollzeitraum = Protokollregeln.Zeitraumwahl[0];
        [ObservableProperty] private Protokollperson? _gewaehlteProtokollperson;
        [ObservableProperty] private string _protokollsuche = "";
        [ObservableProperty] private bool _protokollMehrDa;

        private CancellationTokenSource? _protokollladen;

        [ObservableProperty] private Updateuebersicht? _updatelage;

        /// <summary>
        /// BotAnsicht announces Auffaelligansichten, ZeigeFahrtansicht and ZeigeBotansicht, so both
        /// views switch in one change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Auffaelligansichten), nameof(ZeigeFahrtansicht), nameof(ZeigeBotansicht))]
        private bool _botAnsicht;

        /// <summary>
        /// Setting the case for the Papierkorb announces ZeigeAuffaelligPapierkorb and
        /// AuffaelligPapierkorbSatz.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeAuffaelligPapierkorb), nameof(AuffaelligPapierkorbSatz))]
        private Auffaelligkarte? _auffaelligPapierkorbFall;

        [ObservableProperty] private string? _auffaelligPapierkorbgrund;

        [ObservableProperty] private bool _fahrtverlaufLeer;
        [ObservableProperty] private bool _fahrtereignisseLeer;
        [ObservableProperty] private bool _fahrtenLeer;

        /// <summary>
        /// Starts at Fahrtenfilter.Alle. _fahrtenzahlen and _fahrtakteFuer below are plain fields
        /// with no notification.
        /// </summary>
        [ObservableProperty] private Fahrtenfilter _fahrtenfilter = Fahrtenfilter.Alle;
        private Fahrtenzahlen? _fahrtenzahlen;
        private int _fahrtakteFuer;
        /// <summary>
        /// GewaehlteFahrt announces five members, including FahrtZustandFrei and ZeigeLkwMitziehen,
        /// so these are re-read for each selected trip.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HatGewaehlteFahrt), nameof(KeineFahrtGewaehlt), nameof(ZeigeFahrtEingriffe),
            nameof(FahrtZustandFrei), nameof(ZeigeLkwMitziehen))]
        private Adminfahrt? _gewaehlteFahrt;
        /// <summary>
        /// Starts at Fahrtdialog.Keiner. Every change announces all four Fahrt dialog flags
        /// together.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeFahrtdialog), nameof(ZeigeFahrtRichtigstellen),
            nameof(ZeigeFahrtAbbruchdialog), nameof(ZeigeFahrtPapierdialog))]
        private Fahrtdialog _fahrtdialog = Fahrtdialog.Keiner;
        /// <summary>
        /// Form inputs for the trip dialog: the state is an int, most values are nullable text, and
        /// the LKW option is a bool.
        /// </summary>
        [ObservableProperty] private int _fahrtFormZustand;
        [ObservableProperty] private string? _fahrtFormStrecke;
        [ObservableProperty] private string? _fahrtFormFracht;
        [ObservableProperty] private string? _fahrtFormVon;
        [ObservableProperty] private string? _fahrtFormNach;
        [ObservableProperty] private string? _fahrtFormGewicht;
        [ObservableProperty] private string? _fahrtFormFrachtSchaden;
        [ObservableProperty] private string? _fahrtFormAnhaengerSchaden;
        [ObservableProperty] private bool _fahrtFormLkwMitziehen;
        [ObservableProperty] private string? _fahrtFormGrund;

        private List<Speditionskarte> _alleSpeditionen = new();

        [ObservableProperty] private string _speditionenSuchtext = "";
        [ObservableProperty] private string? _speditionsfilter = "Alle";
        [ObservableProperty] private string? _speditionssortierung = "Name";
        /// <summary>
        /// Chip lists start as empty arrays, so bound lists have something to enumerate before any
        /// chips are built.
        /// </summary>
        [ObservableProperty] private IReadOnlyList<Firmenchip> _speditionsfilterchips = Array.Empty<Firmenchip>();
        [ObservableProperty] private IReadOnlyList<Firmenchip> _speditionssortierchips = Array.Empty<Firmenchip>();
        [ObservableProperty] private bool _keineSpeditionPasst;
        /// <summary>
        /// Firmenseite is the single source for the company detail. Every listed Firma... member is
        /// announced on each change, so loading another company or clearing it refreshes all of
        /// them at once. A new member that reads Firmenseite must be added here.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeSpeditionsliste), nameof(ZeigeSpeditionsdetail),
            nameof(FirmaKuerzel), nameof(FirmaTitel), nameof(FirmaTag), nameof(FirmaUnterzeile),
            nameof(FirmaBeschreibung), nameof(FirmaGesperrt), nameof(FirmaOffen), nameof(FirmaGesperrtSeit), nameof(FirmaSperrsatz),
            nameof(FirmaMitglieder), nameof(FirmaKasseEts2), nameof(FirmaKasseMinus),
            nameof(FirmaKasseAts), nameof(FirmaFahrten7), nameof(FirmaErgebnis), nameof(FirmaErgebnisMinus),
            nameof(FirmaEingenommen), nameof(FirmaAusgegeben), nameof(FirmaSparkline),
            nameof(FirmaFahrtenzeile), nameof(FirmaSteuerAbgegeben), nameof(FirmaSteuerFehlt),
            nameof(FirmaSteuerzeile), nameof(FirmaDarlehenzeile), nameof(FirmaHatWebhook))]
        private Speditionsseite? _firmenseite;
        /// <summary>
        /// Starts on Ueberblick. Each change announces all eight Ist...reiter flags.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IstUeberblickreiter), nameof(IstKassenreiter),
            nameof(IstNiederlassungsreiter), nameof(IstFuhrparkreiter), nameof(IstMitgliederreiter),
            nameof(IstEinstellungsreiter), nameof(IstVerlaufreiter), nameof(IstXpreiter))]
        private Firmenreiter _firmenreiter = Firmenreiter.Ueberblick;

        [ObservableProperty] private Flottenbalken? _firmenflotte;
        [ObservableProperty] private int _firmaNiederlassungszahl;
        [ObservableProperty] private int _firmaLkwzahl;
        [ObservableProperty] private int _firmaAnhaengerzahl;
        /// <summary>
        /// FuhrparkProbleme drives FuhrparkHatProbleme.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FuhrparkHatProbleme))]
        private int _fuhrparkProbleme;
        /// <summary>
        /// Defaults to 30. IstKasse7, IstKasse30 and IstKasse90 are announced together, so changing
        /// 30 to 7 refreshes both the old flag and the new one, along with both Kasse titles.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IstKasse7), nameof(IstKasse30), nameof(IstKasse90),
            nameof(KasseEingenommenTitel), nameof(KasseAusgegebenTitel))]
        private int _kasseZeitraum = 30;
        /// <summary>
        /// KasseAts drives IstKasseEts2.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IstKasseEts2))]
        private bool _kasseAts;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IstKasseAlle), nameof(IstKasseEin), nameof(IstKasseAus))]
        private string? _kasseArt;
        /// <summary>
        /// KasseKategorie drives HatKasseKategorie and KasseBuchungstitel.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HatKasseKategorie), nameof(KasseBuchungstitel))]
        private string? _kasseKategorie;
        [ObservableProperty] private string? _kasseSuchtext;
        [ObservableProperty] private string? _kasseStand;
        [ObservableProperty] private bool _kasseStandMinus;
        [ObservableProperty] private string? _kasseEingenommen;
        [ObservableProperty] private string? _kasseAusgegeben;
        [ObservableProperty] private string? _kasseErgebnis;
        /// <summary>
        /// Matching booking cards start as an empty list. _kasse stays null until assigned.
        /// </summary>
        private List<Kassenbuchungskarte> _kassePassend = new();
        private Speditionskasse? _kasse;
        /// <summary>
        /// Compile-time constant of 50. The page and page-count fields below both begin at 1, not
        /// 0.
        /// </summary>
        private const int Kassenseite = 50;
        /// <summary>
        /// KasseSeitentext is announced from both the page and the page count, so changing either
        /// one updates it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(KasseSeitentext), nameof(KasseHatVorher), nameof(KasseHatWeiter))]
        private int _kasseSeite = 1;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(KasseSeitentext), nameof(KasseHatWeiter), nameof(KasseMehrereSeiten))]
        private int _kasseSeitenzahl = 1;
        [ObservableProperty] private bool _keineBuchungPasst;
        private List<Firmenfahrzeug> _alleFirmenfahrzeuge = new();

        [ObservableProperty] private string? _fuhrparkFilter = "Alle";

        /// <summary>
        /// Nullable int, so null is distinct from 0. HatFuhrparkNiederlassung and
        /// FuhrparkNiederlassungText are announced on change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HatFuhrparkNiederlassung), nameof(FuhrparkNiederlassungText))]
        private int? _fuhrparkNiederlassung;
        [ObservableProperty] private IReadOnlyList<Firmenchip> _fuhrparkfilterchips = Array.Empty<Firmenchip>();
        [ObservableProperty] private bool _keinFahrzeugPasst;

        [ObservableProperty] private string? _firmenmitgliedertitel;

        [ObservableProperty] private string? _verwaltungName;
        [ObservableProperty] private string? _verwaltungTag;
        [ObservableProperty] private string? _verwaltungBeschreibung;

        [ObservableProperty] private string? _regelSpesen;
        [ObservableProperty] private string? _regelMaxLkw;
        [ObservableProperty] private string? _regelTempoEts2;
        [ObservableProperty] private string? _regelTempoAts;
        [ObservableProperty] private string? _regelSchaden;
        [ObservableProperty] private string? _regelAbkuehlung;
        [ObservableProperty] private string? _regelMiete;
        [ObservableProperty] private string? _regelStorno;
        [ObservableProperty] private int _regelLohntag;
        [ObservableProperty] private int _regelKmZeitraum;
        [ObservableProperty] private int _regelBussgeld;
        [ObservableProperty] private int _regelAustritt;
        [ObservableProperty] private bool _regelMaut;
        [ObservableProperty] private bool _regelDarlehen;
        [ObservableProperty] private bool _regelWebhook;

        [ObservableProperty] private bool _verlaufLeer;

        /// <summary>
        /// A single enum value selects the company dialog. Its fourteen listed members, covering
        /// title, sentence, button, danger styling and which inputs show, are announced together on
        /// each change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ZeigeFirmendialog), nameof(DialogTitel), nameof(DialogSatz),
            nameof(DialogKnopf), nameof(DialogGefaehrlich), nameof(DialogNormal), nameof(ZeigeDialogBetrag),
            nameof(DialogBetragname), nameof(ZeigeDialogKennzeichen), nameof(ZeigeDialogAuswahl),
            nameof(DialogAuswahlname), nameof(ZeigeDialogAusbau), nameof(ZeigeDialogName), nameof(ZeigeDialogGrund))]
        private Firmendialog _firmendialog;

        /// <summary>
        /// Four nullable, non-observable dialog targets; assigning them raises no notification.
        /// </summary>
        private Firmenniederlassung? _dialogNiederlassung;
        private Firmenfahrzeug? _dialogFahrzeug;
        private Firmenmitglied? _dialogMitglied;
        private Kassenbuchungskarte? _dialogBuchung;

        /// <summary>
        /// Inputs of the company dialog, bound as text, selections and a bool.
        /// </summary>
        [ObservableProperty] private string? _dialogBetrag;
        [ObservableProperty] private string? _dialogKennzeichen;
        [ObservableProperty] private string? _dialogGrund;
        [ObservableProperty] private string? _dialogName;
        [ObservableProperty] private IReadOnlyList<Dialogwahl>? _dialogAuswahl;
        [ObservableProperty] private Dialogwahl? _dialogGewaehlt;
        [ObservableProperty] private string? _ausbauLkw;
        [ObservableProperty] private string? _ausbauAnhaenger;
        [ObservableProperty] private string? _ausbauWerkstatt;
        [ObservableProperty] private string? _ausbauLager;
        [ObservableProperty] private bool _ausbauTank;
        [ObservableProperty] private string? _dialogFehler;

        /// <summary>
        /// Read-only culture from CultureInfo.GetCultureInfo("de-DE"), shared by all instances. It
        /// uses a comma as decimal separator and a period for grouping: 1234.5 formatted with "N1"
        /// gives "1.234,5".
        /// </summary>
        private static readonly System.Globalization.CultureInfo Xpkultur = System.Globalization.CultureInfo.GetCultureInfo("de-DE");

        /// <summary>
        /// Plain nullable string that raises no notification.
        /// </summary>
        private string? _xpAktion;

        [ObservableProperty] private bool _xpGeladen;

        /// <summary>
        /// XpVerfuegbar announces XpZuRaus.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(XpZuRaus))]
        private bool _xpVerfuegbar;

        [ObservableProperty] private string? _xpLevelText;
        [ObservableProperty] private string? _xpGesamtText;
        [ObservableProperty] private string? _xpHoechstesText;
        [ObservableProperty] private string? _xpNaechsteText;
        /// <summary>
        /// Progress is held as a double rather than text, unlike the Xp...Text fields above.
        /// </summary>
        [ObservableProperty] private double _xpFortschritt;
        [ObservableProperty] private bool _xpEintraegeLeer;
        [ObservableProperty] private bool _xpFreischaltungenLeer;
    }
}
