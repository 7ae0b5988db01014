/*
 * Watches every telemetry frame for the player's company truck and loads that truck's state from
 * the API, keyed by game, brand and name. From that state and live wear it detects breakdowns
 * (engine wear, lasting oil or battery warnings, an empty tank) and towing (a jump in position
 * larger than the odometer moved), and reports them to the API. Each frame it writes an
 * intervention (steering pull, clutch, brake pull, ignition pulse, gear pop, wiper flag) into a
 * store. Telemetry, driver, cash and session events drive it. The counter _lagestand drops replies
 * that belong to an older truck or session. The message fields feed the overlay and the bound
 * properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Fahrt;
using MibeNix.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Wacht über den Firmenwagen der Spedition. Berechnet aus der Telemetrie den Verschleiß,
/// greift mit Startfehlern, rutschender Kupplung, herausspringendem Gang, Lenkzug und Notlauf
/// in die Fahrt ein, erkennt Pannen und Abschleppen, meldet beides der Spedition und zeigt
/// dem Fahrer die passende Meldung. Fremde Lkw bleiben unangetastet.
/// </summary>
public sealed partial class Fahrzeugwaechter : ObservableObject, IPannenhilfe, IDisposable
{
    /// <summary>
    /// Litres the previous stored reading must be below before an empty tank starts the fuel timer.
    /// Example: the last reading was 3 L and the tank now shows 0.2 L, so the timer starts. If the
    /// last reading was 40 L, the timer does not start, and _tankVorher stays at 40 while the tank
    /// reads empty.
    /// </summary>
    private const float Tanksprung = 5f;

    /// <summary>
    /// Minimum gap between two ignition pulses.
    /// </summary>
    private static readonly TimeSpan Zuendungstakt = TimeSpan.FromSeconds(3);
    /// <summary>
    /// How long the engine must have been running before a blocked start gets its first ignition
    /// pulse.
    /// </summary>
    private static readonly TimeSpan Anlasszeit = TimeSpan.FromSeconds(1.5);
    /// <summary>
    /// How long the tank must read empty before it counts as a fuel breakdown.
    /// </summary>
    private static readonly TimeSpan Tankprobe = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Gap between two wiper flags while the truck lies without hazard lights.
    /// </summary>
    private static readonly TimeSpan Blinkertakt = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Minimum time since the last load started before a non-immediate reload is allowed.
    /// </summary>
    private static readonly TimeSpan Lageruhe = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Delay between the first detected position jump and the towing decision.
    /// </summary>
    private static readonly TimeSpan Sprungprobe = TimeSpan.FromSeconds(3);
    /// <summary>
    /// A jump this close to a ferry event, before or after it, is not treated as towing.
    /// </summary>
    private static readonly TimeSpan Faehrenfenster = TimeSpan.FromSeconds(15);
    /// <summary>
    /// A refuel event within this window means the driver refuelled; anything older counts as
    /// outside help.
    /// </summary>
    private static readonly TimeSpan Tankfenster = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Ob es gerade eine Meldung für den Fahrer gibt.
    /// </summary>
    public bool Zeigen => _meldungTitel.Length > 0;

    /// <summary>
    /// Empty until the loaded state carries a plate.
    /// </summary>
    public string Firmenkennzeichen => _lage.Kennzeichen ?? "";
    public string Firmenkennzeichenland => _lage.Kennzeichenland ?? "";

    public string Titel => _meldungTitel;

    /// <summary>Den Pannendienst rufen kann, wer mit einem Firmenwagen liegengeblieben ist.</summary>
    public bool KannRufen => _lage.Panne == Pannenstand.Liegen && _lage.LkwId is not null;

    public string Text => _meldungText;

    /// <summary>
    /// The price comes from Eingriffsregeln.Pannendienst, and the currency sign depends on the last
    /// frame's game flag.
    /// </summary>
    public string Knopftext => Uebersetzung.Text("Pannendienst rufen, {0:N0} {1}", Eingriffsregeln.Pannendienst(_stand.IstAts), _stand.IstAts ? "$" : "€");

    public System.Windows.Input.ICommand Rufen => RufenCommand;

    /// <summary>
    /// Der Fahrer ist liegengeblieben und will den Pannendienst.
    /// </summary>
    [RelayCommand(CanExecute = nameof(KannRufen))]
    private async Task RufenAsync()
    {
        // The id is read before the await, so the request always names the truck that was shown
        // when the button was pressed.
        if (_lage.LkwId is not { } id) return;
        try
        {
            // The server replies with the updated state, and Uebernimm adopts it and refreshes the
            // command's CanExecute.
            var lage = await _api.PannendienstRufenAsync(new Pannenwunsch(id));
            Uebernimm(lage);
            _meldungen.Erfolg(Uebersetzung.Text("Der Pannendienst ist unterwegs."));
        }
        catch (Exception fehler) when (fehler is ApiException or HttpRequestException or TaskCanceledException)
        {
            // Only API, HTTP and cancellation errors are shown to the driver; any other exception
            // propagates out of the command.
            _meldungen.Fehler(fehler.Message);
        }
    }

    private readonly TelemetrieDienst _telemetrie;
    private readonly Fahrtdienst _fahrtdienst;
    private readonly SessionState _sitzung;
    private readonly ApiClient _api;
    private readonly IFahrzeugeinblendung _overlay;
    private readonly Meldungsdienst _meldungen;
    private readonly Fehlermelder _melder;
    /// <summary>
    /// Receives the intervention on every frame and is disposed together with the watcher.
    /// </summary>
    private readonly Eingriffsspeicher _speicher = new();
    private readonly Random _zufall = new();
    /// <summary>
    /// Captured at construction, so the watcher must be built on the UI thread for the Post
    /// marshalling to reach it.
    /// </summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;

    /// <summary>
    /// Führt einen Schritt im Kontext der Oberfläche aus, wo es einen gibt.
    /// </summary>
    private void AufOberflaeche(Action schritt)
    {
        // Without a context the step runs at once on the caller's thread.
        if (_oberflaeche == null) schritt();
        else _oberflaeche.Post(_ => schritt(), null);
    }
    /// <summary>
    /// Stays Keine until a load for the current truck succeeds, and while it is Keine no
    /// intervention happens.
    /// </summary>
    private MibeNix.Contracts.Telemetrie.Fahrzeuglage _lage = MibeNix.Contracts.Telemetrie.Fahrzeuglage.Keine;
    /// <summary>
    /// -1 until the first successful load; only LadeAsync sets it.
    /// </summary>
    private int _tempogrenze = -1;
    /// <summary>
    /// Truck key in the form "game|brand|name"; empty means no truck is known, and LadeWennFaellig
    /// then does nothing.
    /// </summary>
    private string _schluessel = "";
    private DateTime _geladen = DateTime.MinValue;
    /// <summary>
    /// The last frame, which LadeAsync and Knopftext read.
    /// </summary>
    private TelemetrieStand _stand = new(default, null, 0);

    /// <summary>Ob gerade in die Fahrt eingegriffen wird.</summary>
    public bool EingriffAktiv { get; private set; }

    private DateTime _zuletztBild = DateTime.MinValue;
    private bool _laedt;
    /// <summary>
    /// Generation counter, raised on every truck or session change, so that a load started earlier
    /// can see it is outdated.
    /// </summary>
    private int _lagestand;
    private bool _startfehler;
    private bool _begrenzt;
    /// <summary>
    /// Starts as true, so a truck already running at the first frame gets no start roll until its
    /// engine has been off once.
    /// </summary>
    private bool _startGewuerfelt = true;
    private DateTime _naechsterZuendungsstoss = DateTime.MinValue;
    private DateTime _naechsterBlinkerversuch = DateTime.MinValue;
    private DateTime? _oelSeit;
    private DateTime? _batterieSeit;
    private DateTime? _tankLeerSeit;
    private float? _tankVorher;
    private bool _panneGemeldet;
    private DateTime _letztesTanken = DateTime.MinValue;
    private bool _geholfenGemeldet;
    private DateTime? _motorAnSeit;
    private double? _letztX;
    private double? _letztZ;
    private string _letzteKennung = "";
    private float _letzterTacho;
    private DateTime? _sprungAm;
    private DateTime _letzteFaehre = DateTime.MinValue;
    private string _meldungTitel = "";
    private string _meldungText = "";

    public Fahrzeugwaechter(
        TelemetrieDienst telemetrie,
        Fahrtdienst fahrtdienst,
        SessionState sitzung,
        ApiClient api,
        IFahrzeugeinblendung overlay,
        Meldungsdienst meldungen,
        Fehlermelder melder)
    {
        _telemetrie = telemetrie;
        _fahrtdienst = fahrtdienst;
        _sitzung = sitzung;
        _api = api;
        _overlay = overlay;
        _meldungen = meldungen;
        _melder = melder;

        // Every subscription made here is removed again in Dispose.
        _telemetrie.Geaendert += Pruefe;
        _telemetrie.Ereignis += AufEreignis;
        _fahrtdienst.FahrerGeaendert += AufAenderung;
        _fahrtdienst.SpeditionskasseGeaendert += AufKasse;
        _sitzung.Changed += AufSitzung;
    }

    /// <summary>
    /// Merkt sich, wann zuletzt eine Fähre benutzt und wann getankt wurde.
    /// </summary>
    private void AufEreignis(Spielereignis ereignis)
    {
        // UTC timestamps, compared with the frame time in PruefeAbschleppen and PruefePanne.
        if (ereignis.Art is Spielereignisart.FaehreAn or Spielereignisart.FaehreAb) _letzteFaehre = DateTime.UtcNow;
        if (ereignis.Art == Spielereignisart.Getankt) _letztesTanken = DateTime.UtcNow;
    }

    /// <summary>Geänderte Fahrer holen die Lage neu, sobald die Ruhezeit vorbei ist.</summary>
    private void AufAenderung(IReadOnlyList<Fahrerzeile> _)
    {
        // Runs in the UI context where there is one, like the cash handler.
        AufOberflaeche(() => LadeWennFaellig(false));
    }

    /// <summary>Die Speditionskasse hat sich geändert, die Lage wird sofort neu geholt.</summary>
    private void AufKasse()
    {
        AufOberflaeche(() => LadeWennFaellig(true));
    }

    private void AufSitzung()
    {
        // Clearing the key blocks reloads until the next frame sets a key again, and raising the
        // counter drops any load still in flight.
        _schluessel = "";
        _lagestand++;
        _lage = MibeNix.Contracts.Telemetrie.Fahrzeuglage.Keine;
        _tempogrenze = -1;
    }

    /// <summary>
    /// Derived from _tempogrenze, which is -1 before any load.
    /// </summary>
    private float Begrenzer => MibeNix.Contracts.Companies.Speditionsregeln
        .BegrenzerMeterJeSekunde(_tempogrenze);

    /// <summary>
    /// Holt die Lage neu, wenn ein Lkw bekannt ist und die letzte Antwort lange genug her ist.
    /// `sofort` wartet die Ruhezeit nicht ab.
    /// </summary>
    private void LadeWennFaellig(bool sofort)
    {
        if (_schluessel.Length == 0) return;
        // Example: the last load started 20 s ago, which is under 30 s, so nothing happens unless
        // sofort is set.
        if (!sofort && DateTime.UtcNow - _geladen < Lageruhe) return;
        _ = LadeAsync();
    }

    private async Task LadeAsync()
    {
        // Only one load runs at a time. A frame that arrives during a load does not queue another;
        // a truck or session change during the load drops its reply, and a new truck loads again
        // once it ends.
        if (_laedt || _sitzung.User is null) return;
        _laedt = true;
        var stand = _lagestand;
        // Set when the load starts, so failed loads also restart the Lageruhe wait.
        _geladen = DateTime.UtcNow;
        try
        {
            // Asks for the same three parts that form _schluessel.
            var lage = await _api.FahrzeuglageAsync(
                _stand.IstAts ? 1 : 0,
                _stand.LkwMarke, _stand.LkwName);
            // Example: the load starts at counter 3, the truck changes during the await and raises
            // it to 4, so the reply is dropped.
            if (stand == _lagestand)
            {
                _tempogrenze = lage.Tempogrenze;
                Uebernimm(lage);
            }
        }
        catch (Exception fehler) when (fehler is ApiException or HttpRequestException or TaskCanceledException)
        {
            _melder.Melde(new MibeNix.Contracts.Diagnose.Fehlermeldung(
                "Fahrzeug", "Fahrzeuglage laden", fehler.Message));
        }
        finally
        {
            _laedt = false;
        }
        // Needs a non-empty key, so a session reset, which clears the key, does not trigger a
        // follow-up load.
        if (stand != _lagestand && _schluessel.Length > 0) _ = LadeAsync();
    }

    private void Uebernimm(MibeNix.Contracts.Telemetrie.Fahrzeuglage lage)
    {
        _lage = lage;
        // With no breakdown both report flags are cleared, so a later breakdown is reported to the
        // API again.
        if (lage.Panne == Pannenstand.Keine)
        {
            _panneGemeldet = false;
            _geholfenGemeldet = false;
        }
        RufenCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Läuft mit jedem Telemetriestand: berechnet den Verschleiß, erkennt Pannen und setzt
    /// den Eingriff in die Fahrt.
    /// </summary>
    private void Pruefe(TelemetrieStand stand)
    {
        var jetzt = DateTime.UtcNow;
        // The first frame gets a zero gap, so a gear can never pop on it.
        var bildabstand = _zuletztBild == DateTime.MinValue ? TimeSpan.Zero : jetzt - _zuletztBild;
        _zuletztBild = jetzt;
        _stand = stand;

        // Auf dem Menü hat der Spieler die Fahrt in der Hand, dort wird nichts hineingefunkt.
        if (_sitzung.User is not null && stand.Zustand == TelemetrieZustand.Menue)
        {
            // Unlike Loese, the menu only clears the intervention and keeps the limiter and all
            // timers and messages.
            _speicher.Setze(Fahrzeugeingriff.Keiner, false, Begrenzer);
            EingriffAktiv = false;
            return;
        }
        if (_sitzung.User is null || stand.Zustand != TelemetrieZustand.Fahrt || !stand.HatFahrzeug)
        {
            Loese();
            return;
        }

        // Example: ATS with brand "x" and name "y" gives "1|x|y".
        var schluessel = $"{(stand.IstAts ? 1 : 0)}|{stand.LkwMarke}|{stand.LkwName}";
        if (schluessel != _schluessel)
        {
            _schluessel = schluessel;
            _lagestand++;
            _lage = MibeNix.Contracts.Telemetrie.Fahrzeuglage.Keine;
            // A new truck triggers a load at once, without waiting for Lageruhe.
            _ = LadeAsync();
        }
        // Nur auf dem Firmenwagen wird eingegriffen.
        if (!_lage.IstFirmenwagen)
        {
            Loese();
            return;
        }

        // Towing is checked before wear and breakdowns on every company-truck frame.
        PruefeAbschleppen(stand, jetzt);

        // The telemetry wear fraction is scaled to percent before it is combined with the loaded
        // values.
        var motor = Eingriffsregeln.Jetzt(_lage.Motor, _lage.BasisMotor, stand.VerschleissMotor * 100f);
        var getriebe = Eingriffsregeln.Jetzt(_lage.Getriebe, _lage.BasisGetriebe, stand.VerschleissGetriebe * 100f);
        var fahrgestell = Eingriffsregeln.Jetzt(_lage.Fahrgestell, _lage.BasisFahrgestell, stand.VerschleissFahrgestell * 100f);

        var panne = _lage.Panne;
        // Once the promised arrival time has passed, the frame acts on the outcome (limp mode or
        // no breakdown) without waiting for the server, and forces a reload.
        if (panne == Pannenstand.Bestellt && _lage.PannendienstBis is { } eintreffen && eintreffen <= jetzt)
        {
            panne = Eingriffsregeln.BrauchtWerkstatt(_lage.Grund) ? Pannenstand.Notlauf : Pannenstand.Keine;
            LadeWennFaellig(true);
        }
        PruefePanne(stand, jetzt, motor, panne);
        // A non-null lock text both blocks the start and becomes the message text.
        var sperre = Eingriffsregeln.Sperre(_lage, jetzt);
        var liegt = panne is Pannenstand.Liegen or Pannenstand.Bestellt;

        // Holds the moment the engine started, and resets to null whenever the engine is off.
        _motorAnSeit = stand.MotorAn ? _motorAnSeit ?? jetzt : null;
        // Der Defekt wird beim Motorstart ausgewürfelt und gilt, bis der Motor aus ist.
        if (!stand.MotorAn)
        {
            _startGewuerfelt = false;
            _startfehler = false;
        }
        else if (!_startGewuerfelt && sperre is null && !liegt && stand.Tempo < 2)
        {
            _startGewuerfelt = true;
            if (_zufall.NextDouble() < Eingriffsregeln.Startfehlerchance(motor))
            {
                _startfehler = true;
                _naechsterZuendungsstoss = DateTime.MinValue;
                _overlay.Hinweis(Uebersetzung.Text("Motor springt nicht an"),
                    Uebersetzung.Text("Der Motor will nicht. Mach ihn aus und versuch es noch einmal."));
            }
        }
        // True when the engine runs but is not allowed to run.
        var startet = stand.MotorAn && (sperre is not null || liegt || _startfehler);
        var zuendungsstoss = false;
        var stromAbschalten = Eingriffsregeln.StromAbschalten(stand.ZuendungGetrennt, stand.ElektrikAn, sperre);
        // Example: the engine starts at t=0 under a lock, the first pulse comes at t=1.5 s and the
        // next no sooner than t=4.5 s. Cutting power skips the start delay but keeps the 3 s gap.
        if (jetzt >= _naechsterZuendungsstoss && (stromAbschalten || (startet && (jetzt - _motorAnSeit) >= Anlasszeit)))
        {
            zuendungsstoss = true;
            _naechsterZuendungsstoss = jetzt + Zuendungstakt;
        }
        var scheibenwischer = false;
        // The wiper flag is raised at most every 3 s while the truck lies without hazard lights.
        if (liegt && !stand.Warnblinker && jetzt >= _naechsterBlinkerversuch)
        {
            scheibenwischer = true;
            _naechsterBlinkerversuch = jetzt + Blinkertakt;
        }

        var tempo = Math.Abs(stand.Tempo);
        // Begrenzt receives its own previous result, and the flag drops to false whenever the
        // truck is not in limp mode.
        _begrenzt = panne == Pannenstand.Notlauf && Eingriffsregeln.Begrenzt(tempo, _begrenzt);
        // The clutch is fully pressed while starting is blocked or the limiter holds. Otherwise
        // wear slips it above speed 3, except in limp mode, where it stays at 0.
        var kupplung = startet || _begrenzt ? 1f
            : (panne != Pannenstand.Notlauf && tempo > 3 ? Eingriffsregeln.Kupplung(motor, getriebe) : 0f);

        // Ein verschlissenes Getriebe lässt den Gang bei Fahrt ab und zu herausspringen, je
        // schlimmer das Getriebe, desto öfter.
        var ganghin = stand.Tempo > 20 && _zufall.NextDouble() < Eingriffsregeln.GangChanceJeSekunde(getriebe) * bildabstand.TotalSeconds;
        if (ganghin) _overlay.Hinweis(Uebersetzung.Text("Gang rausgesprungen"), Uebersetzung.Text("Das Getriebe ist verschlissen."));

        // Der Lenkzug zieht für denselben Lkw immer zur selben Seite.
        var kante = _lage.LkwId.GetValueOrDefault() % 2 == 0 ? 1f : -1f;
        var lenktzugSeite = stand.Tempo > 10 ? kante * Eingriffsregeln.Lenkzug(fahrgestell) : 0f;
        // The strongest of three: 0.15 for a tyre pressure warning above speed 5, the limp-mode
        // brake, or 1 when the truck rolls while starting is blocked.
        var lenkzug = Math.Max(Math.Max(
            stand.Luftdruckwarnung && stand.Tempo > 5 ? 0.15f : 0f,
            panne == Pannenstand.Notlauf ? Eingriffsregeln.Notlaufbremse(tempo) : 0f),
            startet && tempo > 1 ? 1f : 0f);

        _speicher.Setze(new Fahrzeugeingriff(lenktzugSeite, kupplung, lenkzug, zuendungsstoss, ganghin, scheibenwischer), true, Begrenzer);
        // The wiper flag does not count towards EingriffAktiv.
        EingriffAktiv = lenktzugSeite != 0f || kupplung != 0f || lenkzug != 0f || zuendungsstoss || ganghin;
        ZeigeLage(sperre, panne, motor, getriebe, kupplung, jetzt);
    }

    /// <summary>
    /// Erkennt eine Panne an Motorverschleiß, anhaltender Öl- oder Batteriewarnung und leerem
    /// Tank und meldet sie der Spedition.
    /// </summary>
    private void PruefePanne(TelemetrieStand stand, DateTime jetzt, float motor, Pannenstand panne)
    {
        // The start time is kept while the warning lasts with the engine running, and cleared as
        // soon as either stops.
        _oelSeit = stand.Oelwarnung && stand.MotorAn ? _oelSeit ?? jetzt : null;

        _batterieSeit = stand.Batteriewarnung && stand.MotorAn ? _batterieSeit ?? jetzt : null;

        // A tank size of 0 or less means there is no usable tank reading, which clears the timer.
        if (stand.TankGroesse <= 0f || stand.TankLiter >= 0.5f) _tankLeerSeit = null;
        else if (_tankVorher is { } zuvor && zuvor < Tanksprung && _tankLeerSeit is null) _tankLeerSeit = jetzt;
        _tankVorher = _tankLeerSeit is null && stand.TankLiter < 0.5f ? _tankVorher : stand.TankLiter;

        var grund = Pannengrund.Keine;
        // The checks run in order (engine wear of 90 or more, oil, battery, fuel) and the first
        // match sets the reason.
        if (motor >= 90f)
        {
            grund = Pannengrund.Motorschaden;
        }
        else if (_oelSeit is { } oel && jetzt - oel >= Eingriffsregeln.OelSchonfrist)
        {
            grund = Pannengrund.Oeldruck;
        }
        else if (_batterieSeit is { } batterie && jetzt - batterie >= Eingriffsregeln.BatterieSchonfrist)
        {
            grund = Pannengrund.Batterie;
        }
        else if (_tankLeerSeit is { } leer && jetzt - leer >= Tankprobe)
        {
            grund = Pannengrund.Kraftstoff;
        }

        // Den Pannendienst ruft der Fahrer selbst, der Wächter sagt der Spedition nur,
        // dass der Wagen liegt.
        if (grund != Pannengrund.Keine && panne == Pannenstand.Keine && !_panneGemeldet && _lage.LkwId is { } id)
        {
            // Stops the report from repeating on every frame until Uebernimm sees no breakdown
            // again.
            _panneGemeldet = true;
            _ = SendeAsync(() => _api.PanneMeldenAsync(new Pannenmeldung(id, grund)));
        }

        // Liegt der Lkw ohne Sprit und hat wieder Diesel im Tank, ist die Panne behoben.
        if (panne == Pannenstand.Liegen
            && _lage.Grund == Pannengrund.Kraftstoff && stand.TankLiter > 5f && !_geholfenGemeldet
            && _lage.LkwId is { } wen)
        {
            _geholfenGemeldet = true;
            var wunsch = new Pannenwunsch(wen);
            // Ohne Tankstopp kurz davor kam der Sprit von einem Helfer, sonst hat der Fahrer
            // selbst getankt.
            if (jetzt - _letztesTanken > Tankfenster) _ = SendeAsync(() => _api.PanneGeholfenAsync(wunsch));
            else _ = SendeAsync(() => _api.SelbstGetanktAsync(wunsch));
        }
    }

    /// <summary>
    /// Merkt sich, wo der Lkw zuletzt war. Springt derselbe Lkw weiter, als der Tacho
    /// gefahren ist, wurde er abgeschleppt, und die Spedition zahlt dafür.
    /// </summary>
    private void PruefeAbschleppen(TelemetrieStand stand, DateTime jetzt)
    {
        // Jumps are only judged on the same vehicle ID, so switching trucks is not towing.
        var derselbe = stand.LkwKennung == _letzteKennung;
        // Abgeschleppt gets the straight distance between the last and current world positions,
        // together with the odometer difference.
        if (_letztX is double x && _letztZ is double z && derselbe && !stand.Schnellauftrag
            && Livekartenregeln.OrtTaugt(stand.WeltX, stand.WeltZ)
            && Eingriffsregeln.Abgeschleppt(Math.Sqrt((stand.WeltX - x) * (stand.WeltX - x) + (stand.WeltZ - z) * (stand.WeltZ - z)), stand.TachoKm - _letzterTacho))
        {
            // Keeps the first jump time even if more jumps follow.
            _sprungAm ??= jetzt;
        }
        if (_sprungAm is { } vermisst && jetzt - vermisst >= Sprungprobe)
        {
            _sprungAm = null;
            // Ein Sprung kurz vor oder nach einer Fähre ist kein Abschleppen.
            if (Math.Abs((_letzteFaehre - vermisst).TotalSeconds) > Faehrenfenster.TotalSeconds
                && Eingriffsregeln.KannAbgeschlepptWerden(_lage.Panne))
            {
                if (_lage.LkwId is { } id)
                {
                    _overlay.Hinweis(Uebersetzung.Text("Abgeschleppt"), Uebersetzung.Text("Die Spedition zahlt {0:N0} {1}.",
                        Eingriffsregeln.Abschleppen(stand.IstAts), stand.IstAts ? "$" : "€"));
                    _ = SendeAsync(() => _api.AbgeschlepptAsync(new Pannenwunsch(id)));
                }
            }
        }
        // Only usable positions are stored, so frames with invalid positions are bridged to the
        // next usable one.
        if (Livekartenregeln.OrtTaugt(stand.WeltX, stand.WeltZ))
        {
            _letztX = stand.WeltX;
            _letztZ = stand.WeltZ;
            _letzterTacho = stand.TachoKm;
        }
        _letzteKennung = stand.LkwKennung;
    }

    private async Task SendeAsync(Func<Task<MibeNix.Contracts.Telemetrie.Fahrzeuglage>> aufruf)
    {
        // Every report adopts the state the server returns.
        try { Uebernimm(await aufruf()); }
        catch (Exception fehler) when (fehler is ApiException or HttpRequestException or TaskCanceledException)
        {
            _melder.Melde(new MibeNix.Contracts.Diagnose.Fehlermeldung(
                "Fahrzeug", "Panne melden", fehler.Message));
        }
    }

    private void ZeigeLage(string? sperre, Pannenstand panne, float motor, float getriebe, float kupplung, DateTime jetzt)
    {
        (string Titel, string Text) meldung;
        if (sperre is not null)
            meldung = (Uebersetzung.Text("Motor springt nicht an"), sperre);
        else meldung = panne switch
        {
            Pannenstand.Liegen => (Uebersetzung.Text("Liegengeblieben"), Uebersetzung.Text("{0} Ruf in der App den Pannendienst, oder lass dich abschleppen.", Eingriffsregeln.Pannentext(_lage.Grund))),
            Pannenstand.Bestellt => (Uebersetzung.Text("Pannendienst unterwegs"), Uebersetzung.Text("Er ist in {0} Minuten da.", Math.Max(1, (int)Math.Ceiling(((_lage.PannendienstBis ?? jetzt) - jetzt).TotalMinutes)))),
            Pannenstand.Notlauf => (Uebersetzung.Text("Notlauf bis zur Werkstatt"), Uebersetzung.Text("Der LKW fährt höchstens {0:N0} km/h. Bring ihn in die Werkstatt der Spedition.", Eingriffsregeln.NotlaufTempo)),
            _ when kupplung > 0f => (Uebersetzung.Text("Notlauf"), Uebersetzung.Text("Motor {0:N0} %, Getriebe {1:N0} % verschlissen. Der LKW zieht nicht mehr richtig.", motor, getriebe)),
            _ => ("", ""),
        };
        var (titel, text) = meldung;

        // An unchanged message sends nothing, so the overlay is not updated on every frame.
        if (titel == _meldungTitel && text == _meldungText) return;
        _meldungTitel = titel;
        _meldungText = text;
        if (titel.Length == 0) _overlay.FahrzeugmeldungWeg();
        else _overlay.Fahrzeugmeldung(titel, text);
        OnPropertyChanged(nameof(Zeigen));
        OnPropertyChanged(nameof(Titel));
        OnPropertyChanged(nameof(Text));
        OnPropertyChanged(nameof(KannRufen));
        OnPropertyChanged(nameof(Knopftext));
        RufenCommand.NotifyCanExecuteChanged();
    }

    private void Loese()
    {
        // Without a user the limiter is set to 0, otherwise to the truck's value.
        _speicher.Setze(Fahrzeugeingriff.Keiner, false, _sitzung.User is null ? 0f : Begrenzer);
        EingriffAktiv = false;
        _letztX = null;
        _letztZ = null;
        _sprungAm = null;
        _startGewuerfelt = true;
        _startfehler = false;
        _oelSeit = null;
        _batterieSeit = null;
        _tankLeerSeit = null;
        _tankVorher = null;
        // The message and its notifications are only cleared if a message was being shown.
        if (_meldungTitel.Length == 0) return;
        _meldungTitel = "";
        _meldungText = "";
        _overlay.FahrzeugmeldungWeg();
        OnPropertyChanged(nameof(Zeigen));
        OnPropertyChanged(nameof(Titel));
        OnPropertyChanged(nameof(Text));
        OnPropertyChanged(nameof(KannRufen));
    }

    /// <summary>
    /// Removes every handler added in the constructor and disposes the store.
    /// </summary>
    public void Dispose()
    {
        _telemetrie.Geaendert -= Pruefe;
        _telemetrie.Ereignis -= AufEreignis;
        _fahrtdienst.FahrerGeaendert -= AufAenderung;
        _fahrtdienst.SpeditionskasseGeaendert -= AufKasse;
        _sitzung.Changed -= AufSitzung;
        _speicher.Dispose();
    }
}
